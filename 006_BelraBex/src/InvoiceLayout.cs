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
            List<InvoiceSetupDoNotSummarizeModel> lProducts = new List<InvoiceSetupDoNotSummarizeModel>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT X.ProductID,P.Name FROM SxInvoiceSetupDoNotSummarise X WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=X.ProductID ORDER BY P.Name,X.ProductID");
                using (DbDataReader SQLdta = DB.ExecuteReader(true).GetAwaiter().GetResult())
                {
                    while (SQLdta.Read())
                    {
                        lProducts.Add(new InvoiceSetupDoNotSummarizeModel { ProductID = DB.SQLGetId(SQLdta, 0).GetAwaiter().GetResult(), ProductName = DB.SQLGetString(SQLdta, 1).GetAwaiter().GetResult() });
                    }
                }
            }
            return lProducts;
        }
    }
}
