using System;
using System.Data.SqlClient;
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
            // Config is put back to SQLite at once, and the helper already made keeps working on
            // SQL Server.
            Config.databaseType = DatabaseType.SQLite;

            Assert.Equal("Id", db.GetKeyFieldName<Dept>());
            db.ExecuteNonQuery("CREATE TABLE NoKey (Name NVARCHAR(10))");
            Assert.Contains("NoKey", Assert.Throws<Exception>(() => db.GetKeyFieldName("NoKey")).Message);
            // A server error reaches the caller as a SqlException, not wrapped.
            Assert.Throws<SqlException>(() => db.ExecuteNonQuery("INSERT INTO Missing VALUES (1)"));

            TestDb.DeptRoundTrip(db);
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            TestDb.CommitAndRollBack(DBHelper.GetMSSqlDBHelper(_connectionString), DBHelper.GetMSSqlDBHelper(_connectionString));
        }

        [Fact]
        public void TransactionMisuseAndConnectionState()
        {
            MSSqlDBHelper db = DBHelper.GetMSSqlDBHelper(_connectionString);
            TestDb.TransactionMisuseRefused(db);
            Assert.True(db.TestConnectionState());

            // Binding to port 0 and stopping at once yields a local port that has nothing
            // listening on it.
            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            // The short Connect Timeout keeps the failed attempt quick, and TestConnectionState
            // reports false instead of throwing.
            Assert.False(DBHelper.GetMSSqlDBHelper("Data Source=127.0.0.1," + port + ";User ID=test;Password=test;Connect Timeout=3").TestConnectionState());
        }
    }
}
