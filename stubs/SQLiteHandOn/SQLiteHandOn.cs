// Stand-in, not a real provider: the part that the Oracle and SQL Server Compact stand-ins share.
// Their connections, commands, parameters and adapters hand every call on to SQLite through
// System.Data.SQLite; the connection string's Data Source names the SQLite database file.
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace SQLiteHandOn
{
    public abstract class SQLiteBackedConnection
    {
        internal readonly SQLiteConnection Inner = new SQLiteConnection();

        public string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }

        public ConnectionState State { get { return Inner.State; } }

        /// <summary>Temporary views made on every open that answer a provider's catalog queries, or null.</summary>
        protected virtual string CatalogViews { get { return null; } }

        public void Open()
        {
            Inner.Open();
            // The catalog views are SQLite temporary views, which belong to one connection, so
            // they are made again on each open; a real Oracle server keeps its dictionary views on
            // the server.
            if (CatalogViews != null)
                using (SQLiteCommand views = new SQLiteCommand(CatalogViews, Inner))
                    views.ExecuteNonQuery();
        }

        public void Close() { Inner.Close(); }

        protected SQLiteTransaction BeginInnerTransaction() { return Inner.BeginTransaction(); }
    }

    public abstract class SQLiteBackedParameter
    {
        public string ParameterName { get; set; }
        public DbType DbType { get; set; }
        public int Size { get; set; }
        public ParameterDirection Direction { get; set; }
        public object Value { get; set; }

        /// <summary>The name the SQLite parameter gets, which binds it to the token of that name in the text.</summary>
        protected internal virtual string InnerName { get { return ParameterName; } }
    }

    public class SQLiteBackedParameterCollection<TParameter> where TParameter : SQLiteBackedParameter
    {
        internal readonly List<TParameter> Items = new List<TParameter>();

        public void Clear() { Items.Clear(); }

        public void Add(TParameter parameter) { Items.Add(parameter); }
    }

    public abstract class SQLiteBackedCommand<TParameter> where TParameter : SQLiteBackedParameter
    {
        private readonly SQLiteBackedConnection _connection;
        private readonly SQLiteBackedParameterCollection<TParameter> _parameters = new SQLiteBackedParameterCollection<TParameter>();

        protected SQLiteBackedCommand(string commandText, SQLiteBackedConnection connection)
        {
            CommandText = commandText;
            _connection = connection;
        }

        public string CommandText { get; set; }

        public SQLiteBackedParameterCollection<TParameter> Parameters { get { return _parameters; } }

        /// <summary>The SQLite transaction the command runs in, or null.</summary>
        protected virtual SQLiteTransaction InnerTransaction { get { return null; } }

        internal SQLiteCommand ToSQLite()
        {
            // The command text goes to SQLite unchanged, so it must be SQL that SQLite accepts;
            // unlike the real providers, nothing here reads Oracle or SQL Server Compact syntax.
            SQLiteCommand command = new SQLiteCommand(CommandText, _connection.Inner, InnerTransaction);
            foreach (TParameter parameter in _parameters.Items)
            {
                SQLiteParameter inner = new SQLiteParameter(parameter.InnerName, parameter.DbType);
                inner.Size = parameter.Size;
                inner.Direction = parameter.Direction;
                inner.Value = parameter.Value;
                command.Parameters.Add(inner);
            }
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (SQLiteCommand command = ToSQLite())
                return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (SQLiteCommand command = ToSQLite())
                return command.ExecuteScalar();
        }

        protected SQLiteDataReader ExecuteInnerReader()
        {
            return ToSQLite().ExecuteReader();
        }
    }

    public abstract class SQLiteBackedDataAdapter<TParameter> where TParameter : SQLiteBackedParameter
    {
        private readonly SQLiteBackedCommand<TParameter> _selectCommand;

        protected SQLiteBackedDataAdapter(SQLiteBackedCommand<TParameter> selectCommand)
        {
            _selectCommand = selectCommand;
            MissingSchemaAction = MissingSchemaAction.Add;
        }

        public MissingSchemaAction MissingSchemaAction { get; set; }

        public int Fill(DataTable dataTable)
        {
            using (SQLiteCommand command = _selectCommand.ToSQLite())
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
            {
                adapter.MissingSchemaAction = MissingSchemaAction;
                return adapter.Fill(dataTable);
            }
        }
    }
}
