// Stand-in for SQL Server (see Program.cs): the types shared by the TDS front end (Tds*.cs, Smp.cs)
// and the SQLite engine behind it (Engine.cs and the translation files).
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    // The SQL Server types this stand-in sends and receives.
    public enum SqlType { Int, Bit, Decimal, NVarChar, VarBinary, DateTime, Table }

    public class Column
    {
        public string Name;
        public SqlType Type;
        public byte Precision = 18, Scale = 2;   // Decimal only
        public Column(string name, SqlType type) { Name = name; Type = type; }
    }

    // A parameter of an RPC call (sp_executesql or a stored procedure). Value is null (DBNull),
    // int, bool, decimal, string, byte[] or DateTime. A table-valued parameter has Type Table and Rows.
    public class Param
    {
        public string Name;                      // with '@'; empty when passed by position
        public SqlType Type;
        public object Value;
        public List<object[]> Rows;              // Table only
    }

    public abstract class Result { }

    // A result set. Values as for Param.Value, matching each column's Type.
    public class RowSet : Result
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    // The end of a statement that returned no rows (INSERT/UPDATE/DELETE, DDL): Count < 0 when there is none.
    public class RowCount : Result
    {
        public long Count;
        public RowCount(long count) { Count = count; }
    }

    // An error the client sees as SqlException (message from SQLite or the engine).
    public class SqlError : Exception
    {
        public int Number;
        public SqlError(string message, int number = 50000) : base(message) { Number = number; }
    }

    // One per TDS connection (all MARS sessions of a connection share it). Results are complete lists.
    public interface ISession : IDisposable
    {
        List<Result> ExecuteBatch(string sql);                                   // SQL batch packet
        List<Result> Execute(string sql, IList<Param> parameters);               // sp_executesql
        List<Result> ExecuteProcedure(string name, IList<Param> parameters);
        void Begin();                                                            // transaction manager requests
        void Commit();
        void Rollback();
        bool InTransaction { get; }
    }
}
