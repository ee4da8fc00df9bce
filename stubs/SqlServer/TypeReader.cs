// Stands in for Microsoft SQL Server: reads the typed parameter values of an RPC call (TYPE_INFO
// followed by the value) into values SQLite binds. Dates and times become text in the stored format.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    static class TypeReader
    {
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        public static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            int len, scale = 0;
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: // INTN BITN FLTN MONEYN DATETIMN GUIDN
                    r.ReadByte();
                    len = r.ReadByte();
                    if (len == 0) return null;
                    return Fixed(type, r.ReadBytes(len));
                case 0x30: return (long)r.ReadByte();      // INT1
                case 0x34: return (long)r.ReadInt16();     // INT2
                case 0x38: return (long)r.ReadInt32();     // INT4
                case 0x7F: return r.ReadInt64();           // INT8
                case 0x32: return r.ReadByte() != 0 ? 1L : 0L; // BIT
                case 0x3E: return r.ReadDouble();          // FLT8
                case 0x3B: return (double)r.ReadSingle();  // FLT4
                case 0x3D: return Fixed(0x6F, r.ReadBytes(8)); // DATETIME
                case 0x6A: case 0x6C: // DECIMALN NUMERICN
                    r.ReadByte(); r.ReadByte(); scale = r.ReadByte();
                    len = r.ReadByte();
                    if (len == 0) return null;
                    byte sign = r.ReadByte();
                    var mag = new byte[16];
                    r.ReadBytes(len - 1).CopyTo(mag, 0);
                    var dec = new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), sign == 0, (byte)scale);
                    return (double)dec;
                case 0x28: // DATEN
                    len = r.ReadByte();
                    if (len == 0) return null;
                    return DateTime.MinValue.AddDays(Int(r.ReadBytes(3))).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case 0x29: case 0x2A: case 0x2B: // TIMEN DATETIME2N DATETIMEOFFSETN
                    scale = r.ReadByte();
                    len = r.ReadByte();
                    if (len == 0) return null;
                    int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    long ticks = Int(r.ReadBytes(timeLen));
                    for (int i = scale; i < 7; i++) ticks *= 10;
                    if (type == 0x29) return new TimeSpan(ticks).ToString("c", CultureInfo.InvariantCulture);
                    DateTime dt = DateTime.MinValue.AddDays(Int(r.ReadBytes(3))).AddTicks(ticks);
                    if (type == 0x2B) dt = dt.AddMinutes(r.ReadInt16());
                    return dt.ToString(Functions.DateTimeFormat, CultureInfo.InvariantCulture);
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // N/VARCHAR, N/CHAR, VARBINARY, BINARY
                    int max = r.ReadUInt16();
                    if (type != 0xA5 && type != 0xAD) r.ReadBytes(5); // collation
                    byte[] data = max == 0xFFFF ? Plp(r) : Short(r);
                    if (data == null) return null;
                    if (type == 0xA5 || type == 0xAD) return data;
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                default:
                    throw new SqlError(8016, "The parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        static long Int(byte[] b)
        {
            long v = 0;
            for (int i = b.Length - 1; i >= 0; i--) v = (v << 8) | b[i];
            return v;
        }

        static object Fixed(byte type, byte[] b)
        {
            switch (type)
            {
                case 0x26: return b.Length == 1 ? b[0] : b.Length == 2 ? BitConverter.ToInt16(b, 0) : b.Length == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                case 0x68: return b[0] != 0 ? 1L : 0L;
                case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case 0x6E: return b.Length == 4 ? BitConverter.ToInt32(b, 0) / 10000.0 : ((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000.0;
                case 0x24: return new Guid(b).ToString().ToUpperInvariant();
                default:
                    DateTime d = b.Length == 4
                        ? Base1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : Base1900.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
                    return d.ToString(Functions.DateTimeFormat, CultureInfo.InvariantCulture);
            }
        }

        static byte[] Short(BinaryReader r)
        {
            int n = r.ReadUInt16();
            return n == 0xFFFF ? null : r.ReadBytes(n);
        }

        static byte[] Plp(BinaryReader r)
        {
            ulong total = r.ReadUInt64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            int chunk;
            while ((chunk = r.ReadInt32()) != 0) ms.Write(r.ReadBytes(chunk), 0, chunk);
            return ms.ToArray();
        }
    }
}
