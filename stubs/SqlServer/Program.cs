// Stand-in for SQL Server, which can't be had here. It listens on 127.0.0.1 and speaks the part of
// TDS that Mono's SqlClient uses for LINQ to SQL, and hands each statement on to MariaDB (run with
// sql_mode=MSSQL) through MySqlConnector, with the login's user, password and database.
// Usage: mono SqlServer.exe [port, default 1433] [MariaDB port, default 3306]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySqlConnector;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 1433);
            var mariaDbPort = args.Length > 1 ? uint.Parse(args[1]) : 3306;
            listener.Start();
            Console.WriteLine("Listening on " + listener.LocalEndpoint);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, mariaDbPort).Run()) { IsBackground = true }.Start();
            }
        }
    }

    class Session
    {
        // Cyrillic_General_CI_AS: code page 1251 for TEXT and VARCHAR values.
        static readonly byte[] Collation = { 0x19, 0x04, 0xD0, 0x00, 0x00 };
        static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);
        static readonly Regex OutputInsert = new Regex(
            @"^\s*DECLARE @output TABLE\(.*?\)\s*(INSERT INTO .*?)\s*OUTPUT INSERTED\.(\S+) INTO @output\s*(VALUES .*?)\s*SELECT \S+ FROM @output\s*$",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        readonly TcpClient _client;
        readonly NetworkStream _stream;
        readonly uint _mariaDbPort;
        int _packetSize = 4096;
        MySqlConnection _db;
        MySqlTransaction _transaction;
        long _transactionId;

        public Session(TcpClient client, uint mariaDbPort)
        {
            _client = client;
            _stream = client.GetStream();
            _mariaDbPort = mariaDbPort;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    var w = new BinaryWriter(new MemoryStream());
                    var r = new BinaryReader(new MemoryStream(message));
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: Login(w, message); break;
                        case 0x01: SkipAllHeaders(r); Execute(w, ReadRest(r, Encoding.Unicode), new List<MySqlParameter>(), false); break;
                        case 0x03: Rpc(w, r); break;
                        case 0x0E: TransactionManager(w, r); break;
                        default: Error(w, 0, "Unsupported TDS message 0x" + type.ToString("X2")); break;
                    }
                    Send(((MemoryStream)w.BaseStream).ToArray());
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                if (_db != null) _db.Dispose();
                _client.Close();
            }
        }

        byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            var header = new byte[8];
            do
            {
                if (!ReadExactly(header)) return null;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(body)) return null;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        bool ReadExactly(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = _stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        void Send(byte[] data)
        {
            byte packetId = 1;
            var offset = 0;
            do
            {
                var length = Math.Min(_packetSize - 8, data.Length - offset);
                var last = offset + length == data.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                // Bytes 4 and 5, the session id, stay zero, whereas SQL Server puts the session's
                // id in every packet.
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < data.Length);
        }

        static void PreLogin(BinaryWriter w)
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID (empty) and MARS (off).
            w.Write(new byte[]
            {
                0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                10, 50, 0x06, 0x40, 0, 0, 0x02, 0x00, 0x00
            });
        }

        void Login(BinaryWriter w, byte[] m)
        {
            var password = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (var i = 0; i < password.Length; i++)
            {
                var b = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
                password[i] = (byte)((b << 4) | (b >> 4));
            }
            var database = LoginString(m, 68);
            _db = new MySqlConnection(new MySqlConnectionStringBuilder
            {
                Server = "127.0.0.1",
                Port = _mariaDbPort,
                UserID = LoginString(m, 40),
                Password = Encoding.Unicode.GetString(password),
                Database = database,
                CharacterSet = "utf8mb4",
                GuidFormat = MySqlGuidFormat.Char36
            }.ConnectionString);
            try
            {
                _db.Open();
            }
            catch (MySqlException e)
            {
                Error(w, 18456, e.Message);
                return;
            }
            _packetSize = BitConverter.ToInt32(m, 8);
            EnvChange(w, 1, BVarChar(database), BVarChar("master"));
            EnvChange(w, 7, BVarByte(Collation), BVarByte(new byte[0]));
            EnvChange(w, 2, BVarChar("us_english"), BVarChar(""));
            var ack = new BinaryWriter(new MemoryStream());
            ack.Write((byte)1);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.Write(BVarChar("Microsoft SQL Server"));
            ack.Write(new byte[] { 10, 50, 0x06, 0x40 });
            Token(w, 0xAD, ack);
            EnvChange(w, 4, BVarChar(_packetSize.ToString()), BVarChar("4096"));
            Done(w, 0xFD, 0, 0, 0);
        }

        static string LoginString(byte[] m, int at)
        {
            return Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
        }

        void Rpc(BinaryWriter w, BinaryReader r)
        {
            SkipAllHeaders(r);
            // SQL Server runs any procedure, whether given by name or by special id; here every
            // RPC other than sp_executesql gets error 2812.
            if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10)
            {
                Error(w, 2812, "Only sp_executesql is supported");
                return;
            }
            r.ReadUInt16();
            string statement = null;
            var parameters = new List<MySqlParameter>();
            try
            {
                for (var index = 0; r.BaseStream.Position < r.BaseStream.Length; index++)
                {
                    var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    // The status byte, output flag included, is dropped, and no RETURNVALUE tokens
                    // are sent back, so output parameters never get values here, unlike on SQL
                    // Server, which returns them.
                    r.ReadByte();
                    var value = ReadValue(r);
                    if (index == 0) statement = (string)value;
                    else if (index > 1) parameters.Add(new MySqlParameter(name, value));
                }
            }
            catch (NotSupportedException e)
            {
                Error(w, 8016, e.Message);
                return;
            }
            Execute(w, statement, parameters, true);
        }

        static object ReadValue(BinaryReader r)
        {
            var type = r.ReadByte();
            byte[] data;
            switch (type)
            {
                case 0x24: // GUIDN
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                    r.ReadByte();
                    data = r.ReadBytes(r.ReadByte());
                    if (data.Length == 0) return DBNull.Value;
                    if (type == 0x24) return new Guid(data);
                    if (type == 0x68) return data[0] != 0;
                    if (type == 0x6D) return data.Length == 4 ? BitConverter.ToSingle(data, 0) : BitConverter.ToDouble(data, 0);
                    return data.Length == 1 ? data[0] : data.Length == 2 ? BitConverter.ToInt16(data, 0)
                        : data.Length == 4 ? BitConverter.ToInt32(data, 0) : (object)BitConverter.ToInt64(data, 0);
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // BIGVARCHAR
                case 0xAF: // BIGCHAR
                case 0xA5: // BIGVARBINARY
                case 0xAD: // BIGBINARY
                    var maxLength = r.ReadUInt16();
                    if (type != 0xA5 && type != 0xAD) r.ReadBytes(Collation.Length);
                    if (maxLength == 0xFFFF) data = ReadPlp(r);
                    else
                    {
                        var length = r.ReadUInt16();
                        data = length == 0xFFFF ? null : r.ReadBytes(length);
                    }
                    return Decode(type, data);
                case 0x23: // TEXT
                case 0x63: // NTEXT
                case 0x22: // IMAGE
                    r.ReadInt32();
                    if (type != 0x22) r.ReadBytes(Collation.Length);
                    var textLength = r.ReadInt32();
                    return Decode(type, textLength == -1 ? null : r.ReadBytes(textLength));
                default:
                    // SQL Server accepts DATETIME, DECIMAL, MONEY and the other TDS types as
                    // parameters; here any type not listed above fails the whole request with
                    // error 8016.
                    throw new NotSupportedException("Unsupported parameter type 0x" + type.ToString("X2"));
            }
        }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            var data = new MemoryStream();
            for (int chunk; (chunk = r.ReadInt32()) != 0; ) data.Write(r.ReadBytes(chunk), 0, chunk);
            return data.ToArray();
        }

        static object Decode(byte type, byte[] data)
        {
            if (data == null) return DBNull.Value;
            if (type == 0xE7 || type == 0xEF || type == 0x63) return Encoding.Unicode.GetString(data);
            if (type == 0xA7 || type == 0xAF || type == 0x23) return Cp1251.GetString(data);
            return data;
        }

        void TransactionManager(BinaryWriter w, BinaryReader r)
        {
            SkipAllHeaders(r);
            var descriptor = BitConverter.GetBytes(_transactionId);
            // Only begin, commit and rollback are handled, and the isolation level, transaction
            // name and flags sent with them are ignored, whereas SQL Server applies them.
            switch (r.ReadUInt16())
            {
                case 5:
                    _transaction = _db.BeginTransaction();
                    descriptor = BitConverter.GetBytes(++_transactionId);
                    EnvChange(w, 8, BVarByte(descriptor), BVarByte(new byte[0]));
                    break;
                case 7:
                    // Nothing checks that a transaction was begun: a commit or rollback without
                    // one throws and ends the session, whereas SQL Server answers with an error.
                    _transaction.Commit();
                    _transaction = null;
                    EnvChange(w, 9, BVarByte(new byte[0]), BVarByte(descriptor));
                    break;
                case 8:
                    _transaction.Rollback();
                    _transaction = null;
                    EnvChange(w, 10, BVarByte(new byte[0]), BVarByte(descriptor));
                    break;
                default:
                    Error(w, 0, "Unsupported transaction request");
                    return;
            }
            Done(w, 0xFD, 0, 0, 0);
        }

        void Execute(BinaryWriter w, string sql, List<MySqlParameter> parameters, bool rpc)
        {
            // MariaDB has no OUTPUT clause; RETURNING gives the generated key the same way.
            sql = OutputInsert.Replace(sql, "$1 $3 RETURNING $2");
            var done = (byte)(rpc ? 0xFF : 0xFD);
            try
            {
                using (var command = new MySqlCommand(sql, _db, _transaction))
                {
                    command.Parameters.AddRange(parameters.ToArray());
                    using (var reader = command.ExecuteReader())
                        do
                        {
                            if (reader.FieldCount == 0)
                            {
                                Done(w, done, 0x11, CommandCode(sql), reader.RecordsAffected);
                                continue;
                            }
                            var columns = WriteColumns(w, reader);
                            long rows = 0;
                            for (; reader.Read(); rows++)
                            {
                                w.Write((byte)0xD1);
                                for (var i = 0; i < columns.Length; i++) WriteValue(w, columns[i], reader.GetValue(i));
                            }
                            Done(w, done, 0x11, 0xC1, rows);
                        } while (reader.NextResult());
                }
            }
            catch (MySqlException e)
            {
                // MariaDB's error numbers and texts go to the client unchanged, so code that tests
                // for SQL Server's own error numbers won't see them.
                Error(w, e.Number, e.Message);
                return;
            }
            if (!rpc)
            {
                Done(w, 0xFD, 0, 0xC1, 0);
                return;
            }
            w.Write((byte)0x79);
            w.Write(0);
            Done(w, 0xFE, 0, 0xE0, 0);
        }

        static ushort CommandCode(string sql)
        {
            switch (sql.TrimStart().Split(' ')[0].ToUpperInvariant())
            {
                case "INSERT": return 0xC3;
                case "UPDATE": return 0xC5;
                case "DELETE": return 0xC4;
                default: return 0xC1;
            }
        }

        // Writes COLMETADATA and gives the TDS type of each column with its size, 0 for the PLP types.
        static byte[][] WriteColumns(BinaryWriter w, MySqlDataReader reader)
        {
            var schema = reader.GetSchemaTable();
            var columns = new byte[reader.FieldCount][];
            w.Write((byte)0x81);
            w.Write((ushort)columns.Length);
            for (var i = 0; i < columns.Length; i++)
            {
                var type = reader.GetFieldType(i);
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: columns[i] = new byte[] { 0x68, 1 }; break;
                    case TypeCode.Byte: columns[i] = new byte[] { 0x26, 1 }; break;
                    case TypeCode.Int16: case TypeCode.SByte: columns[i] = new byte[] { 0x26, 2 }; break;
                    case TypeCode.Int32: case TypeCode.UInt16: columns[i] = new byte[] { 0x26, 4 }; break;
                    // A computed BIGINT such as COUNT(*) goes back as INT, as SQL Server gives it.
                    case TypeCode.Int64: case TypeCode.UInt32: case TypeCode.UInt64:
                        var computed = string.IsNullOrEmpty(schema.Rows[i]["BaseTableName"] as string);
                        columns[i] = new byte[] { 0x26, (byte)(computed ? 4 : 8) };
                        break;
                    case TypeCode.Double: columns[i] = new byte[] { 0x6D, 8 }; break;
                    // Dates, decimals and other types not listed go back as NVARCHAR(max) text,
                    // and strings go back as NVARCHAR(max) whatever their declared length, whereas
                    // SQL Server sends each column's own type.
                    default:
                        if (type == typeof(Guid)) columns[i] = new byte[] { 0x24, 16 };
                        else columns[i] = new byte[] { (byte)(type == typeof(byte[]) ? 0xA5 : 0xE7), 0 };
                        break;
                }
                w.Write(0);
                // Every column is flagged nullable, whereas SQL Server sets the flag from the
                // column's definition.
                w.Write((ushort)0x0001);
                w.Write(columns[i][0]);
                if (columns[i][1] > 0) w.Write(columns[i][1]);
                else w.Write(ushort.MaxValue);
                if (columns[i][0] == 0xE7) w.Write(Collation);
                w.Write(BVarChar(reader.GetName(i)));
            }
            return columns;
        }

        static void WriteValue(BinaryWriter w, byte[] column, object value)
        {
            if (column[1] == 0)
            {
                // PLP: the whole length, the data in one chunk, then an empty chunk.
                if (value == DBNull.Value)
                {
                    w.Write(ulong.MaxValue);
                    return;
                }
                var data = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                w.Write((ulong)data.Length);
                if (data.Length > 0) w.Write(data.Length);
                w.Write(data);
                w.Write(0);
                return;
            }
            w.Write(value == DBNull.Value ? (byte)0 : column[1]);
            if (value is Guid guid) w.Write(guid.ToByteArray());
            else if (value is bool flag) w.Write(flag);
            else if (value is double number) w.Write(number);
            else if (value != DBNull.Value) w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, column[1]);
        }

        static void Error(BinaryWriter w, int number, string message)
        {
            var error = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            error.Write(number);
            error.Write((byte)1);
            error.Write((byte)16);
            error.Write((ushort)message.Length);
            error.Write(Encoding.Unicode.GetBytes(message));
            error.Write(BVarChar("SqlServerStandIn"));
            error.Write(BVarChar(""));
            error.Write(1);
            Token(w, 0xAA, error);
            Done(w, 0xFD, 0x02, 0, 0);
        }

        static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            var change = new BinaryWriter(new MemoryStream());
            change.Write(type);
            change.Write(newValue);
            change.Write(oldValue);
            Token(w, 0xE3, change);
        }

        static void Token(BinaryWriter w, byte token, BinaryWriter body)
        {
            var data = ((MemoryStream)body.BaseStream).ToArray();
            w.Write(token);
            w.Write((ushort)data.Length);
            w.Write(data);
        }

        static byte[] BVarChar(string value)
        {
            var data = new byte[1 + value.Length * 2];
            data[0] = (byte)value.Length;
            Encoding.Unicode.GetBytes(value, 0, value.Length, data, 1);
            return data;
        }

        static byte[] BVarByte(byte[] value)
        {
            var data = new byte[1 + value.Length];
            data[0] = (byte)value.Length;
            value.CopyTo(data, 1);
            return data;
        }

        static void SkipAllHeaders(BinaryReader r)
        {
            r.BaseStream.Position = r.ReadInt32();
        }

        static string ReadRest(BinaryReader r, Encoding encoding)
        {
            return encoding.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position)));
        }
    }
}
