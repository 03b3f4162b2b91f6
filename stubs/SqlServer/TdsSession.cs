// Stands in for SQL Server: the TDS 7.4 side of one client connection (what System.Data.SqlClient sends and expects).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using log4net;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one client connection: PRELOGIN, LOGIN7, SQL batch, RPC sp_executesql, transaction manager requests, attention.
    /// </summary>
    internal sealed class TdsSession
    {
        #region Constants
        private const byte PacketSqlBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketAttention = 0x06,
                           PacketTransaction = 0x0E, PacketLogin7 = 0x10, PacketPrelogin = 0x12;
        private const byte TokenColMetadata = 0x81, TokenRow = 0xD1, TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF,
                           TokenError = 0xAA, TokenEnvChange = 0xE3, TokenLoginAck = 0xAD, TokenReturnStatus = 0x79;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const byte EnvDatabase = 1, EnvPacketSize = 4, EnvCollation = 7, EnvBeginTran = 8, EnvCommitTran = 9, EnvRollbackTran = 10;

        /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        #endregion

        #region Fields
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static int lastSpid = 50;

        private readonly TcpClient client;
        private readonly Stream stream;
        private readonly string dataDir;
        private readonly int spid = Interlocked.Increment(ref lastSpid);
        private int packetSize = 4096;
        private SqliteSession db;
        private string loginDatabase;
        /// <summary>Database last announced to the client (ENVCHANGE).</summary>
        private string shownDatabase;
        #endregion

        #region Constructor
        /// <param name="client">accepted connection</param>
        /// <param name="dataDir">folder of the SQLite files</param>
        public TdsSession(TcpClient client, string dataDir)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.dataDir = dataDir;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Serves requests until the client disconnects.
        /// </summary>
        public void Run()
        {
            try
            {
                byte type, status;
                byte[] m;
                while ((m = ReadMessage(out type, out status)) != null)
                {
                    if (db != null && (status & 0x08) != 0)
                    {
                        db.Reset(loginDatabase);
                        shownDatabase = loginDatabase;
                    }
                    switch (type)
                    {
                        case PacketPrelogin: Prelogin(); break;
                        case PacketLogin7: Login(m); break;
                        case PacketSqlBatch: Execute(Encoding.Unicode.GetString(m, HeadersLength(m), m.Length - HeadersLength(m)), null, false); break;
                        case PacketRpc: Rpc(m); break;
                        case PacketTransaction: Transaction(m); break;
                        case PacketAttention:
                            var w = new TokenWriter();
                            w.Done(TokenDone, DoneAttention, 0, 0);
                            Send(w);
                            break;
                        default: throw new InvalidDataException("TDS packet type " + type + " not served");
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                log.Error("session " + spid + " ended", e);
            }
            finally
            {
                if (db != null) db.Dispose();
                client.Close();
            }
        }
        #endregion

        #region Requests
        /// <summary>PRELOGIN: version, no encryption (login stays in clear), no instance, no MARS.</summary>
        private void Prelogin()
        {
            var body = new MemoryStream();
            byte[][] options = { new byte[] { 13, 0, 0x0F, 0xA0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0, 1, 2, 4 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                body.Write(new[] { tokens[i], (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length }, 0, 5);
                offset += options[i].Length;
            }
            body.WriteByte(0xFF);
            foreach (var o in options) body.Write(o, 0, o.Length);
            SendPackets(body.ToArray());
        }

        /// <summary>LOGIN7: opens the database named in the login record (user and password are not checked).</summary>
        private void Login(byte[] m)
        {
            int requested = BitConverter.ToInt32(m, 8);
            int ib = BitConverter.ToUInt16(m, 68), cch = BitConverter.ToUInt16(m, 70);
            string database = cch > 0 ? Encoding.Unicode.GetString(m, ib, cch * 2) : "master";
            var w = new TokenWriter();
            try
            {
                db = new SqliteSession(dataDir, database);
            }
            catch (Exception e)
            {
                log.Error("cannot open database " + database, e);
                w.Error(new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 11));
                w.Done(TokenDone, DoneError, 0, 0);
                Send(w);
                return;
            }
            loginDatabase = shownDatabase = database;
            w.EnvString(EnvDatabase, database, "master");
            w.EnvBinary(EnvCollation, Collation, new byte[0]);
            // No language ENVCHANGE and no INFO messages are written around the LOGINACK, while
            // SQL Server also reports the session language and sends informational messages during
            // login.
            w.LoginAck();
            int size = requested >= 512 && requested <= 32767 ? requested : 4096;
            w.EnvString(EnvPacketSize, size.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
            w.Done(TokenDone, 0, 0, 0);
            Send(w);
            packetSize = size;
        }

        /// <summary>RPC: sp_executesql (id 10 or by name) with typed parameters.</summary>
        private void Rpc(byte[] m)
        {
            var r = new Reader(m, HeadersLength(m));
            string sql;
            var parameters = new Dictionary<string, object>();
            try
            {
                ushort nameLength = r.UShort();
                string proc = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "#") : r.Unicode(nameLength);
                r.UShort();
                var values = new List<object>();
                while (!r.End && r.Peek != 0x80 && r.Peek != 0xFF)
                {
                    string name = r.Unicode(r.Byte());
                    // The parameter status byte is read and dropped, so output parameters are
                    // treated as input and no RETURNVALUE token is ever sent back, unlike SQL
                    // Server, which returns the new value of each output parameter.
                    r.Byte();
                    values.Add(ReadValue(r));
                    // names compare as SQL Server compares text: trailing spaces do not count ("@FolderId " is @FolderId)
                    if (values.Count > 2) parameters[name.TrimEnd(' ').ToLowerInvariant()] = values[values.Count - 1];
                }
                // This stub serves only sp_executesql, by id 10 or by name; any other procedure,
                // including ones SQL Server itself would run, such as sp_prepare or a user
                // procedure, gets error 2812.
                if (!string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(2812, "Could not find stored procedure '" + proc + "'.");
                sql = values.Count > 0 ? values[0] as string : null;
                if (sql == null) throw new SqlError(8144, "Procedure or function sp_executesql has too many arguments specified.");
            }
            catch (SqlError e)
            {
                var w = new TokenWriter();
                w.Error(e);
                w.Done(TokenDoneProc, DoneError, 0, 0);
                Send(w);
                return;
            }
            Execute(sql, parameters, true);
        }

        /// <summary>Transaction manager request: begin / commit / rollback (save points are accepted and ignored).</summary>
        private void Transaction(byte[] m)
        {
            var r = new Reader(m, HeadersLength(m));
            var w = new TokenWriter();
            try
            {
                ushort request = r.UShort();
                long id = db.TransactionId;
                switch (request)
                {
                    case 5:
                        // Only the request type is read for a begin, so the isolation level and
                        // the transaction name that follow it in the request are ignored, whereas
                        // SQL Server applies that isolation level to the new transaction.
                        db.Begin();
                        if (db.TranCount == 1) w.EnvBinary(EnvBeginTran, BitConverter.GetBytes(db.TransactionId), new byte[0]);
                        break;
                    case 7:
                    case 8:
                        r.Unicode(r.Byte());
                        bool beginAgain = !r.End && (r.Byte() & 1) != 0;
                        if (request == 7) db.Commit();
                        else db.Rollback();
                        if (db.TranCount == 0) w.EnvBinary(request == 7 ? EnvCommitTran : EnvRollbackTran, new byte[0], BitConverter.GetBytes(id));
                        if (beginAgain)
                        {
                            db.Begin();
                            w.EnvBinary(EnvBeginTran, BitConverter.GetBytes(db.TransactionId), new byte[0]);
                        }
                        break;
                    case 9:
                        break;
                    default:
                        // SQL Server also serves the other transaction manager requests, such as
                        // DTC enlistment and promotion; this stub answers all of them with error
                        // 8525.
                        throw new SqlError(8525, "Distributed transactions are not served.");
                }
                w.Done(TokenDone, 0, 0, 0);
            }
            catch (SqlError e)
            {
                w.Error(e);
                w.Done(TokenDone, DoneError, 0, 0);
            }
            Send(w);
        }

        /// <summary>
        /// Runs a batch and replies: per statement COLMETADATA/ROW and DONE (DONEINPROC in an RPC), an ERROR token on failure.
        /// </summary>
        private void Execute(string sql, Dictionary<string, object> parameters, bool rpc)
        {
            var w = new TokenWriter();
            byte doneToken = rpc ? TokenDoneInProc : TokenDone;
            bool pending = false, failed = false;
            ushort status = 0, command = 0;
            long count = 0;
            try
            {
                foreach (var res in db.Execute(sql, parameters))
                {
                    if (pending) w.Done(doneToken, (ushort)(status | DoneMore), command, count);
                    WriteResult(w, res, out status, out command, out count);
                    pending = true;
                }
            }
            catch (Exception e)
            {
                var error = e as SqlError;
                if (error == null) log.Error("statement failed: " + sql, e);
                if (pending) w.Done(doneToken, (ushort)(status | DoneMore), command, count);
                pending = false;
                w.Error(error ?? new SqlError(50000, e.Message));
                failed = true;
            }
            if (rpc)
            {
                if (pending) w.Done(doneToken, (ushort)(status | DoneMore), command, count);
                w.ReturnStatus(0);
                w.Done(TokenDoneProc, failed ? DoneError : (ushort)0, 0, 0);
            }
            else if (pending) w.Done(TokenDone, status, command, count);
            else w.Done(TokenDone, failed ? DoneError : (ushort)0, 0, 0);
            Send(w);
        }

        private void WriteResult(TokenWriter w, StatementResult res, out ushort status, out ushort command, out long count)
        {
            status = 0;
            command = 0;
            count = Math.Max(0, res.RowsAffected);
            switch (res.Kind)
            {
                case StatementKind.Select: command = 0xC1; break;
                case StatementKind.Insert: command = 0xC3; break;
                case StatementKind.Delete: command = 0xC4; break;
                case StatementKind.Update: command = 0xC5; break;
                case StatementKind.Begin:
                    if (db.TranCount == 1) w.EnvBinary(EnvBeginTran, BitConverter.GetBytes(db.TransactionId), new byte[0]);
                    break;
                case StatementKind.Commit:
                case StatementKind.Rollback:
                    if (db.TranCount == 0) w.EnvBinary(res.Kind == StatementKind.Commit ? EnvCommitTran : EnvRollbackTran, new byte[0], BitConverter.GetBytes(db.TransactionId));
                    break;
                case StatementKind.Use:
                    w.EnvString(EnvDatabase, db.Database, shownDatabase);
                    shownDatabase = db.Database;
                    break;
            }
            if (res.RowsAffected >= 0 && command != 0) status = DoneCount;
            if (res.Columns == null) return;
            w.ColMetadata(res.Columns);
            foreach (var row in res.Rows) w.Row(res.Columns, row);
        }
        #endregion

        #region Parameter values
        /// <summary>Reads TYPE_INFO and the value of one RPC parameter.</summary>
        private static object ReadValue(Reader r)
        {
            byte type = r.Byte();
            int len;
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: return (long)r.Byte();
                case 0x32: return r.Byte() != 0;
                case 0x34: return (long)BitConverter.ToInt16(r.Bytes(2), 0);
                case 0x38: return (long)BitConverter.ToInt32(r.Bytes(4), 0);
                case 0x7F: return BitConverter.ToInt64(r.Bytes(8), 0);
                case 0x3B: return (double)BitConverter.ToSingle(r.Bytes(4), 0);
                case 0x3E: return BitConverter.ToDouble(r.Bytes(8), 0);
                case 0x3D: case 0x3A: case 0x3C: case 0x7A:
                    return Fixed(type, r.Bytes(type == 0x3D || type == 0x3C ? 8 : 4));
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
                    r.Byte();
                    len = r.Byte();
                    if (len == 0) return null;
                    var b = r.Bytes(len);
                    switch (type)
                    {
                        case 0x26: return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                        case 0x68: return b[0] != 0;
                        case 0x6D: return len == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                        case 0x24: return new Guid(b);
                        case 0x6F: return Fixed(len == 8 ? (byte)0x3D : (byte)0x3A, b);
                        default: return Fixed(len == 8 ? (byte)0x3C : (byte)0x7A, b);
                    }
                case 0x6A: case 0x6C:
                    r.Byte();
                    r.Byte();
                    byte scale = r.Byte();
                    len = r.Byte();
                    if (len == 0) return null;
                    bool positive = r.Byte() == 1;
                    var mag = new byte[16];
                    Buffer.BlockCopy(r.Bytes(len - 1), 0, mag, 0, len - 1);
                    if (BitConverter.ToInt32(mag, 12) != 0) throw new SqlError(8115, "Arithmetic overflow error converting numeric to data type numeric.");
                    return new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positive, scale);
                case 0x28: case 0x29: case 0x2A: case 0x2B:
                    byte timeScale = type == 0x28 ? (byte)0 : r.Byte();
                    len = r.Byte();
                    if (len == 0) return null;
                    var t = r.Bytes(len);
                    int timeLength = type == 0x28 ? 0 : type == 0x2B ? len - 5 : type == 0x29 ? len : len - 3;
                    long units = 0;
                    for (int i = timeLength - 1; i >= 0; i--) units = units * 256 + t[i];
                    var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - timeScale));
                    if (type == 0x29) return time;
                    var date = DateTime.MinValue.AddDays(t[timeLength] | t[timeLength + 1] << 8 | t[timeLength + 2] << 16) + time;
                    if (type == 0x2B) return new DateTimeOffset(date.AddMinutes(BitConverter.ToInt16(t, len - 2)), TimeSpan.FromMinutes(BitConverter.ToInt16(t, len - 2)));
                    return date;
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                {
                    ushort max = r.UShort();
                    byte[] collation = type == 0xA7 || type == 0xAF || type == 0xE7 || type == 0xEF ? r.Bytes(5) : null;
                    byte[] data = max == 0xFFFF ? r.Plp() : r.UShortBytes();
                    if (data == null) return null;
                    if (collation == null) return data;
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : AnsiEncoding(collation).GetString(data);
                }
                case 0x22: case 0x23: case 0x63:
                {
                    r.Bytes(4);
                    byte[] collation = type == 0x22 ? null : r.Bytes(5);
                    int n = BitConverter.ToInt32(r.Bytes(4), 0);
                    if (n < 0) return null;
                    byte[] data = r.Bytes(n);
                    if (collation == null) return data;
                    return type == 0x63 ? Encoding.Unicode.GetString(data) : AnsiEncoding(collation).GetString(data);
                }
                default:
                    // Types not listed above, such as xml, sql_variant or table-valued parameters,
                    // are refused here with error 8016, although SQL Server accepts them.
                    throw new SqlError(8016, "The incoming RPC parameter has data type 0x" + type.ToString("X2") + " that is not served.");
            }
        }

        /// <summary>datetime, smalldatetime, money, smallmoney.</summary>
        private static object Fixed(byte type, byte[] b)
        {
            switch (type)
            {
                case 0x3D: return Epoch1900.AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (10000000.0 / 300)));
                case 0x3A: return Epoch1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                case 0x3C: return (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                default: return BitConverter.ToInt32(b, 0) / 10000m;
            }
        }

        /// <summary>Code page of char/varchar data from its collation.</summary>
        private static Encoding AnsiEncoding(byte[] collation)
        {
            try
            {
                int lcid = collation[0] | collation[1] << 8 | (collation[2] & 0x0F) << 16;
                return Encoding.GetEncoding(collation[4] == 52 || lcid == 0 ? 1252 : new CultureInfo(lcid).TextInfo.ANSICodePage);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding(28591);
            }
        }
        #endregion

        #region Packets
        /// <summary>Length of ALL_HEADERS at the start of a batch, RPC or transaction request.</summary>
        private static int HeadersLength(byte[] m)
        {
            return m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;
        }

        /// <summary>Reads the packets of one message; null at end of stream.</summary>
        private byte[] ReadMessage(out byte type, out byte status)
        {
            type = status = 0;
            var body = new MemoryStream();
            bool first = true;
            while (true)
            {
                var h = ReadExact(8);
                if (h == null) return null;
                if (first)
                {
                    type = h[0];
                    status = h[1];
                    first = false;
                }
                var data = ReadExact(((h[2] << 8) | h[3]) - 8);
                if (data == null) return null;
                body.Write(data, 0, data.Length);
                if ((h[1] & 0x01) != 0) return body.ToArray();
            }
        }

        private byte[] ReadExact(int n)
        {
            var b = new byte[n];
            for (int o = 0; o < n;)
            {
                int r = stream.Read(b, o, n - o);
                if (r <= 0) return null;
                o += r;
            }
            return b;
        }

        private void Send(TokenWriter w)
        {
            SendPackets(w.ToArray());
        }

        /// <summary>Sends a reply split into packets of the agreed size.</summary>
        private void SendPackets(byte[] payload)
        {
            int max = packetSize - 8, offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, payload.Length - offset);
                bool last = offset + n >= payload.Length;
                var p = new byte[n + 8];
                p[0] = PacketReply;
                p[1] = (byte)(last ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8);
                p[3] = (byte)(n + 8);
                p[4] = (byte)(spid >> 8);
                p[5] = (byte)spid;
                p[6] = id++;
                Buffer.BlockCopy(payload, offset, p, 8, n);
                stream.Write(p, 0, p.Length);
                offset += n;
            } while (offset < payload.Length);
            stream.Flush();
        }
        #endregion

        #region Reader
        /// <summary>Little-endian reader over a request.</summary>
        private sealed class Reader
        {
            private readonly byte[] m;
            private int p;

            public Reader(byte[] m, int p) { this.m = m; this.p = p; }

            public bool End { get { return p >= m.Length; } }

            public byte Peek { get { return m[p]; } }

            public byte Byte() { return m[p++]; }

            public ushort UShort() { var v = BitConverter.ToUInt16(m, p); p += 2; return v; }

            public byte[] Bytes(int n)
            {
                if (n < 0 || p + n > m.Length) throw new SqlError(8009, "The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect.");
                var b = new byte[n];
                Buffer.BlockCopy(m, p, b, 0, n);
                p += n;
                return b;
            }

            public string Unicode(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }

            /// <summary>USHORT length (0xFFFF = NULL) and data.</summary>
            public byte[] UShortBytes() { ushort n = UShort(); return n == 0xFFFF ? null : Bytes(n); }

            /// <summary>Partially length-prefixed data (max types).</summary>
            public byte[] Plp()
            {
                ulong total = BitConverter.ToUInt64(Bytes(8), 0);
                if (total == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                int chunk;
                while ((chunk = BitConverter.ToInt32(Bytes(4), 0)) > 0) ms.Write(Bytes(chunk), 0, chunk);
                return ms.ToArray();
            }
        }
        #endregion

        #region Writer
        /// <summary>Writes reply tokens.</summary>
        private sealed class TokenWriter
        {
            private readonly MemoryStream ms = new MemoryStream();
            private readonly BinaryWriter w;

            public TokenWriter() { w = new BinaryWriter(ms); }

            public byte[] ToArray() { w.Flush(); return ms.ToArray(); }

            private void BVarChar(string s)
            {
                w.Write((byte)s.Length);
                w.Write(Encoding.Unicode.GetBytes(s));
            }

            public void EnvString(byte type, string newValue, string oldValue)
            {
                w.Write(TokenEnvChange);
                w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
                w.Write(type);
                BVarChar(newValue);
                BVarChar(oldValue);
            }

            public void EnvBinary(byte type, byte[] newValue, byte[] oldValue)
            {
                w.Write(TokenEnvChange);
                w.Write((ushort)(3 + newValue.Length + oldValue.Length));
                w.Write(type);
                w.Write((byte)newValue.Length);
                w.Write(newValue);
                w.Write((byte)oldValue.Length);
                w.Write(oldValue);
            }

            public void LoginAck()
            {
                const string program = "Microsoft SQL Server";
                w.Write(TokenLoginAck);
                w.Write((ushort)(1 + 4 + 1 + 2 * program.Length + 4));
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(program);
                w.Write(new byte[] { 13, 0, 0x0F, 0xA0 });
            }

            public void Done(byte token, ushort status, ushort command, long count)
            {
                w.Write(token);
                w.Write(status);
                w.Write(command);
                w.Write(count);
            }

            public void ReturnStatus(int value)
            {
                w.Write(TokenReturnStatus);
                w.Write(value);
            }

            public void Error(SqlError e)
            {
                string message = e.Message.Length > 4000 ? e.Message.Substring(0, 4000) : e.Message;
                const string server = "SQLSERVERSTANDIN";
                w.Write(TokenError);
                // The server name is a fixed string, the procedure name is always empty and the
                // line number is always written as 1, whereas SQL Server reports its own name and
                // the line of the batch where the error arose.
                w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
                w.Write(e.Number);
                w.Write((byte)1);
                w.Write(e.Class);
                w.Write((ushort)message.Length);
                w.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(server);
                BVarChar("");
                w.Write(1);
            }

            public void ColMetadata(List<ResultColumn> columns)
            {
                w.Write(TokenColMetadata);
                w.Write((ushort)columns.Count);
                foreach (var c in columns)
                {
                    // Every column is sent with user type 0 and only the nullable flag, so a
                    // client sees all columns as nullable and none as identity, computed or
                    // updateable, unlike SQL Server, which reports each column's real flags.
                    w.Write(0u);
                    w.Write((ushort)0x0001);
                    switch (c.Type)
                    {
                        case SqlType.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                        case SqlType.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                        case SqlType.SmallInt: w.Write((byte)0x26); w.Write((byte)2); break;
                        case SqlType.TinyInt: w.Write((byte)0x26); w.Write((byte)1); break;
                        case SqlType.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                        case SqlType.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                        case SqlType.Real: w.Write((byte)0x6D); w.Write((byte)4); break;
                        // Precision is always written as 38, whatever the column was declared
                        // with; SQL Server sends the column's own precision.
                        case SqlType.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)38); w.Write(c.Scale); break;
                        case SqlType.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                        case SqlType.DateTime2: w.Write((byte)0x2A); w.Write((byte)7); break;
                        case SqlType.Guid: w.Write((byte)0x24); w.Write((byte)16); break;
                        case SqlType.VarBinary: w.Write((byte)0xA5); w.Write((ushort)(c.Max ? 0xFFFF : 8000)); break;
                        // Any other column type, including char and varchar, goes out as nvarchar
                        // of 8000 bytes or max with one fixed collation, where SQL Server sends
                        // the column's declared type, length and collation.
                        default: w.Write((byte)0xE7); w.Write((ushort)(c.Max ? 0xFFFF : 8000)); w.Write(Collation); break;
                    }
                    BVarChar(c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name);
                }
            }

            public void Row(List<ResultColumn> columns, object[] row)
            {
                w.Write(TokenRow);
                for (int i = 0; i < columns.Count; i++)
                {
                    var c = columns[i];
                    object v = row[i];
                    if (c.Type == SqlType.NVarChar || c.Type == SqlType.VarBinary)
                    {
                        byte[] data = v == null ? null : c.Type == SqlType.NVarChar ? Encoding.Unicode.GetBytes((string)v) : (byte[])v;
                        if (c.Max)
                        {
                            if (data == null) { w.Write(ulong.MaxValue); continue; }
                            w.Write((ulong)data.Length);
                            if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                            w.Write(0);
                        }
                        else if (data == null) w.Write((ushort)0xFFFF);
                        else { w.Write((ushort)data.Length); w.Write(data); }
                        continue;
                    }
                    if (v == null) { w.Write((byte)0); continue; }
                    switch (c.Type)
                    {
                        case SqlType.Int: w.Write((byte)4); w.Write((int)(long)v); break;
                        case SqlType.BigInt: w.Write((byte)8); w.Write((long)v); break;
                        case SqlType.SmallInt: w.Write((byte)2); w.Write((short)(long)v); break;
                        case SqlType.TinyInt: w.Write((byte)1); w.Write((byte)(long)v); break;
                        case SqlType.Bit: w.Write((byte)1); w.Write((bool)v ? (byte)1 : (byte)0); break;
                        case SqlType.Float: w.Write((byte)8); w.Write((double)v); break;
                        case SqlType.Real: w.Write((byte)4); w.Write((float)(double)v); break;
                        case SqlType.Decimal:
                            var bits = decimal.GetBits(decimal.Truncate((decimal)v * Pow10(c.Scale)));
                            w.Write((byte)17);
                            w.Write((byte)(bits[3] < 0 ? 0 : 1));
                            w.Write(bits[0]);
                            w.Write(bits[1]);
                            w.Write(bits[2]);
                            w.Write(0);
                            break;
                        case SqlType.DateTime:
                            var d = (DateTime)v;
                            long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / 10000000);
                            int days = (d.Date - Epoch1900).Days;
                            if (ticks >= 300L * 86400) { ticks = 0; days++; }
                            w.Write((byte)8);
                            w.Write(days);
                            w.Write((uint)ticks);
                            break;
                        case SqlType.DateTime2:
                            var d2 = (DateTime)v;
                            w.Write((byte)8);
                            w.Write(BitConverter.GetBytes(d2.TimeOfDay.Ticks), 0, 5);
                            w.Write(BitConverter.GetBytes((d2.Date - DateTime.MinValue).Days), 0, 3);
                            break;
                        case SqlType.Guid: w.Write((byte)16); w.Write(((Guid)v).ToByteArray()); break;
                    }
                }
            }

            private static decimal Pow10(int n)
            {
                decimal r = 1;
                for (int i = 0; i < n; i++) r *= 10;
                return r;
            }
        }
        #endregion
    }
}
