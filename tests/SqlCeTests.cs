using System;
using System.Linq;
using IxveVex;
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
            _db = new SqlCeHelper(_connectionString);
            _db.ExecuteNonQuery("CREATE TABLE Dept (Id INTEGER PRIMARY KEY, Title NVARCHAR(50))");
        }

        [Fact]
        public void RoundTripAndKeyFieldName()
        {
            Assert.Equal("Id", _db.GetKeyFieldName("Dept"));
            _db.ExecuteNonQuery("CREATE TABLE NoKey (Name NVARCHAR(10))");
            Assert.Throws<Exception>(() => _db.GetKeyFieldName("NoKey"));

            Assert.True(_db.Insert(new Dept { Id = 1, Title = "Sales" }));
            Dept dept = _db.GetBySQL<Dept>("Title = @Title", new Parameter("Title", "Sales")).Single();
            dept.Title = "Support";
            Assert.True(_db.Update(dept));
            Assert.Equal("Support", _db.GetBySQL<Dept>("Id = @Id", 1).Single().Title);
            Assert.True(_db.Delete<Dept>(1));
            Assert.Empty(_db.GetBySQL<Dept>());
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            _db.TransactionBegin();
            _db.Insert(new Dept { Id = 1, Title = "Kept" });
            Assert.Equal("Kept", _db.GetBySQL<Dept>("Id = @Id", 1).Single().Title);
            _db.TransactionCommit();

            _db.TransactionBegin();
            _db.Insert(new Dept { Id = 2, Title = "Dropped" });
            _db.Update(new Dept { Id = 1, Title = "Changed" });
            _db.TransactionRollBack();

            Dept kept = new SqlCeHelper(_connectionString).GetBySQL<Dept>().Single();
            Assert.Equal("Kept", kept.Title);
        }

        [Fact]
        public void TransactionMisuseRefused()
        {
            Assert.Equal("未绑定事务，无法执行该方法", Assert.Throws<Exception>(() => _db.TransactionCommit()).Message);
            Assert.Equal("未绑定事务，无法执行该方法", Assert.Throws<Exception>(() => _db.TransactionRollBack()).Message);
            _db.TransactionBegin();
            Assert.Equal("事务正在进行中，无法重复执行。", Assert.Throws<Exception>(() => _db.TransactionBegin()).Message);
            _db.TransactionRollBack();
        }
    }
}
