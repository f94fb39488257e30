/*
 * Creates database helpers, either choosing the SQL Server or SQLite implementation from
 * Config.databaseType or building a specific one directly, optionally with an explicit SQL Server
 * connection string.
 */
using System;
using IxveVex.SQLite;
using IxveVex.Interface;
using IxveVex.MSSQL;

namespace IxveVex
{
    public static class DBHelper
    {
        /// <summary>
        /// Every call returns a new helper; an MSSqlDBHelper keeps its connection and transaction
        /// in the instance, so a transaction begun on one helper does not cover commands run
        /// through another.
        /// </summary>
        public static IDBHelper GetDBHelper()
        {
            switch (Config.databaseType)
            {
                case DatabaseType.SQLite:
                    return new SQLiteDBHelper();
                case DatabaseType.SqlServer:
                    return new MSSqlDBHelper();
                default:
                    // Reached for any DatabaseType value other than the two handled cases.
                    throw new Exception("未找到相关DBHelper实现");
            }
        }

        public static SQLiteDBHelper GetSQLiteDBHelper()
        {
            return new SQLiteDBHelper();
        }

        /// <summary>
        /// 获取一个数据库连接助手，用于操作SqlServer数据库，使用Config.connectionStringForMSSQL配置的连接字符串
        /// </summary>
        /// <returns>数据库连接助手</returns>
        public static MSSqlDBHelper GetMSSqlDBHelper()
        {
            return new MSSqlDBHelper();
        }

        /// <summary>
        /// 获取一个数据库连接助手，用于操作SqlServer数据库
        /// </summary>
        /// <param name="connectionString">SqlServer数据库连接字符串</param>
        /// <returns>数据库连接助手</returns>
        public static MSSqlDBHelper GetMSSqlDBHelper(string connectionString)
        {
            return new MSSqlDBHelper(connectionString);
        }
    }
}
