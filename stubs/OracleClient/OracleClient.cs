// Stand-in for System.Data.OracleClient, not Oracle's provider: only the members that OracleHelper
// calls, handed on to SQLite (see SQLiteHandOn). The connection string's Data Source names the
// SQLite database file that takes the Oracle server's place. As with Oracle, a parameter binds only
// to the ":name" token of its name, and the catalog views user_constraints and user_cons_columns
// list the primary keys, drawn from the SQLite schema.
using SQLiteHandOn;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection : SQLiteBackedConnection
    {
        protected override string CatalogViews
        {
            get
            {
                return @"
CREATE TEMP VIEW IF NOT EXISTS user_constraints AS
    SELECT 'PK_' || m.name AS constraint_name, 'P' AS constraint_type, m.name AS table_name FROM sqlite_master m
    WHERE m.type = 'table' AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) p WHERE p.pk > 0);
CREATE TEMP VIEW IF NOT EXISTS user_cons_columns AS
    SELECT 'PK_' || m.name AS constraint_name, m.name AS table_name, p.name AS column_name, p.pk AS position
    FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table' AND p.pk > 0;";
            }
        }
    }

    public sealed class OracleParameter : SQLiteBackedParameter
    {
        protected override string InnerName { get { return ":" + ParameterName.TrimStart(':'); } }
    }

    public sealed class OracleCommand : SQLiteBackedCommand<OracleParameter>
    {
        public OracleCommand(string commandText, OracleConnection connection) : base(commandText, connection)
        {
        }
    }

    public sealed class OracleDataAdapter : SQLiteBackedDataAdapter<OracleParameter>
    {
        public OracleDataAdapter(OracleCommand selectCommand) : base(selectCommand)
        {
        }
    }
}
