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
}
