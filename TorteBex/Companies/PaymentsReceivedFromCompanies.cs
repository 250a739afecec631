/*
 * Builds the "Company Payments Received" report by running one query per non-refund payment type
 * and writing each result as its own section into a shared spreadsheet view.
 * GetCompaniesPaymentsReceivedReport builds the account join and filters, then calls
 * getBankDateDetailsAmount once for each payment type. Each call appends a titled header, one row
 * per transaction and a subtotal at the row held in mRow, and returns its subtotal to be summed
 * into a grand total. The filled view is then passed to ReportConverter together with the
 * description lines and the date range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using ClosedXML.Excel;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using BelraBex;

namespace TorteBex.Companies
{
    public class PaymentsReceivedFromCompanies
    {
        /// <summary>
        /// Created again at the start of every report call; getBankDateDetailsAmount writes into
        /// the same instance, so it must only be called after the report method has assigned it.
        /// </summary>
        private ClosedXML mExcelView;
        //out put col and row
        private int mCol = 1, mRow = 1;
        /// <summary>
        /// Writes one section for each payment type whose ShowAsRefund is false, in the order
        /// GarletorCache.PaymentTypes gives them. A bold Grand Total row follows the sections, and
        /// the sheet is converted into the returned ReportModel.
        /// </summary>
        public async Task<ReportModel> GetCompaniesPaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            mExcelView = new ClosedXML("Company Payments Received");
            List<string> description = new List<string>()
                  {"This reports lists all payments received (including deposits) within a selected date range.",
                    "The bank date is used to determine if the payment falls within the period selected.",
                    "The report lists all transactions per payment type for companies only."};

            mCol = 1;
            decimal grandTotal = 0;
            string whereStr = "";
            string joinStr = "";
            string refundWhereStr = "";
            // Joins each transaction to its account and account type, so that the filter below can
            // reject guest and supplier accounts by AccountTypeID.
            joinStr = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID "
                     + " LEFT OUTER JOIN GarletorAccountTypes WITH (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";
            //Only return payments rec'ed from company accounts
            whereStr = " AND SdTransactions.AccountID IS NOT NULL "
                  + " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)Enums.AccountType.Guest
                  + " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)Enums.AccountType.Supplier
                  + " ORDER BY " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name ";


            // When there are no payment types, no sections or totals are written, but a report
            // with the title and description is still returned.
            if (GarletorCache.PaymentTypes != null)
            {
                foreach (var ptm in GarletorCache.PaymentTypes)
                {
                    //Ignore all refund payment types
                    if (ptm.ShowAsRefund == false)
                    {
                        // The payment-type condition goes before whereStr because whereStr ends
                        // with ORDER BY; any AND placed after it would produce invalid SQL.
                        refundWhereStr = " AND SdTransactions.PaymentTypeID = " + ptm.PaymentTypeID;
                        // Each call advances mRow past the rows it wrote, so sections stack down
                        // the sheet. A payment type with no matching transactions adds nothing and
                        // returns 0.
                        var totalAmount = await getBankDateDetailsAmount(pStartDate, pEndDate, joinStr, refundWhereStr + whereStr, ptm.Name);
                        grandTotal += totalAmount;
                    }
                }

                // Skipped when every subtotal is zero or they cancel out, for example 150 and
                // -150.
                if (grandTotal != 0)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Grand Total");
                    // Column 7 is the Amount column set up in the section headers, so the grand
                    // total lines up under the amounts.
                    mExcelView.setCellValue(mRow++, 7, grandTotal);
                    // The second increment leaves a blank row after the total.
                    mRow++;
                }
            }


            // The start and end dates are passed unchanged here; only getBankDateDetailsAmount
            // widens the end date.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, "Company Payments Received", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Queries the transactions in the bank-date range that match pWhereStr and writes them
        /// under a pPaymentName heading. Returns the sum of their Amount values, or 0 when no rows
        /// match.
        /// </summary>
        public async Task<decimal> getBankDateDetailsAmount(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr, string pPaymentName)
        {
            decimal reservationTotalAmount = 0;
            decimal totalAmount = 0;
            bool found = false;
            bool canPrintHeader = true;
            // Moves the end to the last second of its day: AddDays(1) gives the next midnight and
            // AddSeconds(-1) gives 23:59:59. This makes the inclusive <= @EndDate cover the whole
            // final day.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            List<DBParam> param;
            DBParam par;
            // The column order here fixes the drr[0] to drr[7] indexes read below: ReservationID,
            // DateEffective, DateCreated, BankDate, AccountName, Comments, Amount, UserName.
            // Reordering it would shift every cell.
            var sqlStr = "SELECT  "
                                          + "  SdTransactions.ReservationID, "
                                          + "  SdTransactions.DateEffective, "
                                          + "  SdTransactions.DateCreated, "
                                          + "  SdTransactions.BankDate, "
                                          + "  (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, "
                                          + "  SdTransactions.Comments, "
                                          + "  SdTransactions.Amount, "
                                          + "  (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName "
                                          + " FROM SdTransactions WITH (NOLOCK) "
                                          + " LEFT OUTER JOIN GarletorPaymentTypes WITH (NOLOCK) ON GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID "
                                          + pJoinStr
                                          + " WHERE SdTransactions.BankDate >= @StartDate"
                                          + " AND SdTransactions.BankDate <= @EndDate"
                                          + " AND SdTransactions.Cancel_TransactionID IS NULL"
                                          + " AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID
                                          + " AND SdTransactions.PaymentTypeID IS NOT NULL "
                                          + pWhereStr;

            // The two dates are bound as parameters. The venue ID and the payment type ID are
            // concatenated into the SQL text.
            param = new List<DBParam>();

            par = new DBParam();
            par.Name = "@StartDate";
            par.DBType = DbType.DateTime;
            // Truncated to midnight so that the whole start day is included.
            par.Value = pStartDate.Date;
            param.Add(par);

            par = new DBParam();
            par.Name = "@EndDate";
            par.DBType = DbType.DateTime;
            par.Value = pEndDate;
            param.Add(par);

            var dt = await HelperClass.GetDataSet2(sqlStr, param);
            var dtt = HelperClass.GetDataSetTable(dt);

            foreach (DataRow drr in dtt.Rows)
            {
                reservationTotalAmount = 0;

                // Every data row starts back at column 1, matching the header layout.
                mCol = 1;

                found = true;
                // The header is written only once the first row arrives, so a payment type with no
                // transactions gets no title or column headings.
                if (canPrintHeader)
                {
                    mExcelView.setRowFontBold(mRow);
                    // The payment name title spans columns 1 and 2.
                    mExcelView.mergeAndAlign(mRow, 1, mRow, 2, (XLDrawingHorizontalAlignment.Left), (XLDrawingVerticalAlignment.Center));
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow++, mCol, pPaymentName);


                    mExcelView.setRowFontBold(mRow);
                    mExcelView.addRowToColumnHeadersRange(mRow);
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Folio");


                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColWidth(mCol, 12);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Effective");


                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColWidth(mCol, 18);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Captured");


                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColWidth(mCol, 18);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Bank Date");


                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Company");


                    mExcelView.setColFontSize(mCol, 12);
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Comment");


                    // Amount is column 7, the column the subtotal and the grand total are written
                    // to.
                    mExcelView.setColFontSize(mCol, 17);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Amount");


                    mExcelView.setColFontSize(mCol, 15);
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow++, mCol++, "User");

                    // mRow already points below the header row, so the first data row goes
                    // directly beneath it.
                    mCol = 1;
                    canPrintHeader = false;
                }

                // A folio of zero or less leaves the cell blank, but mCol still advances so that
                // the later columns stay aligned.
                if (DBUtils.SQLObjectGetId(drr[0]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(drr[0]));
                }
                else
                {
                    mCol++;
                }

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(drr[1]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(drr[2]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(drr[3]).ToString());
                // An empty account name is shown as "Guest".
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drr[4]) == "" ? "Guest" : DBUtils.SQLObjectGetString(drr[4]).Trim());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drr[5]).Trim());
                // The row amount is added to the running subtotal before it is written.
                reservationTotalAmount = DBUtils.SQLObjectGetDecimal(drr[6]);
                totalAmount += reservationTotalAmount;

                mExcelView.setCellValue(mRow, mCol++, reservationTotalAmount);
                mExcelView.setCellValue(mRow++, mCol++, DBUtils.SQLObjectGetString(drr[7]).Trim());
            }


            // Written only when at least one row was output; the second increment leaves a spacer
            // row before the next section.
            if (found)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total");
                mExcelView.setCellValue(mRow++, 7, totalAmount);
                mRow++;
            }

            // The caller adds this value to the grand total.
            return totalAmount;
        }
    }
}
