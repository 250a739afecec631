using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Net.Mail;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// Helpers that build SQL values and read column values. An ID of -1 stands for NULL, a
    /// date of SqlDateTime.MinValue for a NULL date.
    /// </summary>
    public class DBUtils
    {
        #region Queries

        /// <summary>
        /// Whether pTable holds a row that matches pWhere.
        /// </summary>
        public static Task<bool> Exists(string pTable, string pWhere = "", object pParameters = null, IDatabase DB = null, DbTransaction pTran = null)
        {
            return Exists(pTable, pWhere, DB, pTran);
        }

        /// <summary>
        /// Whether pTable holds a row that matches pWhere, read on pDB.
        /// </summary>
        public static Task<bool> Exists(string pTable, string pWhere, IDatabase pDB, DbTransaction pDBTran = null)
        {
            return exists(pTable, pWhere, pDB, pDBTran);
        }

        /// <summary>
        /// Whether pTable holds a row that matches pWhere, which names pDate as pDateParam.
        /// </summary>
        public static Task<bool> Exists(string pTable, DateTime pDate, string pWhere, string pDateParam = "@Date")
        {
            return exists(pTable, pWhere, null, null, pDateParam, pDate);
        }

        /// <summary>
        /// Whether pTable holds a row that matches pWhere, which names pStart and pEnd as
        /// pStartParam and pEndParam.
        /// </summary>
        public static Task<bool> Exists(string pTable, DateTime pStart, DateTime pEnd, string pWhere, string pStartParam, string pEndParam)
        {
            return exists(pTable, pWhere, null, null, pStartParam, pStart, pEndParam, pEnd);
        }

        private static async Task<bool> exists(string pTable, string pWhere, IDatabase pDB, DbTransaction pDBTran, params object[] pParams)
        {
            string lSQL = "SELECT CASE WHEN EXISTS (SELECT 1 FROM " + pTable + " WITH (NOLOCK) " + pWhere + ") THEN 1 ELSE 0 END";
            return Convert.ToInt32(await SdhQuery.Scalar(lSQL, pDB, pDBTran, pParams)) == 1;
        }

        /// <summary>
        /// The number of rows of pTable that match pWhere.
        /// </summary>
        public static async Task<int> CountRows(string pTable, string pWhere)
        {
            return Convert.ToInt32(await SdhQuery.Scalar("SELECT COUNT(*) FROM " + pTable + " WITH (NOLOCK) " + pWhere));
        }

        /// <summary>
        /// The name of the database server.
        /// </summary>
        public static string DatabaseServerName()
        {
            return Convert.ToString(SdhQuery.Scalar("SELECT @@SERVERNAME").Result);
        }

        /// <summary>
        /// The name of the venue's database.
        /// </summary>
        public static string DatabaseName()
        {
            return Convert.ToString(SdhQuery.Scalar("SELECT DB_NAME()").Result);
        }

        #endregion

        #region SQL values

        /// <summary>
        /// pValue as a string literal; with pAllowNull an empty value is NULL.
        /// </summary>
        public static string SQLString(string pValue, bool pAllowNull = false)
        {
            if (pAllowNull && string.IsNullOrEmpty(pValue))
            {
                return SQLNull();
            }
            return "N'" + (pValue ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// An ID as SQL, NULL for a negative one.
        /// </summary>
        public static string SQLSetIdStr(int pID)
        {
            return pID < 0 ? SQLNull() : pID.ToString();
        }

        public static string SQLSetIDLongStr(long pID)
        {
            return pID < 0 ? SQLNull() : pID.ToString();
        }

        /// <summary>
        /// An ID as a parameter value, DBNull for a negative one.
        /// </summary>
        public static object SQLSetIdParm(int pID)
        {
            return pID < 0 ? DBNull.Value : pID;
        }

        /// <summary>
        /// A date as a parameter value, DBNull for one before SqlDateTime.MinValue (which SQL
        /// Server's datetime cannot hold); SqlDateTime.MinValue itself, the earliest date, is kept.
        /// </summary>
        public static object SQLSetDateTimeParm(DateTime pDate)
        {
            return pDate < SqlDateTime.MinValue.Value ? DBNull.Value : pDate;
        }

        /// <summary>
        /// The date part of the column or parameter pField, as SQL.
        /// </summary>
        public static string SQLSetDateNoTimeStr(string pField)
        {
            return "CONVERT(DATE, " + pField + ")";
        }

        public static string SQLNull()
        {
            return "NULL";
        }

        #endregion

        #region Column values

        private static bool IsNull(object pValue)
        {
            return pValue == null || pValue is DBNull;
        }

        public static string SQLObjectGetString(object pValue)
        {
            return IsNull(pValue) ? string.Empty : Convert.ToString(pValue);
        }

        public static decimal SQLObjectGetDecimal(object pValue)
        {
            return IsNull(pValue) ? 0m : Convert.ToDecimal(pValue);
        }

        /// <summary>
        /// An ID column's value, -1 when it is NULL.
        /// </summary>
        public static int SQLObjectGetId(object pValue)
        {
            return IsNull(pValue) ? -1 : Convert.ToInt32(pValue);
        }

        /// <summary>
        /// An ID column's value, 0 when it is NULL.
        /// </summary>
        public static int SQLGetObjectZeroId(object pValue)
        {
            return IsNull(pValue) ? 0 : Convert.ToInt32(pValue);
        }

        /// <summary>
        /// A date column's value, SqlDateTime.MinValue when it is NULL.
        /// </summary>
        public static DateTime SQLObjectGetDateTime(object pValue)
        {
            return IsNull(pValue) ? SqlDateTime.MinValue.Value : Convert.ToDateTime(pValue);
        }

        public static bool SQLGetObjectBoolean(object pValue)
        {
            return !IsNull(pValue) && Convert.ToBoolean(pValue);
        }

        public static double SQLGetDouble(object pValue)
        {
            return IsNull(pValue) ? 0d : Convert.ToDouble(pValue);
        }

        #endregion

        /// <summary>
        /// The number of rows of pTable that match pWhere, with pDate1 and pDate2 bound to the parameters pDate1Name and pDate2Name.
        /// </summary>
        public static async Task<int> CountRows(string pTable, DateTime pDate1, DateTime pDate2, string pWhere, string pDate1Name, string pDate2Name)
        {
            return Convert.ToInt32(await SdhQuery.Scalar("SELECT COUNT(*) FROM " + pTable + " WITH (NOLOCK) " + pWhere, pDate1Name, pDate1, pDate2Name, pDate2));
        }

        /// <summary>
        /// The e-mail address as it may be sent on: empty when it is not a valid address.
        /// </summary>
        public static string VerifyEmail(string pEmail)
        {
            string lEmail = (pEmail ?? string.Empty).Trim();
            return MailAddress.TryCreate(lEmail, out MailAddress lAddress) && lAddress.Address == lEmail ? lEmail : string.Empty;
        }
    }
}
