using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// Runs the parameterised SQL of the product, stock, rate and tax classes: pParams holds
    /// pairs of a parameter name and its value (null for NULL).
    /// </summary>
    internal static class SdhQuery
    {
        /// <summary>
        /// The rows that pSQL selects, on pDB inside pDBTran when one is given.
        /// </summary>
        public static async Task<DataTable> Rows(string pSQL, IDatabase pDB, DbTransaction pDBTran, params object[] pParams)
        {
            IDatabase lDB = pDB ?? DatabaseHandler.GetDatabaseHandler();
            try
            {
                Prepare(lDB, pSQL, pDBTran, pParams);
                DataTable lTable = new DataTable();
                using (DbDataReader lReader = await lDB.ExecuteReader(true))
                {
                    for (int i = 0; i < lReader.FieldCount; i++)
                    {
                        lTable.Columns.Add(lReader.GetName(i) is { Length: > 0 } lName && !lTable.Columns.Contains(lName) ? lName : "Column" + i, typeof(object));
                    }
                    while (await lReader.ReadAsync())
                    {
                        object[] lValues = new object[lReader.FieldCount];
                        lReader.GetValues(lValues);
                        lTable.Rows.Add(lValues);
                    }
                }
                return lTable;
            }
            finally
            {
                if (pDB == null)
                {
                    lDB.Dispose();
                }
            }
        }

        public static Task<DataTable> Rows(string pSQL, params object[] pParams)
        {
            return Rows(pSQL, null, null, pParams);
        }

        /// <summary>
        /// The rows that pSQL selects, each read into an item by pItem.
        /// </summary>
        public static async Task<List<T>> Items<T>(string pSQL, Func<IDatabase, DbDataReader, Task<T>> pItem, params object[] pParams)
        {
            List<T> lItems = new List<T>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                Prepare(DB, pSQL, null, pParams);
                using (DbDataReader lReader = await DB.ExecuteReader())
                {
                    while (await lReader.ReadAsync())
                    {
                        lItems.Add(await pItem(DB, lReader));
                    }
                }
            }
            return lItems;
        }

        /// <summary>
        /// The rows of pTable, each made into an item by pItem.
        /// </summary>
        public static List<T> Items<T>(DataTable pTable, Func<DataRow, T> pItem)
        {
            List<T> lItems = new List<T>();
            foreach (DataRow lRow in pTable.Rows)
            {
                lItems.Add(pItem(lRow));
            }
            return lItems;
        }

        /// <summary>
        /// The first row that pSQL selects, read by pItem; pNone when it selects none.
        /// </summary>
        public static async Task<T> First<T>(string pSQL, Func<IDatabase, DbDataReader, Task<T>> pItem, T pNone, params object[] pParams)
        {
            List<T> lItems = await Items(pSQL, pItem, pParams);
            return lItems.Count > 0 ? lItems[0] : pNone;
        }

        /// <summary>
        /// The first value that pSQL selects, null when it selects no row.
        /// </summary>
        public static async Task<object> Scalar(string pSQL, IDatabase pDB, DbTransaction pDBTran, params object[] pParams)
        {
            DataTable lTable = await Rows(pSQL, pDB, pDBTran, pParams);
            return lTable.Rows.Count > 0 && lTable.Columns.Count > 0 ? lTable.Rows[0][0] : null;
        }

        public static Task<object> Scalar(string pSQL, params object[] pParams)
        {
            return Scalar(pSQL, null, null, pParams);
        }

        /// <summary>
        /// Runs pSQL and answers the number of rows it changed.
        /// </summary>
        public static async Task<int> Execute(string pSQL, IDatabase pDB, DbTransaction pDBTran, params object[] pParams)
        {
            IDatabase lDB = pDB ?? DatabaseHandler.GetDatabaseHandler();
            try
            {
                Prepare(lDB, pSQL, pDBTran, pParams);
                return await lDB.ExecuteNonQuery();
            }
            finally
            {
                if (pDB == null)
                {
                    lDB.Dispose();
                }
            }
        }

        public static Task<int> Execute(string pSQL, params object[] pParams)
        {
            return Execute(pSQL, null, null, pParams);
        }

        private static void Prepare(IDatabase pDB, string pSQL, DbTransaction pDBTran, object[] pParams)
        {
            pDB.CreateCommand(pSQL, pDBTran);
            for (int i = 0; i + 1 < pParams.Length; i += 2)
            {
                object lValue = pParams[i + 1];
                DbType lType = lValue switch
                {
                    int => DbType.Int32,
                    long => DbType.Int64,
                    decimal => DbType.Decimal,
                    double => DbType.Double,
                    bool => DbType.Boolean,
                    DateTime => DbType.DateTime,
                    Guid => DbType.Guid,
                    _ => DbType.String
                };
                pDB.AddParameter((string)pParams[i], lType, lValue ?? DBNull.Value);
            }
        }
    }

    /// <summary>
    /// A column of a table: how it is read into a model of TModel and written from one.
    /// </summary>
    internal class SdhColumn<TModel>
    {
        public string Name;
        public DbType Type;
        public Func<TModel, object> Get;
        public Action<TModel, object> Set;

        public SdhColumn(string pName, DbType pType, Func<TModel, object> pGet, Action<TModel, object> pSet)
        {
            Name = pName;
            Type = pType;
            Get = pGet;
            Set = pSet;
        }

        /// <summary>
        /// The column of a property of the type T: an ID (NULL for none, 0 or less), a date
        /// (NULL for none), a flag, an amount or a text.
        /// </summary>
        public static SdhColumn<TModel> Of<T>(string pName, Func<TModel, T> pGet, Action<TModel, T> pSet)
        {
            return pGet switch
            {
                Func<TModel, int> lID => new SdhColumn<TModel>(pName, DbType.Int32, M => SdhTransaction.id(lID(M)), (M, V) => pSet(M, (T)(object)SdhTransaction.toID(V))),
                Func<TModel, DateTime> lDate => new SdhColumn<TModel>(pName, DbType.DateTime, M => SdhTransaction.date(lDate(M)), (M, V) => pSet(M, (T)(object)SdhTransaction.toDate(V))),
                Func<TModel, bool> => new SdhColumn<TModel>(pName, DbType.Boolean, M => pGet(M), (M, V) => pSet(M, (T)(object)SdhTransaction.toBool(V))),
                Func<TModel, decimal> => new SdhColumn<TModel>(pName, DbType.Decimal, M => pGet(M), (M, V) => pSet(M, (T)(object)SdhTransaction.toDec(V))),
                Func<TModel, string> => new SdhColumn<TModel>(pName, DbType.String, M => pGet(M), (M, V) => pSet(M, (T)(object)SdhTransaction.toStr(V))),
                _ => throw new ArgumentException("No column type for " + pName)
            };
        }
    }
}
