using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;

namespace TorteBex
{
    /// <summary>
    /// Reads the data of the reports from the venue's database.
    /// </summary>
    public static class HelperClass
    {
        #region Data sets

        /// <summary>
        /// Runs the SQL and returns its rows as a data set whose table has the given name.
        /// </summary>
        public static async Task<DataSet> GetDataSet1(string pSQL, string pTableName = "")
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the SQL with its parameters and returns its rows as a data set.
        /// </summary>
        public static async Task<DataSet> GetDataSet2(string pSQL, List<DBParam> pParams)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the stored procedure with its parameters and returns its rows as a data set.
        /// </summary>
        public static async Task<DataSet> GetDataSetStoredProcedure2(string pProcedureName, List<DBParam> pParams)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The first table of the data set.
        /// </summary>
        public static DataTable GetDataSetTable(this DataSet pDataSet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The value of the named column in the first row that the SQL returns.
        /// </summary>
        public static string GetValueFromDB(string pSQL, string pColumnName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Dates

        public static bool IsLastDayOfMonth(DateTime pDate)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
