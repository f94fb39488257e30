using System.Linq;
using IxveVex;
using IxveVex.Oracle;
using Xunit;

namespace Tests
{
    public class OracleTests
    {
        [Fact]
        public void RoundTripThroughOracleHelper()
        {
            TestDb.NewSQLite();
            Config.connectionStringForOracle = "Data Source=" + TestDb.NewFile(".ora");
            OracleHelper db = new OracleHelper();
            db.ExecuteNonQuery("CREATE TABLE Dept (Id INTEGER PRIMARY KEY, Title NVARCHAR(50))");
            Assert.Equal("Id", db.GetKeyFieldName<Dept>());

            Assert.True(db.Insert(new Dept { Id = 3, Title = "Sales" }));
            Dept dept = db.GetBySQL<Dept>("Title = @Title", new Parameter("Title", "Sales")).Single();
            dept.Title = "Support";
            Assert.True(db.Update(dept));
            Assert.Equal("Support", db.GetBySQL<Dept>("Id = @Id", 3).Single().Title);
            Assert.True(db.Delete<Dept>(3));
            Assert.Empty(db.GetBySQL<Dept>());
            Assert.Equal(0L, DBHelper.GetDBHelper().ExecuteScalar("SELECT COUNT(*) FROM sqlite_master"));
        }
    }
}
