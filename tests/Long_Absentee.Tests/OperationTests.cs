/*
 * Exercises operation's query, statement, reader, procedure and transaction methods against known
 * rows. Because xUnit builds the class anew for each test, the constructor runs every time. It
 * clears the data, adds OP-1 to OP-3 in division D1, and redefines three PostgreSQL functions that
 * stand in for procedures: t_count with an integer output, t_move taking an array of codes, and
 * t_codes opening a ref cursor. Each test then checks the returned rows, counts or output values
 * against those three employees.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Oracle.DataAccess.Client;
using Xunit;
using static Long_Absentee.Tests.Db;

namespace Long_Absentee.Tests
{
    public class OperationTests
    {
        /// <summary>
        /// Each test gets a fresh operation.
        /// </summary>
        readonly operation o = new operation();

        public OperationTests()
        {
            Clear();
            foreach (string code in new[] { "OP-1", "OP-2", "OP-3" })
                Employee(code, "D1");
            // The procedures that the tests call, as PostgreSQL functions.
            o.sqedit("CREATE OR REPLACE FUNCTION t_count(p_division varchar, OUT p_count integer) AS $$ " +
                     "SELECT COUNT(*)::integer FROM HTM_EMPLOYEE WHERE DIVISION_CODE = p_division $$ LANGUAGE sql");
            // The stub passes inputs by position, so t_move's argument order (p_codes, then
            // p_division) must match the order in which the parameters reach the command. The
            // array arrives as one varchar[], which ANY matches.
            o.sqedit("CREATE OR REPLACE FUNCTION t_move(p_codes varchar[], p_division varchar) RETURNS void AS $$ " +
                     "UPDATE HTM_EMPLOYEE SET DIVISION_CODE = p_division WHERE EMP_CODE = ANY(p_codes) $$ LANGUAGE sql");
            // The refcursor is opened through an OUT parameter, and the stub fetches it by name
            // inside the same transaction.
            o.sqedit("CREATE OR REPLACE FUNCTION t_codes(p_division varchar, OUT p_cur refcursor) AS $$ BEGIN " +
                     "OPEN p_cur FOR SELECT EMP_CODE FROM HTM_EMPLOYEE WHERE DIVISION_CODE = p_division ORDER BY 1; END $$ LANGUAGE plpgsql");
        }

        static string[] Codes(DataTable table) => table.Rows.Cast<DataRow>().Select(r => (string)r["EMP_CODE"]).ToArray();

        /// <summary>
        /// Reads to the end and then closes the reader.
        /// </summary>
        static string[] Codes(OracleDataReader reader)
        {
            var codes = new List<string>();
            while (reader.Read())
                codes.Add((string)reader["EMP_CODE"]);
            reader.Close();
            return codes.ToArray();
        }

        /// <summary>
        /// Output direction keeps the cursor out of the function's argument list. The stub fills
        /// its Value from the result instead.
        /// </summary>
        static OracleParameter Cursor() => new OracleParameter("p_cur", OracleDbType.RefCursor) { Direction = ParameterDirection.Output };

        /// <summary>
        /// ORDER BY 1 gives OP-1, OP-2, OP-3 in that order.
        /// </summary>
        const string Select = "SELECT EMP_CODE FROM HTM_EMPLOYEE ORDER BY 1";

        [Fact]
        public void Queries_fill_data_sets()
        {
            // DTSET puts its rows in a table named DEV, while TableDset uses the name it is given.
            Assert.Equal(new[] { "OP-1", "OP-2", "OP-3" }, Codes(o.DTSET(Select).Tables["DEV"]));
            Assert.Equal(3, o.TableDset(Select, "EMP").Tables["EMP"].Rows.Count);
            var ds = new DataSet();
            // DaDsSet returns an adapter that has not filled anything yet.
            o.DaDsSet(Select).Fill(ds, "EMP");
            Assert.Equal(3, ds.Tables["EMP"].Rows.Count);
        }

        [Fact]
        public void Statements_change_rows()
        {
            o.sqinsert("INSERT INTO HTM_EMPLOYEE (EMP_CODE) VALUES ('OP-4')");
            o.sqedit("UPDATE HTM_EMPLOYEE SET GRADE = 'G9' WHERE EMP_CODE = 'OP-4'");
            o.sqdelete("DELETE FROM HTM_EMPLOYEE WHERE EMP_CODE = 'OP-1'");
            o.QueryParamExec("UPDATE HTM_EMPLOYEE SET GRADE = :grade WHERE EMP_CODE = :code", new[] { P("grade", "G7"), P("code", "OP-2") });
            // The count is 2: OP-1 was deleted above, and OP-4 has no division, so only OP-2 and
            // OP-3 match D1.
            Assert.Equal(2, o.QueryParamExecReturn("UPDATE HTM_EMPLOYEE SET REGION_CODE = :region WHERE DIVISION_CODE = :division",
                new[] { P("region", "R5"), P("division", "D1") }));
            // OP-4's region is NULL, and DBNull prints as an empty string, hence the trailing
            // colon in "OP-4:G9:".
            Assert.Equal("OP-2:G7:R5 OP-3:G1:R5 OP-4:G9:", string.Join(" ", o.DTSET("SELECT EMP_CODE, GRADE, REGION_CODE FROM HTM_EMPLOYEE ORDER BY 1")
                .Tables[0].Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1] + ":" + r[2])));
        }

        [Fact]
        public void Readers_read_rows()
        {
            Assert.Equal(new[] { "OP-1", "OP-2", "OP-3" }, Codes(o.datadisp(Select)));
            Assert.Equal(new[] { "OP-2" }, Codes(o.QueryParamExecGetData("SELECT EMP_CODE FROM HTM_EMPLOYEE WHERE EMP_CODE = :code", new[] { P("code", "OP-2") })));
            // ProcGetData returns a reader over the rows of the ref cursor that t_codes opens.
            Assert.Equal(new[] { "OP-1", "OP-2", "OP-3" }, Codes(o.ProcGetData("t_codes", new[] { P("p_division", "D1"), Cursor() })));
        }

        [Fact]
        public void A_parameterized_query_fills_a_data_set()
        {
            // The <> filter leaves OP-1 and OP-3.
            DataSet ds = o.QueryParamExecGetDataSet("SELECT EMP_CODE FROM HTM_EMPLOYEE WHERE EMP_CODE <> :code ORDER BY 1", new[] { P("code", "OP-2") });
            Assert.Equal(new[] { "OP-1", "OP-3" }, Codes(ds.Tables["DEV"]));
        }

        [Fact]
        public void A_procedure_returns_its_output_parameter()
        {
            var count = new OracleParameter("p_count", OracleDbType.Int32) { Direction = ParameterDirection.Output };
            o.ProcedureExec("t_count", new[] { P("p_division", "D1"), count });
            // 3 is the number of employees the constructor put in D1.
            Assert.Equal(3, Convert.ToInt32(count.Value));
        }

        [Fact]
        public void A_procedure_gets_an_array_of_strings()
        {
            // The array parameter's name and values are passed apart from the other parameters.
            // OP-1 and OP-3 move to D2.
            o.ProcedureExecArray("t_move", "p_codes", new List<string> { "OP-1", "OP-3" }, new[] { P("p_division", "D2") });
            Assert.Equal(new[] { "OP-1", "OP-3" }, Codes(o.DTSET("SELECT EMP_CODE FROM HTM_EMPLOYEE WHERE DIVISION_CODE = 'D2' ORDER BY 1").Tables[0]));
        }

        [Fact]
        public void A_ref_cursor_fills_a_data_set()
        {
            Assert.Equal(new[] { "OP-1", "OP-2", "OP-3" }, Codes(o.ProcGetDataSet("t_codes", new[] { P("p_division", "D1"), Cursor() }).Tables[0]));
        }

        [Fact]
        public void Transactions_commit_or_roll_back_the_commands_between()
        {
            // The rollback discards OP-8 and the commit keeps OP-9. A second operation then reads
            // the result, so only the committed row shows up next to OP-1 to OP-3.
            o.Trans_Begin();
            o.sqinsert("INSERT INTO HTM_EMPLOYEE (EMP_CODE) VALUES ('OP-8')");
            o.Trans_Rollback();
            o.Trans_Begin();
            o.sqinsert("INSERT INTO HTM_EMPLOYEE (EMP_CODE) VALUES ('OP-9')");
            o.Trans_Commit();
            Assert.Equal(new[] { "OP-1", "OP-2", "OP-3", "OP-9" }, Codes(new operation().DTSET(Select).Tables[0]));
            o.closecon();

            // ThrowsAny accepts any exception type, including derived ones, so the test only
            // requires that opening with a wrong password fails.
            Assert.ThrowsAny<Exception>(() => new operation("USER ID=TLOGHRMS;PASSWORD=wrong;DATA SOURCE=MYHRMS").open_con());
        }
    }
}
