// Stands in for Microsoft SQL Server: writes the TDS tokens of a reply (LOGINACK, ENVCHANGE,
// COLMETADATA, ROW, DONE, ERROR). A result column's TDS type comes from its declared column type,
// or from its values where SQLite knows none (expressions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    class TokenWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        long lastDone = -1;
        public int PacketSize = 4096;

        public TokenWriter() { w = new BinaryWriter(ms, Encoding.Unicode); }

        public byte[] ToArray() { return ms.ToArray(); }

        public static byte[] BVarChar(string s)
        {
            return new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
        }

        void UsVarChar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        public void LoginAck()
        {
            byte[] name = BVarChar("Microsoft SQL Server");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            w.Write(name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        }

        public void Error(int number, byte severity, string message)
        {
            byte[] server = BVarChar("127.0.0.1"), proc = BVarChar("");
            if (message.Length > 4000) message = message.Substring(0, 4000);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + server.Length + proc.Length + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write(severity);
            UsVarChar(message);
            w.Write(server);
            w.Write(proc);
            w.Write(1);
        }

        public void ReturnStatus(int value) { w.Write((byte)0x79); w.Write(value); }

        /// <summary>Writes a DONE, DONEPROC or DONEINPROC token. final ends the reply: it clears the
        /// "more" bit of a DONE of the same kind written last, or writes a new one.</summary>
        public void Done(byte token, ushort status, ushort curCmd, long count, bool final = false)
        {
            if (final && lastDone >= 0 && lastDone == ms.Length - 13 && ms.GetBuffer()[lastDone] == token)
            {
                ms.GetBuffer()[lastDone + 1] &= 0xFE;
                return;
            }
            lastDone = ms.Length;
            w.Write(token);
            w.Write(status);
            w.Write(curCmd);
            w.Write(count);
        }

        enum T { Int, BigInt, SmallInt, TinyInt, Bit, Real, Float, DateTime, Date, Time, DateTime2, NVarChar, NVarCharMax, VarBinary, Guid }

        /// <summary>SQLite reports a storage class in capitals where a result column has no declared type.</summary>
        public static bool IsStorageClass(string declared)
        {
            return string.IsNullOrEmpty(declared) || declared == "INTEGER" || declared == "REAL" || declared == "TEXT" || declared == "BLOB";
        }

        static T? FromDeclared(string declared)
        {
            if (IsStorageClass(declared)) return null;
            string d = declared;
            int paren = d.IndexOf('(');
            if (paren >= 0) d = d.Substring(0, paren);
            switch (d.Trim().ToLowerInvariant())
            {
                case "int": case "integer": return T.Int;
                case "bigint": return T.BigInt;
                case "smallint": return T.SmallInt;
                case "tinyint": return T.TinyInt;
                case "bit": return T.Bit;
                case "real": return T.Real;
                case "float": case "decimal": case "numeric": case "money": case "smallmoney": return T.Float;
                case "datetime": case "smalldatetime": return T.DateTime;
                case "datetime2": return T.DateTime2;
                case "date": return T.Date;
                case "time": return T.Time;
                case "varbinary": case "binary": case "image": return T.VarBinary;
                case "uniqueidentifier": return T.Guid;
                default: return T.NVarChar;
            }
        }

        static T FromValues(IEnumerable<object> values)
        {
            bool any = false, real = false, text = false, blob = false, big = false;
            foreach (object v in values)
            {
                if (v == null || v is DBNull) continue;
                any = true;
                if (v is long l) big |= l < int.MinValue || l > int.MaxValue;
                else if (v is double) real = true;
                else if (v is byte[]) blob = true;
                else text = true;
            }
            if (!any) return T.Int;
            if (text) return T.NVarChar;
            if (blob) return T.VarBinary;
            if (real) return T.Float;
            return big ? T.BigInt : T.Int;
        }

        public void Result(Result r, byte doneToken)
        {
            if (!r.IsQuery)
            {
                if (r.Count >= 0) Done(doneToken, 1 | 0x10, 0xC3, r.Count);
                else Done(doneToken, 1, 0xC6, 0);
                return;
            }
            int n = r.Names.Length;
            var types = new T[n];
            for (int i = 0; i < n; i++)
            {
                types[i] = FromDeclared(r.Types[i]) ?? FromValues(r.Rows.Select(row => row[i]));
                if (types[i] == T.NVarChar && r.Rows.Any(row => row[i] is string s && s.Length > 4000)) types[i] = T.NVarCharMax;
            }
            w.Write((byte)0x81);
            w.Write((ushort)n);
            for (int i = 0; i < n; i++)
            {
                w.Write(0);               // user type
                w.Write((ushort)0x0009);  // nullable, updatable unknown
                TypeInfo(types[i]);
                w.Write(BVarChar(r.Names[i]));
            }
            foreach (var row in r.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < n; i++) Value(types[i], row[i]);
            }
            Done(doneToken, 1 | 0x10, 0xC1, r.Rows.Count);
        }

        void TypeInfo(T t)
        {
            switch (t)
            {
                case T.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                case T.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                case T.SmallInt: w.Write((byte)0x26); w.Write((byte)2); break;
                case T.TinyInt: w.Write((byte)0x26); w.Write((byte)1); break;
                case T.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case T.Real: w.Write((byte)0x6D); w.Write((byte)4); break;
                case T.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                case T.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                case T.Date: w.Write((byte)0x28); break;
                case T.Time: w.Write((byte)0x29); w.Write((byte)7); break;
                case T.DateTime2: w.Write((byte)0x2A); w.Write((byte)7); break;
                case T.Guid: w.Write((byte)0x24); w.Write((byte)16); break;
                case T.VarBinary: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
                case T.NVarChar: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
            }
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        void Value(T t, object v)
        {
            if (v is DBNull) v = null;
            if (v != null && (t == T.DateTime || t == T.Date || t == T.DateTime2))
            {
                v = Functions.ToDateTime(v);
            }
            else if (v != null && t == T.Time)
            {
                TimeSpan ts;
                DateTime? dt;
                if (TimeSpan.TryParse(Convert.ToString(v, Inv), Inv, out ts)) v = ts;
                else v = (dt = Functions.ToDateTime(v)) == null ? (object)null : dt.Value.TimeOfDay;
            }
            else if (v is string s && (t <= T.Float))
            {
                double d;
                if (t == T.Bit && (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("false", StringComparison.OrdinalIgnoreCase))) v = s.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1.0 : 0.0;
                else v = double.TryParse(s, NumberStyles.Float, Inv, out d) ? (object)d : null;
            }
            switch (t)
            {
                case T.Int: case T.BigInt: case T.SmallInt: case T.TinyInt:
                    if (v == null) { w.Write((byte)0); break; }
                    long l = Convert.ToInt64(v, Inv);
                    if (t == T.Int) { w.Write((byte)4); w.Write((int)l); }
                    else if (t == T.BigInt) { w.Write((byte)8); w.Write(l); }
                    else if (t == T.SmallInt) { w.Write((byte)2); w.Write((short)l); }
                    else { w.Write((byte)1); w.Write((byte)l); }
                    break;
                case T.Bit:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)1); w.Write((byte)(Convert.ToDouble(v, Inv) != 0 ? 1 : 0));
                    break;
                case T.Real:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)4); w.Write(Convert.ToSingle(v, Inv));
                    break;
                case T.Float:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)8); w.Write(Convert.ToDouble(v, Inv));
                    break;
                case T.DateTime:
                    if (v == null) { w.Write((byte)0); break; }
                    DateTime d1 = (DateTime)v;
                    w.Write((byte)8);
                    w.Write((int)(d1.Date - new DateTime(1900, 1, 1)).TotalDays);
                    w.Write((uint)Math.Min(25919999, Math.Round(d1.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond)));
                    break;
                case T.Date:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)3); Days((DateTime)v);
                    break;
                case T.Time:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)5); Ticks(((TimeSpan)v).Ticks);
                    break;
                case T.DateTime2:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)8); Ticks(((DateTime)v).TimeOfDay.Ticks); Days((DateTime)v);
                    break;
                case T.Guid:
                    Guid g;
                    if (v == null || !Guid.TryParse(Convert.ToString(v, Inv), out g)) { w.Write((byte)0); break; }
                    w.Write((byte)16); w.Write(g.ToByteArray());
                    break;
                case T.VarBinary:
                    byte[] b = v as byte[] ?? (v == null ? null : Encoding.UTF8.GetBytes(Convert.ToString(v, Inv)));
                    Plp(b);
                    break;
                case T.NVarChar:
                    if (v == null) { w.Write((ushort)0xFFFF); break; }
                    byte[] s1 = Encoding.Unicode.GetBytes(Text(v));
                    w.Write((ushort)s1.Length); w.Write(s1);
                    break;
                default:
                    Plp(v == null ? null : Encoding.Unicode.GetBytes(Text(v)));
                    break;
            }
        }

        static string Text(object v)
        {
            if (v is double d) return d.ToString("R", Inv);
            if (v is byte[] b) return Encoding.UTF8.GetString(b);
            return Convert.ToString(v, Inv);
        }

        void Days(DateTime d)
        {
            int days = (int)(d.Date - DateTime.MinValue).TotalDays;
            w.Write((byte)days); w.Write((byte)(days >> 8)); w.Write((byte)(days >> 16));
        }

        void Ticks(long ticks)
        {
            for (int i = 0; i < 5; i++) w.Write((byte)(ticks >> (8 * i)));
        }

        void Plp(byte[] data)
        {
            if (data == null) { w.Write(ulong.MaxValue); return; }
            w.Write((ulong)data.Length);
            if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
            w.Write(0);
        }
    }
}
