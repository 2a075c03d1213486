using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;

namespace AutoStoredProcCreator
{
    public class Data
    {
        private SqlConnection oConn;
        private SqlTransaction Transaction;

        public Data(string Connection_String)
        {
            InitDatabaseConnection(Connection_String);
        }

        public string Get_Connection_String(string Registry_SubKey)
        {
          return ReadRegistry.Get_Reg_Value(Registry_SubKey, "dbcon");
        }
        //======================================================================
        // Initializes the connection to the Database.  If the connection
        // can't be created then a message box with the error is displayed.
        //======================================================================
        private void InitDatabaseConnection( string Connection_String)
        {
            try
            {
              // With an empty string oConn stays null, and any later call that uses the connection
              // throws NullReferenceException.
              if (Connection_String != "")
              {
                oConn = new SqlConnection(Connection_String);
              }
            }
            catch (Exception ex1)
            {
              MessageBox.Show(ex1.Message); // This is really bad.
            }
        }
        //======================================================================
        // This begins a transaction that will either be complete with
        // Commit_Transaction() or aborted with RollBack_Transaction().  This
        // is necessary when you want to perform dependent writes.
        //======================================================================
        public void Begin_Transaction()
        {
 
            // BeginTransaction requires an open connection. The connection then stays open until
            // the transaction ends.
            if (oConn.State != ConnectionState.Open)
            {
                oConn.Open();
            }

            if (Transaction == null)
            {
                // Only one transaction is held at a time. A second Begin_Transaction while one is
                // pending reuses it and does not nest.
                Transaction = oConn.BeginTransaction(IsolationLevel.ReadCommitted, "SampleTransaction");
            }
        }
        //======================================================================
        // Commits a transaction after you have done all the pertinent reads and
        // writes.
        //======================================================================
        public void Commit_Transaction()
        {
            if (Transaction != null)
            {
                Transaction.Commit();
            }

            // Clearing the field lets later commands run without a transaction.
            Transaction = null;

            if (oConn.State == ConnectionState.Open)
            {
                // The connection is closed once the transaction ends, so later calls open and
                // close it per command again.
                oConn.Close();
            }
        }

        //======================================================================
        // Rolls back from a previous transaction, if the pertinent writes were
        // not completed successfully (or in accord with business rule).
        //======================================================================
        public void RollBack_Transaction()
        {
            if (Transaction != null)
            {
                Transaction.Rollback();
            }
           
            // Clearing the field lets later commands run without a transaction.
            Transaction = null;

            if (oConn.State == ConnectionState.Open)
            {
              oConn.Close();
            }
        }
        
        //======================================================================
        // Execute a non query SQL statement.
        //======================================================================
        public int Execute_SQL(string SQL)
        {
            return Execute(CommandType.Text, SQL, null);
        }

        //======================================================================
        // Execute a stored procedure with no parameters.
        //======================================================================
        public int Execute(string spName)
        {
            return Execute(CommandType.StoredProcedure, spName, null);
        }
        //======================================================================
        // Execute a stored procedure that takes parameters.
        //======================================================================
        public int Execute(string spName, params SqlParameter[] commandParameters)
        {
            return Execute(CommandType.StoredProcedure, spName, commandParameters);
        }

        private int Execute(CommandType commandType, string commandText,
                           params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            bool mustCloseConnection = false;
            int numRowsAffected = 0;

            try
            {
                PrepareCommand(cmd, Transaction, commandType, commandText, commandParameters, out mustCloseConnection);
                numRowsAffected = cmd.ExecuteNonQuery();
                // A SqlParameter can belong to only one command's collection at a time. Clearing
                // lets the caller pass the same parameter objects to a later call.
                cmd.Parameters.Clear();
                return numRowsAffected;
            }
            catch (SqlException ex1)
            {
                MessageBox.Show(ex1.Message); //This is really bad.
                // -1 marks a SqlException. ExecuteNonQuery also returns -1 for statements that
                // affect no rows, such as a SELECT, so -1 alone does not prove failure.
                return -1;
            }
            finally
            {
                if (mustCloseConnection)
                    cmd.Connection.Close();
            }
        }
        //======================================================================
        // Takes a SQL statement and returns a DataSet.
        //======================================================================
        public DataSet OpenDataSet_SQL(string SQL)
        {
            return OpenDataSet(CommandType.Text, SQL, null);
        }
        //======================================================================
        // Execute a stored procedure via a SqlCommand that takes no parameters.
        //======================================================================
        public DataSet OpenDataSet(string spName)
        {
            return OpenDataSet(CommandType.StoredProcedure, spName, null);
        }

        public DataSet OpenDataSet(string spName, params SqlParameter[] commandParameters)
        {
            return OpenDataSet(CommandType.StoredProcedure, spName, commandParameters);
        }
        //======================================================================
        // Returns a Data Set based on Connection, Transaction, Command Type,
        // Command Text, And SQL Parameters;
        //======================================================================
        private DataSet OpenDataSet(CommandType commandType, string commandText,
                                   params SqlParameter[] commandParameters)
        {
            //Create a command and prepare it for execution
            SqlCommand cmd = new SqlCommand();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            // PrepareCommand overwrites this value. It stays true only if PrepareCommand throws
            // before assigning it, for example when Open fails. Close on a connection that is not
            // open does nothing.
            bool mustCloseConnection = true;
            
            try
            {
              PrepareCommand(cmd, Transaction, commandType, commandText, commandParameters, out mustCloseConnection);
              da.Fill(ds);
              cmd.Parameters.Clear();
            }
            catch (SqlException ex1)
            {
              MessageBox.Show(ex1.Message); //This is really bad.
              // null marks a SqlException. Other exception types propagate to the caller.
              return null;
            }
            finally
            {
              if (da != null) da.Dispose();
              if (mustCloseConnection)
                  cmd.Connection.Close();
            }
            return ds;
        }
        //======================================================================
        // Takes a SQL statment and returns a SqlDataReader.
        //======================================================================
        public SqlDataReader OpenDataReader_SQL(string SQL)
        {
            return OpenDataReader(CommandType.Text, SQL, null);
        }

		public SqlDataReader OpenDataReader(string spName)
        {
            return OpenDataReader(CommandType.StoredProcedure, spName, null);
        }

        public SqlDataReader OpenDataReader(string spName,
                                            params SqlParameter[] commandParameters)
        {
            return OpenDataReader(CommandType.StoredProcedure, spName, commandParameters);
        }
        //======================================================================
        // Returns a Data Reader based on the Connection, Transaction, Command Type,
        // Command Text, And SQL Parameters.
        //======================================================================
        private SqlDataReader OpenDataReader(CommandType commandType,
                                   string commandText,
                                   params SqlParameter[] commandParameters)
        {
            //Create a command and prepare it for execution
            SqlCommand cmd = new SqlCommand();
            SqlDataReader dataReader;
            bool mustCloseConnection = false;

            try
            {
                PrepareCommand(cmd, Transaction, commandType, commandText, commandParameters, out mustCloseConnection);

                //Create a reader
                if (mustCloseConnection)
                    dataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                else
                    dataReader = cmd.ExecuteReader();

                //Detach the SqlParameters from the command object, so they can be used again.
                cmd.Parameters.Clear();

                return dataReader;
            }
            catch (SqlException ex1)
            {
                if (mustCloseConnection)
                    cmd.Connection.Close();
                MessageBox.Show(ex1.Message); //This is really bad.
                // null marks a SqlException. The connection is closed first if this call opened
                // it.
                return null;
            }
            catch
            {
                if (mustCloseConnection)
                    cmd.Connection.Close();
                throw;
            }
        }

        //======================================================================
        // Execute a SQL scalar statment and return the result (null if failure)
        //======================================================================
        public object ExecuteScalar_SQL(string SQL)
        {
            return ExecuteScalar(CommandType.Text, SQL, null);
        }

        public object ExecuteScalar(string spName)
        {
            return ExecuteScalar(CommandType.StoredProcedure, spName, null);
        }

        public object ExecuteScalar(string spName, params SqlParameter[] commandParameters)
        {
            return ExecuteScalar(CommandType.StoredProcedure, spName, commandParameters);
        }

        private object ExecuteScalar(CommandType commandType,
                                            string commandText,
                                            params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            bool mustCloseConnection = false;

            try
            {
                PrepareCommand(cmd, Transaction, commandType, commandText, commandParameters, out mustCloseConnection);
                object retval = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                // ExecuteScalar returns null when there are no rows and DBNull.Value when the
                // first column is NULL. A null here can therefore mean an empty result as well as
                // an error.
                return retval;
            }
            catch (SqlException ex1)
            {
                MessageBox.Show(ex1.Message); //This is really bad
                return null;
            }
            finally
            {
                if (mustCloseConnection)
                    cmd.Connection.Close();
            }

        }
        //======================================================================
        // Returns an array of SQL Parameter objects given the store procedure
        // name.  The value is initialized to DBNull.Value.
        //======================================================================
        public SqlParameter[] DiscoverSpParameterSet(string spName)
        {
            // The derived parameters still belong to the discovery command's collection. New
            // objects are built so they can be attached to another command.
            SqlParameter[] discoveredParameters = DiscoverSpParameterSet(spName, false);
            SqlParameter[] clonedParameters = new SqlParameter[discoveredParameters.Length];
            // The loop runs zero times when the procedure has no parameters, giving an empty
            // array.
            for (int i = 0; i <= (discoveredParameters.Length - 1); i++)
            {
                // Each copy carries only the name and a DBNull value. Type, size and direction are
                // not copied, so every copy is an input parameter.
                clonedParameters.SetValue(
                    new SqlParameter(discoveredParameters[i].ParameterName,
                    DBNull.Value), i);
            }
            return clonedParameters;
        }

        private SqlParameter[] DiscoverSpParameterSet(string spName,
                                                      bool includereturnValueParameter,
                                                      params object[] parameterValues)
        {
            //Create and prepare a command object
            SqlCommand command = new SqlCommand(spName, oConn);
            command.CommandType = CommandType.StoredProcedure;
            bool mustCloseConnection = false;

            //Retrive the parameters for the stored procedure
            try
            {
                PrepareCommand(command, Transaction, CommandType.StoredProcedure, spName, null, out mustCloseConnection);
                SqlCommandBuilder.DeriveParameters(command);
            }
            finally
            {
                if (mustCloseConnection)
                    oConn.Close();
            }

            if (!includereturnValueParameter)
            {
                // DeriveParameters puts the return value parameter first, so index 0 is removed
                // when it is not wanted.
                command.Parameters.RemoveAt(0);
            }

            SqlParameter[] discoveredParameters = new SqlParameter[command.Parameters.Count];

            command.Parameters.CopyTo(discoveredParameters, 0);
            foreach (SqlParameter discoveredParameter in discoveredParameters)
            {
                // Values are reset so the array carries no values from discovery.
                discoveredParameter.Value = DBNull.Value;
            }
            return discoveredParameters;
        }

        private void PrepareCommand(SqlCommand command, SqlTransaction transaction, CommandType commandType,
                                      string commandText, SqlParameter[] commandParameters, out bool mustCloseConnection)
        {
            // Associate the command object with the current connect.
            command.Connection = oConn; //Manage this connection via the command object.
            command.CommandText = commandText;
            command.CommandType = commandType;

            // mustCloseConnection is true only when this call opened the connection. Inside a
            // transaction the connection is already open, so callers leave it open and it stays
            // usable until Commit_Transaction or RollBack_Transaction closes it.
            if (oConn.State != ConnectionState.Open)
            {
                oConn.Open();
                mustCloseConnection = true;
            }
            else
            {
                mustCloseConnection = false;
            }
            if (transaction != null) // Attach to a current open transaction
            {
                // While a transaction is pending, a command on its connection must be enlisted in
                // it or SqlClient refuses to run it.
                command.Transaction = transaction;
            }
            //Attach SqlParameters to the command object, if any exist.
            if (commandParameters != null)
            {
                AttachParameters(command, commandParameters);
            }
        }

        private static void AttachParameters(SqlCommand command, SqlParameter[] commandParameters)
        {
            if (commandParameters != null)
            {
                foreach (SqlParameter p in commandParameters)
                {
                    // Null entries in the array are skipped rather than added.
                    if (p != null)
                    {
                        // Check for an input value with no value assigned it
                        if ((p.Direction == ParameterDirection.InputOutput ||
                            p.Direction == ParameterDirection.Input) &&
                            (p.Value == null))
                        {
                            // A parameter whose Value is null is not sent to the server at all.
                            // DBNull.Value sends SQL NULL.
                            p.Value = DBNull.Value;
                        }
                        command.Parameters.Add(p);
                    }
                }
            }
        }
    }
}
