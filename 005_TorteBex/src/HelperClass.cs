using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;

namespace TorteBex
{
    /// <summary>
    /// Reads the data of the reports from the venue's database.
    /// </summary>
    public class HelperClass
    {
        #region Data sets

        /// <summary>
        /// Runs the SQL on the database pSharedDBName (the venue's own when empty) and returns its
        /// rows as a data set.
        /// </summary>
        public static Task<DataSet> GetDataSet1(string pSQL, string pSharedDBName = "")
        {
            return Fill(pSQL, pSharedDBName, CommandType.Text, null);
        }

        /// <summary>
        /// Runs the SQL with its parameters and returns its rows as a data set.
        /// </summary>
        public static Task<DataSet> GetDataSet2(string pSQL, List<DBParam> pParams)
        {
            return Fill(pSQL, "", CommandType.Text, pParams);
        }

        /// <summary>
        /// Runs the stored procedure with its parameters and returns its rows as a data set.
        /// </summary>
        public static Task<DataSet> GetDataSetStoredProcedure2(string pProcedureName, List<DBParam> pParams)
        {
            return Fill(pProcedureName, "", CommandType.StoredProcedure, pParams);
        }

        private static async Task<DataSet> Fill(string pSQL, string pDBName, CommandType pType, List<DBParam> pParams)
        {
            DataSet lDataSet = new DataSet();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(pDBName))
            {
                DB.CreateCommand(pSQL);
                DB.SetCommandType(pType);
                DB.SetCommandTimeout(0);
                foreach (DBParam lParam in pParams ?? new List<DBParam>())
                {
                    DB.AddParameter(lParam.Name, lParam.DBType, lParam.Value);
                }
                using (DbDataAdapter lAdapter = await DB.CreateAdapter())
                {
                    lAdapter.Fill(lDataSet);
                }
            }
            return lDataSet;
        }

        /// <summary>
        /// The first table of the data set, or an empty table when there is none.
        /// </summary>
        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            if (pDataSet == null || pDataSet.Tables.Count < 1)
            {
                return new DataTable();
            }
            return pDataSet.Tables[0];
        }

        /// <summary>
        /// The value of the named column in the first row that the SQL returns, empty when there
        /// is no row.
        /// </summary>
        public static string GetValueFromDB(string pSQL, string pColumnName)
        {
            DataTable lTable = GetDataSetTable(GetDataSet1(pSQL).Result);
            return lTable.Rows.Count > 0 ? Convert.ToString(lTable.Rows[0][pColumnName]) : string.Empty;
        }

        #endregion

        #region Dates

        public static bool IsLastDayOfMonth(DateTime pDate)
        {
            return pDate.Day == DateTime.DaysInMonth(pDate.Year, pDate.Month);
        }

        #endregion
    }
}
