/*
 * Runs parameterized SQL against SQL Server through one SqlConnection owned by each instance. Each
 * execute method converts the Parameter objects into SqlParameters. Outside a transaction it then
 * opens the connection, runs the command and closes it again. While a transaction is active, it
 * attaches the stored SqlTransaction and leaves the connection open. TransactionBegin opens the
 * connection and stores the transaction in _sqlTran; later execute calls on the same instance join
 * it until TransactionCommit or TransactionRollBack clears the field and closes the connection.
 * GetKeyFieldName uses ExecuteScalar to read primary key metadata from the system tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using IxveVex.Interface;

namespace IxveVex.MSSQL
{
    public class MSSqlDBHelper : IDBHelper, ITransaction
    {
        /// <summary>
        /// Created once per instance and reused; only the constructors set its connection string.
        /// </summary>
        private SqlConnection _conn = new SqlConnection();
        /// <summary>
        /// Set by TransactionBegin and cleared by commit or rollback; while it is non-null, execute
        /// methods attach it to their commands and leave the connection open.
        /// </summary>
        SqlTransaction _sqlTran = null;

        public MSSqlDBHelper()
        {
            _conn.ConnectionString = Config.connectionStringForMSSQL;
        }

        public MSSqlDBHelper(String connectionString)
        {
            _conn.ConnectionString = connectionString;
        }

        /// <summary>
        /// Opens only when the connection is not already open, so calls made inside a transaction
        /// reuse the live connection.
        /// </summary>
        private void ConnectionOpen()
        {
            if (_conn.State != System.Data.ConnectionState.Open)
                _conn.Open();
        }

        /// <summary>
        /// Closes only an open connection, so it can be called from finally blocks without checking
        /// first.
        /// </summary>
        private void ConnectionClose()
        {
            if (_conn.State == ConnectionState.Open)
                _conn.Close();
        }

        private void AddParameter(SqlCommand cmd, params Parameter[] parameters)
        {
            cmd.Parameters.Clear();
            foreach (Parameter parameter in parameters)
            {
                SqlParameter dataParameter = new SqlParameter();
                dataParameter.ParameterName = parameter.name.StartsWith("@") ? parameter.name : "@" + parameter.name;
                dataParameter.DbType = parameter.type;
                dataParameter.Size = parameter.size;
                dataParameter.Direction = parameter.Direction;
                if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput)
                {
                    dataParameter.Value = parameter.value == null ? DBNull.Value : parameter.value;
                }
                cmd.Parameters.Add(dataParameter);
            }
        }

        /// <summary>
        /// 执行SQL语句，返回数据表。
        /// </summary>
        /// <param name="sqlCommand">SQL语句</param>
        /// <param name="parameters">参数</param>
        /// <returns>数据表</returns>
        public override DataTable ExecuteAsDataTable(string sqlCommand, params Parameter[] parameters)
        {
            DataTable dt = new DataTable();
            // Without a transaction, the connection is opened for this one command and closed in
            // finally even if the query throws.
            if (_sqlTran == null)
            {
                ConnectionOpen();
                try
                {
                    SqlCommand cmd = new SqlCommand(sqlCommand, _conn);
                    AddParameter(cmd, parameters);
                    SqlDataReader reader = cmd.ExecuteReader();
                    // DataTable.Load consumes the whole reader and builds the columns from its
                    // schema.
                    dt.Load(reader);
                    reader.Close();
                }
                finally
                {
                    ConnectionClose();
                }
                return dt;
            }
            else
            {
                // Inside a transaction, the command must carry _sqlTran, because SqlClient rejects
                // commands that do not reference a pending local transaction on their connection;
                // the connection stays open afterwards.
                SqlCommand cmd = new SqlCommand(sqlCommand, _conn);
                cmd.Transaction = _sqlTran;
                AddParameter(cmd, parameters);
                SqlDataReader reader = cmd.ExecuteReader();
                dt.Load(reader);
                reader.Close();
                return dt;
            }
        }

        /// <summary>
        /// Outside a transaction opens and closes the connection; inside one the command carries
        /// the transaction and the connection stays open. NULL cells are skipped and other
        /// first-column values are turned into strings.
        /// </summary>
        public override List<String> ExecuteAsStringList(string commandText, params Parameter[] parameters)
        {
            List<String> result = new List<String>();

            DataTable dt = new DataTable();
            // Also runs inside a transaction, where ConnectionOpen finds the connection already
            // open and does nothing.
            ConnectionOpen();
            try
            {
                SqlCommand cmd = new SqlCommand(commandText, _conn);
                // This is null outside a transaction, so one line serves both cases.
                cmd.Transaction = _sqlTran;
                AddParameter(cmd, parameters);
                SqlDataReader reader = cmd.ExecuteReader();
                dt.Load(reader);
                reader.Close();
            }
            finally
            {
                if (_sqlTran == null)
                    ConnectionClose();
            }
            foreach (DataRow dr in dt.Rows)
            {
                // Example: rows ("a"), (NULL), (3) yield ["a", "3"].
                if (dr[0] == DBNull.Value)
                    continue;
                result.Add(dr[0].ToString());
            }
            return result;
        }

        public override int ExecuteNonQuery(String commandText, params Parameter[] parameters)
        {
            if (_sqlTran == null)
            {
                int result = 0;
                ConnectionOpen();
                try
                {
                    SqlCommand cmd = new SqlCommand(commandText, _conn);
                    AddParameter(cmd, parameters);
                    // Returns the affected row count for INSERT, UPDATE and DELETE, and -1 for
                    // other statements such as SELECT.
                    result = cmd.ExecuteNonQuery();
                }
                finally
                {
                    ConnectionClose();
                }
                return result;
            }
            else
            {
                int result = 0;
                SqlCommand cmd = new SqlCommand(commandText, _conn);
                cmd.Transaction = _sqlTran;
                AddParameter(cmd, parameters);
                result = cmd.ExecuteNonQuery();
                return result;
            }
        }

        public override Object ExecuteScalar(string commandText, params Parameter[] parameters)
        {
            if (_sqlTran == null)
            {
                Object result = null;
                ConnectionOpen();
                try
                {
                    SqlCommand cmd = new SqlCommand(commandText, _conn);
                    AddParameter(cmd, parameters);
                    // Returns the first column of the first row; this is null when there are no
                    // rows and DBNull.Value when that cell is NULL.
                    result = cmd.ExecuteScalar();
                }
                finally
                {
                    ConnectionClose();
                }
                return result;
            }
            else
            {
                Object result = null;
                SqlCommand cmd = new SqlCommand(commandText, _conn);
                AddParameter(cmd, parameters);
                cmd.Transaction = _sqlTran;
                result = cmd.ExecuteScalar();
                return result;
            }
        }

        /// <summary>
        /// Any open failure, including a bad connection string, yields false instead of an
        /// exception. A transaction's connection is left open.
        /// </summary>
        public override Boolean TestConnectionState()
        {
            try
            {
                ConnectionOpen();
                if (_sqlTran == null)
                    ConnectionClose();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override string GetKeyFieldName(string tableName)
        {
            // Lists the columns of the primary-key index of user table @tableName, ordered by
            // column id; because ExecuteScalar reads only the first row, a composite key yields
            // only its first column.
            String sqlData = @"    SELECT  c.name
      FROM    sysindexes i
             JOIN sysindexkeys k ON i.id = k.id
                                    AND i.indid = k.indid
             JOIN sysobjects o ON i.id = o.id
             JOIN syscolumns c ON i.id = c.id
                                  AND k.colid = c.colid
     WHERE   o.xtype = 'U'
             AND EXISTS ( SELECT 1
                          FROM   sysobjects
                          WHERE  xtype = 'PK'
                                 AND name = i.name )
             AND o.name = @tableName
     ORDER BY o.name ,
             k.colid";
            object obj = this.ExecuteScalar(sqlData, new Parameter("tableName", tableName));
            // No row means the table has no primary key or does not exist, and either case throws.
            if (obj == null)
                throw new Exception("未在表 " + tableName + " 中找到主键，请确认该表是否有主键？");
            return obj.ToString();
        }

        #region ITransaction 成员

        public void TransactionBegin()
        {
            // Only one transaction is allowed per instance; a second begin throws instead of
            // replacing the pending one.
            if (_sqlTran != null)
                throw new Exception("事务正在进行中，无法重复执行。");
            this.ConnectionOpen();
            // BeginTransaction needs an open connection, which is why ConnectionOpen runs first;
            // the connection then stays open until commit or rollback.
            _sqlTran = _conn.BeginTransaction();
        }

        public void TransactionRollBack()
        {
            if (_sqlTran == null)
                throw new Exception("未绑定事务，无法执行该方法");
            try
            {
                // Exceptions from Rollback are discarded, and finally still clears _sqlTran and
                // closes the connection, so the instance can begin a new transaction.
                _sqlTran.Rollback();
            }
            catch (Exception) { }
            finally
            {
                _sqlTran = null;
                ConnectionClose();
            }
        }

        public void TransactionCommit()
        {
            if (_sqlTran == null)
                throw new Exception("未绑定事务，无法执行该方法");
            _sqlTran.Commit();
            // Clearing the field returns later execute calls to their open-and-close path.
            _sqlTran = null;
            ConnectionClose();
        }
        #endregion
    }
}
