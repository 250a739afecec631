/*
 * Builds a cashup report as a spreadsheet in mExcel, writing cells through a shared row cursor
 * mRow and column cursor mCol. CashupReportNewView reads a positional list of content models: 0
 * holds payments, 1 refunds, 2 revenue figures, 3 revenue centre activity, and 4 and 5 feed the
 * receipt and refund sections. It writes a header, a payment revenue block, receipts and refunds,
 * one listing per content model, the revenue centre table and a deviation, then returns the sheet
 * bytes. The private helpers sum amounts from SdTransactions and SXCashUps for a set of cashup
 * numbers. Every section starts at the row the previous one left in mRow, so the calls must run in
 * this order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using System.Threading.Tasks;
using TorteBex.HelperClasses;
using System.Data;
using System.Drawing;
using DatabaseHandlers;
using System.Text.RegularExpressions;

namespace TorteBex.Cashup
{
    public partial class CashUpNewReport
    {
        /// <summary>
        /// Spreadsheet that the end of CashupReportNewView and GetBytes activate and serialize. It
        /// must hold a workbook before either is called, because both use it directly.
        /// </summary>
        private ClosedXML mExcel;

        #region public functions
        /// <summary>
        /// Returns the DateCashedUp of one cashup. When consolidated is true it reads the
        /// consolidated cashup table by its number; otherwise it reads the distinct dates recorded
        /// on that cashup's transactions.
        /// </summary>
        public static async Task<DateTime> getCashUpDate(int pCashUpID, bool consolidated)
        {
            // This value is returned only when the query finds no rows.
            DateTime cashUpDate = Methods.GetCurrentDate();
            string sqlcmd = "";
            try
            {
                if (consolidated)
                {
                    sqlcmd = "SELECT DateCashedUp FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashUpID;
                }
                else
                {
                    // DISTINCT can return several rows if the transactions carry different dates.
                    // Only the first row returned is used.
                    sqlcmd = "SELECT DISTINCT(DateCashedUp) FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber=" + pCashUpID;
                }
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlcmd, ""));
                if (dt.Rows.Count > 0)
                {
                    // Takes the first column of the first row.
                    cashUpDate = DBUtils.SQLObjectGetDateTime(dt.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed conversion, is rethrown with the original
                // exception as its inner exception.
                throw new Exception("Could not get date", ex);
            }
            return cashUpDate;
        }

        /// <summary>
        /// Writes the whole report and returns it with the file name "CashupReport". pData must
        /// hold at least six entries, because indexes 0 to 5 are read. When pPostingData is null,
        /// no terminal header is printed and floatCats stays empty. In that case a plain header is
        /// printed only if pPrintHeader is true, and the steps that need posting data are skipped.
        /// </summary>
        public async Task<ReportModel> CashupReportNewView(CashupReportDataPosting pPostingData, List<CashupContentRevenueModel> pData, bool pPrintHeader = false)
        {
            //Get Payment Types
            List<IGrouping<string, TransCashupItem>> PaymentGroups = pData[0].TransCashUps.GroupBy(i => i.Category).ToList();

            // Totals each payment category. For example, two Cash items of 50 and 20 give "Cash" =
            // 70. GroupBy keys are unique, so ToDictionary cannot meet a duplicate here.
            Dictionary<string, decimal> paymentCats = PaymentGroups.ToDictionary(i => i.Key, i => i.Sum(categories => categories.Amount));
            // Refund categories are built the same way from pData[1].
            List<IGrouping<string, TransCashupItem>> RefundGroups = pData[1].TransCashUps.GroupBy(i => i.Category).ToList();
            Dictionary<string, decimal> refundCats = RefundGroups.ToDictionary(i => i.Key, i => i.Sum(categories => categories.Amount));
            string fileName = "CashupReport";

            Dictionary<string, decimal> floatCats = new Dictionary<string, decimal>();
            // The terminal header, cashup date, final total and deviation all need posting data.
            if (pPostingData != null)
            {
                floatCats = pData[0].Floats.GroupBy(i => i.Category).ToDictionary(i => i.Key, i => i.Sum(categories => categories.Amount));

                SQLCommandList sqlList = new SQLCommandList();
                List<SdhTerminalModel> terms = BelraBex.Terminals.GetAllTerminals(sqlList);
                // pPostingData.TerminalNo is expected to match a terminal, because the RevGroup
                // and Description of the match are read below.
                SdhTerminalModel term = terms.FirstOrDefault(T => T.TermNo == pPostingData.TerminalNo);

                string RestaurantName = HelperClass.GetValueFromDB("SELECT FirstName FROM SdHotelDetails WITH (NOLOCK)", "FirstName");

                // The revenue group description shown in the header comes from the "FACP" lookup.
                // It is matched on the terminal's RevGroup.
                GarletorLookup lkup = BelraBex.Lookup.GetAllLookups("FACP", sqlList);

                GarletorLookupElement revGroup = lkup.Items.FirstOrDefault(R => R.ID == term.RevGroup);

                string terminalName = term.Description;

                // The cashup numbers are joined with commas, so [12, 13] prints "Cashup Numbers:
                // 12,13". The date shown is the posting date as it stands before the next line
                // changes it.
                await PrintHeaderAsync("Cashup Report", fileName, RestaurantName, "User:" + pPostingData.UsrName, pPostingData.Today.ToString("dd-MM-yyyy HH:mm"), revGroup.Description + " " + terminalName, "Cashup Numbers: " + string.Join(",", pPostingData.ceditUpIds), "");
                // Today is replaced with the date of the first cashup, so code that runs later
                // sees that date and not the posting time. ceditUpIds must therefore hold at least
                // one id.
                pPostingData.Today = await getCashUpDate(pPostingData.ceditUpIds[0], false);
            }
            else if (pPrintHeader)
            {
                // Header holding only the restaurant name, used when there is no posting data.
                string RestaurantName = HelperClass.GetValueFromDB("SELECT FirstName FROM SdHotelDetails WITH (NOLOCK)", "FirstName");
                await PrintHeaderAsync("Cashup Report", fileName, RestaurantName, "", "", "", "", "");
            }

            List<string> transactionCategories = paymentCats.Keys.ToList();

            bool revenue = false;
            string cat = "";
            // The payment revenue block is written only when revenue is true.
            // pData[0].TransCashUps must contain at least one item, because its first element is
            // read.
            if (pData[0].TransCashUps[0].AccountID != null || pData[0].TransCashUps[0].ExtAccountID != "" || pData[0].TransCashUps[0].ExtAccountID != null || pData[2].Closedto.Sum(i => i.Amount) != 0 || pData[2].Closedfrom.Sum(i => i.Amount) > 0 || pData[2].itemsSold.Sum(i => i.Qty) > 0)
            {
                revenue = true;
            }
            // Leaves one row for each piggy bank plus one more, so 3 piggy banks move mRow down 4
            // rows before the extra 2.
            if (pData[0].PaymentTypePiggyBanks.Count > 0)
            {
                mRow += pData[0].PaymentTypePiggyBanks.Count + 1;
            }
            mRow += 2;

            if (revenue)
            {
                decimal sdhValue = 0;
                decimal thirdPartyValue = 0;
                decimal totalValue = 0;
                // totalValue is all payment sums, minus each piggy bank total, plus the refund
                // sums as stored. For example, payments 500, piggy banks 50 and refunds 20 give
                // 500 − 50 + 20 = 470.
                foreach (var PG in PaymentGroups)
                {
                    cat = PG.Key.Trim();
                    totalValue += PG.Sum(i => i.Amount);
                }
                if (pData[0].PaymentTypePiggyBanks.Count > 0)
                {
                    for (int i = 0; i < pData[0].PaymentTypePiggyBanks.Count; i++)
                    {
                        totalValue -= pData[0].PaymentTypePiggyBanks[i].TotalAmount;
                    }
                }
                foreach (var RG in RefundGroups)
                {
                    cat = RG.Key.Trim();
                    totalValue += RG.Sum(i => i.Amount);
                }

                // The setting decides the hotel activity figure. "Sales by Revenue Centre" sums
                // items with Origin 2. Any other value takes totalValue minus Origin 3 sales and
                // all discounts, so 1000 − (300 + 50) = 650.
                if (CashupPaymentsAndExpenses.SdhValueForCashup == "Sales by Revenue Centre")
                {
                    thirdPartyValue = pData[2].itemsSold.Where(i => i.Origin == 3).Sum(i => i.Amount);
                    sdhValue = pData[2].itemsSold.Where(i => i.Origin == 2).Sum(i => i.Amount);
                }
                else
                {
                    thirdPartyValue = pData[2].itemsSold.Where(i => i.Origin == 3).Sum(i => i.Amount);
                    sdhValue = totalValue - (thirdPartyValue + pData[2].itemsSold.Sum(i => i.Discount));
                }

                // The characters around each key steer the loop below. Keys whose first character
                // is '~' or '^' lose those characters and are written even when zero. Keys
                // starting with '+', and the plain keys, are written unchanged and only when their
                // rounded value is nonzero. The consolidated line is the Origin 3 sales minus the
                // revenue-centre-to-POS-account activity.
                Dictionary<string, decimal> paymentRecDict = new Dictionary<string, decimal> {
                    {"~~~Deposit Account~", pData[2].DepositPayments.Sum(i => i.Amount) },
                    {"+^+Closed to Room^", pData[2].Closedto.Where(i=>i.AccountID!=null).Sum(i => i.Amount)},
                    {"Closed to Reservation", pData[2].Closedto.Where(i=>i.ReservationID!=null).Sum(i => i.Amount)},
                    {"+^+Closed to POS Account^", pData[2].Closedto.Where(i=>i.ExtAccountID!=null).Sum(i => i.Amount)},
                    {"+^+HOTEL ACTIVITY^",sdhValue  },
                    {"+^+Revenue Center Sales Pos Account^",pData[2].RestToRevPostAccActivity.Sum(i=>i.Amount)},
                    {"+^+CONSOLIDATED REVENUE CENTER SALES^",thirdPartyValue-pData[2].RestToRevPostAccActivity.Sum(i=>i.Amount)},
                    {"~~~Discount Amount~", pData[2].itemsSold.Sum(i => i.Discount)},
                    {"~~~Closed from Account~", pData[2].Closedfrom.Where(i=>i.AccountID!=null).Sum(i => i.Amount)},
                    {"Closed from Reservation", pData[2].Closedfrom.Where(i=>i.ReservationID!=null).Sum(i => i.Amount)},
                     {"~~~Float Amount~", pData[2].FloatAmount.Sum(i => i.Amount)},
                    {"Total", totalValue}
                };

                // Section title row. The lines follow two rows below it.
                _formatSingle(mRow, 1);
                _setValue("PAYMENT REVENUE", mRow, mCol, TextAlign.Left);

                mRow += 2;

                //Payment Receipts Section;
                var paymentRec = paymentRecDict
                    .ToDictionary(i => i.Key, i => i.Value);

                foreach (var p in paymentRec)
                {
                    var key = p.Key.Trim();
                    // Keys are never empty, so reading the first character cannot fail.
                    switch (key[0])
                    {
                        case '~':
                        case '^':
                            var totalKey = key.Replace("~", "").Replace("^", "");
                            var sum = Math.Round(p.Value, 2);
                            // A stripped key equal to Total is written only when its rounded sum
                            // is nonzero. Every other '~' or '^' key is written even at zero.
                            if (!totalKey.Equals("Total", StringComparison.OrdinalIgnoreCase))
                            { 
                            _formatSingle(mRow, 1);
                            _setCurrency(Math.Round(p.Value, 2), mRow, mCol);
                            _setValue(totalKey, mRow, mCol, TextAlign.Right);
                            }
                            else
                            {
                              if (sum!=0)
                              {
                                    _formatSingle(mRow, 1);
                                    _setCurrency(Math.Round(p.Value, 2), mRow, mCol);
                                    _setValue(totalKey, mRow, mCol, TextAlign.Right);
                                }
                                else
                                {
                                    // Stepping back one row cancels the increment after the
                                    // switch, so a skipped line leaves no blank row.
                                    mRow = mRow - 1;
                                }
                            }


                            break;

                        default:
                            if (Math.Round(p.Value, 2) != 0.00M)
                            {
                                _formatSingle(mRow, 1);
                                _setCurrency(Math.Round(p.Value, 2), mRow, mCol);
                                _setValue(key, mRow, mCol, TextAlign.Right);
                            }
                            else
                            {
                                // Same step back as above, for zero values in the default branch.
                                mRow = mRow - 1;
                            }

                            break;
                    }
                    mRow += 1;
                }
                // Leaves a blank row after the revenue block.
                mRow += 1;
            }

            // Receipts and refunds share the payments in pData[4] and the closed-from total of
            // pData[5]. They differ only in the title and in which category totals are passed.
            await HandleCashupPayments(pData[4].Payments, "PAYMENT RECEIPTS", paymentCats, pPostingData, pData[5].Closedfrom.Sum(i => i.Amount));
            await HandleCashupPayments(pData[4].Payments, "PAYMENT REFUNDS", refundCats, pPostingData, pData[5].Closedfrom.Sum(i => i.Amount));
            if (pPostingData != null)
            {
                // The final total covers every cashup number in the posting data.
                await getFinalTotal(pPostingData.ceditUpIds);
            }

            // Transaction listings start two rows down, and their headers start at column 1.
            mCol = 1;
            mRow += 2;

            // For each content model, a header row is written, one row is reserved for its result
            // and total, and then one row per transaction fills columns 0 to 5: date, description,
            // ID, name, external account and amount.
            foreach (var data in pData)
            {
                foreach (var header in data.Header)
                {
                    // Header cells start at mCol, which is 1 here on the first pass and is reset
                    // to 1 at the end of each pass.
                    _setHeadingBold(mRow, mCol);
                    _setValue(header, mRow, mCol);
                    mCol++;
                }

                // We want to add a row for the result
                // e.g. Credit Card / Cash Account / Room Payments / Etc
                var resultRow = mRow;

                mRow++;

                foreach (var slot in data.TransCashUps)
                {
                    // Each transaction row starts at column 0, one column left of where the
                    // headers begin.
                    mCol = 0;
                    // Dates are written as text in the form dd/MM/yyyy HH:mm:ss.
                    _setDate(Methods.GetDateTime(slot.dateCashedUp).ToString("dd/MM/yyyy HH:mm:ss"), mRow, mCol);
                    mCol++;
                    _setDescription(slot.description, mRow, mCol);
                    mCol++;
                    _setValue(slot.ID.ToString(), mRow, mCol);
                    mCol++;
                    _setValue(slot.Name, mRow, mCol);
                    mCol++;
                    _setValue(slot.ExtAccountID == null ? "" : slot.ExtAccountID, mRow, mCol);
                    mCol++;
                    _setTotalCol(Math.Round(slot.Amount, 2), mRow, mCol);

                    mRow++;
                }

                // The result label gets the "{^{^" prefix and is written into column 0 of the
                // reserved row.
                var resultMarker = "{^{^" + data.Result;

                _formatHeading(resultRow, 0);
                _setHeadingBold(resultRow, 0);
                _setValue(resultMarker, resultRow, 0);

                _formatHeadingRight(resultRow, 5);
                // The reserved row's column 5 holds the unrounded sum of the section's amounts, on
                // the ThorPearl background in bold Arial Narrow 9.
                _setTotalCol(data.TransCashUps.Sum(i => i.Amount), resultRow, 5, BackgroundColor.ThorPearl, new Font("Arial Narrow", 9, FontStyle.Bold), FontStyle.Bold);

                _formatHeadingRight(resultRow, 4);
                _setHeadingBold(resultRow, 4, BackgroundColor.ThorPearl, new Font("Arial Narrow", 9, FontStyle.Bold));
                mRow++;
                mCol = 1;
            }

            #region RevenueCentreActivity
            // The activity table starts at column 0, two rows below the last listing.
            mCol = 0;
            mRow += 2;
            _setHeadingBold(mRow, mCol);
            _setValue("REVENUE CENTRE ACTIVITY", mRow, mCol);
            mRow++;

  
            string[] Headernames = { "Description", "Items", "Net", "Discount", "Tax", "Total" };
            foreach (var str in Headernames)
            {
                _setHeadingBold(mRow, mCol);
                _setValue("" + str + "", mRow, mCol);
                mCol += 1;
            }
            mRow = mRow + 1;
         
            // Three views keyed "Department - Category", each sorted by key. Because they share
            // keys and sort order, position revIndex in the discount and tax views matches the
            // current sales entry. A duplicate Department/Category pair makes ToDictionary throw
            // an ArgumentException.
            var revcentersale = pData[3].RevCenterActVs.ToDictionary(s => s.Department + " - " + s.Category, s => s.Sales).OrderBy(kvp => kvp.Key);
            var revactivitydiscount = pData[3].RevCenterActVs.ToDictionary(s => s.Department + " - " + s.Category, s => s.Discount).OrderBy(kvp => kvp.Key);
            var revactivitytax = pData[3].RevCenterActVs.ToDictionary(s => s.Department + " - " + s.Category, s => s.Tax).OrderBy(kvp => kvp.Key);
            int revIndex = 0;
         
            foreach (var rczacakey in revcentersale)
            {
                var nkey= rczacakey.Key ;
                // Removes every hyphen, so "Bar - Wine" becomes "Bar  Wine" with two spaces. A
                // null category gives "Bar  ".
                string key1 = Regex.Replace(rczacakey.Key, @"-", "");//removing hypen if Category is Null
                _check(key1, mRow, 1);
                // Empty keys write nothing and do not move mRow. revIndex still advances below, so
                // the discount and tax positions stay aligned.
                if (key1 != "")
                {
                    _check(key1, mRow, 1);
                    // The first character marks the row type. '~', '^' and '*' mark total rows,
                    // which are written bold after the markers are stripped. '{' rows show the
                    // label without quantity. All other rows are detail lines.
                    switch (key1[0])
                    {
                        case '~':
                        case '^':
                        case '*':
                            key1= key1.Replace("~", "").Replace("^", "").Replace("*", "");
                            // A "Division Total" row gets bold styling and leaves the quantity
                            // cell empty. Other total rows show their quantity in red.
                            if (key1 == "Division Total")
                            {
                                _formatBoldOneSale(mRow, 0);
                                _setHeadingBold(mRow, 0);
                                _formatSingleLine(mRow, 1);
                                _setHeadingBold(mRow, 1);

                            }
                            else
                            {
                                _formatBoldOne(mRow, 0);
                                _setHeadingBold(mRow, 0);
                                _formatSingleLine(mRow, 1);
                                // Quantity is summed over the records whose original key, hyphens
                                // included, equals nkey.
                                _setTotalRed(referToSixDecimalPlaces(pData[3].RevCenterActVs.Where(o => (o.Department + " - " + o.Category) == nkey).Sum(o => o.Qty)), mRow, 1);
                            }
                            _setValue(key1, mRow, 0, TextAlign.Left);
                            // Sales, discount and tax are nullable, and .Value throws
                            // InvalidOperationException when one of them is null.
                            _setCurrency(Math.Round(rczacakey.Value.Value, 2), mRow, 2);
                            _setCurrency(revactivitydiscount.ElementAt(revIndex).Value.Value, mRow, 3);
                            _setCurrency(revactivitytax.ElementAt(revIndex).Value.Value, mRow, 4);
                            // The total column is the rounded net plus discount plus tax. Net
                            // 100.004, discount −5.00 and tax 14.00 give 100.00 − 5.00 + 14.00 =
                            // 109.00.
                            _setCurrency(Math.Round(rczacakey.Value.Value, 2) + revactivitydiscount.ElementAt(revIndex).Value.Value + revactivitytax.ElementAt(revIndex).Value.Value, mRow, 5);
                            break;

                        case '{':
                            _setValue(key1.Replace("{", ""), mRow, 0, TextAlign.Left);
                            _setCurrency(Math.Round(rczacakey.Value.Value, 2), mRow, 2);
                            _setCurrency(revactivitydiscount.ElementAt(revIndex).Value.Value, mRow, 3);
                            _setCurrency(revactivitytax.ElementAt(revIndex).Value.Value, mRow, 4);
                            _setCurrency(Math.Round(rczacakey.Value.Value, 2) + revactivitydiscount.ElementAt(revIndex).Value.Value + revactivitytax.ElementAt(revIndex).Value.Value, mRow, 5);
                            break;

                        default:
                            // Splits on the double space left by removing the hyphen, and shows
                            // only the category part. "Bar  Wine" shows "Wine", and a null
                            // category shows an empty label. Keys in this branch must contain a
                            // double space.
                            string[] arr = key1.Split(new[] { "  " }, StringSplitOptions.None);
                            _setValue(arr[1], mRow, 0, TextAlign.Left);
                            _setTotalRed(referToSixDecimalPlaces(pData[3].RevCenterActVs.Where(o => (o.Department + " - " + o.Category) == nkey).Sum(o => o.Qty)), mRow, 1);
                            _setCurrency(Math.Round(rczacakey.Value.Value, 2), mRow, 2);
                            _setCurrency(revactivitydiscount.ElementAt(revIndex).Value.Value, mRow, 3);
                            _setCurrency(revactivitytax.ElementAt(revIndex).Value.Value, mRow, 4);
                            _setCurrency(Math.Round(rczacakey.Value.Value, 2) + revactivitydiscount.ElementAt(revIndex).Value.Value + revactivitytax.ElementAt(revIndex).Value.Value, mRow, 5);
                            break;
                    }
                    mRow += 1;
                }

                revIndex++;
            }
            #endregion RevenueCentreActivity


            //Calculating Deviation
            if (pPostingData != null)
            {
                // The deviation is written only with posting data, after the activity table.
                _setDeviation(pPostingData);
            }

            mRow += 3;
            mCol = 1;

            // Makes sheet 1 active before the workbook is serialized into the returned model.
            mExcel.activateSheet(1);
            return new ReportModel { Spreadsheet = mExcel.GetAsStreamBytes(), FileName = fileName };
        }
        #endregion public functions

        #region private functions

        /// <summary>
        /// Compares what users entered with what the system recorded for payment types 1, 20 and
        /// 27. User amounts are summed from the loaded user payments, and system amounts come from
        /// getPaymentAmount. If no user payments load, all six amounts stay zero and no system
        /// query runs. The asynchronous calls are awaited synchronously through .Result.
        /// </summary>
        private void getComputerUserValues(List<int> pCashUpID, out decimal userCashAmount, out decimal userPayoutAmount, out decimal userRefundCashAmount, out decimal computerCashAmount, out decimal computerPayoutAmount, out decimal computerRefundCashAmount, out List<UserCashupPayments> userPayments)
        {
            userCashAmount = 0;
            userPayoutAmount = 0;
            userRefundCashAmount = 0;
            computerCashAmount = 0;
            computerPayoutAmount = 0;
            computerRefundCashAmount = 0;

            userPayments = BelraBex.CashupPayments.LoadUserCashPayments(pCashUpID).Result;

            if (userPayments != null)
            {
                userCashAmount = userPayments.Sum(p => ((p.PaymentTypeID > 0) && (p.PaymentTypeID == 1)) ? p.Amount : 0);
                userPayoutAmount = userPayments.Sum(p => ((p.PaymentTypeID > 0) && (p.PaymentTypeID == 20)) ? p.Amount : 0);
                userRefundCashAmount = userPayments.Sum(p => ((p.PaymentTypeID > 0) && (p.PaymentTypeID == 27)) ? p.Amount : 0);

                computerCashAmount = getPaymentAmount(1, pCashUpID).Result;
                computerPayoutAmount = getPaymentAmount(20, pCashUpID).Result;
                computerRefundCashAmount = getPaymentAmount(27, pCashUpID).Result;
            }
        }

        /// <summary>
        /// Sums the transaction amounts of one payment type, made by float-control users, across
        /// the given cashup numbers. A positive sum is negated unless the type is 20, 27, 28 or 29.
        /// Type 1 summing to 250 returns −250, type 20 summing to 250 returns 250, and negative
        /// sums are returned unchanged.
        /// </summary>
        private async Task<decimal> getPaymentAmount(int pPayTypeID, List<int> pCashupIDs)
        {
            decimal cashupAmount = 0;
            foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT SUM (Amount) FROM SdTransactions WITH (NOLOCK) WHERE PaymentTypeID=" + pPayTypeID + " AND UserID IN (SELECT UserID FROM SdUsers WITH (NOLOCK) WHERE FloatControl=" + DatabaseHandler.SQLBoolean(true) + ")" + " AND CashUpNumber IN (" + string.Join(",", pCashupIDs.Select(x => x.ToString())) + ")", "")).Rows)
            {
                // The aggregate query returns one row, and if there were more the last one would
                // win.
                cashupAmount = DBUtils.SQLObjectGetDecimal(dr[0]);
            }
            if (cashupAmount > 0 && pPayTypeID != 20 && pPayTypeID != 28 && pPayTypeID != 27 && pPayTypeID != 29)
            {
                cashupAmount = cashupAmount * -1;
            }
            return cashupAmount;
        }

        /// <summary>
        /// Total of the cash denomination counts recorded for the given cashups.
        /// </summary>
        private async Task<decimal> getCashDenominations(List<int> pCashUpIDs)
        {
            decimal cashDenominations = 0;
            foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT SUM(Total)  FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber IN (" + string.Join(",", pCashUpIDs.Select(x => x.ToString())) + ")", "")).Rows)
            {
                cashDenominations = DBUtils.SQLObjectGetDecimal(dr[0]);
            }
            return cashDenominations;
        }

        /// <summary>
        /// Returns a summed amount for one of three names: "Closed to Account", "Closed to
        /// Reservation" or "Float Amount". Any other name runs no query and returns 0. Both
        /// closed-to queries count only float-control users.
        /// </summary>
        private async Task<decimal> getClosedToAmount(string pName, List<int> pCashupIDs)
        {
            decimal cashupAmount = 0;
            string sqlCmd = "";

            //Closed to Account, Closed to Reservation or Float Amount
            if (pName == "Closed to Account")
            {
                //query to get POS Accounts
                sqlCmd = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE CashUpNumber IN (" + string.Join(",", pCashupIDs.Select(x => x.ToString())) + ")";

                // Counts POS receipt or tab transactions charged to an account without a
                // reservation. It also counts tabs whose external account is set and whose
                // external reservation is empty.
                sqlCmd += " AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))";

                // Added Filter for Float Control
                sqlCmd += " AND UserID IN (SELECT UserID FROM SdUsers WITH (NOLOCK) WHERE FloatControl=" + DatabaseHandler.SQLBoolean(true) + ")";
            }
            else if (pName == "Closed to Reservation")
            {
                //query to get POS RESERVATION
                sqlCmd = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE CashUpNumber IN (" + string.Join(",", pCashupIDs.Select(x => x.ToString())) + ")";

                // Counts POS transactions with a reservation, and tabs carrying an external
                // reservation.
                sqlCmd += "AND ((T.ReservationID IS NOT NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalReservationID IS NOT NULL)))";
                
                // Added Filter for Float Control
                sqlCmd += " AND UserID IN (SELECT UserID FROM SdUsers WITH (NOLOCK) WHERE FloatControl=" + DatabaseHandler.SQLBoolean(true) + ")";
            }
            else if (pName == "Float Amount")
            {
                //Get Float amount
                sqlCmd = "SELECT SUM(FloatReceived) FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber IN (" + string.Join(",", pCashupIDs.Select(x => x.ToString())) + ")";
            }

            if (!(string.IsNullOrEmpty(sqlCmd)))
            {
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlCmd, "")).Rows)
                {
                    cashupAmount = DBUtils.SQLObjectGetDecimal(dr[0]);
                }
            }

            // The float is always negated, so 200 becomes −200 and −200 becomes 200.
            if (pName == "Float Amount")
            {
                cashupAmount = cashupAmount * -1;
            }

            return cashupAmount;
        }

        /// <summary>
        /// To get Cashup String
        /// </summary>
        /// <param name="pIDs"></param>
        /// <returns></returns>
        public static string GetCashupString(List<int> pIDs)
        {
            // Each id is followed by " ," and the last character is then removed. So [12, 13]
            // gives "12 ,13 " with a trailing space, and an empty list gives "".
            string cashupString = "";
            if (pIDs.Count > 0)
            {
                for (int c = 0; c < pIDs.Count; c++)
                {
                    cashupString = cashupString + pIDs[c] + " ,";
                }
                cashupString = cashupString.Remove(cashupString.Length - 1, 1);
            }
            return cashupString;
        }

        /// <summary>
        /// To get CashupReport Bytes
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {

            // Collapses grouped rows before serializing the workbook.
            mExcel.collapseRows();

            return mExcel.GetAsStreamBytes();
        }
        /// <summary>
        /// Shared write position, 1-based at start. CashupReportNewView only adds to it and never
        /// resets it, so a second call on the same instance starts further down the sheet.
        /// </summary>
        private int mRow = 1;
        private int mCol = 1;
        private Font mFontBold = new Font(FontFamily.GenericMonospace, 9, FontStyle.Bold);

        #endregion private functions
    }
}
