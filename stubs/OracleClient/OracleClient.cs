// Stand-in for System.Data.OracleClient, not Oracle's provider: only the members that OracleHelper
// calls, handed on to SQLite (see SQLiteHandOn). The connection string's Data Source names the
// SQLite database file that takes the Oracle server's place.
using SQLiteHandOn;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection : SQLiteBackedConnection
    {
    }

    public sealed class OracleParameter : SQLiteBackedParameter
    {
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
