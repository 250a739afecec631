/*
 * Lists the products that invoices keep on their own line rather than folding into a summary, each
 * paired with its product name.
 */
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The invoice setup.
    /// </summary>
    public class InvoiceLayout
    {
        /// <summary>
        /// The products that invoices list on their own line.
        /// </summary>
        public static List<InvoiceSetupDoNotSummarizeModel> RefreshInvoiceSetupDoNotSummarise()
        {
            // The LEFT JOIN keeps an entry whose product no longer exists in SdlProducts; that
            // entry comes back without a name. Rows are sorted by name, then by ID, and the caller
            // is blocked until the query finishes.
            return SdhQuery.Items("SELECT X.ProductID,P.Name FROM SxInvoiceSetupDoNotSummarise X WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=X.ProductID ORDER BY P.Name,X.ProductID",
                async (DB, SQLdta) => new InvoiceSetupDoNotSummarizeModel { ProductID = await DB.SQLGetId(SQLdta, 0), ProductName = await DB.SQLGetString(SQLdta, 1) }).GetAwaiter().GetResult();
        }
    }
}
