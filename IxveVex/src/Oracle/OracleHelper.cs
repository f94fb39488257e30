/*
 * Runs the base helper's statements against Oracle through System.Data.OracleClient on one
 * connection per instance, opened before and closed after each call. Every execute method builds a
 * command, passes its Parameter values through AddParameter, which also turns @names in the text
 * into Oracle :names, and runs it. GetKeyFieldName reads the primary key from the data dictionary
 * for the base class's joins, updates and deletes.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using IxveVex.Interface;
using System.Data.OracleClient;
using System.Text.RegularExpressions;

namespace IxveVex.Oracle
{
    public class OracleHelper: IxveVex.Interface.IDBHelper
    {

        #region 初始化
        /// <summary>
        /// Shared by every call on this instance.
        /// </summary>
        OracleConnection _conn = new OracleConnection();
        public OracleHelper()
        {
            _conn.ConnectionString = Config.connectionStringForOracle;
        }
        #endregion

        #region 打开关闭连接
        private void Open()
        {
            // Only a Closed connection is opened; one already open is reused.
            if (_conn.State == ConnectionState.Closed)
                _conn.Open();
        }

        private void Close()
        {
            if (_conn.State == ConnectionState.Open)
                _conn.Close();
        }
        #endregion

        #region 将参数添加至Command
        private void AddParameter(OracleCommand cmd, params Parameter[] parameters)
        {
            // Earlier parameters are dropped so each call binds only its own; null inputs are sent
            // as DBNull, and Output parameters get no value.
            cmd.Parameters.Clear();
            foreach (Parameter paraStruct in parameters)
            {
                OracleParameter parameter = new OracleParameter();
                // Oracle binds by colon names: "id", "@id" and ":id" all give the parameter "id",
                // and its "@id" in the text becomes ":id".
                parameter.ParameterName = paraStruct.name.TrimStart('@', ':');
                // The \b stops "@Id" from also rewriting "@IdCard"; "WHERE [Id] = @Id" becomes
                // "WHERE [Id] = :Id".
                cmd.CommandText = Regex.Replace(cmd.CommandText, "@" + parameter.ParameterName + @"\b", ":" + parameter.ParameterName);
                parameter.DbType = paraStruct.type;
                parameter.Size = paraStruct.size;
                parameter.Direction = paraStruct.Direction;
                if (paraStruct.Direction == ParameterDirection.Input || paraStruct.Direction == ParameterDirection.InputOutput)
                {
                    parameter.Value = paraStruct.value == null ? DBNull.Value : paraStruct.value;
                }
                cmd.Parameters.Add(parameter);
            }
        }
        #endregion

        #region 执行实际操作
        public override DataTable ExecuteAsDataTable(string sqlCommand, params Parameter[] parameters)
        {
            DataTable dataTable = new DataTable();
            Open();
            try
            {
                OracleCommand cmd = new OracleCommand(sqlCommand, _conn);
                this.AddParameter(cmd, parameters);
                OracleDataAdapter adapter = new OracleDataAdapter(cmd);
                adapter.Fill(dataTable);
            }
            catch (Exception e)
            {
                // Only the message carries over; the original exception type and stack trace are
                // not kept.
                throw new Exception(e.Message);
            }
            finally
            {
                this.Close();
            }
            return dataTable;
        }

        /// <summary>
        /// Takes the first column as text, skipping DBNull rows, so the list can be shorter than
        /// the row count.
        /// </summary>
        public override List<string> ExecuteAsStringList(string commandText, params Parameter[] parameters)
        {
            DataTable dataTable = ExecuteAsDataTable(commandText, parameters);
            List<string> list = new List<string>();
            foreach (DataRow row in dataTable.Rows)
            {
                if (row[0] == DBNull.Value)
                {
                    continue;
                }
                list.Add(row[0].ToString());
            }
            return list;
        }


        public override int ExecuteNonQuery(string commandText, params Parameter[] parameters)
        {
            this.Open();
            try
            {
                OracleCommand cmd = new OracleCommand(commandText, _conn);
                this.AddParameter(cmd, parameters);
                int result = cmd.ExecuteNonQuery();
                return result;
            }
            finally
            {
                // The connection is closed whether the command succeeds or throws.
                this.Close();
            }
        }

        public override object ExecuteScalar(string commandText, params Parameter[] parameters)
        {
            this.Open();
            try
            {
                OracleCommand cmd = new OracleCommand(commandText, _conn);
                this.AddParameter(cmd, parameters);
                object result = cmd.ExecuteScalar();
                return result;
            }
            finally
            {
                this.Close();
            }
        }
        #endregion

        #region 测试连接状态
        /// <summary>
        /// Any failure to open gives false; a connection already open is closed by this test.
        /// </summary>
        public override bool TestConnectionState()
        {
            try
            {
                Open();
                Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// The placeholder already uses Oracle syntax and the name "tableName" passes AddParameter
        /// unchanged. The dictionary is searched for exactly the name given, in the current user's
        /// schema; position 1 gives the first column of a composite key, and no match throws.
        /// </summary>
        public override string GetKeyFieldName(string tableName)
        {
 
            DataTable table = this.ExecuteAsDataTable("SELECT cols.column_name AS name, cols.position AS pk FROM user_constraints cons JOIN user_cons_columns cols ON cons.constraint_name = cols.constraint_name WHERE cons.constraint_type = 'P' AND cols.table_name = :tableName", new Parameter("tableName", tableName));
            // 取得数据库Schema定义
            foreach (DataRow row in table.Rows)
            {
                if (row["pk"].ToString() == "1")
                    return (string)row["name"];
            }
            throw new Exception(string.Format("表{0}未找到主键", tableName));
        }
    }
}
