/*
 * Runs the Dept round trip through OracleHelper on its own file.
 */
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

            TestDb.DeptRoundTrip(db);
            // The SQLite file that NewSQLite configured still has no tables, so OracleHelper used
            // only its own database.
            Assert.Equal(0L, DBHelper.GetDBHelper().ExecuteScalar("SELECT COUNT(*) FROM sqlite_master"));
        }
    }
}
