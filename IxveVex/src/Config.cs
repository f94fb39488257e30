/*
 * Holds the static settings the helpers read: which database kind is selected, one connection
 * string per backend, a directory path for XML data files, and whether SQLite Int64 values may
 * fill Int32 properties. The helper constructors read their connection strings, so a later change
 * reaches only helpers created afterwards.
 */
using System;

namespace IxveVex
{
    internal static class Config
    {
        /// <summary>
        /// SQL数据库类型
        /// </summary>
        public static DatabaseType databaseType = DatabaseType.SQLite;
        /// <summary>
        /// 使用MS SQL数据库时的连接字符串
        /// </summary>
        public static string connectionStringForMSSQL = "Data Source=dbhost.example;Initial Catalog=DB_MX;User ID=TestUser;Password=<password>";
        /// <summary>
        /// 使用SQLite数据库时的连接字符串
        /// </summary>
        public static string connectionStringForSQLite = "Data Source=HIS.db3;Version=3;";
        
        /// <summary>
        /// 是否将Int64类型转换为Int32类型，主要在SQLite的自增字段中使用
        /// </summary>
        public static bool Int64ToInt32 = true;


        /// <summary>
        /// 使用xml数据文件时的路径位置
        /// </summary>
        public static string connectionStringForXmlDatabase = "c:\\";

        public static string connectionStringForOracle = "connectionStringForOracle";
    }
}
