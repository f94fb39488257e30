/*
 * Exercises the helper that TestDb.NewSQLite returns, each test on a new file. It covers raw SQL
 * with named and positional parameters, entity mapping from raw SQL and where clauses, and child
 * objects through a join. It also covers enum properties, the field attributes on Note, the key
 * field name and the connection test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxveVex;
using IxveVex.Interface;
using Xunit;

namespace Tests
{
    public class SQLiteTests
    {
        private readonly IDBHelper _db = TestDb.NewSQLite();

        [Fact]
        public void RawSqlWithNamedAndPositionalParameters()
        {
            _db.ExecuteNonQuery("CREATE TABLE T (Id INTEGER PRIMARY KEY, Name TEXT)");
            // A Parameter name works with or without the leading @.
            Assert.Equal(1, _db.ExecuteNonQuery("INSERT INTO T (Id, Name) VALUES (@Id, @Name)", new Parameter("Id", 1, DbType.Int32), new Parameter("@Name", "one")));
            // Bare values bind by position: 2 goes to @a and "two" to @b.
            Assert.Equal(1, _db.ExecuteNonQuery("INSERT INTO T (Id, Name) VALUES (@a, @b)", 2, "two"));

            DataTable table = _db.ExecuteAsDataTable("SELECT Name FROM T WHERE Id > @Id", 1);
            Assert.Equal("two", table.Rows.Cast<DataRow>().Single()["Name"]);
            Assert.Equal(new List<string> { "one", "two" }, _db.ExecuteAsStringList("SELECT Name FROM T ORDER BY Id"));
            // Integer values come back as their text.
            Assert.Equal(new List<string> { "1", "2" }, _db.ExecuteAsStringList("SELECT Id FROM T ORDER BY Id"));
            Assert.Equal("two", _db.ExecuteScalar("SELECT Name FROM T WHERE Id = @Id", new Parameter("Id", 2)));

            // One value for two placeholders is refused before anything runs, so the count below
            // stays 2.
            Exception refused = Assert.Throws<Exception>(() => _db.ExecuteNonQuery("INSERT INTO T (Id, Name) VALUES (@a, @b)", 3));
            Assert.Contains("参数数目", refused.Message);
            Assert.Equal(2L, _db.ExecuteScalar("SELECT COUNT(*) FROM T"));
        }

        [Fact]
        public void EntitiesFromRawSqlAndWhereClauses()
        {
            _db.ExecuteNonQuery(TestDb.PersonTable);
            _db.ExecuteNonQuery("INSERT INTO Person (Name, Age) VALUES ('Alice', 30), ('Bob', 25)");

            // Columns aliased with the t_Main_ prefix map onto Person's properties, and the plain
            // column names in the next assertion map as well.
            List<Person> older = _db.ExecuteAsEntityList<Person>("SELECT Id AS t_Main_Id, Name AS t_Main_Name, Age AS t_Main_Age FROM Person WHERE Age > @Age", 26);
            Assert.Equal("Alice", older.Single().Name);
            Assert.Equal(30, older.Single().Age);
            Assert.Equal("Alice", _db.ExecuteAsEntityList<Person>("SELECT * FROM Person WHERE Age > @Age", 26).Single().Name);

            Assert.Equal("Bob", _db.GetBySQL<Person>("Age < @Age", 26).Single().Name);
            Person bob = _db.GetBySQL<Person>("Name = @Name", new Parameter("Name", "Bob")).Single();
            // Bob has Id 2 because SQLite numbered the rows in insert order, Alice first.
            Assert.Equal(2, bob.Id);
            Assert.Equal(2, _db.GetBySQL<Person>().Count);

            Config.Int64ToInt32 = false;
            // With the conversion off, SQLite's 64-bit integers no longer fit Person's int
            // properties, and loading throws.
            Assert.Throws<Exception>(() => _db.GetBySQL<Person>());
        }

        [Fact]
        public void ChildObjectFilledThroughJoin()
        {
            _db.ExecuteNonQuery("CREATE TABLE Dept (Id INTEGER PRIMARY KEY, Title TEXT)");
            _db.ExecuteNonQuery("CREATE TABLE Employee (Id INTEGER PRIMARY KEY, Name TEXT, Dept INTEGER)");
            _db.ExecuteNonQuery("INSERT INTO Dept VALUES (7, 'Sales')");
            Assert.True(_db.Insert(new Employee { Id = 1, Name = "Carol", Dept = new Dept { Id = 7 } }));

            // Passing true fills Dept through a join. The main table is aliased t_Main, so the
            // filter qualifies Name with that alias.
            Employee withChild = _db.GetBySQL<Employee>("t_Main.Name = @Name", true, new Parameter("Name", "Carol")).Single();
            Assert.Equal(7L, withChild.Dept.Id);
            Assert.Equal("Sales", withChild.Dept.Title);

            // With false, Dept holds only the key read from the Employee row.
            Employee keyOnly = _db.GetBySQL<Employee>(false).Single();
            Assert.Equal(7L, keyOnly.Dept.Id);
            Assert.Null(keyOnly.Dept.Title);
        }

        [Fact]
        public void EnumPropertiesAreStoredAndLoaded()
        {
            _db.ExecuteNonQuery("CREATE TABLE Ticket (Id INTEGER PRIMARY KEY, Priority INTEGER)");
            Ticket ticket = new Ticket { Id = 1, Priority = Priority.High };
            Assert.True(_db.Insert(ticket));
            // Priority round-trips through the INTEGER column both after the insert and after the
            // update below.
            Assert.Equal(Priority.High, _db.GetBySQL<Ticket>(true).Single().Priority);

            ticket.Priority = Priority.Low;
            Assert.True(_db.Update(ticket));
            Assert.Equal(Priority.Low, _db.GetBySQL<Ticket>().Single().Priority);
        }

        [Fact]
        public void InsertUpdateDeleteFollowFieldAttributes()
        {
            _db.ExecuteNonQuery("CREATE TABLE Note (Id INTEGER PRIMARY KEY, Text TEXT, State TEXT, CreatedBy TEXT)");
            // Id and Scratch are not inserted, so SQLite assigns Id 1 and Scratch reads back null.
            // State takes the InsertValue literal 'new' instead of "given".
            Assert.True(_db.Insert(new Note { Id = 9, Text = "a", State = "given", CreatedBy = "me", Scratch = "x" }));
            Note note = _db.GetBySQL<Note>().Single();
            Assert.Equal(1, note.Id);
            Assert.Equal("new", note.State);
            Assert.Null(note.Scratch);

            note.Text = "b";
            note.CreatedBy = "other";
            // Update writes the UpdateValue 'edited' for State and leaves CreatedBy, which is
            // marked CanUpdate = false, as "me".
            Assert.True(_db.Update(note));
            note = _db.GetBySQL<Note>().Single();
            Assert.Equal("b", note.Text);
            Assert.Equal("edited", note.State);
            Assert.Equal("me", note.CreatedBy);

            Assert.True(_db.Delete<Note>(note.Id));
            Assert.Empty(_db.GetBySQL<Note>());
            // Deleting a row that is already gone returns false rather than throwing.
            Assert.False(_db.Delete<Note>(note.Id));
        }

        [Fact]
        public void KeyFieldNameAndConnectionState()
        {
            _db.ExecuteNonQuery(TestDb.PersonTable);
            _db.ExecuteNonQuery("CREATE TABLE NoKey (Name TEXT)");
            Assert.Equal("Id", _db.GetKeyFieldName<Person>());
            Exception noKey = Assert.Throws<Exception>(() => _db.GetKeyFieldName("NoKey"));
            Assert.Contains("NoKey", noKey.Message);
            Assert.True(_db.TestConnectionState());

            // A file in a folder that does not exist cannot be opened, so a helper made from this
            // string reports false.
            Config.connectionStringForSQLite = "Data Source=/nonexistent-folder/x.db3;Version=3;";
            Assert.False(DBHelper.GetDBHelper().TestConnectionState());
        }
    }
}
