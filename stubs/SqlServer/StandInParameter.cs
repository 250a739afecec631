// Stand-in for SQL Server: a command's parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>
    /// A parameter as the code sets it; the command converts its value to SQLite's form.
    /// </summary>
    public sealed class StandInParameter : DbParameter
    {
        /// <summary>
        /// The type stays String whatever Value is given, whereas SqlParameter infers its DbType
        /// from the value until a type is set.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }

    /// <summary>
    /// The parameters of a stand-in command.
    /// </summary>
    public sealed class StandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> mItems = new List<DbParameter>();

        public override int Count => mItems.Count;
        public override object SyncRoot => mItems;

        public override int Add(object pValue)
        {
            mItems.Add((DbParameter)pValue);
            return mItems.Count - 1;
        }

        public override void AddRange(Array pValues)
        {
            foreach (object value in pValues)
            {
                Add(value);
            }
        }

        public override void Clear() => mItems.Clear();
        public override bool Contains(object pValue) => mItems.Contains((DbParameter)pValue);
        public override bool Contains(string pName) => IndexOf(pName) >= 0;
        public override void CopyTo(Array pArray, int pIndex) => ((ICollection)mItems).CopyTo(pArray, pIndex);
        public override IEnumerator GetEnumerator() => mItems.GetEnumerator();
        protected override DbParameter GetParameter(int pIndex) => mItems[pIndex];
        /// <summary>
        /// A name not in the collection fails with the list's ArgumentOutOfRangeException, where
        /// SqlParameterCollection throws IndexOutOfRangeException.
        /// </summary>
        protected override DbParameter GetParameter(string pName) => mItems[IndexOf(pName)];
        public override int IndexOf(object pValue) => mItems.IndexOf((DbParameter)pValue);
        public override int IndexOf(string pName) => mItems.FindIndex(p => string.Equals(p.ParameterName, pName, StringComparison.OrdinalIgnoreCase));
        public override void Insert(int pIndex, object pValue) => mItems.Insert(pIndex, (DbParameter)pValue);
        public override void Remove(object pValue) => mItems.Remove((DbParameter)pValue);
        public override void RemoveAt(int pIndex) => mItems.RemoveAt(pIndex);
        public override void RemoveAt(string pName) => mItems.RemoveAt(IndexOf(pName));
        protected override void SetParameter(int pIndex, DbParameter pValue) => mItems[pIndex] = pValue;
        protected override void SetParameter(string pName, DbParameter pValue) => mItems[IndexOf(pName)] = pValue;
    }
}
