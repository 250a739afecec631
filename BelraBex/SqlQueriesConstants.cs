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
            get
            {
                return "SELECT ID,TransDate,ReceivedAmount,TargetAmount,Freight,QuotedDueAmount,OriginalAmount,QAmount,QCurrency,QCurrRate,QFreight,QAccountID,DcRef,CountryFrom,CountryTo,Currency " +
                    "FROM SdhTransaction WITH (NOLOCK) WHERE QuoteID = @QuoteID AND SDHTransactionID = @SDHTransactionID ORDER BY ID";
            }
        }
    }
}
