// Stands in for Microsoft SQL Server: the TDS 7.4 side of one client connection (prelogin without
// encryption, login, SQL batches, RPC calls of sp_executesql and of stored procedures, transaction
// requests, result sets and errors).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    class TdsConnection
    {
        const byte Batch = 1, Rpc = 3, Reply = 4, Attention = 6, Transaction = 14, Login = 16, Prelogin = 18;
        const ushort DoneMore = 1, DoneError = 2, DoneAttention = 0x20;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        readonly TcpClient client;
        readonly Stream stream;
        readonly string dataDir;
        Session session;
        int packetSize = 4096;
        byte packetId;
        long transaction;

        public TdsConnection(TcpClient client, string dataDir)
        {
            this.client = client;
            this.dataDir = dataDir;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] msg;
                while ((msg = Receive(out type)) != null)
                {
                    var w = new TokenWriter();
                    switch (type)
                    {
                        case Prelogin: Send(PreloginReply()); continue;
                        case Login: DoLogin(msg, w); break;
                        case Batch: DoBatch(msg, w); break;
                        case Rpc: DoRpc(msg, w); break;
                        case Transaction: DoTransaction(msg, w); break;
                        case Attention: w.Done(0xFD, DoneAttention, 0, 0); break;
                        default: throw new InvalidDataException("TDS packet type " + type + " is not supported.");
                    }
                    Send(w.ToArray());
                    if (type == Login) packetSize = w.PacketSize;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            finally
            {
                if (session != null) session.Dispose();
                client.Close();
            }
        }

        byte[] ReadExact(int n, bool eofOk)
        {
            var buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = stream.Read(buf, got, n - got);
                if (r == 0)
                {
                    if (got == 0 && eofOk) return null;
                    throw new IOException("connection closed");
                }
                got += r;
            }
            return buf;
        }

        byte[] Receive(out byte type)
        {
            var body = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] h = ReadExact(8, body.Length == 0);
                if (h == null) return null;
                type = h[0];
                int len = (h[2] << 8) | h[3];
                body.Write(ReadExact(len - 8, false), 0, len - 8);
                if ((h[1] & 1) != 0) return body.ToArray();
            }
        }

        void Send(byte[] data)
        {
            int chunk = packetSize - 8, off = 0;
            do
            {
                int n = Math.Min(chunk, data.Length - off);
                bool last = off + n >= data.Length;
                var h = new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, ++packetId, 0 };
                stream.Write(h, 0, 8);
                stream.Write(data, off, n);
                off += n;
            } while (off < data.Length);
            stream.Flush();
        }

        static byte[] PreloginReply()
        {
            // VERSION 15.0.2000, ENCRYPTION not supported, INSTOPT, THREADID, MARS off.
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var ms = new MemoryStream();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                ms.Write(new byte[] { (byte)(i == 4 ? 4 : i), (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length }, 0, 5);
                offset += values[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (var v in values) ms.Write(v, 0, v.Length);
            return ms.ToArray();
        }

        static string LoginString(byte[] msg, int at)
        {
            int ib = BitConverter.ToUInt16(msg, at), cch = BitConverter.ToUInt16(msg, at + 2);
            return Encoding.Unicode.GetString(msg, ib, cch * 2);
        }

        void DoLogin(byte[] msg, TokenWriter w)
        {
            int requested = BitConverter.ToInt32(msg, 8);
            string user = LoginString(msg, 40);
            string database = LoginString(msg, 68);
            if (database == "") database = "master";
            try
            {
                session = new Session(dataDir, database);
            }
            catch (SqlError e)
            {
                w.Error(e.Number, 11, e.Message);
                w.Error(18456, 14, "Login failed for user '" + user + "'.");
                w.Done(0xFD, DoneError, 0, 0);
                return;
            }
            w.EnvChange(1, TokenWriter.BVarChar(database), TokenWriter.BVarChar("master"));
            w.EnvChange(7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
            w.LoginAck();
            w.PacketSize = requested >= 512 && requested <= 32767 ? requested : 4096;
            w.EnvChange(4, TokenWriter.BVarChar(w.PacketSize.ToString(CultureInfo.InvariantCulture)), TokenWriter.BVarChar("4096"));
            w.Done(0xFD, 0, 0, 0);
        }

        static int SkipHeaders(byte[] msg) { return BitConverter.ToInt32(msg, 0); }

        void DoBatch(byte[] msg, TokenWriter w)
        {
            int at = SkipHeaders(msg);
            string sql = Encoding.Unicode.GetString(msg, at, msg.Length - at);
            Run(w, 0xFD, () => session.Execute(sql, null, r => w.Result(r, 0xFD)));
            w.Done(0xFD, 0, 0, 0, true);
        }

        void DoRpc(byte[] msg, TokenWriter w)
        {
            var r = new BinaryReader(new MemoryStream(msg));
            r.BaseStream.Position = SkipHeaders(msg);
            ushort nameLen = r.ReadUInt16();
            string proc;
            if (nameLen == 0xFFFF)
            {
                ushort id = r.ReadUInt16();
                proc = id == 10 ? "sp_executesql" : "#" + id;
            }
            else proc = Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
            r.ReadUInt16(); // option flags
            var args = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < msg.Length)
            {
                byte nl = r.ReadByte();
                if (nl == 0xFF || nl == 0x80) break; // a second call in the same request is not used by the callers
                string name = Encoding.Unicode.GetString(r.ReadBytes(nl * 2));
                r.ReadByte(); // status flags
                args.Add(new KeyValuePair<string, object>(name, TypeReader.ReadValue(r)));
            }
            Run(w, 0xFF, () =>
            {
                if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    var values = args.Skip(2).ToDictionary(a => a.Key.Trim().ToLowerInvariant(), a => a.Value);
                    session.Execute((string)args[0].Value, values, res => w.Result(res, 0xFF));
                }
                else
                {
                    var values = args.ToDictionary(a => a.Key.Trim().ToLowerInvariant(), a => a.Value);
                    session.ExecuteProcedure(proc, values, res => w.Result(res, 0xFF));
                }
                w.ReturnStatus(0);
            });
            w.Done(0xFE, 0, 0, 0, true);
        }

        /// <summary>Runs work; a failure becomes an ERROR token, which SqlClient raises as SqlException.</summary>
        static void Run(TokenWriter w, byte doneToken, Action work)
        {
            try
            {
                work();
            }
            catch (SqlError e)
            {
                w.Error(e.Number, 16, e.Message);
                w.Done(doneToken, DoneError | DoneMore, 0, 0);
            }
            catch (Exception e) when (!(e is IOException))
            {
                w.Error(50000, 16, e.Message);
                w.Done(doneToken, DoneError | DoneMore, 0, 0);
            }
        }

        void DoTransaction(byte[] msg, TokenWriter w)
        {
            int at = SkipHeaders(msg);
            ushort request = BitConverter.ToUInt16(msg, at);
            byte[] none = { 0 };
            try
            {
                switch (request)
                {
                    case 5: // begin
                        session.Begin();
                        transaction++;
                        w.EnvChange(8, new byte[] { 8 }.Concat(BitConverter.GetBytes(transaction)).ToArray(), none);
                        break;
                    case 7: // commit
                        session.Commit();
                        w.EnvChange(9, none, new byte[] { 8 }.Concat(BitConverter.GetBytes(transaction)).ToArray());
                        break;
                    case 8: // rollback
                        session.Rollback();
                        w.EnvChange(10, none, new byte[] { 8 }.Concat(BitConverter.GetBytes(transaction)).ToArray());
                        break;
                    default:
                        throw new SqlError(50000, "Transaction request " + request + " is not supported.");
                }
            }
            catch (Exception e) when (!(e is IOException))
            {
                w.Error(e is SqlError s ? s.Number : 50000, 16, e.Message);
                w.Done(0xFD, DoneError, 0, 0);
                return;
            }
            w.Done(0xFD, 0, 0, 0);
        }
    }
}
