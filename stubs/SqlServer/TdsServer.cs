// SQL Server stand-in (not SQL Server): the TDS listener on loopback and the protocol of one connection.
// What the client sends and expects is taken from the public MS-TDS document (TDS 7.4, no encryption).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        readonly Engine engine;
        readonly TcpListener listener;
        readonly List<TdsConnection> connections = new List<TdsConnection>();
        Thread acceptThread;
        volatile bool stopped;
        int nextSpid = 51;

        public TdsServer(Engine engine, int port = 0)
        {
            this.engine = engine;
            // Only loopback clients can connect, unlike SQL Server, which listens on the
            // interfaces it is configured for.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            acceptThread = new Thread(Accept) { IsBackground = true, Name = "tds accept" };
            acceptThread.Start();
        }

        void Accept()
        {
            while (!stopped)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    if (stopped)
                    {
                        return;
                    }
                    Thread.Sleep(10);
                    continue;
                }
                client.NoDelay = true;
                TdsConnection connection;
                lock (connections)
                {
                    connection = new TdsConnection(this, engine, client, nextSpid++ & 0x7FFF);
                    connections.Add(connection);
                }
                new Thread(connection.Run) { IsBackground = true, Name = "tds connection" }.Start();
            }
        }

        internal void Remove(TdsConnection connection)
        {
            lock (connections)
            {
                connections.Remove(connection);
            }
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
            TdsConnection[] open;
            lock (connections)
            {
                open = connections.ToArray();
            }
            foreach (TdsConnection c in open)
            {
                c.Close();
            }
        }
    }

    /// <summary>One client connection: PRELOGIN, LOGIN7, then requests until the socket closes.</summary>
    internal sealed class TdsConnection
    {
        const int DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;

        readonly TdsServer server;
        readonly Engine engine;
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly int spid;
        int packetSize = 4096;
        Session session;

        public TdsConnection(TdsServer server, Engine engine, TcpClient client, int spid)
        {
            this.server = server;
            this.engine = engine;
            this.client = client;
            this.spid = spid;
            stream = client.GetStream();
        }

        public void Close()
        {
            try
            {
                client.Close();
            }
            catch (Exception)
            {
            }
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type, status;
                    byte[] message = ReadMessage(out type, out status);
                    if (message == null || !Handle(type, status, message))
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidDataException))
                {
                    Console.Error.WriteLine("tds: connection " + spid + " ended: " + e);
                }
            }
            finally
            {
                Close();
                if (session != null)
                {
                    try
                    {
                        session.Dispose();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("tds: session " + spid + " dispose failed: " + e.Message);
                    }
                }
                server.Remove(this);
            }
        }

        /// <summary>Reads packets until EOM; the type and status are those of the first packet. Null at end of stream.</summary>
        byte[] ReadMessage(out byte type, out byte status)
        {
            type = 0;
            status = 0;
            var header = new byte[8];
            var body = new MemoryStream();
            bool first = true;
            while (true)
            {
                if (!ReadFully(header, first))
                {
                    return null;
                }
                int length = (header[2] << 8) | header[3];
                if (length < 8)
                {
                    throw new InvalidDataException("bad packet length");
                }
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                var data = new byte[length - 8];
                ReadFully(data, false);
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return body.ToArray();
                }
            }
        }

        bool ReadFully(byte[] buffer, bool endAllowed)
        {
            int at = 0;
            while (at < buffer.Length)
            {
                int n = stream.Read(buffer, at, buffer.Length - at);
                if (n <= 0)
                {
                    if (at == 0 && endAllowed)
                    {
                        return false;
                    }
                    throw new IOException("connection closed inside a packet");
                }
                at += n;
            }
            return true;
        }

        void Send(TdsWriter w)
        {
            byte[] packets = TdsWriter.Packets(w.ToArray(), packetSize, spid);
            stream.Write(packets, 0, packets.Length);
        }

        /// <summary>Answers one message; false ends the connection.</summary>
        bool Handle(byte type, byte status, byte[] message)
        {
            switch (type)
            {
                case 0x12:
                    PreLogin();
                    return true;
                case 0x10:
                    return Login(message);
                case 0x06:
                {
                    var w = new TdsWriter();
                    w.Done(DoneToken, 0x0020, 0, 0);
                    Send(w);
                    return true;
                }
                case 0x01:
                case 0x03:
                case 0x0E:
                    if (session == null)
                    {
                        return false;
                    }
                    Send(Request(type, status, message));
                    return true;
                // Any other message type ends the connection, SSPI and bulk load among them, both
                // of which SQL Server answers.
                default:
                    return false;
            }
        }

        void PreLogin()
        {
            // options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator; then their data
            byte[][] values =
            {
                new byte[] { 12, 0, 0x07, 0xD0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0x00 }
            };
            // The last option, MARS, is sent as off, so clients can't open multiple active result
            // sets here as they can against SQL Server.
            var w = new TdsWriter();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.Byte(i);
                w.Byte(offset >> 8);
                w.Byte(offset);
                w.Byte(0);
                w.Byte(values[i].Length);
                offset += values[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] v in values)
            {
                w.Bytes(v);
            }
            Send(w);
        }

        bool Login(byte[] m)
        {
            Func<int, string> field = at =>
            {
                int offset = m[at] | (m[at + 1] << 8);
                int chars = m[at + 2] | (m[at + 3] << 8);
                return Encoding.Unicode.GetString(m, offset, chars * 2);
            };
            // No authentication takes place: the user name and password fields are never read, so
            // any login that names a database the engine opens succeeds, where SQL Server would
            // reject bad credentials.
            int requested = BitConverter.ToInt32(m, 8);
            string database = field(68);
            var w = new TdsWriter();
            try
            {
                session = engine.OpenSession(database);
            }
            catch (Exception e)
            {
                var se = e as SqlErrorException;
                w.Error(se != null ? se.Number : 4060, se != null ? Math.Max((byte)11, se.Class) : (byte)11, e.Message);
                w.Done(DoneToken, 0x0002, 0, 0);
                Send(w);
                return false;
            }
            w.EnvChange(1, session.Database, "master");
            w.EnvChange(7, TdsWriter.Collation, new byte[0]);
            w.LoginAck();
            int size = requested < 512 ? 4096 : Math.Min(requested, 32767);
            w.EnvChange(4, size.ToString(CultureInfo.InvariantCulture), "4096");
            w.Done(DoneToken, 0, 0, 0);
            Send(w);
            packetSize = size;
            return true;
        }

        /// <summary>SQL batch, RPC or transaction manager request: the whole response, final DONE included.</summary>
        TdsWriter Request(byte type, byte status, byte[] message)
        {
            int finalToken = type == 0x03 ? DoneProcToken : DoneToken;
            long transaction = session.TransactionId;
            string database = session.Database;
            bool rolledBack = false;    // a transaction that ended here is told to the client as rolled back, not committed
            var w = new TdsWriter();
            DoneItem final;
            try
            {
                // Both reset bits are handled alike, resetting the session and ending any
                // transaction, whereas SQL Server keeps the open transaction when only the
                // skip-transaction reset (0x10) is set.
                if ((status & 0x18) != 0)
                {
                    rolledBack = transaction != 0;
                    session.Reset();
                    database = session.Database;
                }
                var r = new TdsReader(message);
                r.SkipAllHeaders();
                if (type == 0x01)
                {
                    string sql = r.Rest();
                    final = Items(w, session.ExecuteBatch(sql), false, ref rolledBack);
                    rolledBack |= sql.IndexOf("rollback", StringComparison.OrdinalIgnoreCase) >= 0;
                }
                else if (type == 0x03)
                {
                    final = Rpcs(w, r, ref rolledBack);
                }
                else
                {
                    final = new DoneItem();
                    rolledBack |= TransactionRequest(r);
                }
            }
            catch (Exception e)
            {
                w = new TdsWriter();
                var se = e as SqlErrorException;
                if (se != null)
                {
                    w.Error(se.Number, Math.Max((byte)11, se.Class), se.Message);
                }
                else if (e is UnsupportedParameterException)
                {
                    w.Error(50000, 16, e.Message);
                }
                else
                {
                    w.Error(50000, 16, "SQL Server stand-in: " + e.GetType().Name + ": " + e.Message);
                }
                final = new DoneItem { Error = true };
                rolledBack = true;
            }
            w.TransactionChange(transaction, session.TransactionId, rolledBack);
            if (session.Database != database)
            {
                w.EnvChange(1, session.Database, database);
            }
            w.Done(finalToken, final, false);
            return w;
        }

        /// <summary>
        /// Writes the engine's items; returns the item for the final DONE (batch) or DONEPROC (RPC), which the
        /// caller writes. In an RPC every DoneItem is a DONEINPROC, except a last one after the return status/values.
        /// </summary>
        DoneItem Items(TdsWriter w, List<ResultItem> items, bool rpc, ref bool sawError)
        {
            int count = items.Count;
            DoneItem final = null;
            if (count > 0 && items[count - 1] is DoneItem)
            {
                bool procEnd = !rpc || (count > 1 && (items[count - 2] is ReturnStatusItem || items[count - 2] is ReturnValueItem));
                if (procEnd)
                {
                    final = (DoneItem)items[count - 1];
                    count--;
                }
            }
            bool error = false;
            for (int i = 0; i < count; i++)
            {
                ResultItem item = items[i];
                if (item is ResultSet)
                {
                    w.ResultSet((ResultSet)item);
                }
                else if (item is DoneItem)
                {
                    var d = (DoneItem)item;
                    error |= d.Error;
                    w.Done(rpc ? DoneInProcToken : DoneToken, d, true);
                }
                else if (item is MessageItem)
                {
                    var m = (MessageItem)item;
                    error |= m.Class >= 11;
                    w.Message(m);
                }
                else if (item is ReturnStatusItem)
                {
                    w.ReturnStatus(((ReturnStatusItem)item).Value);
                }
                else if (item is ReturnValueItem)
                {
                    w.ReturnValue((ReturnValueItem)item);
                }
            }
            sawError |= error || (final != null && final.Error);
            return final ?? new DoneItem { Error = error };
        }

        /// <summary>One or more RPCs (separated by a batch flag); the DONEPROC of all but the last has MORE.</summary>
        DoneItem Rpcs(TdsWriter w, TdsReader r, ref bool sawError)
        {
            while (true)
            {
                string name = r.ProcName();
                r.UShort();     // option flags
                var parameters = new List<RpcParameter>();
                while (!r.AtRpcEnd())
                {
                    parameters.Add(r.Parameter());
                }
                DoneItem final = Items(w, session.ExecuteRpc(name, parameters), true, ref sawError);
                if (r.AtEnd)
                {
                    return final;
                }
                r.Byte();
                if (r.AtEnd)
                {
                    return final;
                }
                w.Done(DoneProcToken, final, true);
            }
        }

        /// <summary>Begin, commit or rollback; returns true when a transaction was rolled back.</summary>
        bool TransactionRequest(TdsReader r)
        {
            int request = r.UShort();
            switch (request)
            {
                // The transaction's name comes with its length in bytes (SqlClient writes it so), not in characters.
                case 5:     // TM_BEGIN_XACT: isolation level, name
                    // The requested isolation level is skipped and the transaction's name is
                    // discarded, while SQL Server applies both. The same happens for a transaction
                    // begun through flag 0x01 at 880.
                    r.Byte();
                    r.Bytes(r.Byte());
                    session.BeginTransaction();
                    return false;
                case 7:     // TM_COMMIT_XACT / TM_ROLLBACK_XACT: name, flags (0x01: begin a new one: isolation, name)
                case 8:
                {
                    r.Bytes(r.Byte());
                    int flags = r.AtEnd ? 0 : r.Byte();
                    if (request == 7)
                    {
                        session.Commit();
                    }
                    else
                    {
                        session.Rollback();
                    }
                    if ((flags & 0x01) != 0)
                    {
                        session.BeginTransaction();
                    }
                    return request == 8;
                }
                default:
                    // Save points and distributed-transaction requests, which SQL Server takes,
                    // get an error here instead.
                    throw new SqlErrorException("The SQL Server stand-in does not take transaction manager request " + request + ".");
            }
        }
    }
}
