// Stand-in for a SQL Server, not Microsoft's: the TDS wire format that the stand-in reads and
// writes, written from Microsoft's MS-TDS document. Only what SqlClient sends to and needs from it.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>The column types the stand-in sends in COLMETADATA.</summary>
    internal enum ColumnKind { Int, BigInt, Bit, DateTime, Float, VarBinary, NVarChar }

    /// <summary>Reads a request message: little-endian numbers, UCS-2 text, typed parameter values.</summary>
    internal sealed class TdsReader
    {
        private static readonly DateTime DateTimeBase = new DateTime(1900, 1, 1);
        private readonly byte[] _data;

        public TdsReader(byte[] data) { _data = data; }

        public int Position { get; set; }

        public int Length { get { return _data.Length; } }

        public bool AtEnd { get { return Position >= _data.Length; } }

        public byte PeekByte() { return _data[Position]; }

        public byte ReadByte() { return _data[Position++]; }

        public byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            Array.Copy(_data, Position, bytes, 0, count);
            Position += count;
            return bytes;
        }

        public ushort ReadUInt16() { Position += 2; return BitConverter.ToUInt16(_data, Position - 2); }

        public int ReadInt32() { Position += 4; return BitConverter.ToInt32(_data, Position - 4); }

        public long ReadInt64() { Position += 8; return BitConverter.ToInt64(_data, Position - 8); }

        public string ReadUcs2(int chars) { return Encoding.Unicode.GetString(ReadBytes(chars * 2)); }

        public string ReadBVarChar() { return ReadUcs2(ReadByte()); }

        /// <summary>Skips ALL_HEADERS, which SQL batches, RPCs and transaction requests start with.</summary>
        public void SkipAllHeaders() { Position += BitConverter.ToInt32(_data, Position); }

        /// <summary>Reads TYPE_INFO and the value after it; NULL comes back as DBNull.</summary>
        public object ReadTypedValue()
        {
            byte type = ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6F: // DATETIMN
                    ReadByte();
                    int length = ReadByte();
                    if (length == 0) return DBNull.Value;
                    if (type == 0x68) return ReadByte() != 0;
                    if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(ReadBytes(4), 0) : BitConverter.ToDouble(ReadBytes(8), 0);
                    if (type == 0x6F) return DateTimeBase.AddDays(ReadInt32()).AddMilliseconds(ReadInt32() * 10 / 3.0);
                    if (length == 1) return (int)ReadByte();
                    if (length == 2) return (int)BitConverter.ToInt16(ReadBytes(2), 0);
                    return length == 4 ? (object)ReadInt32() : ReadInt64();
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA5: // BIGVARBINARY
                case 0xAD: // BIGBINARY
                    bool text = type == 0xE7 || type == 0xEF;
                    ushort maxLength = ReadUInt16();
                    if (text) ReadBytes(5); // collation
                    byte[] bytes = maxLength == 0xFFFF ? ReadPlp() : ReadUShortLengthBytes();
                    if (bytes == null) return DBNull.Value;
                    return text ? (object)Encoding.Unicode.GetString(bytes) : bytes;
                default:
                    throw new NotSupportedException("The SQL Server stand-in reads no parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        private byte[] ReadUShortLengthBytes()
        {
            ushort length = ReadUInt16();
            return length == 0xFFFF ? null : ReadBytes(length);
        }

        /// <summary>A PLP value: its total length (all ones for NULL), then chunks up to a zero-length one.</summary>
        private byte[] ReadPlp()
        {
            if (ReadInt64() == -1) return null;
            MemoryStream value = new MemoryStream();
            for (int chunk = ReadInt32(); chunk != 0; chunk = ReadInt32())
                value.Write(ReadBytes(chunk), 0, chunk);
            return value.ToArray();
        }
    }

    /// <summary>Writes a response's tokens.</summary>
    internal sealed class TdsWriter
    {
        /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime DateTimeBase = new DateTime(1900, 1, 1);

        public const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;

        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _out;

        public TdsWriter() { _out = new BinaryWriter(_stream, Encoding.Unicode); }

        public byte[] ToArray() { return _stream.ToArray(); }

        public void Byte(byte value) { _out.Write(value); }

        public void Bytes(byte[] value) { _out.Write(value); }

        public void UInt16(ushort value) { _out.Write(value); }

        public void Int32(int value) { _out.Write(value); }

        public void Int64(long value) { _out.Write(value); }

        public void Ucs2(string value) { _out.Write(Encoding.Unicode.GetBytes(value)); }

        public void BVarChar(string value) { Byte((byte)value.Length); Ucs2(value); }

        public void BVarByte(byte[] value) { Byte((byte)value.Length); Bytes(value); }

        /// <summary>ENVCHANGE with B_VARCHAR values (database, packet size).</summary>
        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UInt16((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        /// <summary>ENVCHANGE with B_VARBYTE values (collation, transactions, reset acknowledgement).</summary>
        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UInt16((ushort)(3 + newValue.Length + oldValue.Length));
            Byte(type);
            BVarByte(newValue);
            BVarByte(oldValue);
        }

        public void LoginAck(uint tdsVersion)
        {
            const string programName = "SQL Server stand-in";
            Byte(0xAD);
            UInt16((ushort)(1 + 4 + 1 + 2 * programName.Length + 4));
            Byte(1); // SQL_TSQL
            Bytes(new[] { (byte)(tdsVersion >> 24), (byte)(tdsVersion >> 16), (byte)(tdsVersion >> 8), (byte)tdsVersion });
            BVarChar(programName);
            // The version and program name are fixed here, where a real server reports its own.
            Bytes(new byte[] { 11, 0, 0, 0 });
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(byte token, ushort status, long rowCount)
        {
            Byte(token);
            UInt16(status);
            UInt16(0);
            Int64(rowCount);
        }

        public void Error(string message)
        {
            const string serverName = "SqlServerStandIn";
            Byte(0xAA);
            UInt16((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * serverName.Length + 1 + 4));
            Int32(50000);
            Byte(1);  // state
            Byte(16); // class: an error the user can correct
            UInt16((ushort)message.Length);
            Ucs2(message);
            BVarChar(serverName);
            BVarChar("");
            Int32(1);
        }

        public void ColumnMetadata(string[] names, ColumnKind[] kinds)
        {
            Byte(0x81);
            UInt16((ushort)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                Int32(0);  // user type
                // Each column is reported as nullable with no user type, whatever the table
                // declares, whereas a real server reports each column's own nullability.
                UInt16(1); // nullable
                switch (kinds[i])
                {
                    case ColumnKind.Int: Byte(0x26); Byte(4); break;
                    case ColumnKind.BigInt: Byte(0x26); Byte(8); break;
                    case ColumnKind.Bit: Byte(0x68); Byte(1); break;
                    case ColumnKind.DateTime: Byte(0x6F); Byte(8); break;
                    case ColumnKind.Float: Byte(0x6D); Byte(8); break;
                    case ColumnKind.VarBinary: Byte(0xA5); UInt16(0xFFFF); break;
                    // Text and binary columns always go out as max-length types, and text always
                    // carries this one collation. A real server sends the declared length and the
                    // column's own collation.
                    default: Byte(0xE7); UInt16(0xFFFF); Bytes(Collation); break;
                }
                BVarChar(names[i]);
            }
        }

        public void Row(object[] values, ColumnKind[] kinds)
        {
            Byte(0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                object value = values[i];
                bool isNull = value == null || value is DBNull;
                switch (kinds[i])
                {
                    case ColumnKind.Int:
                        if (isNull) Byte(0); else { Byte(4); Int32(Convert.ToInt32(value, CultureInfo.InvariantCulture)); }
                        break;
                    case ColumnKind.BigInt:
                        if (isNull) Byte(0); else { Byte(8); Int64(Convert.ToInt64(value, CultureInfo.InvariantCulture)); }
                        break;
                    case ColumnKind.Bit:
                        if (isNull) Byte(0); else { Byte(1); Byte(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? (byte)1 : (byte)0); }
                        break;
                    case ColumnKind.Float:
                        if (isNull) Byte(0); else { Byte(8); _out.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture)); }
                        break;
                    case ColumnKind.DateTime:
                        if (isNull) { Byte(0); break; }
                        DateTime dateTime = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                        Byte(8);
                        Int32((dateTime.Date - DateTimeBase).Days);
                        Int32((int)Math.Min(Math.Round(dateTime.TimeOfDay.TotalMilliseconds * 0.3), 25919999));
                        break;
                    case ColumnKind.VarBinary:
                        Plp(isNull ? null : (byte[])value);
                        break;
                    default:
                        Plp(isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                        break;
                }
            }
        }

        private void Plp(byte[] value)
        {
            if (value == null)
            {
                Int64(-1);
                return;
            }
            Int64(value.Length);
            if (value.Length > 0)
            {
                Int32(value.Length);
                Bytes(value);
            }
            Int32(0);
        }
    }
}
