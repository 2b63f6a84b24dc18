// SQL Server stand-in (not SQL Server): builds the TDS tokens of a response and cuts them into packets.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsWriter
    {
        /// <summary>Chinese_PRC_CI_AS: LCID 0x0804, ignore case, kana and width, sort id 0.</summary>
        public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
        public const string ServerName = "STANDIN";

        readonly MemoryStream buffer = new MemoryStream();

        public byte[] ToArray()
        {
            return buffer.ToArray();
        }

        public void Byte(int v)
        {
            buffer.WriteByte((byte)v);
        }

        public void UShort(int v)
        {
            Byte(v);
            Byte(v >> 8);
        }

        public void Int(int v)
        {
            UShort(v);
            UShort(v >> 16);
        }

        public void Long(long v)
        {
            Int((int)v);
            Int((int)(v >> 32));
        }

        public void Bytes(byte[] b)
        {
            buffer.Write(b, 0, b.Length);
        }

        public void BVarChar(string s)
        {
            s = s ?? "";
            if (s.Length > 255)
            {
                s = s.Substring(0, 255);
            }
            Byte(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void UsVarChar(string s)
        {
            UShort(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>A token with a 2-byte length: the body is built by a writer of its own.</summary>
        void WithLength(int token, TdsWriter body)
        {
            byte[] b = body.ToArray();
            Byte(token);
            UShort(b.Length);
            Bytes(b);
        }

        // ---- tokens ----

        public void LoginAck()
        {
            var b = new TdsWriter();
            b.Byte(1);                                   // interface: SQL
            b.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            b.BVarChar("Microsoft SQL Server");
            b.Bytes(new byte[] { 12, 0, 0x07, 0xD0 });  // 12.0.2000
            // These interface, TDS version and server version bytes are fixed whatever the
            // client's login asked for, whereas SQL Server answers with its own build and the TDS
            // version it agrees with the client.
            WithLength(0xAD, b);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            var b = new TdsWriter();
            b.Byte(type);
            b.BVarChar(newValue);
            b.BVarChar(oldValue);
            WithLength(0xE3, b);
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            var b = new TdsWriter();
            b.Byte(type);
            b.Byte(newValue.Length);
            b.Bytes(newValue);
            b.Byte(oldValue.Length);
            b.Bytes(oldValue);
            WithLength(0xE3, b);
        }

        /// <summary>The ENVCHANGE tokens that tell the client its transaction ended and/or began.</summary>
        public void TransactionChange(long oldId, long newId, bool rolledBack)
        {
            if (oldId == newId)
            {
                return;
            }
            if (oldId != 0)
            {
                EnvChange(rolledBack ? 9 : 10, new byte[0], BitConverter.GetBytes(oldId));
            }
            if (newId != 0)
            {
                EnvChange(8, BitConverter.GetBytes(newId), new byte[0]);
            }
        }

        public void Done(int token, int status, int curCmd, long count)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            Long(count);
        }

        public void Done(int token, DoneItem d, bool more)
        {
            int status = (more ? 0x01 : 0) | (d.Error ? 0x02 : 0) | (d.RowCount.HasValue ? 0x10 : 0);
            int cmd;
            switch (d.Kind)
            {
                case StatementKind.Select: cmd = 0xC1; break;
                case StatementKind.Insert: cmd = 0xC3; break;
                case StatementKind.Delete: cmd = 0xC4; break;
                case StatementKind.Update: cmd = 0xC5; break;
                default: cmd = 0; break;
            }
            Done(token, status, cmd, d.RowCount ?? 0);
        }

        public void Message(MessageItem m)
        {
            string text = m.Message ?? "";
            if (text.Length > 4000)
            {
                text = text.Substring(0, 4000);
            }
            var b = new TdsWriter();
            b.Int(m.Number);
            b.Byte(m.State);
            b.Byte(m.Class);
            b.UsVarChar(text);
            b.BVarChar(ServerName);
            b.BVarChar(m.Procedure);
            b.Int(m.Line);
            WithLength(m.Class >= 11 ? 0xAA : 0xAB, b);
        }

        public void Error(int number, byte cls, string text)
        {
            Message(new MessageItem { Number = number, Class = cls, Message = text });
        }

        public void ReturnStatus(int value)
        {
            Byte(0x79);
            Int(value);
        }

        public void ReturnValue(ReturnValueItem r)
        {
            string name = r.Name ?? "";
            if (name.Length > 0 && name[0] != '@')
            {
                name = "@" + name;
            }
            bool max = NeedsMax(r.Type, r.Value);
            Byte(0xAC);
            UShort(r.Ordinal);
            BVarChar(name);
            Byte(0x01);     // output parameter
            Int(0);         // user type
            UShort(0x01);   // nullable
            TypeInfo(r.Type, r.Precision, r.Scale, max, true);
            Value(r.Type, r.Precision, r.Scale, max, true, r.Value);
        }

        /// <summary>COLMETADATA, TABNAME and COLINFO (browse mode) and one ROW token per row.</summary>
        public void ResultSet(ResultSet rs)
        {
            int n = rs.Columns.Count;
            var max = new bool[n];
            var nullable = new bool[n];
            for (int i = 0; i < n; i++)
            {
                nullable[i] = rs.Columns[i].Nullable;
                foreach (object[] row in rs.Rows)
                {
                    object v = i < row.Length ? row[i] : null;
                    max[i] |= NeedsMax(rs.Columns[i].Type, v);
                    nullable[i] |= v == null || v is DBNull;
                }
            }
            Byte(0x81);
            UShort(n);
            for (int i = 0; i < n; i++)
            {
                ColumnInfo c = rs.Columns[i];
                Int(0);
                UShort((nullable[i] ? 0x01 : 0) | (c.IsIdentity ? 0x10 : 0x08));
                TypeInfo(c.Type, c.Precision, c.Scale, max[i], nullable[i]);
                BVarChar(c.Name);
            }
            if (rs.BrowseInfo)
            {
                BrowseInfo(rs.Columns);
            }
            foreach (object[] row in rs.Rows)
            {
                Byte(0xD1);
                for (int i = 0; i < n; i++)
                {
                    ColumnInfo c = rs.Columns[i];
                    Value(c.Type, c.Precision, c.Scale, max[i], nullable[i], i < row.Length ? row[i] : DBNull.Value);
                }
            }
        }

        void BrowseInfo(List<ColumnInfo> columns)
        {
            var tables = new List<string>();
            foreach (ColumnInfo c in columns)
            {
                if (c.BaseTable != null && !tables.Contains(c.BaseTable))
                {
                    tables.Add(c.BaseTable);
                }
            }
            var t = new TdsWriter();
            foreach (string table in tables)
            {
                string[] parts = table.Split('.');
                if (parts.Length > 4)
                {
                    parts = new[] { table };
                }
                t.Byte(parts.Length);
                foreach (string p in parts)
                {
                    t.UsVarChar(p.Trim('[', ']'));
                }
            }
            WithLength(0xA4, t);
            var ci = new TdsWriter();
            for (int i = 0; i < columns.Count; i++)
            {
                ColumnInfo c = columns[i];
                bool differentName = c.BaseTable != null && c.BaseColumn != null && c.BaseColumn != c.Name;
                ci.Byte(i + 1);
                ci.Byte(c.BaseTable == null ? 0 : tables.IndexOf(c.BaseTable) + 1);
                ci.Byte((c.BaseTable == null ? 0x04 : 0) | (c.IsKey ? 0x08 : 0) | (differentName ? 0x20 : 0));
                if (differentName)
                {
                    ci.BVarChar(c.BaseColumn);
                }
            }
            WithLength(0xA5, ci);
        }

        // ---- types and values ----

        static bool NeedsMax(SqlType type, object v)
        {
            if (v == null || v is DBNull)
            {
                return false;
            }
            if (type == SqlType.NVarChar)
            {
                return ToText(v).Length > 4000;
            }
            if (type == SqlType.VarBinary)
            {
                return ToBinary(v).Length > 8000;
            }
            return false;
        }

        static void FixPrecision(ref byte precision, ref byte scale)
        {
            if (precision < 1 || precision > 38)
            {
                precision = 18;
            }
            if (scale > precision)
            {
                scale = precision;
            }
        }

        /// <summary>
        /// The fixed-length type of a column that holds no NULL (the client reads such a column by the fixed type),
        /// or 0 where the type has none.
        /// </summary>
        static int FixedType(SqlType type)
        {
            switch (type)
            {
                case SqlType.TinyInt: return 0x30;
                case SqlType.SmallInt: return 0x34;
                case SqlType.Int: return 0x38;
                case SqlType.BigInt: return 0x7F;
                case SqlType.Bit: return 0x32;
                case SqlType.Money: return 0x3C;
                case SqlType.Float: return 0x3E;
                case SqlType.Real: return 0x3B;
                case SqlType.DateTime: return 0x3D;
                default: return 0;
            }
        }

        public void TypeInfo(SqlType type, byte precision, byte scale, bool max, bool nullable)
        {
            if (!nullable && FixedType(type) != 0)
            {
                Byte(FixedType(type));
                return;
            }
            switch (type)
            {
                case SqlType.TinyInt: Byte(0x26); Byte(1); break;
                case SqlType.SmallInt: Byte(0x26); Byte(2); break;
                case SqlType.Int: Byte(0x26); Byte(4); break;
                case SqlType.BigInt: Byte(0x26); Byte(8); break;
                case SqlType.Bit: Byte(0x68); Byte(1); break;
                case SqlType.Decimal:
                    FixPrecision(ref precision, ref scale);
                    Byte(0x6A);
                    Byte(17);
                    Byte(precision);
                    Byte(scale);
                    break;
                case SqlType.Money: Byte(0x6E); Byte(8); break;
                case SqlType.Float: Byte(0x6D); Byte(8); break;
                case SqlType.Real: Byte(0x6D); Byte(4); break;
                case SqlType.DateTime: Byte(0x6F); Byte(8); break;
                case SqlType.NVarChar:
                    // Every nvarchar column and return value carries this one fixed collation,
                    // while SQL Server sends the collation of each column or parameter.
                    Byte(0xE7);
                    UShort(max ? 0xFFFF : 8000);
                    Bytes(Collation);
                    break;
                case SqlType.VarBinary:
                    Byte(0xA5);
                    UShort(max ? 0xFFFF : 8000);
                    break;
                case SqlType.UniqueIdentifier: Byte(0x24); Byte(16); break;
                default: throw new NotSupportedException("column type " + type);
            }
        }

        /// <summary>A value; a column of a fixed-length type (not nullable) has no length byte.</summary>
        public void Value(SqlType type, byte precision, byte scale, bool max, bool nullable, object v)
        {
            bool fixedLength = !nullable && FixedType(type) != 0;
            Action<int> length = n =>
            {
                if (!fixedLength)
                {
                    Byte(n);
                }
            };
            if (v == null || v is DBNull)
            {
                if (type == SqlType.NVarChar || type == SqlType.VarBinary)
                {
                    if (max)
                    {
                        Long(-1);
                    }
                    else
                    {
                        UShort(0xFFFF);
                    }
                }
                else
                {
                    Byte(0);
                }
                return;
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case SqlType.TinyInt: length(1); Byte(Convert.ToByte(v, inv)); break;
                case SqlType.SmallInt: length(2); UShort(Convert.ToInt16(v, inv)); break;
                case SqlType.Int: length(4); Int(Convert.ToInt32(v, inv)); break;
                case SqlType.BigInt: length(8); Long(Convert.ToInt64(v, inv)); break;
                case SqlType.Bit: length(1); Byte(ToBool(v) ? 1 : 0); break;
                case SqlType.Decimal:
                {
                    FixPrecision(ref precision, ref scale);
                    SqlDecimal d = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v, inv)), precision, scale);
                    Byte(17);
                    Byte(d.IsPositive ? 1 : 0);
                    foreach (int part in d.Data)
                    {
                        Int(part);
                    }
                    break;
                }
                case SqlType.Money:
                {
                    long m = (long)decimal.Round(Convert.ToDecimal(v, inv) * 10000m);
                    length(8);
                    Int((int)(m >> 32));
                    Int((int)m);
                    break;
                }
                case SqlType.Float: length(8); Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, inv))); break;
                case SqlType.Real: length(4); Bytes(BitConverter.GetBytes(Convert.ToSingle(v, inv))); break;
                case SqlType.DateTime:
                {
                    var d = new SqlDateTime(v is DateTime ? (DateTime)v : Convert.ToDateTime(v, inv));
                    length(8);
                    Int(d.DayTicks);
                    Int(d.TimeTicks);
                    break;
                }
                case SqlType.NVarChar: VarData(Encoding.Unicode.GetBytes(ToText(v)), max); break;
                case SqlType.VarBinary: VarData(ToBinary(v), max); break;
                case SqlType.UniqueIdentifier: Byte(16); Bytes(ToGuid(v).ToByteArray()); break;
                default: throw new NotSupportedException("column type " + type);
            }
        }

        void VarData(byte[] b, bool max)
        {
            if (!max)
            {
                UShort(b.Length);
                Bytes(b);
                return;
            }
            Long(b.Length);
            if (b.Length > 0)
            {
                Int(b.Length);
                Bytes(b);
            }
            Int(0);
        }

        static bool ToBool(object v)
        {
            string s = v as string;
            if (s != null)
            {
                s = s.Trim();
                return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        }

        static string ToText(object v)
        {
            if (v is string)
            {
                return (string)v;
            }
            if (v is DateTime)
            {
                return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            if (v is bool)
            {
                return (bool)v ? "1" : "0";
            }
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        static byte[] ToBinary(object v)
        {
            if (v is byte[])
            {
                return (byte[])v;
            }
            if (v is Guid)
            {
                return ((Guid)v).ToByteArray();
            }
            if (v is string)
            {
                return Encoding.Unicode.GetBytes((string)v);
            }
            throw new InvalidCastException("cannot send " + v.GetType().Name + " as varbinary");
        }

        static Guid ToGuid(object v)
        {
            if (v is Guid)
            {
                return (Guid)v;
            }
            if (v is byte[])
            {
                return new Guid((byte[])v);
            }
            return new Guid(Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        // ---- packets ----

        /// <summary>Cuts a message into type 4 packets of at most packetSize bytes (header included).</summary>
        public static byte[] Packets(byte[] message, int packetSize, int spid)
        {
            int room = packetSize - 8;
            int count = Math.Max(1, (message.Length + room - 1) / room);
            var output = new byte[message.Length + count * 8];
            int at = 0;
            for (int i = 0; i < count; i++)
            {
                int size = Math.Min(room, message.Length - i * room);
                output[at] = 0x04;
                output[at + 1] = (byte)(i == count - 1 ? 0x01 : 0x00);
                output[at + 2] = (byte)((size + 8) >> 8);
                output[at + 3] = (byte)(size + 8);
                output[at + 4] = (byte)(spid >> 8);
                output[at + 5] = (byte)spid;
                output[at + 6] = (byte)(i + 1);
                output[at + 7] = 0;
                Buffer.BlockCopy(message, i * room, output, at + 8, size);
                at += size + 8;
            }
            return output;
        }
    }
}
