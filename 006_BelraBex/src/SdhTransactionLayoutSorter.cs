using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Sorts the display lines of an invoice.
    /// </summary>
    public class SdhTransactionLayoutSorter
    {
        /// <summary>
        /// Sorts pTransactions in place.
        /// </summary>
        public void DoSorting(ref List<sTransDispInfo> pTransactions)
        {
            throw new NotImplementedException();
        }
    }
}
