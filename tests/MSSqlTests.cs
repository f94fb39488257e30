using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IxveVex;
using IxveVex.Interface;
using IxveVex.MSSQL;
using SqlServerStandIn;
using Xunit;

namespace Tests
{
    /// <summary>MSSqlDBHelper through the real SqlClient, against the SQL Server stand-in in stubs/.</summary>
    public class MSSqlTests : IDisposable
    {
        private readonly TdsServer _server = new TdsServer(TestDb.NewFile(".mdf"), 0);
        private readonly string _connectionString;

        public MSSqlTests()
        {
            _server.Start();
            _connectionString = "Data Source=127.0.0.1," + _server.Port + ";Initial Catalog=Tests;User ID=test;Password=test";
            DBHelper.GetMSSqlDBHelper(_connectionString).ExecuteNonQuery("CREATE TABLE Dept (Id INTEGER PRIMARY KEY, Title NVARCHAR(50))");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void RoundTripThroughGetDBHelper()
        {
            Config.databaseType = DatabaseType.SqlServer;
            Config.connectionStringForMSSQL = _connectionString;
            IDBHelper db = DBHelper.GetDBHelper();
            Config.databaseType = DatabaseType.SQLite;

            Assert.Equal("Id", db.GetKeyFieldName<Dept>());
            db.ExecuteNonQuery("CREATE TABLE NoKey (Name NVARCHAR(10))");
            Assert.Contains("NoKey", Assert.Throws<Exception>(() => db.GetKeyFieldName("NoKey")).Message);

            Assert.True(db.Insert(new Dept { Id = 1, Title = "Sales" }));
            Dept dept = db.GetBySQL<Dept>("Title = @Title", new Parameter("Title", "Sales")).Single();
            dept.Title = "Support";
            Assert.True(db.Update(dept));
            Assert.Equal("Support", db.GetBySQL<Dept>("Id = @Id", 1).Single().Title);
            Assert.True(db.Delete<Dept>(1));
            Assert.Empty(db.GetBySQL<Dept>());
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            MSSqlDBHelper db = DBHelper.GetMSSqlDBHelper(_connectionString);
            db.TransactionBegin();
            db.Insert(new Dept { Id = 1, Title = "Kept" });
            Assert.Equal("Kept", db.GetBySQL<Dept>("Id = @Id", 1).Single().Title);
            db.TransactionCommit();

            db.TransactionBegin();
            db.Insert(new Dept { Id = 2, Title = "Dropped" });
            db.Update(new Dept { Id = 1, Title = "Changed" });
            db.TransactionRollBack();

            Assert.Equal("Kept", DBHelper.GetMSSqlDBHelper(_connectionString).GetBySQL<Dept>().Single().Title);
        }

        [Fact]
        public void TransactionMisuseAndConnectionState()
        {
            MSSqlDBHelper db = DBHelper.GetMSSqlDBHelper(_connectionString);
            Assert.Equal("未绑定事务，无法执行该方法", Assert.Throws<Exception>(() => db.TransactionCommit()).Message);
            db.TransactionBegin();
            Assert.Equal("事务正在进行中，无法重复执行。", Assert.Throws<Exception>(() => db.TransactionBegin()).Message);
            db.TransactionRollBack();
            Assert.True(db.TestConnectionState());

            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            Assert.False(DBHelper.GetMSSqlDBHelper("Data Source=127.0.0.1," + port + ";User ID=test;Password=test;Connect Timeout=3").TestConnectionState());
        }
    }
}
