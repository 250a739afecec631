using System;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The state and HTML helpers that the statement builder of BookmarkClass uses.
    /// </summary>
    public partial class BookmarkClass
    {
        #region Fields

        private SdlVenueInfoModel mActiveVenue;
        private bool mShowLocalRates;

        #endregion

        #region Helpers

        /// <summary>
        /// One HTML table cell holding pText.
        /// </summary>
        private string getTableData(string pText, bool pBorder, string pAlign, int pColSpan)
        {
            return "<td colspan=\"" + pColSpan.ToString() + "\" style=\"font-family: Arial, Helvetica, sans-serif; text-align:" + pAlign + "; vertical-align:middle;" +
                (pBorder ? " border-bottom: 1px solid #cccccc;" : "") + "\">" + System.Net.WebUtility.HtmlEncode(pText ?? string.Empty) + "</td>";
        }

        /// <summary>
        /// pAmount in the statement's foreign currency, as text.
        /// </summary>
        private string getExchangeValue(decimal pAmount, bool pIsInvoice)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether an invoice with balance pBalance is left off a statement of type pStatementType.
        /// </summary>
        private bool mayNotShow(decimal pBalance, StatementType pStatementType)
        {
            // A summary statement leaves off the invoices that are settled.
            return pStatementType == StatementType.AccountSummaryOnly && pBalance == 0M;
        }

        /// <summary>
        /// Whether an item dated pDate is left off a statement of pStartDate to pEndDate.
        /// </summary>
        private bool mayNotShow(DateTime pDate, DateTime pStartDate, DateTime pEndDate, StatementType pStatementType)
        {
            // Items outside the statement's period, its last day included, are left off.
            return pDate < pStartDate.Date || pDate >= pEndDate.Date.AddDays(1);
        }

        #endregion
    }
}
