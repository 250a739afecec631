using System;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// Helpers that build SQL values and read column values.
    /// </summary>
    public class DBUtils
    {
        #region Queries

        /// <summary>
        /// Whether pTable holds a row that matches pWhere.
        /// </summary>
        public static Task<bool> Exists(string pTable, string pWhere, object pParameters = null, IDatabase DB = null, DbTransaction pTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether pTable holds a row that matches pWhere, read on pDB.
        /// </summary>
        public static Task<bool> Exists(string pTable, string pWhere, IDatabase pDB, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The number of rows of pTable that match pWhere.
        /// </summary>
        public static Task<int> CountRows(string pTable, string pWhere)
        {
            throw new NotImplementedException();
        }

        public static string DatabaseServerName()
        {
            throw new NotImplementedException();
        }

        public static string DatabaseName()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region SQL values

        public static string SQLString(string pValue, bool pAllowNull = false)
        {
            throw new NotImplementedException();
        }

        public static string SQLSetIdStr(int pID)
        {
            throw new NotImplementedException();
        }

        public static string SQLSetIDLongStr(long pID)
        {
            throw new NotImplementedException();
        }

        public static object SQLSetIdParm(int pID)
        {
            throw new NotImplementedException();
        }

        public static object SQLSetDateTimeParm(DateTime pDate)
        {
            throw new NotImplementedException();
        }

        public static string SQLSetDateNoTimeStr(string pField)
        {
            throw new NotImplementedException();
        }

        public static string SQLNull()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Column values

        public static string SQLObjectGetString(object pValue)
        {
            throw new NotImplementedException();
        }

        public static decimal SQLObjectGetDecimal(object pValue)
        {
            throw new NotImplementedException();
        }

        public static int SQLObjectGetId(object pValue)
        {
            throw new NotImplementedException();
        }

        public static int SQLGetObjectZeroId(object pValue)
        {
            throw new NotImplementedException();
        }

        public static DateTime SQLObjectGetDateTime(object pValue)
        {
            throw new NotImplementedException();
        }

        public static bool SQLGetObjectBoolean(object pValue)
        {
            throw new NotImplementedException();
        }

        public static double SQLGetDouble(object pValue)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
