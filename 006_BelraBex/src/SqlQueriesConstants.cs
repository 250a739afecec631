using System;

namespace BelraBex
{
    /// <summary>
    /// The queries run on the merchant database.
    /// </summary>
    public static class SqlQueriesConstants
    {
        /// <summary>
        /// Selects the transfer records of a quote and transaction, by the parameters QuoteID and
        /// SDHTransactionID.
        /// </summary>
        public static string GetSdhTransactionAll
        {
            get { throw new NotImplementedException(); }
        }
    }
}
