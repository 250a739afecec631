/*
 * Builds cash-up slips by querying payment totals through SlipText and turning each text into slip
 * data for the terminal's printer. GetSlips makes one slip per cash-up number, while
 * GetCashupManagementSlips makes a single slip for a date range. Both build a WHERE clause with
 * numbered placeholders and fill those same placeholders in the callback given to PaymentTotals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models.PrintingModel;
using BelraBex.Point_Of_Sale.Printing.Formatted;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// Builds cash-up slips.
    /// </summary>
    public class SlipCashupController
    {
        /// <summary>
        /// A slip for each cash-up: its takings by payment type (of the summary's users only, when
        /// they are given), for the terminal's printer.
        /// </summary>
        public static async Task<List<SlipConstructorData>> GetSlips(CashupPrintingModel pCashup, bool pIsStandalone)
        {
            var lSlips = new List<SlipConstructorData>();
            // The terminal is loaded once, and its printer is used for every slip in the loop.
            var lTerminal = await SdhTerminal.Load(pCashup.POSTerminalID);
            bool lByUsers = pCashup.CMSummaryUserIDs != null && pCashup.CMSummaryUserIDs.Count > 0;
            // A null CashupIDs list gives an empty result rather than an exception.
            foreach (int lCashupID in pCashup.CashupIDs ?? new List<int>())
            {
                var lText = new SlipText("CASH-UP " + lCashupID);
                // The user filter is added only when users are given. The placeholder names from
                // IDNames must match the parameters that AddIDs creates in the callback.
                await lText.PaymentTotals("T.CashUpNumber = @CashupID" + (lByUsers ? " AND T.UserID IN (" + SlipText.IDNames(pCashup.CMSummaryUserIDs) + ")" : ""), DB =>
                {
                    DB.AddParameter("@CashupID", DbType.Int32, lCashupID);
                    SlipText.AddIDs(DB, pCashup.CMSummaryUserIDs);
                });
                // TOTAL is written after the payment lines, taking its value from lText.Total.
                lText.Amount("TOTAL", lText.Total);
                lSlips.Add(lText.ToSlip(SlipTypes.Cashup, lTerminal.Printer));
            }
            return lSlips;
        }

        /// <summary>
        /// The cash-up management slip: the takings by payment type of the cashed-up transactions
        /// between the dates, of the users and revenue centres when they are given.
        /// </summary>
        public static async Task<List<SlipConstructorData>> GetCashupManagementSlips(CashupSummaryPrintingModel pCashupSummary)
        {
            var lTerminal = await SdhTerminal.Load(pCashupSummary.POSTerminalID);
            var lUsers = pCashupSummary.CMSummaryUserIDs ?? new List<int>();
            var lRevenues = pCashupSummary.CMRevenueCentreIDs ?? new List<int>();
            // Only cashed-up transactions count, and both ends of the date range are inclusive.
            string lWhere = "T.CashUpNumber IS NOT NULL AND T.DateCashedUp >= @StartDate AND T.DateCashedUp <= @EndDate";
            if (lUsers.Count > 0)
            {
                lWhere += " AND T.UserID IN (" + SlipText.IDNames(lUsers) + ")";
            }
            if (lRevenues.Count > 0)
            {
                // Revenue-centre placeholders are renamed from @ID to @RC so they cannot clash
                // with the user placeholders in the same command. The loop in the callback adds
                // @RC0, @RC1 and so on to match them.
                lWhere += " AND T.RevenueCentreID IN (" + SlipText.IDNames(lRevenues).Replace("@ID", "@RC") + ")";
            }
            // The title depends on CMIsSummaryCashup, but the totals query is the same either way.
            var lText = new SlipText(pCashupSummary.CMIsSummaryCashup ? "CASH-UP SUMMARY" : "CASH-UP MANAGEMENT");
            lText.Line(pCashupSummary.CMStartDate.ToString("yyyy-MM-dd HH:mm") + " - " + pCashupSummary.CMEndDate.ToString("yyyy-MM-dd HH:mm"));
            await lText.PaymentTotals(lWhere, DB =>
            {
                DB.AddParameter("@StartDate", DbType.DateTime, pCashupSummary.CMStartDate);
                DB.AddParameter("@EndDate", DbType.DateTime, pCashupSummary.CMEndDate);
                SlipText.AddIDs(DB, lUsers);
                for (int i = 0; i < lRevenues.Count; i++)
                {
                    DB.AddParameter("@RC" + i, DbType.Int32, lRevenues[i]);
                }
            });
            lText.Amount("TOTAL", lText.Total);
            return new List<SlipConstructorData> { lText.ToSlip(SlipTypes.CashupManagement, lTerminal.Printer) };
        }
    }
}
