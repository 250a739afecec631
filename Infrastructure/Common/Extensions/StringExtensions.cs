using System;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Extensions
{
    /// <summary>
    /// Helpers on strings of SQL.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// pSQL followed by the name of the table pTable.
        /// </summary>
        public static string Tad(this string pSQL, SdBalanceTables pTable)
        {
            return pSQL + "Sd" + pTable;
        }

        /// <summary>
        /// pSQL followed by the name of the table pTable.
        /// </summary>
        public static string Tad(this string pSQL, SdBookingTables pTable)
        {
            return pSQL + "Sd" + pTable;
        }
    }
}
