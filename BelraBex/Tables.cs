using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// Values made to fit the columns of the tables.
    /// </summary>
    public class Tables
    {
        /// <summary>
        /// pValue as a string literal for the column pColumn of pTable, cut to the column's
        /// length; with pAllowNull an empty value is NULL.
        /// </summary>
        public static async Task<string> SQLString(string pTable, string pColumn, string pValue, bool pAllowNull = false)
        {
            string lTable = pTable.Substring(pTable.LastIndexOf('.') + 1).Trim('[', ']');
            object lLength = await SdhQuery.Scalar("SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @Table AND COLUMN_NAME = @Column",
                "@Table", lTable, "@Column", pColumn);
            if (pValue != null && lLength != null && !(lLength is DBNull) && Convert.ToInt32(lLength) > 0 && pValue.Length > Convert.ToInt32(lLength))
            {
                pValue = pValue.Substring(0, Convert.ToInt32(lLength));
            }
            return DBUtils.SQLString(pValue, pAllowNull);
        }
    }
}
