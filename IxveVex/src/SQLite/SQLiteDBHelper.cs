/*
 * Runs the base helper's statements against a SQLite database through System.Data.SQLite, on one
 * connection per instance that is opened before and closed after each call. Parameters are copied
 * into SQLite parameters with an @ prefix, and GetKeyFieldName reads table_info so the base class
 * can join, update and delete by key.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using IxveVex.Interface;
using System.Data.SQLite;

namespace IxveVex.SQLite
{
    /// <summary>
    /// 本类提供了使用SQLite数据的公共类
    /// </summary>
    public class SQLiteDBHelper : IxveVex.Interface.IDBHelper
    {

        #region 初始化
        /// <summary>
        /// Shared by every call on this instance; the connection string is read once, in the
        /// constructor.
        /// </summary>
        SQLiteConnection _conn = new SQLiteConnection();
        public SQLiteDBHelper()
        {
            _conn.ConnectionString = Config.connectionStringForSQLite;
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
        private void AddParameter(SQLiteCommand cmd, params Parameter[] parameters)
        {
            cmd.Parameters.Clear();
            foreach (Parameter paraStruct in parameters)
            {
                SQLiteParameter parameter = new SQLiteParameter();
                // "Id" and "@Id" both become "@Id", matching the base class's placeholders.
                parameter.ParameterName = paraStruct.name.StartsWith("@") ? paraStruct.name : "@" + paraStruct.name;
                parameter.DbType = paraStruct.type;
                parameter.Size = paraStruct.size;
                parameter.Direction = paraStruct.Direction;
                if (paraStruct.Direction == ParameterDirection.Input || paraStruct.Direction == ParameterDirection.InputOutput)
                {
                    // Null is sent as DBNull; Output parameters get no value.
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
                SQLiteCommand cmd = new SQLiteCommand(_conn);
                cmd.CommandText = sqlCommand;
                this.AddParameter(cmd, parameters);
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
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
                SQLiteCommand cmd = new SQLiteCommand(_conn);
                cmd.CommandText = commandText;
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
                SQLiteCommand cmd = new SQLiteCommand(_conn);
                cmd.CommandText = commandText;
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

        public override string GetKeyFieldName(string tableName)
        {
 
            DataTable table = this.ExecuteAsDataTable(string.Format("PRAGMA TABLE_INFO({0})", tableName));
            // 取得数据库Schema定义
            // id  cid name type notnull dflt_value pk
            foreach (DataRow row in table.Rows)
            {
                // table_info gives pk as the column's 1-based place in the primary key and 0
                // otherwise, so "1" picks the first key column; a table without one throws.
                if (row["pk"].ToString() == "1")
                    return (string)row["name"];
            }
            throw new Exception(string.Format("表{0}未找到主键", tableName));
        }
    }
}
