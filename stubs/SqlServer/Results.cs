// SQL Server stand-in (not SQL Server): what the SQL engine hands back to the TDS layer.
// The engine (Engine.cs, Session.cs) runs T-SQL on SQLite and produces these items in the order
// SQL Server would send them; the TDS layer (Tds*.cs) turns them into tokens.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>The SQL Server types that go back on the wire (and come in as parameters).</summary>
    public enum SqlType
    {
        TinyInt, SmallInt, Int, BigInt, Bit, Decimal, Money, Float, Real, DateTime,
        NVarChar, VarBinary, UniqueIdentifier
    }

    public sealed class ColumnInfo
    {
        public string Name = "";
        public SqlType Type = SqlType.NVarChar;
        public byte Precision = 18;
        public byte Scale;
        public bool Nullable = true;
        public bool IsIdentity;
        /// <summary>Base table, column and key flag: filled for a plain table column when key info was asked
        /// (SET NO_BROWSETABLE ON), null otherwise.</summary>
        public string BaseTable;
        public string BaseColumn;
        public bool IsKey;
    }

    public abstract class ResultItem { }

    /// <summary>
    /// A result set. Values are .NET values of the column's type: byte, short, int, long, bool, decimal,
    /// double, float, DateTime, string, byte[], Guid, or DBNull.Value.
    /// </summary>
    public sealed class ResultSet : ResultItem
    {
        public List<ColumnInfo> Columns = new List<ColumnInfo>();
        public List<object[]> Rows = new List<object[]>();
        /// <summary>True when key info was asked: the TDS layer sends TABNAME and COLINFO after COLMETADATA.</summary>
        public bool BrowseInfo;
    }

    public enum StatementKind { Other, Select, Insert, Update, Delete }

    /// <summary>The end of one statement: a DONE (batch) or DONEINPROC (procedure) token.</summary>
    public sealed class DoneItem : ResultItem
    {
        public StatementKind Kind;
        /// <summary>Rows selected or affected; null when no count goes out (SET NOCOUNT ON, or no DML).</summary>
        public long? RowCount;
        public bool Error;
    }

    /// <summary>An error (class 11 and up) or an informational message (PRINT, class 0).</summary>
    public sealed class MessageItem : ResultItem
    {
        public int Number = 50000;
        public byte State = 1;
        public byte Class = 16;
        public string Message = "";
        public string Procedure = "";
        public int Line = 1;
    }

    public sealed class ReturnStatusItem : ResultItem
    {
        public int Value;
    }

    /// <summary>The value of an output parameter of an RPC, in the order the parameters came.</summary>
    public sealed class ReturnValueItem : ResultItem
    {
        public int Ordinal;
        public string Name = "";
        public SqlType Type;
        public byte Precision = 18;
        public byte Scale;
        public object Value = DBNull.Value;
    }

    /// <summary>A parameter of an RPC as it came in.</summary>
    public sealed class RpcParameter
    {
        public string Name = "";   // with the '@', or "" when the client sent none
        public SqlType Type;
        public object Value = DBNull.Value;
        public bool IsOutput;
        public int Size;
        public byte Precision;
        public byte Scale;
    }

    /// <summary>An error the engine raises; it ends the batch and goes out as an ERROR token.</summary>
    public sealed class SqlErrorException : Exception
    {
        public readonly int Number;
        public readonly byte Class;

        public SqlErrorException(string message, int number = 50000, byte errorClass = 16) : base(message)
        {
            Number = number;
            Class = errorClass;
        }
    }
}
