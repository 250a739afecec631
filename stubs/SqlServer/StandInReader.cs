// Stand-in for SQL Server: a data reader that types values as SQL Server would.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Reads SQLite's rows and hands each value back as the type that SQL Server gives its column
    /// (datetime as DateTime, bit as bool, money and decimal as decimal, int as int, ...). A
    /// computed column is typed from its value. The first row is read ahead, so that the types are
    /// known before Read, as a data adapter asks for them.
    /// </summary>
    public sealed class StandInReader : DbDataReader
    {
        private readonly SqliteDataReader mInner;
        private readonly SqliteCommand mCommand;
        private bool mAhead;
        private bool mAheadRow;

        internal StandInReader(SqliteDataReader pInner, SqliteCommand pCommand)
        {
            mInner = pInner;
            mCommand = pCommand;
            ReadAhead();
        }

        private void ReadAhead()
        {
            mAhead = true;
            mAheadRow = mInner.FieldCount > 0 && mInner.Read();
        }

        public override bool Read()
        {
            if (mAhead)
            {
                mAhead = false;
                return mAheadRow;
            }
            return mInner.Read();
        }

        public override bool NextResult()
        {
            if (!mInner.NextResult())
            {
                return false;
            }
            ReadAhead();
            return true;
        }

        public override int FieldCount => mInner.FieldCount;
        public override bool HasRows => mInner.HasRows;
        public override bool IsClosed => mInner.IsClosed;
        public override int RecordsAffected => mInner.RecordsAffected;
        public override int Depth => 0;
        public override object this[int pOrdinal] => GetValue(pOrdinal);
        public override object this[string pName] => GetValue(GetOrdinal(pName));

        public override string GetName(int pOrdinal) => mInner.GetName(pOrdinal);
        public override int GetOrdinal(string pName) => mInner.GetOrdinal(pName);
        public override string GetDataTypeName(int pOrdinal) => mInner.GetDataTypeName(pOrdinal);
        public override bool IsDBNull(int pOrdinal) => mInner.IsDBNull(pOrdinal);

        public override Type GetFieldType(int pOrdinal)
        {
            Type declared = Declared(pOrdinal);
            if (declared != null)
            {
                return declared;
            }
            if (mAheadRow || !mAhead)
            {
                try
                {
                    object value = GetValue(pOrdinal);
                    if (!(value is DBNull))
                    {
                        return value.GetType();
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            // With no row to look at, a computed column reports object here, where SQL Server
            // takes the type from the result's metadata even when the result is empty.
            return typeof(object);
        }

        public override object GetValue(int pOrdinal)
        {
            object value = mInner.GetValue(pOrdinal);
            if (value is DBNull)
            {
                return value;
            }
            Type declared = Declared(pOrdinal);
            if (declared == null)
            {
                switch (value)
                {
                    case long whole:
                        return whole >= int.MinValue && whole <= int.MaxValue ? (object)(int)whole : whole;
                    case double real:
                        return Convert.ToDecimal(real);
                    case string text when TSqlFunctions.IsDateText(text):
                        return DateTime.Parse(text, CultureInfo.InvariantCulture);
                }
                return value;
            }
            if (declared == typeof(DateTime))
            {
                return value is string date ? DateTime.Parse(date, CultureInfo.InvariantCulture) : value;
            }
            if (declared == typeof(Guid))
            {
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(Convert.ToString(value));
            }
            if (declared == typeof(bool))
            {
                return value is string flag ? flag == "1" || string.Equals(flag, "true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(value) != 0;
            }
            if (declared == typeof(int) && value is long big && (big > int.MaxValue || big < int.MinValue))
            {
                return big;
            }
            return Convert.ChangeType(value, declared, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The type of a column that a table declares, or null for a computed one.
        /// </summary>
        private Type Declared(int pOrdinal)
        {
            string name = mInner.GetDataTypeName(pOrdinal) ?? string.Empty;
            switch (name)
            {
                case "":
                case "INTEGER":
                case "REAL":
                case "TEXT":
                case "BLOB":
                case "NUM":
                case "INT":
                    return null;
            }
            name = name.ToLowerInvariant();
            if (name.StartsWith("bigint")) return typeof(long);
            if (name.StartsWith("smallint")) return typeof(short);
            if (name.StartsWith("tinyint")) return typeof(byte);
            if (name.StartsWith("int")) return typeof(int);
            if (name.StartsWith("bit")) return typeof(bool);
            if (name.StartsWith("money") || name.StartsWith("smallmoney") || name.StartsWith("decimal") || name.StartsWith("numeric")) return typeof(decimal);
            // A datetimeoffset column also starts with date, so it comes back as DateTime here,
            // where SQL Server returns DateTimeOffset.
            if (name.StartsWith("date") || name.StartsWith("smalldatetime")) return typeof(DateTime);
            if (name.StartsWith("uniqueidentifier")) return typeof(Guid);
            if (name.StartsWith("float")) return typeof(double);
            if (name.StartsWith("real")) return typeof(float);
            // A time column comes back as a string here, and so does a timestamp or rowversion
            // column, since both names start with time; SQL Server returns TimeSpan for time and
            // byte[] for rowversion.
            if (name.Contains("char") || name.StartsWith("text") || name.StartsWith("ntext") || name.StartsWith("xml") || name.StartsWith("time")) return typeof(string);
            if (name.Contains("binary") || name.StartsWith("image")) return typeof(byte[]);
            return null;
        }

        /// <summary>
        /// A row a column: its name, ordinal, size (not known: -1) and type as GetName and
        /// GetFieldType give them, what DataTable.Load reads.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            // There are only four schema columns here, and the size is always -1; SQL Server's
            // reader fills in many more, such as AllowDBNull and IsKey, and gives the real column
            // size.
            DataTable schema = new DataTable("SchemaTable");
            schema.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            schema.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            schema.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            schema.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            for (int i = 0; i < FieldCount; i++)
            {
                schema.Rows.Add(GetName(i), i, -1, GetFieldType(i));
            }
            return schema;
        }

        public override int GetValues(object[] pValues)
        {
            int count = Math.Min(pValues.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                pValues[i] = GetValue(i);
            }
            return count;
        }

        /// <summary>
        /// These getters convert the value, where SQL Server's reader throws InvalidCastException
        /// unless the column already holds the requested type.
        /// </summary>
        public override bool GetBoolean(int pOrdinal) => Convert.ToBoolean(GetValue(pOrdinal));
        public override byte GetByte(int pOrdinal) => Convert.ToByte(GetValue(pOrdinal));
        public override char GetChar(int pOrdinal) => Convert.ToChar(GetValue(pOrdinal));
        public override DateTime GetDateTime(int pOrdinal) => Convert.ToDateTime(GetValue(pOrdinal), CultureInfo.InvariantCulture);
        public override decimal GetDecimal(int pOrdinal) => Convert.ToDecimal(GetValue(pOrdinal), CultureInfo.InvariantCulture);
        public override double GetDouble(int pOrdinal) => Convert.ToDouble(GetValue(pOrdinal), CultureInfo.InvariantCulture);
        public override float GetFloat(int pOrdinal) => Convert.ToSingle(GetValue(pOrdinal), CultureInfo.InvariantCulture);
        public override Guid GetGuid(int pOrdinal) => GetValue(pOrdinal) is Guid guid ? guid : Guid.Parse(Convert.ToString(GetValue(pOrdinal)));
        public override short GetInt16(int pOrdinal) => Convert.ToInt16(GetValue(pOrdinal));
        public override int GetInt32(int pOrdinal) => Convert.ToInt32(GetValue(pOrdinal));
        public override long GetInt64(int pOrdinal) => Convert.ToInt64(GetValue(pOrdinal));
        public override string GetString(int pOrdinal) => Convert.ToString(GetValue(pOrdinal), CultureInfo.InvariantCulture);
        public override long GetBytes(int pOrdinal, long pOffset, byte[] pBuffer, int pBufferOffset, int pLength) => mInner.GetBytes(pOrdinal, pOffset, pBuffer, pBufferOffset, pLength);
        public override long GetChars(int pOrdinal, long pOffset, char[] pBuffer, int pBufferOffset, int pLength) => mInner.GetChars(pOrdinal, pOffset, pBuffer, pBufferOffset, pLength);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        /// <summary>
        /// Closing also disposes the command, which SQL Server's reader leaves open.
        /// </summary>
        public override void Close()
        {
            mInner.Close();
            mCommand.Dispose();
        }

        protected override void Dispose(bool pDisposing)
        {
            if (pDisposing)
            {
                Close();
            }
            base.Dispose(pDisposing);
        }
    }
}
