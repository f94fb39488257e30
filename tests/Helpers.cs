// Test helpers: mapped classes, a fresh SQLite file for each test, and the steps that every helper's tests share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxveVex;
using IxveVex.Interface;
using Xunit;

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

    public enum Priority { Low, High }

    public class Ticket
    {
        public long Id { get; set; }
        public Priority Priority { get; set; }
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

        /// <summary>Insert, the first column as strings, GetBySQL with a parameter, Update and Delete of a Dept, on a Dept table with an INTEGER key.</summary>
        public static void DeptRoundTrip(IDBHelper db)
        {
            Assert.True(db.Insert(new Dept { Id = 1, Title = "Sales" }));
            Assert.True(db.Insert(new Dept { Id = 2 }));
            Assert.Equal(new List<string> { "Sales" }, db.ExecuteAsStringList("SELECT Title FROM Dept ORDER BY Id"));
            Assert.Equal(new List<string> { "1", "2" }, db.ExecuteAsStringList("SELECT Id FROM Dept ORDER BY Id"));
            Assert.True(db.Delete<Dept>(2));
            Dept dept = db.GetBySQL<Dept>("Title = @Title", new Parameter("Title", "Sales")).Single();
            dept.Title = "Support";
            Assert.True(db.Update(dept));
            Assert.Equal("Support", db.GetBySQL<Dept>("Id = @Id", 1).Single().Title);
            Assert.True(db.Delete<Dept>(1));
            Assert.Empty(db.GetBySQL<Dept>());
        }

        /// <summary>A committed insert stays, through a string list and a connection test inside the transaction, and a rolled back insert and update do not; other is a second helper on the same database.</summary>
        public static void CommitAndRollBack<THelper>(THelper db, THelper other) where THelper : IDBHelper, ITransaction
        {
            db.TransactionBegin();
            db.Insert(new Dept { Id = 1, Title = "Kept" });
            Assert.Equal("Kept", db.GetBySQL<Dept>("Id = @Id", 1).Single().Title);
            Assert.Equal(new List<string> { "Kept" }, db.ExecuteAsStringList("SELECT Title FROM Dept"));
            Assert.True(db.TestConnectionState());
            db.TransactionCommit();

            db.TransactionBegin();
            db.Insert(new Dept { Id = 2, Title = "Dropped" });
            db.Update(new Dept { Id = 1, Title = "Changed" });
            db.TransactionRollBack();

            Assert.Equal("Kept", other.GetBySQL<Dept>().Single().Title);
        }

        /// <summary>Commit and rollback without a transaction, and a second begin, are refused with their messages.</summary>
        public static void TransactionMisuseRefused(ITransaction db)
        {
            Assert.Equal("未绑定事务，无法执行该方法", Assert.Throws<Exception>(() => db.TransactionCommit()).Message);
            Assert.Equal("未绑定事务，无法执行该方法", Assert.Throws<Exception>(() => db.TransactionRollBack()).Message);
            db.TransactionBegin();
            Assert.Equal("事务正在进行中，无法重复执行。", Assert.Throws<Exception>(() => db.TransactionBegin()).Message);
            db.TransactionRollBack();
        }
    }
}
