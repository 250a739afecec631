using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The expense types.
    /// </summary>
    public class SdlExpenseType
    {
        public static string GetExpenseTypeName(int pExpenseTypeID)
        {
            return DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID=@ExpenseTypeID", "@ExpenseTypeID", pExpenseTypeID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The expense types of the venue.
        /// </summary>
        public static async Task<List<SdlExpenseTypeModel>> LoadAll(bool pActiveOnly)
        {
            return SdhQuery.Items(await SdhQuery.Rows("SELECT ExpenseTypeID,Name,Description,ShowRefund,IsActive FROM SdlExpenseTypes WITH (NOLOCK)" +
                (pActiveOnly ? " WHERE IsActive=@Active" : "") + " ORDER BY Name", "@Active", true), lRow => new SdlExpenseTypeModel
            {
                ExpenseTypeID = DBUtils.SQLObjectGetId(lRow[0]),
                Name = DBUtils.SQLObjectGetString(lRow[1]),
                Description = DBUtils.SQLObjectGetString(lRow[2]),
                ShowAsRefund = DBUtils.SQLGetObjectBoolean(lRow[3]),
                IsActive = DBUtils.SQLGetObjectBoolean(lRow[4])
            });
        }

        /// <summary>
        /// The description of the expense type pExpenseTypeID, its name where it has none.
        /// </summary>
        public static string GetExpenseTypeDescription(int pExpenseTypeID)
        {
            return DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT CASE WHEN ISNULL(Description,'')='' THEN Name ELSE Description END FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID=@ExpenseTypeID", "@ExpenseTypeID", pExpenseTypeID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The IDs of the expense types that are payments (ShowRefund), as an SQL list "(..)";
        /// "(-1)", which no ID matches (so that NOT IN keeps every row), when there is none.
        /// </summary>
        public static string GetExpensePayments()
        {
            List<string> lIDs = new List<string>();
            foreach (System.Data.DataRow lRow in SdhQuery.Rows("SELECT ExpenseTypeID FROM SdlExpenseTypes WITH (NOLOCK) WHERE ShowRefund=@ShowRefund ORDER BY ExpenseTypeID", "@ShowRefund", true).GetAwaiter().GetResult().Rows)
            {
                lIDs.Add(DBUtils.SQLObjectGetId(lRow[0]).ToString());
            }
            return "(" + (lIDs.Count > 0 ? string.Join(",", lIDs) : "-1") + ")";
        }
    }
}
