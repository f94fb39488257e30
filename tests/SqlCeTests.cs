/*
 * Runs SqlCeHelper checks against a database file named by TestDb.NewFile, with a Dept table keyed
 * on Id. xUnit builds a new instance per test, so each test gets its own file.
 */
using System;
using SqlCe;
using Xunit;

namespace Tests
{
    public class SqlCeTests
    {
        private readonly string _connectionString = "Data Source=" + TestDb.NewFile(".sdf");
        private readonly SqlCeHelper _db;

        public SqlCeTests()
        {
            // Field initializers run before this body, so the connection string is already set
            // here.
            _db = new SqlCeHelper(_connectionString);
            _db.ExecuteNonQuery("CREATE TABLE Dept (Id INTEGER PRIMARY KEY, Title NVARCHAR(50))");
        }

        [Fact]
        public void RoundTripAndKeyFieldName()
        {
            Assert.Equal("Id", _db.GetKeyFieldName("Dept"));
            _db.ExecuteNonQuery("CREATE TABLE NoKey (Name NVARCHAR(10))");
            // A table with no primary key makes GetKeyFieldName throw an exception whose message
            // names the table.
            Assert.Contains("NoKey", Assert.Throws<Exception>(() => _db.GetKeyFieldName("NoKey")).Message);
            TestDb.DeptRoundTrip(_db);
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            // The second helper opens the same database file through its own instance.
            TestDb.CommitAndRollBack(_db, new SqlCeHelper(_connectionString));
        }

        [Fact]
        public void TransactionMisuseRefused()
        {
            TestDb.TransactionMisuseRefused(_db);
        }
    }
}
