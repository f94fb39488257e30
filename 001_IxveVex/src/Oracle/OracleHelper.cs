using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using IxveVex.Interface;
using System.Data.OracleClient;

namespace IxveVex.Oracle
{
    public class OracleHelper: IxveVex.Interface.IDBHelper
    {

        #region 初始化
        /// <summary>
        /// One connection per helper instance, opened and closed around each call; a helper
        /// instance should not be shared across threads at once.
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
            cmd.Parameters.Clear();
            foreach (Parameter paraStruct in parameters)
            {
                OracleParameter parameter = new OracleParameter();
                // A name without "@" gets one added, so "id" and "@id" give the same parameter.
                parameter.ParameterName = paraStruct.name.StartsWith("@") ? paraStruct.name : "@" + paraStruct.name;
                parameter.DbType = paraStruct.type;
                parameter.Size = paraStruct.size;
                parameter.Direction = paraStruct.Direction;
                if (paraStruct.Direction == ParameterDirection.Input || paraStruct.Direction == ParameterDirection.InputOutput)
                {
                    // Null input values go to the provider as DBNull, since a null Value means the
                    // parameter was not set.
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
                // Only the message is rethrown; the original exception type and stack are lost.
                throw new Exception(e.Message);
            }
            finally
            {
                this.Close();
            }
            return dataTable;
        }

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
                list.Add((string)row[0]);
            }
            return list;
        }


        public override int ExecuteNonQuery(string commandText, params Parameter[] parameters)
        {
            this.Open();
            OracleCommand cmd = new OracleCommand(commandText, _conn);
            cmd.CommandText = commandText;
            this.AddParameter(cmd, parameters);
            int result = cmd.ExecuteNonQuery();
            // The connection is only closed when the command succeeds; after an exception it stays
            // open, and Open leaves an open connection as it is.
            this.Close();
            return result;
        }

        public override object ExecuteScalar(string commandText, params Parameter[] parameters)
        {
            this.Open();
            OracleCommand cmd = new OracleCommand(commandText, _conn);
            cmd.CommandText = commandText;
            this.AddParameter(cmd, parameters);
            object result = cmd.ExecuteScalar();
            this.Close();
            return result;
        }
        #endregion

        #region 测试连接状态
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

        public override string GetKeyFieldName(string tableName)
        {
 
            // The key column is taken from the first row whose pk value is "1", so for a composite
            // key only the first key column is returned.
            DataTable table = this.ExecuteAsDataTable(string.Format("PRAGMA TABLE_INFO({0})", tableName));
            // 取得数据库Schema定义
            // id  cid name type notnull dflt_value pk
            foreach (DataRow row in table.Rows)
            {
                if (row["pk"].ToString() == "1")
                    return (string)row["name"];
            }
            throw new Exception(string.Format("表{0}未找到主键", tableName));
        }
    }
}
