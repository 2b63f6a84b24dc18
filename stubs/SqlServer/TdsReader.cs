// SQL Server stand-in (not SQL Server): reads the parts of a TDS request message (RPC parameters included).
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>A parameter whose type the stand-in does not decode: answered with an ERROR token.</summary>
    internal sealed class UnsupportedParameterException : Exception
    {
        public UnsupportedParameterException(string message) : base(message)
        {
        }
    }

    internal sealed class TdsReader
    {
        static readonly string[] ProcNames =
        {
            null, "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec",
            "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql",
            "sp_prepare", "sp_execute", "sp_prepexec", "sp_prepexecrpc", "sp_unprepare"
        };
        static readonly Dictionary<int, Encoding> encodings = new Dictionary<int, Encoding>();

        readonly byte[] data;
        int pos;

        public TdsReader(byte[] data)
        {
            this.data = data;
        }

        public bool AtEnd
        {
            get { return pos >= data.Length; }
        }

        public byte Byte()
        {
            if (pos >= data.Length)
            {
                throw new InvalidDataException("message ends too soon");
            }
            return data[pos++];
        }

        public int UShort()
        {
            return Byte() | (Byte() << 8);
        }

        public int Int()
        {
            return UShort() | (UShort() << 16);
        }

        public long Long()
        {
            return (uint)Int() | ((long)Int() << 32);
        }

        public byte[] Bytes(int n)
        {
            if (n < 0 || pos + n > data.Length)
            {
                throw new InvalidDataException("message ends too soon");
            }
            var b = new byte[n];
            Buffer.BlockCopy(data, pos, b, 0, n);
            pos += n;
            return b;
        }

        public string String(int chars)
        {
            return Encoding.Unicode.GetString(Bytes(chars * 2));
        }

        public string BVarChar()
        {
            return String(Byte());
        }

        public void SkipAllHeaders()
        {
            int total = Int();
            Bytes(total - 4);
        }

        /// <summary>The batch text: UCS-2 after ALL_HEADERS.</summary>
        public string Rest()
        {
            return Encoding.Unicode.GetString(Bytes(data.Length - pos));
        }

        /// <summary>The procedure name of an RPC: a name, or 0xFFFF and the id of a well-known procedure.</summary>
        public string ProcName()
        {
            int n = UShort();
            if (n != 0xFFFF)
            {
                return String(n);
            }
            int id = UShort();
            return id > 0 && id < ProcNames.Length ? ProcNames[id] : "proc id " + id;
        }

        /// <summary>True when the next byte separates two RPCs of one request (or the message ends).</summary>
        public bool AtRpcEnd()
        {
            return AtEnd || data[pos] == 0x80 || data[pos] == 0xFF || data[pos] == 0xFE;
        }

        public RpcParameter Parameter()
        {
            var p = new RpcParameter();
            p.Name = BVarChar();
            // Only the output bit of the status byte is read. SQL Server also honours the
            // default-value bit (0x02) by using the procedure's default, but here that bit is
            // ignored and the value that follows is decoded as sent.
            p.IsOutput = (Byte() & 0x01) != 0;
            int type = Byte();
            switch (type)
            {
                case 0x26:  // INTN
                {
                    int size = Byte();
                    int len = Byte();
                    p.Size = size;
                    p.Type = size == 1 ? SqlType.TinyInt : size == 2 ? SqlType.SmallInt : size == 4 ? SqlType.Int : SqlType.BigInt;
                    if (len == 1)
                    {
                        p.Value = Byte();
                    }
                    else if (len == 2)
                    {
                        p.Value = (short)UShort();
                    }
                    else if (len == 4)
                    {
                        p.Value = Int();
                    }
                    else if (len == 8)
                    {
                        p.Value = Long();
                    }
                    break;
                }
                case 0x68:  // BITN
                    p.Size = Byte();
                    p.Type = SqlType.Bit;
                    if (Byte() > 0)
                    {
                        p.Value = Byte() != 0;
                    }
                    break;
                case 0x6D:  // FLTN
                {
                    p.Size = Byte();
                    p.Type = p.Size == 4 ? SqlType.Real : SqlType.Float;
                    int len = Byte();
                    if (len == 4)
                    {
                        p.Value = BitConverter.ToSingle(Bytes(4), 0);
                    }
                    else if (len == 8)
                    {
                        p.Value = BitConverter.ToDouble(Bytes(8), 0);
                    }
                    break;
                }
                case 0x6E:  // MONEYN
                {
                    p.Size = Byte();
                    p.Type = SqlType.Money;
                    p.Precision = 19;
                    p.Scale = 4;
                    int len = Byte();
                    if (len == 4)
                    {
                        p.Value = Int() / 10000m;
                    }
                    else if (len == 8)
                    {
                        long high = Int();
                        long low = (uint)Int();
                        p.Value = ((high << 32) | low) / 10000m;
                    }
                    break;
                }
                case 0x6F:  // DATETIMN
                {
                    p.Size = Byte();
                    p.Type = SqlType.DateTime;
                    int len = Byte();
                    if (len == 4)
                    {
                        int days = UShort();
                        int minutes = UShort();
                        p.Value = new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes);
                    }
                    else if (len == 8)
                    {
                        int days = Int();
                        int ticks = Int();
                        p.Value = new SqlDateTime(days, ticks).Value;
                    }
                    break;
                }
                case 0x24:  // GUIDN
                    p.Size = Byte();
                    p.Type = SqlType.UniqueIdentifier;
                    if (Byte() == 16)
                    {
                        p.Value = new Guid(Bytes(16));
                    }
                    break;
                case 0x6A:  // DECIMALN
                case 0x6C:  // NUMERICN
                {
                    p.Size = Byte();
                    p.Type = SqlType.Decimal;
                    p.Precision = Byte();
                    p.Scale = Byte();
                    int len = Byte();
                    if (len > 0)
                    {
                        bool positive = Byte() == 1;
                        var parts = new int[4];
                        for (int i = 0; i < (len - 1) / 4; i++)
                        {
                            parts[i] = Int();
                        }
                        p.Value = new SqlDecimal(p.Precision, p.Scale, positive, parts).Value;
                    }
                    break;
                }
                case 0xE7:  // NVARCHAR
                case 0xEF:  // NCHAR
                {
                    int size = UShort();
                    Bytes(5);
                    p.Type = SqlType.NVarChar;
                    p.Size = size == 0xFFFF ? -1 : size / 2;
                    byte[] b = size == 0xFFFF ? Plp() : ShortData();
                    if (b != null)
                    {
                        p.Value = Encoding.Unicode.GetString(b);
                    }
                    break;
                }
                case 0xA7:  // BIGVARCHAR
                case 0xAF:  // BIGCHAR
                {
                    int size = UShort();
                    Encoding e = CollationEncoding(Bytes(5));
                    // Once decoded, char and varchar parameters (and text at 287) are given the
                    // type NVarChar here, whereas SQL Server keeps them as char, varchar or text.
                    p.Type = SqlType.NVarChar;
                    p.Size = size == 0xFFFF ? -1 : size;
                    byte[] b = size == 0xFFFF ? Plp() : ShortData();
                    if (b != null)
                    {
                        p.Value = e.GetString(b);
                    }
                    break;
                }
                case 0xA5:  // BIGVARBINARY
                case 0xAD:  // BIGBINARY (binary, timestamp)
                {
                    int size = UShort();
                    p.Type = SqlType.VarBinary;
                    p.Size = size == 0xFFFF ? -1 : size;
                    byte[] b = size == 0xFFFF ? Plp() : ShortData();
                    if (b != null)
                    {
                        p.Value = b;
                    }
                    break;
                }
                case 0x63:  // NTEXT
                case 0x23:  // TEXT
                {
                    Int();
                    byte[] collation = Bytes(5);
                    Encoding e = type == 0x63 ? Encoding.Unicode : CollationEncoding(collation);
                    p.Type = SqlType.NVarChar;
                    p.Size = -1;
                    byte[] b = LongData();
                    if (b != null)
                    {
                        p.Value = e.GetString(b);
                    }
                    break;
                }
                case 0x22:  // IMAGE
                {
                    Int();
                    p.Type = SqlType.VarBinary;
                    p.Size = -1;
                    byte[] b = LongData();
                    if (b != null)
                    {
                        p.Value = b;
                    }
                    break;
                }
                // Date, time, datetime2, datetimeoffset, sql_variant, xml, udt and table-valued
                // parameters, which SQL Server accepts, end here in an error returned to the
                // client.
                default:
                    throw new UnsupportedParameterException(string.Format(CultureInfo.InvariantCulture,
                        "The SQL Server stand-in cannot decode parameter '{0}' of TDS type 0x{1:X2} ({2}).",
                        p.Name, type, TypeName(type)));
            }
            return p;
        }

        static string TypeName(int type)
        {
            switch (type)
            {
                case 0x28: return "date";
                case 0x29: return "time";
                case 0x2A: return "datetime2";
                case 0x2B: return "datetimeoffset";
                case 0x62: return "sql_variant";
                case 0xF0: return "udt";
                case 0xF1: return "xml";
                case 0xF3: return "table-valued parameter";
                default: return "unknown type";
            }
        }

        byte[] ShortData()
        {
            int len = UShort();
            return len == 0xFFFF ? null : Bytes(len);
        }

        byte[] LongData()
        {
            int len = Int();
            return len == -1 ? null : Bytes(len);
        }

        /// <summary>A PLP value (max types): 8-byte total length, chunks, a zero chunk.</summary>
        byte[] Plp()
        {
            long total = Long();
            if (total == -1)
            {
                return null;
            }
            var b = new MemoryStream();
            while (true)
            {
                int chunk = Int();
                if (chunk == 0)
                {
                    return b.ToArray();
                }
                byte[] part = Bytes(chunk);
                b.Write(part, 0, part.Length);
            }
        }

        /// <summary>The code page of a collation: from the LCID (sort id 0), else Latin1.</summary>
        static Encoding CollationEncoding(byte[] collation)
        {
            int lcid = (collation[0] | (collation[1] << 8) | (collation[2] << 16)) & 0xFFFFF;
            // A SQL collation (nonzero sort id) is read with the code page of one fixed LCID
            // whatever its sort order, while SQL Server takes the code page from the sort id
            // itself.
            if (collation[4] != 0)
            {
                lcid = 0x0409;
            }
            lock (encodings)
            {
                Encoding e;
                if (!encodings.TryGetValue(lcid, out e))
                {
                    try
                    {
                        e = Encoding.GetEncoding(new CultureInfo(lcid).TextInfo.ANSICodePage);
                    }
                    catch (Exception)
                    {
                        e = Encoding.GetEncoding(1252);
                    }
                    encodings[lcid] = e;
                }
                return e;
            }
        }
    }
}
