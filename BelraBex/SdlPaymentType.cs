/*
 * Reads payment types from SdlPaymentTypes. The single-value lookups by ID block on the async
 * query, and LoadAll reads the whole row set first and then maps each row to a model.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;

namespace BelraBex
{
    /// <summary>
    /// The payment types.
    /// </summary>
    public class SdlPaymentType
    {
        /// <summary>
        /// Whether payments of the type pPaymentTypeID are refunds (ShowRefund).
        /// </summary>
        public static bool IsRefund(int pPaymentTypeID)
        {
            // Blocks the calling thread with GetAwaiter().GetResult() until the scalar query
            // returns.
            return DBUtils.SQLGetObjectBoolean(SdhQuery.Scalar("SELECT ShowRefund FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID=@PaymentTypeID", "@PaymentTypeID", pPaymentTypeID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The description of the payment type pPaymentTypeID, its name where it has none.
        /// </summary>
        public static string GetPaymentTypeDescription(int pPaymentTypeID)
        {
            // The fallback happens in SQL. For example, Name "Card" with Description "" or NULL
            // yields "Card", while any non-empty Description wins.
            return DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT CASE WHEN ISNULL(Description,'')='' THEN Name ELSE Description END FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID=@PaymentTypeID", "@PaymentTypeID", pPaymentTypeID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The payment types of the venue.
        /// </summary>
        public static async Task<List<SdlPaymentTypeModel>> LoadAll(bool pActiveOnly)
        {
            // The active filter is bound as the parameter true. Without pActiveOnly the parameter
            // is still passed but the text never uses it. All rows are fetched before mapping
            // starts.
            return SdhQuery.Items(await SdhQuery.Rows("SELECT PaymentTypeID,Name,Description,IsActive,ShowRefund,DispSelection,ProductTypeID FROM SdlPaymentTypes WITH (NOLOCK)" +
                (pActiveOnly ? " WHERE IsActive=@Active" : "") + " ORDER BY Name", "@Active", true), lRow => new SdlPaymentTypeModel
            {
                PaymentTypeID = DBUtils.SQLObjectGetId(lRow[0]),
                ID = DBUtils.SQLObjectGetId(lRow[0]),
                Name = DBUtils.SQLObjectGetString(lRow[1]),
                Description = DBUtils.SQLObjectGetString(lRow[2]),
                IsActive = DBUtils.SQLGetObjectBoolean(lRow[3]),
                ShowAsRefund = DBUtils.SQLGetObjectBoolean(lRow[4]),
                DispSelection = DBUtils.SQLGetObjectBoolean(lRow[5]),
                ProductTypeID = DBUtils.SQLObjectGetId(lRow[6])
            });
        }

        /// <summary>
        /// The name of the payment type pPaymentTypeID.
        /// </summary>
        public static string GetPaymentTypeName(int pPaymentTypeID)
        {
            // Blocks like the other lookups; the name comes back without the description fallback.
            return DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID=@PaymentTypeID", "@PaymentTypeID", pPaymentTypeID).GetAwaiter().GetResult());
        }
    }
}
