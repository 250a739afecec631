using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The invoice layout of the venue.
    /// </summary>
    public class SdhInvoiceLayout
    {
        /// <summary>
        /// Saves the layout.
        /// </summary>
        public static Task<SdhInvoiceLayoutModel> Save(SdhInvoiceLayoutModel pLayout)
        {
            throw new NotImplementedException();
        }
    }
}
