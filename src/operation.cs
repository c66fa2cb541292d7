/*
 * Wraps one Oracle connection per instance and runs SQL text or stored procedures on it, returning
 * DataSets, open readers, affected-row counts or nothing. Most executing methods open the
 * connection if it is not already open and leave it open, so the caller ends with closecon,
 * Trans_Commit or Trans_Rollback. The con, cmd and trans fields are shared by all methods, so each
 * command-building call replaces the command built by the previous one. A transaction runs
 * Trans_Begin first, then the execution calls, then Trans_Commit or Trans_Rollback, both of which
 * close the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oracle.DataAccess.Client;
using System.Data;

public class operation
{
    /// <summary>
    /// Created once in a constructor; every method runs on it, and closecon disposes it.
    /// </summary>
    OracleConnection con;
    /// <summary>
    /// Holds the last command built; methods that return a reader leave it undisposed because the
    /// reader still depends on it.
    /// </summary>
    OracleCommand cmd;
    /// <summary>
    /// Set only by Trans_Begin; Trans_Commit and Trans_Rollback use it, so calling either before
    /// Trans_Begin throws on a null reference.
    /// </summary>
    OracleTransaction trans;
    
    /// <summary>
    /// Default used by the parameterless constructor; it turns on pooling and sets a one-second
    /// connection timeout.
    /// </summary>
    public string ConnectionString = "USER ID=TLOGHRMS;PASSWORD=<password>;DATA SOURCE=MYHRMS;Pooling=true; Min Pool Size=15; Max Pool Size=600; Connection Timeout=1;Connection Lifetime=0;Incr Pool Size=5;Decr Pool Size=100;";

    public operation()
    {
        con = new OracleConnection(ConnectionString);
    }

    public operation(string ConnStr)
    {
        con = new OracleConnection(ConnStr);
    }

    /// <summary>
    /// Opens the connection if needed and starts a transaction on it; the connection stays open
    /// until Trans_Commit or Trans_Rollback closes it.
    /// </summary>
    public void Trans_Begin()
    {
        if (!(con.State == ConnectionState.Open))
            con.Open();
        trans = con.BeginTransaction();
    }
    public void open_con()
    {
        if (!(con.State == ConnectionState.Open))
            con.Open();
    }

    /// <summary>
    /// Closing here means later calls on this instance reopen the connection through their state
    /// checks.
    /// </summary>
    public void Trans_Commit()
    {
        trans.Commit();
        con.Close();
    }

    public void Trans_Rollback()
    {
        trans.Rollback();
        con.Close();
    }

    public void closecon()
    {
        con.Close();
        con.Dispose();
    }

    /// <summary>
    /// The adapter opens and closes the connection itself when it is closed and leaves it open
    /// otherwise; the rows land in a table named DEV, read back as ds.Tables["DEV"].
    /// </summary>
    public DataSet DTSET(string sqlstr)
    {
        DataSet ds = new DataSet();
        OracleDataAdapter da = new OracleDataAdapter(sqlstr, con);
        da.Fill(ds, "DEV");

        return ds;
    }
    /// <summary>
    /// Returns an unfilled adapter on the shared connection, so the caller decides how and when to
    /// fill it.
    /// </summary>
    public OracleDataAdapter DaDsSet(string sqlstr)
    {
        return new OracleDataAdapter(sqlstr, con);
    }

    /// <summary>
    /// Works like DTSET, except that the caller names the table the rows are filled into.
    /// </summary>
    public DataSet TableDset(string sqlstr, string tablestr)
    {
        DataSet ds = new DataSet();
        OracleDataAdapter da = new OracleDataAdapter(sqlstr, con);
        da.Fill(ds, tablestr);
        return ds;
    }

    /// <summary>
    /// The reader is returned while the connection stays open; the caller must read and close it
    /// before the connection is closed.
    /// </summary>
    public OracleDataReader datadisp(string sqlstr)
    {
        if (!(con.State == ConnectionState.Open))
        {
            con.Open();
        }
        cmd = new OracleCommand(sqlstr, con);
        return cmd.ExecuteReader();
    }

    /// <summary>
    /// sqinsert, sqedit and sqdelete run the same steps, so the SQL text alone decides what the
    /// call does.
    /// </summary>
    public void sqinsert(string sqlstr)
    {
        if (!(con.State == ConnectionState.Open))
        {
            con.Open();
        }
        cmd = new OracleCommand(sqlstr, con);
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }

    public void sqedit(string sqlstr)
    {
        if (!(con.State == ConnectionState.Open))
        {
            con.Open();
        }
        cmd = new OracleCommand(sqlstr, con);
        cmd.ExecuteNonQuery();
        cmd.Dispose();

    }
    public void sqdelete(string sqlstr)
    {
        if (!(con.State == ConnectionState.Open))
        {
            con.Open();
        }
        cmd = new OracleCommand(sqlstr, con);
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }

    /// <summary>
    /// Parameters are added in array order, and Param must not be null because its Length is read.
    /// </summary>
    public void ProcedureExec(string SqlStr, OracleParameter[] Param)
    {
        if (!(con.State == System.Data.ConnectionState.Open))
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int counter = 0; counter < Param.Length; counter++)
        {
            cmd.Parameters.Add(Param[counter]);
        }
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }




	/// <summary>
	/// Passes lstValue as a PL/SQL associative array of Varchar2 under the name lstParamName, added
	/// ahead of the Param entries.
	/// </summary>
	public void ProcedureExecArray(string SqlStr, string lstParamName, List<string> lstValue, OracleParameter[] Param)
    {

			if (!(con.State == System.Data.ConnectionState.Open))
				con.Open();
			cmd = new OracleCommand(SqlStr, con);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;
			cmd.Parameters.Clear();


        OracleParameter Oparam = cmd.Parameters.Add(lstParamName, OracleDbType.Varchar2);
        Oparam.Direction = ParameterDirection.Input;
        Oparam.CollectionType = OracleCollectionType.PLSQLAssociativeArray;

        // For lstValue ["A","BCD"], Value holds both strings, Size is 2, ArrayBindSize is [1,3]
        // and ArrayBindStatus is [Success, Success]; a null element makes the Length lookup throw.
        Oparam.Value = lstValue.ToArray();
        Oparam.Size = lstValue.Count();
        Oparam.ArrayBindSize = lstValue.Select(e => e.Length).ToArray();
        Oparam.ArrayBindStatus = Enumerable.Repeat(OracleParameterStatus.Success, lstValue.Count()).ToArray();
        for (int counter = 0; counter < Param.Length; counter++)
        {
            cmd.Parameters.Add(Param[counter]);
        }
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }


    public void QueryParamExec(string SqlStr, OracleParameter[] Param)
    {
        if (!(con.State == System.Data.ConnectionState.Open))
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int counter = 0; counter < Param.Length; counter++)
        {
            cmd.Parameters.Add(Param[counter]);
        }
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }

    /// <summary>
    /// Returns the count from ExecuteNonQuery instead of discarding it.
    /// </summary>
    public int QueryParamExecReturn(string SqlStr, OracleParameter[] Param)
    {
        int result = 0;
        if (!(con.State == System.Data.ConnectionState.Open))
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int counter = 0; counter < Param.Length; counter++)
        {
            cmd.Parameters.Add(Param[counter]);
        }
        result = cmd.ExecuteNonQuery();
        cmd.Dispose();

        return result;
    }

    /// <summary>
    /// The adapter wraps this same command, so Fill reads the query's rows into table DEV.
    /// </summary>
    public DataSet QueryParamExecGetDataSet(string SqlStr, OracleParameter[] Param)
    {
        if (!(con.State == System.Data.ConnectionState.Open))
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int counter = 0; counter < Param.Length; counter++)
        {
            cmd.Parameters.Add(Param[counter]);
        }
        OracleDataAdapter da = new OracleDataAdapter(cmd);
        cmd.ExecuteNonQuery();
        DataSet ds = new DataSet();
        da.Fill(ds, "DEV");
        cmd.Dispose();

        return ds;
    }

    /// <summary>
    /// Returns a reader on the open connection; the caller closes it when done.
    /// </summary>
    public OracleDataReader QueryParamExecGetData(string SqlStr, OracleParameter[] Param)
    {
        if (!(con.State == System.Data.ConnectionState.Open))
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.Parameters.Clear();
        for (int counter = 0; counter < Param.Length; counter++)
        {
            cmd.Parameters.Add(Param[counter]);
        }
        return cmd.ExecuteReader();
    }

    public OracleDataReader ProcGetData(string SqlStr, OracleParameter[] Param)
    {
        if (!(con.State == System.Data.ConnectionState.Open))
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int counter = 0; counter < Param.Length; counter++)
        {
            cmd.Parameters.Add(Param[counter]);
        }
        return cmd.ExecuteReader();
    }

    public DataSet ProcGetDataSet(string SqlStr, OracleParameter[] Param)
    {
        if (!(con.State == System.Data.ConnectionState.Open))
            con.Open();
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int counter = 0; counter < Param.Length; counter++)
        {
            cmd.Parameters.Add(Param[counter]);
        }
        OracleDataAdapter da = new OracleDataAdapter(cmd);
        cmd.ExecuteNonQuery();
        DataSet ds = new DataSet();
        // Fills from the REF CURSOR returned in the last parameter, so the last element of Param
        // must be an output RefCursor parameter; an empty Param makes the index -1, and the lookup
        // throws.
        da.Fill(ds, ((Oracle.DataAccess.Types.OracleRefCursor)cmd.Parameters[Param.Length - 1].Value));
        cmd.Dispose();

        return ds;
    }

    /// <summary>
    /// Opens the connection only when its state is Closed, then runs sqin as a stored procedure
    /// with no parameters.
    /// </summary>
    public void ProcExecNoParam(string sqin)
    {

        if (con.State == ConnectionState.Closed)
        {
            con.Open();
        }

        cmd = new OracleCommand(sqin, con);
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }
}
