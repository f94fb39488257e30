/*
 * Runs SQL text against a SQL Server Compact database through one connection that every call
 * shares. It returns results as a DataTable, a list of strings, a row count or a single value.
 * Outside a transaction each call opens the connection, runs its command and closes it again.
 * TransactionBegin opens the connection and stores a transaction. While that transaction is set,
 * every command enlists in it and the connection stays open until TransactionCommit or
 * TransactionRollBack clears it.
 */
using IxveVex;
using IxveVex.Interface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace SqlCe
{
    public class SqlCeHelper : IDBHelper, ITransaction
    {
        /// <summary>
        /// The one connection reused by every method; only its open state changes between calls,
        /// through ConnectionOpen and ConnectionClose.
        /// </summary>
        private SqlCeConnection _conn = new SqlCeConnection();

        public SqlCeHelper(string connectionStr)
        {
           _conn.ConnectionString = connectionStr;
        }
        /// <summary>
        /// 打开连接
        /// </summary>
        private void ConnectionOpen()
        {
            // Checking the state first means a call inside an active transaction leaves the
            // already open connection as it is.
            if (_conn.State != ConnectionState.Open) _conn.Open();
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        private void ConnectionClose()
        {
  
            if (_conn.State == ConnectionState.Open) _conn.Close();
        }
        /// <summary>
        /// Non-null only between TransactionBegin and TransactionCommit or TransactionRollBack;
        /// each Execute method picks its branch on this field.
        /// </summary>
        private  SqlCeTransaction _sqlTran = null;
        /// <summary>
        /// 添加sqlcommand的查询参数
        /// </summary>
        /// <param name="cmd">命令对象</param>
        /// <param name="parameters">查询参数</param>
        private void AddParameter(SqlCeCommand cmd,params Parameter[] parameters)
        {
            // Clearing first means a reused command never keeps parameters from an earlier call;
            // with no parameters the command ends up with none.
            cmd.Parameters.Clear();
            foreach(Parameter p in parameters)
            {
                SqlCeParameter sqlParameter = new SqlCeParameter();
                // The prefix is added only when it is missing, so "id" becomes "@id" while "@id"
                // stays as it is.
                sqlParameter.ParameterName = p.name.StartsWith("@")? p.name : "@"+p.name;
                sqlParameter.DbType = p.type;
                sqlParameter.Size = p.size;
                sqlParameter.Direction = p.Direction;
                // Output and return-value parameters get no value; a null input is sent as
                // DBNull.Value so the provider receives SQL NULL.
                if ((p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput))
                    sqlParameter.Value = p.value == null ? DBNull.Value : p.value;
                cmd.Parameters.Add(sqlParameter);
            }
        }
        /// <summary>
        /// sql语句执行的结果以 DataTable 返回
        /// </summary>
        /// <param name="sqlCommand">sql语句</param>
        /// <returns></returns>
        public override DataTable ExecuteAsDataTable(string sqlCommand, params Parameter[] parameters)
        {
            DataTable dt = new DataTable();
            if (_sqlTran==null)
            {
                ConnectionOpen();
                try
                {
                    SqlCeCommand  cmd = new SqlCeCommand(sqlCommand, _conn);
                    AddParameter(cmd, parameters);
                    SqlCeDataAdapter da = new SqlCeDataAdapter(cmd);
                    // AddWithKey makes Fill copy primary key information into the table, so
                    // dt.PrimaryKey is filled when the table has a key.
                    da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    da.Fill(dt);
                }
                finally
                {
                    // Runs even if Fill throws, so a failed query does not leave the connection
                    // open between calls made outside a transaction.
                    ConnectionClose();
                }
                return dt;
            }
            else
            {
                // Inside a transaction the connection is already open from TransactionBegin and is
                // not closed here; rows are read with DataTable.Load instead of an adapter.
                var cmd = new SqlCeCommand(sqlCommand, _conn);
                cmd.Transaction = _sqlTran;
                AddParameter(cmd, parameters);
                SqlCeDataReader reader = cmd.ExecuteReader();
                dt.Load(reader);
                reader.Close();
                return dt;
            }


        }
        /// <summary>
        /// sql语句结果集的第一列，以字符串列表返回
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override List<string> ExecuteAsStringList(string commandText, params Parameter[] parameters)
        {
            List<string> list = new List<string>();
            DataTable dt = new DataTable();
            // During a transaction the command enlists in _sqlTran and the connection stays open.
            // NULL cells are skipped and other values are turned into strings.
            ConnectionOpen();
            try
            {
                var cmd = new SqlCeCommand(commandText, _conn);
                cmd.Transaction = _sqlTran;
                AddParameter(cmd, parameters);
                SqlCeDataReader reader = cmd.ExecuteReader();
                dt.Load(reader);
                reader.Close();
            }
            finally
            {
                // Only the case without a transaction closes the connection, which keeps a
                // transaction's connection open for later commands.
                if (_sqlTran == null) ConnectionClose();
            }
            // Only the first column is read; for first-column values 1, NULL, 3 the list is "1",
            // "3".
            foreach (DataRow dr in dt.Rows)
                if (dr[0] != DBNull.Value) list.Add(dr[0].ToString());
            return list;
        }
        /// <summary>
        /// 执行Execute类命令
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public override int ExecuteNonQuery(string commandText , params Parameter[] parameters)
        {
            int result ;
            if (_sqlTran == null)
            {
                result = 0;
                ConnectionOpen();
                try
                {
                    var cmd = new SqlCeCommand(commandText, _conn);
                    AddParameter(cmd, parameters);
                    // Returns the number of rows affected by the statement, as the provider
                    // reports it.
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
                result = 0;
                var cmd = new SqlCeCommand(commandText, _conn);
                cmd.Transaction = _sqlTran;
                AddParameter(cmd, parameters);
                // The connection is left open here because the transaction still needs it after
                // this command.
                result = cmd.ExecuteNonQuery();
                return result;
            }
        }
        /// <summary>
        /// 执行查询命令，以一个对象返回结果
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public override object ExecuteScalar(string commandText, params Parameter[] parameters)
        {
            object result ;
            if (_sqlTran == null)
            {
                result = null;
                ConnectionOpen();
                try
                {
                    var cmd = new SqlCeCommand(commandText, _conn);
                    AddParameter(cmd, parameters);
                    // Yields the first column of the first row, or null when the query returns no
                    // rows.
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
                result = null;
                var cmd = new SqlCeCommand(commandText, _conn);
                AddParameter(cmd, parameters);
                // The transaction is attached after the parameters here; both only need to be set
                // before the command runs.
                cmd.Transaction = _sqlTran;
                result = cmd.ExecuteScalar();
                return result;
            }
        }
        /// <summary>
        /// 测试当前的连接状态
        /// </summary>
        /// <returns></returns>
        public override bool TestConnectionState()
        {
            
            // Any failure to open is reported as false and is not rethrown. A transaction's
            // connection is left open.
            try
            {
                ConnectionOpen();
                if (_sqlTran == null) ConnectionClose();
                return true;
            }
            catch
            {
                return false;
            }
            
        }

        
        /// <summary>
        /// 获取Sqlce数据库指定表的主键
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetKeyFieldName(string tableName)
        {
            
            // WHERE 1=2 matches no rows, so only the column schema comes back. Doubling ']' keeps
            // a name such as a]b inside one bracketed identifier as [a]]b], and a null name gives
            // empty brackets.
            string sql = "SELECT * FROM [" + (tableName ?? "").Replace("]", "]]") + "] WHERE 1=2";
            DataTable dt = base.ExecuteAsDataTable(sql) ;

            DataColumn[] dcs = dt.PrimaryKey;
            // Only the first key column is returned, so a table with a composite key reports just
            // its first column.
            if (dcs.Length == 0) throw new Exception("未在表 "+ tableName +" 中找到主键，请确认该表是否有主键？");
            return dcs[0].ColumnName;
        }
        #region 基于有事务的数据库操作
        public  void TransactionBegin() 
        {
            // Only one transaction may be open at a time; a second begin throws before the
            // connection is touched.
            if (_sqlTran != null)  throw new Exception("事务正在进行中，无法重复执行。");
            ConnectionOpen();
            // The connection opened here stays open until commit or rollback, because the Execute
            // methods skip closing while _sqlTran is set.
            _sqlTran = _conn.BeginTransaction(); 
        }
        /// <summary>
        /// 事物回滚
        /// </summary>
        public  void TransactionRollBack() 
        {
            if (_sqlTran == null) throw new Exception("未绑定事务，无法执行该方法");
            try
            {
                // Errors from Rollback are swallowed so that the finally block still resets the
                // state.
                _sqlTran.Rollback();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clearing the field and closing the connection lets TransactionBegin be called
                // again afterwards.
                _sqlTran = null;
                ConnectionClose();
            }            
        }
        public  void TransactionCommit()
        {
            if (_sqlTran == null) throw new Exception("未绑定事务，无法执行该方法");
            _sqlTran.Commit();
            // Reached only after Commit succeeds; later calls then run outside any transaction and
            // open and close the connection themselves.
            _sqlTran = null;
            ConnectionClose();
        }
        #endregion
    }
}
