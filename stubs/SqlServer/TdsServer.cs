// Stand-in for a SQL Server, not Microsoft's: a small TDS server on 127.0.0.1 that hands the SQL on
// to SQLite through System.Data.SQLite, one SQLite connection on its database file for each client
// connection. It does what SqlClient needs from a server and no more: no TLS, any login accepted,
// SQL batches, sp_executesql calls, transactions, and the catalog views of sysobjects, syscolumns,
// sysindexes and sysindexkeys drawn from the SQLite schema.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        private readonly string _databaseFile;
        private readonly TcpListener _listener;

        /// <summary>Listens on 127.0.0.1 at the port given, or at a free one for port 0.</summary>
        public TdsServer(string databaseFile, int port)
        {
            _databaseFile = databaseFile;
            // Only the loopback address is bound, so unlike SQL Server this server takes no
            // connections from other machines.
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Start()
        {
            _listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return; // stopped
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                // Each client gets its own thread and SQLite connection on the same file, so
                // clients share stored data but not transactions or temporary views.
                new Thread(() => new TdsSession(client, _databaseFile).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection: its messages in, its responses out, its own SQLite connection.</summary>
    internal sealed class TdsSession
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Response = 0x04, Attention = 0x06,
            TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        private const byte ResetConnection = 0x08, ResetConnectionSkipTransaction = 0x10;
        private const ushort SpExecuteSql = 10;

        /// <summary>
        /// Temporary views that answer MSSqlDBHelper.GetKeyFieldName's query: one 'U' object per
        /// table, a 'PK' object and a primary-key index for each table that has a key, and the key's
        /// columns as index keys.
        /// </summary>
        private const string CatalogViews = @"
CREATE TEMP VIEW sysobjects AS
    SELECT m.name AS id, m.name AS name, 'U' AS xtype FROM sqlite_master m WHERE m.type = 'table'
    UNION ALL
    SELECT m.name, 'PK_' || m.name, 'PK' FROM sqlite_master m
    WHERE m.type = 'table' AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) p WHERE p.pk > 0);
CREATE TEMP VIEW syscolumns AS
    SELECT m.name AS id, p.cid + 1 AS colid, p.name AS name FROM sqlite_master m, pragma_table_info(m.name) p
    WHERE m.type = 'table';
CREATE TEMP VIEW sysindexes AS
    SELECT m.name AS id, 1 AS indid, 'PK_' || m.name AS name FROM sqlite_master m WHERE m.type = 'table';
CREATE TEMP VIEW sysindexkeys AS
    SELECT m.name AS id, 1 AS indid, p.cid + 1 AS colid FROM sqlite_master m, pragma_table_info(m.name) p
    WHERE m.type = 'table' AND p.pk > 0;";

        private readonly TcpClient _client;
        private readonly string _databaseFile;
        private Stream _stream;
        private SQLiteConnection _database;
        private int _packetSize = 4096;
        private byte _packetId;
        private long _transactionId;

        public TdsSession(TcpClient client, string databaseFile)
        {
            _client = client;
            _databaseFile = databaseFile;
        }

        public void Run()
        {
            using (_client)
            using (_database = new SQLiteConnection("Data Source=" + _databaseFile))
            {
                try
                {
                    _stream = _client.GetStream();
                    _database.Open();
                    using (SQLiteCommand views = new SQLiteCommand(CatalogViews, _database))
                        views.ExecuteNonQuery();
                    byte type, status;
                    byte[] message;
                    while (ReadMessage(out type, out status, out message))
                        Send(Answer(type, status, new TdsReader(message)));
                }
                catch (Exception)
                {
                    // The client went away, or the session can't go on: only this session ends, not
                    // the process that runs the server.
                }
            }
        }

        /// <summary>Reads one message, joining its packets; false when the client closed the socket.</summary>
        private bool ReadMessage(out byte type, out byte status, out byte[] message)
        {
            MemoryStream data = new MemoryStream();
            type = status = 0;
            byte[] header = new byte[8];
            do
            {
                if (!ReadFully(header))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                status |= header[1];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(body))
                {
                    message = null;
                    return false;
                }
                data.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            message = data.ToArray();
            return true;
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, count; read < buffer.Length; read += count)
                if ((count = _stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        /// <summary>Sends a response, split into packets of the size agreed at login.</summary>
        private void Send(byte[] data)
        {
            int room = _packetSize - 8;
            int offset = 0;
            do
            {
                int length = Math.Min(room, data.Length - offset);
                bool last = offset + length == data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = Response;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = ++_packetId;
                Array.Copy(data, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < data.Length);
        }

        private byte[] Answer(byte type, byte status, TdsReader request)
        {
            TdsWriter response = new TdsWriter();
            // A reset request is only acknowledged: unlike SQL Server, nothing of the session is
            // reset, so an open transaction stays open.
            if ((status & (ResetConnection | ResetConnectionSkipTransaction)) != 0)
                response.EnvChange(18, new byte[0], new byte[0]);
            switch (type)
            {
                case PreLogin:
                    return PreLoginAnswer();
                case Login7:
                    AnswerLogin(request, response);
                    break;
                case SqlBatch:
                    request.SkipAllHeaders();
                    string sql = request.ReadUcs2((request.Length - request.Position) / 2);
                    Execute(sql, new Dictionary<string, object>(), response, 0xFD);
                    break;
                case Rpc:
                    AnswerRpc(request, response);
                    break;
                case TransactionManager:
                    AnswerTransaction(request, response);
                    break;
                // An attention is only acknowledged and cancels nothing, unlike SQL Server;
                // messages are handled one at a time, so the earlier request has already run.
                case Attention:
                    response.Done(0xFD, TdsWriter.DoneAttention, 0);
                    break;
                default:
                    response.Error("The SQL Server stand-in takes no TDS messages of type 0x" + type.ToString("X2") + ".");
                    response.Done(0xFD, TdsWriter.DoneError, 0);
                    break;
            }
            return response.ToArray();
        }

        /// <summary>PRELOGIN answered with VERSION, ENCRYPTION (not supported, so no TLS), INSTOPT, THREADID and MARS off.</summary>
        private static byte[] PreLoginAnswer()
        {
            byte[][] options =
            {
                new byte[] { 11, 0, 0, 0, 0, 0 }, // VERSION
                new byte[] { 2 },                 // ENCRYPTION: ENCRYPT_NOT_SUP
                new byte[] { 0 },                 // INSTOPT
                new byte[4],                      // THREADID
                new byte[] { 0 },                 // MARS
            };
            TdsWriter answer = new TdsWriter();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                answer.Byte((byte)i);
                answer.Bytes(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            answer.Byte(0xFF);
            foreach (byte[] option in options)
                answer.Bytes(option);
            return answer.ToArray();
        }

        /// <summary>Any user and database are accepted; the client's TDS version and packet size are agreed to.</summary>
        private void AnswerLogin(TdsReader login, TdsWriter response)
        {
            login.Position = 4;
            uint tdsVersion = (uint)login.ReadInt32();
            _packetSize = login.ReadInt32();
            login.Position = 68;
            int databaseOffset = login.ReadUInt16(), databaseLength = login.ReadUInt16();
            login.Position = databaseOffset;
            // The database named at login is only echoed back; every session uses the one file
            // given at start.
            string database = databaseLength == 0 ? "master" : login.ReadUcs2(databaseLength);

            response.EnvChange(1, database, "master");
            response.EnvChange(7, TdsWriter.Collation, new byte[0]);
            response.EnvChange(4, _packetSize.ToString(), _packetSize.ToString());
            response.LoginAck(tdsVersion);
            response.Done(0xFD, TdsWriter.DoneFinal, 0);
        }

        /// <summary>sp_executesql: the statement, its declarations (not needed), then each parameter by name.</summary>
        private void AnswerRpc(TdsReader request, TdsWriter response)
        {
            request.SkipAllHeaders();
            ushort nameLength = request.ReadUInt16();
            bool executeSql = nameLength == 0xFFFF
                ? request.ReadUInt16() == SpExecuteSql
                : string.Equals(request.ReadUcs2(nameLength), "sp_executesql", StringComparison.OrdinalIgnoreCase);
            request.ReadUInt16(); // option flags
            if (!executeSql)
            {
                response.Error("The SQL Server stand-in runs no stored procedure but sp_executesql.");
                response.Done(0xFE, TdsWriter.DoneError, 0);
                return;
            }
            List<object> values = new List<object>();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            while (!request.AtEnd && request.PeekByte() != 0x80 && request.PeekByte() != 0xFF)
            {
                string name = request.ReadBVarChar();
                request.ReadByte(); // status flags
                object value;
                try
                {
                    value = request.ReadTypedValue();
                }
                catch (NotSupportedException e)
                {
                    response.Error(e.Message);
                    response.Done(0xFE, TdsWriter.DoneError, 0);
                    return;
                }
                values.Add(value);
                if (values.Count > 2)
                    parameters[name] = value;
            }
            // The first value is the statement and the second its declarations; only the third and
            // later are bound, under their names as sent, such as "@Name", which SQLite takes as a
            // parameter name.
            bool failed = Execute((string)values[0], parameters, response, 0xFF);
            response.Byte(0x79); // RETURNSTATUS
            response.Int32(failed ? 1 : 0);
            response.Done(0xFE, failed ? TdsWriter.DoneError : TdsWriter.DoneFinal, 0);
        }

        /// <summary>
        /// Runs SQL on this client's SQLite connection: each result as COLMETADATA, ROWs and a DONE
        /// with its row count, then a closing done token with the rows changed; a SQLite error
        /// becomes an ERROR token. Returns whether it failed.
        /// </summary>
        private bool Execute(string sql, Dictionary<string, object> parameters, TdsWriter response, byte doneToken)
        {
            try
            {
                // The SQL reaches SQLite untranslated, so T-SQL that SQLite's dialect rejects ends
                // as an ERROR token.
                using (SQLiteCommand command = new SQLiteCommand(sql, _database))
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    int changed;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0)
                                WriteResult(reader, response);
                        } while (reader.NextResult());
                        reader.Close();
                        changed = reader.RecordsAffected;
                    }
                    if (changed >= 0)
                        response.Done(doneToken, TdsWriter.DoneCount, changed);
                    else
                        response.Done(doneToken, TdsWriter.DoneFinal, 0);
                    return false;
                }
            }
            catch (SQLiteException e)
            {
                response.Error(e.Message);
                response.Done(doneToken, TdsWriter.DoneError, 0);
                return true;
            }
        }

        private static void WriteResult(SQLiteDataReader reader, TdsWriter response)
        {
            int count = reader.FieldCount;
            // All rows are read before the metadata goes out, unlike SQL Server, which streams
            // them, because a column with no declared type takes its kind from its values.
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                reader.GetValues(row);
                rows.Add(row);
            }
            string[] names = new string[count];
            ColumnKind[] kinds = new ColumnKind[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = reader.GetName(i);
                kinds[i] = KindOf(reader.GetDataTypeName(i), rows, i);
            }
            response.ColumnMetadata(names, kinds);
            foreach (object[] row in rows)
                response.Row(row, kinds);
            response.Done(0xFD, (ushort)(TdsWriter.DoneMore | TdsWriter.DoneCount), rows.Count);
        }

        /// <summary>The column's type from its SQLite declared type, or for a column with none, from its first value.</summary>
        private static ColumnKind KindOf(string declaredType, List<object[]> rows, int column)
        {
            // "NVARCHAR(36)" becomes "nvarchar" and so NVarChar; "INTEGER" gives BigInt but "INT"
            // gives Int; any unlisted type, such as "text" or "decimal", goes out as NVarChar.
            string type = declaredType.Split('(')[0].Trim().ToLowerInvariant();
            switch (type)
            {
                case "int": return ColumnKind.Int;
                case "bigint":
                case "integer": return ColumnKind.BigInt;
                case "bit":
                case "boolean": return ColumnKind.Bit;
                case "datetime": return ColumnKind.DateTime;
                case "float":
                case "real": return ColumnKind.Float;
                case "varbinary":
                case "blob": return ColumnKind.VarBinary;
                case "": break;
                default: return ColumnKind.NVarChar;
            }
            foreach (object[] row in rows)
            {
                object value = row[column];
                if (value is long || value is int) return ColumnKind.BigInt;
                if (value is double) return ColumnKind.Float;
                if (value is byte[]) return ColumnKind.VarBinary;
                if (value is string) return ColumnKind.NVarChar;
            }
            return ColumnKind.NVarChar;
        }

        /// <summary>Begin, commit and rollback requests run BEGIN, COMMIT and ROLLBACK on this client's connection.</summary>
        private void AnswerTransaction(TdsReader request, TdsWriter response)
        {
            request.SkipAllHeaders();
            ushort requestType = request.ReadUInt16();
            // A begin inside an open transaction fails in SQLite and returns an ERROR token,
            // unlike SQL Server, which counts nested transactions.
            string sql = requestType == 5 ? "BEGIN" : requestType == 7 ? "COMMIT" : requestType == 8 ? "ROLLBACK" : null;
            if (sql == null)
            {
                response.Error("The SQL Server stand-in takes no transaction request of type " + requestType + ".");
                response.Done(0xFD, TdsWriter.DoneError, 0);
                return;
            }
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, _database))
                    command.ExecuteNonQuery();
            }
            catch (SQLiteException e)
            {
                response.Error(e.Message);
                response.Done(0xFD, TdsWriter.DoneError, 0);
                return;
            }
            if (requestType == 5)
                response.EnvChange(8, BitConverter.GetBytes(++_transactionId), new byte[0]);
            else
                response.EnvChange((byte)(requestType == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(_transactionId));
            response.Done(0xFD, TdsWriter.DoneFinal, 0);
        }
    }
}
