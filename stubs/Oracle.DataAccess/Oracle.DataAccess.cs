// Stand-in for Oracle's ODP.NET client (Oracle.DataAccess), with only the members that operation.cs
// and its callers use. No Oracle server can be had here, so every call goes to PostgreSQL through
// Npgsql: DATA SOURCE names the database on localhost, USER ID and PASSWORD the role.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;
using Oracle.DataAccess.Types;

namespace Oracle.DataAccess.Types
{
    public sealed class OracleRefCursor
    {
        internal readonly DataTable Rows;

        internal OracleRefCursor(DataTable rows) { Rows = rows; }
    }
}

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType { Int32, RefCursor, Varchar2 }

    public enum OracleCollectionType { None, PLSQLAssociativeArray }

    public enum OracleParameterStatus { Success }

    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Inner;
        internal OracleTransaction Transaction;

        public OracleConnection(string connectionString)
        {
            // Oracle's pool keys have no counterpart here and are left out.
            var oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Inner = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
            {
                Host = "localhost",
                Database = (string)oracle["DATA SOURCE"],
                Username = (string)oracle["USER ID"],
                Password = (string)oracle["PASSWORD"]
            }.ConnectionString);
        }

        public ConnectionState State => Inner.State;

        public void Open() => Inner.Open();

        public void Close() => Inner.Close();

        public void Dispose() => Inner.Dispose();

        public OracleTransaction BeginTransaction() => Transaction = new OracleTransaction(this, Inner.BeginTransaction());
    }

    public sealed class OracleTransaction
    {
        readonly OracleConnection connection;
        readonly NpgsqlTransaction inner;

        internal OracleTransaction(OracleConnection connection, NpgsqlTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        public void Commit()
        {
            inner.Commit();
            connection.Transaction = null;
        }

        public void Rollback()
        {
            inner.Rollback();
            connection.Transaction = null;
        }
    }

    public class OracleParameter
    {
        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public string ParameterName { get; set; }
        public OracleDbType OracleDbType { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public OracleCollectionType CollectionType { get; set; }
        // An associative array's values go over as one PostgreSQL array; sizes and statuses are kept as given.
        public object Value { get; set; }
        public int Size { get; set; }
        public int[] ArrayBindSize { get; set; }
        public OracleParameterStatus[] ArrayBindStatus { get; set; }

        internal bool IsInput => Direction == ParameterDirection.Input || Direction == ParameterDirection.InputOutput;
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
        public OracleParameter Add(string parameterName, OracleDbType type)
        {
            var parameter = new OracleParameter(parameterName, type);
            Add(parameter);
            return parameter;
        }
    }

    public class OracleCommand : IDisposable
    {
        static readonly Regex SubqueryInFrom = new Regex(@"\bfrom\s*\(", RegexOptions.IgnoreCase);
        static readonly Regex NoAlias = new Regex(@"^\s*(where|group|order|union|\)|;|$)", RegexOptions.IgnoreCase);

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OracleConnection Connection { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public int ExecuteNonQuery()
        {
            if (CommandType == CommandType.Text)
                using (var command = ToNpgsql())
                    return command.ExecuteNonQuery();

            // A ref cursor lives only as long as its transaction, so its rows are read in the call's own one.
            using (var transaction = Connection.Transaction == null ? Connection.Inner.BeginTransaction() : null)
            {
                var row = new object[0];
                using (var command = ToNpgsql())
                using (var reader = command.ExecuteReader())
                    if (reader.Read())
                    {
                        row = new object[reader.FieldCount];
                        reader.GetValues(row);
                    }
                // The function's output columns come back in the order of the output parameters.
                var outputs = Parameters.Where(p => p.Direction != ParameterDirection.Input).ToList();
                for (int i = 0; i < outputs.Count; i++)
                    outputs[i].Value = outputs[i].OracleDbType == OracleDbType.RefCursor
                        ? new OracleRefCursor(Query(new NpgsqlCommand("FETCH ALL FROM \"" + ((string)row[i]).Replace("\"", "\"\"") + "\"", Connection.Inner)))
                        : row[i];
                transaction?.Commit();
            }
            return -1;
        }

        public OracleDataReader ExecuteReader()
        {
            if (CommandType == CommandType.Text)
                return new OracleDataReader(Query());
            ExecuteNonQuery();
            return new OracleDataReader(Parameters.Select(p => p.Value).OfType<OracleRefCursor>().First().Rows);
        }

        /// <summary>
        /// This Dispose has an empty body, whereas ODP.NET's OracleCommand.Dispose releases the
        /// command's resources. Here each call already disposes the Npgsql command it builds.
        /// </summary>
        public void Dispose() { }

        internal DataTable Query() => Query(ToNpgsql());

        static DataTable Query(NpgsqlCommand command)
        {
            var table = new DataTable();
            using (command)
                new NpgsqlDataAdapter(command).Fill(table);
            return table;
        }

        // A procedure is a PostgreSQL function of the same name, called with the input parameters in order.
        NpgsqlCommand ToNpgsql()
        {
            var inputs = Parameters.Where(p => CommandType == CommandType.Text || p.IsInput).ToList();
            var command = new NpgsqlCommand(CommandType == CommandType.Text
                ? ToPostgreSql(CommandText)
                : "SELECT * FROM " + CommandText + "(" + string.Join(", ", inputs.Select((p, i) => "@p" + i)) + ")", Connection.Inner);
            for (int i = 0; i < inputs.Count; i++)
                command.Parameters.AddWithValue(CommandType == CommandType.Text ? inputs[i].ParameterName : "p" + i, inputs[i].Value ?? DBNull.Value);
            return command;
        }

        // Oracle's SYSDATE becomes the server's local date and time, and a subquery in FROM gets the
        // alias that PostgreSQL 15 requires.
        static string ToPostgreSql(string sql)
        {
            sql = Regex.Replace(sql, @"\bSYSDATE\b", "LOCALTIMESTAMP", RegexOptions.IgnoreCase);
            for (var match = SubqueryInFrom.Match(sql); match.Success; match = SubqueryInFrom.Match(sql, match.Index + 1))
            {
                int end = match.Index + match.Length;
                for (int depth = 1; depth > 0; end++)
                    depth += sql[end] == '(' ? 1 : sql[end] == ')' ? -1 : 0;
                if (NoAlias.IsMatch(sql.Substring(end)))
                    sql = sql.Insert(end, " subquery" + match.Index);
            }
            return sql;
        }
    }

    public sealed class OracleDataReader : IDisposable
    {
        readonly DataTableReader rows;

        internal OracleDataReader(DataTable rows) { this.rows = rows.CreateDataReader(); }

        public object this[int i] => rows[i];

        public object this[string name] => rows[name];

        public bool Read() => rows.Read();

        public void Close() => rows.Close();

        public void Dispose() => rows.Dispose();
    }

    public class OracleDataAdapter
    {
        public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
            : this(new OracleCommand(selectCommandText, selectConnection)) { }

        public OracleDataAdapter(OracleCommand selectCommand) { SelectCommand = selectCommand; }

        public OracleCommand SelectCommand { get; set; }

        // As with any data adapter, a closed connection is opened for the fill and closed again.
        public int Fill(DataSet dataSet, string srcTable)
        {
            bool closed = SelectCommand.Connection.State == ConnectionState.Closed;
            if (closed)
                SelectCommand.Connection.Open();
            try
            {
                return Fill(dataSet, srcTable, SelectCommand.Query());
            }
            finally
            {
                if (closed)
                    SelectCommand.Connection.Close();
            }
        }

        public int Fill(DataSet dataSet, OracleRefCursor refCursor) => Fill(dataSet, "Table", refCursor.Rows.Copy());

        static int Fill(DataSet dataSet, string srcTable, DataTable rows)
        {
            rows.TableName = srcTable;
            dataSet.Merge(rows);
            return rows.Rows.Count;
        }
    }
}
