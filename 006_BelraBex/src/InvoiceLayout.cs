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
            throw new NotImplementedException();
        }
    }
}
