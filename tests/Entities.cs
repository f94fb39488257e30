// Test helpers: mapped classes and a fresh SQLite file for each test.
using System;
using System.IO;
using IxveVex;
using IxveVex.Interface;

namespace Tests
{
    [DBHelperTable(Name = "Person")]
    public class Person
    {
        [DBHelperField(CanInsert = false, CanUpdate = false)]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
    }

    public class Note
    {
        [DBHelperField(CanInsert = false, CanUpdate = false)]
        public int Id { get; set; }
        public string Text { get; set; }
        [DBHelperField(InsertValue = "'new'", UpdateValue = "'edited'")]
        public string State { get; set; }
        [DBHelperField(CanUpdate = false)]
        public string CreatedBy { get; set; }
        [DBHelperField(Filter = true)]
        public string Scratch { get; set; }
    }

    public class Dept
    {
        public long Id { get; set; }
        public string Title { get; set; }
    }

    public class Employee
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public Dept Dept { get; set; }
    }

    public static class TestDb
    {
        public static string NewFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), "backend-test-" + Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>Points Config at a new SQLite file and returns DBHelper.GetDBHelper()'s helper on it.</summary>
        public static IDBHelper NewSQLite()
        {
            Config.databaseType = DatabaseType.SQLite;
            Config.Int64ToInt32 = true;
            Config.connectionStringForSQLite = "Data Source=" + NewFile(".db3") + ";Version=3;";
            return DBHelper.GetDBHelper();
        }

        public const string PersonTable = "CREATE TABLE Person (Id INTEGER PRIMARY KEY, Name TEXT, Age INTEGER)";
    }
}
