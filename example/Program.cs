// Example: IxveVex as a caller uses it, on the SQLite file that Config names (HIS.db3 in the
// folder it runs in), then the same steps through SqlCeHelper on Example.sdf in a transaction
// (SQL Server Compact's stand-in in stubs/ keeps it as a SQLite file).
using System;
using System.Collections.Generic;
using IxveVex;
using IxveVex.Interface;

namespace Example
{
    [DBHelperTable(Name = "Person")]
    public class Person
    {
        [DBHelperField(CanInsert = false, CanUpdate = false)]
        public long Id { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
    }

    static class Program
    {
        static void Main()
        {
            Console.WriteLine("SQLite through DBHelper.GetDBHelper():");
            Run(DBHelper.GetDBHelper());

            Console.WriteLine("SQL Server Compact through SqlCeHelper, in a transaction:");
            SqlCe.SqlCeHelper sqlCe = new SqlCe.SqlCeHelper("Data Source=Example.sdf");
            sqlCe.TransactionBegin();
            Run(sqlCe);
            sqlCe.TransactionCommit();
        }

        static void Run(IDBHelper db)
        {
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS Person (Id INTEGER PRIMARY KEY, Name NVARCHAR(50), Age INT)");
            db.ExecuteNonQuery("DELETE FROM Person");
            db.Insert(new Person { Name = "Alice", Age = 30 });
            db.Insert(new Person { Name = "Bob", Age = 25 });
            Print("inserted", db.GetBySQL<Person>("Age > @Age", new Parameter("Age", 20)));

            Person bob = db.GetBySQL<Person>("Name = @Name", new Parameter("Name", "Bob"))[0];
            bob.Age = 26;
            db.Update(bob);
            Person alice = db.GetBySQL<Person>("Name = @Name", new Parameter("Name", "Alice"))[0];
            db.Delete<Person>(alice.Id);
            Print("Bob updated, Alice deleted", db.GetBySQL<Person>("Age > @Age", new Parameter("Age", 20)));
        }

        static void Print(string title, List<Person> people)
        {
            Console.WriteLine("  " + title + ":");
            foreach (Person person in people)
                Console.WriteLine("    {0} {1} {2}", person.Id, person.Name, person.Age);
        }
    }
}
