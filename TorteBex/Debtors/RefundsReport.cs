/*
 * Builds a two-column Excel refunds sheet and converts it into a ReportModel. The list of refund
 * reservations comes from one of two sources. In unprocessed mode it comes from SdhReservation.
 * Otherwise a grouped SQL query over non-cancelled transactions with invoice entries in the date
 * window supplies it. For each listed reservation, a second query fetches its transaction comments
 * and amounts. These are written as a block under a Guest or Company section, adding to that
 * section's total. A grand total of both sections closes the sheet.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Debtors
{
    public class RefundsReport
    {
        /// <summary>
        /// Worksheet under construction, recreated on each call.
        /// </summary>
        private ClosedXML mExcelView;
        int mCol;
        int mRow;
        /// <summary>
        /// The date-window fields are set only on the processed path.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;

        #region Reports

        public async Task<ReportModel> GetRefundsReport(DateTime pStartDate, DateTime pEndDate, bool pProcessed, bool pUnprocessed, bool pAll, bool pAccount, bool pCompany, bool pGuest, int pPayBy, int pRefunds)
        {
            string reportHeader = "Refunds", strSQL = "";

            List<string> reportDescription = new List<string>();

            decimal Amount = 0, totCompany = 0, totBalance = 0, totGuest = 0;

            bool firstTime = true, validData = false;

            List<RefundReservations> lstRefunds = new List<RefundReservations>();

            // The first description line reads "Unprocessed" only when pUnprocessed is true and
            // "Processed" in every other case.
            reportDescription.Add("Refunds - " + (pUnprocessed ? "Unprocessed" : "Processed"));

            reportDescription.Add("This report displays all unprocessed refunds based off current information that need to be processed or all refunds processed between the user selected period depending on the display option selected.");

            reportDescription.Add("Note: these are all unprocessed/ processed refunds under the Refund Management Function.");

            mExcelView = new ClosedXML("Refunds");

            // Format
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            // Column 1 holds labels and descriptions, and column 2 holds currency amounts; this
            // layout serves every section.
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(1, 30);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColFormat(2, mExcelView.getCurrencyFormat());

            // pUnprocessed takes precedence; the SQL path below runs only when it is false, and
            // pProcessed is otherwise only forwarded to SdhReservation.
            if (pUnprocessed) lstRefunds = await SdhReservation.GetRefundReservations(pProcessed, pGuest, pCompany, pAccount, pPayBy);
            else
            {
                // Transaction Data
                strSQL = "SELECT SUM(SdTransactions.Amount),R.ReservationID,(case when (R.IsConference = 1) then (SELECT R.Conf_ReservationID) else (SELECT -1) end),SdTransactions.ContactID,SdTransactions.AccountID,(CASE WHEN (SdTransactions.AccountID > 0) THEN (A.Name) ELSE (ISNULL(T.Name,'') + ' ' + ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')) END),(CASE WHEN (SdTransactions.AccountID > 0) THEN (A.AccountTypeID) ELSE (SELECT -1) END) " +
"FROM SdTransactions WITH (NOLOCK) " +
"INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=SdTransactions.ReservationID" +
"\tINNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
" FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
" FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
" FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) ON T.TitleID = C.TitleID " +
" WHERE SdTransactions.Cancel_TransactionID IS NULL" +
" AND R.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
" AND SxInvoiceTransaction.DateCreated>=@StartDate" +
" AND SxInvoiceTransaction.DateCreated<=@EndDate" +
" AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);

                // pGuest takes precedence over pCompany and pAccount. With none of the three set,
                // no account filter is added.
                if (pGuest)
                {
                    strSQL = strSQL + " AND SdTransactions.AccountID IS NULL";
                }
                else if (pCompany || pAccount)
                {
                    strSQL = strSQL + " AND SdTransactions.AccountID IS NOT NULL";

                    // pPayBy of -1 means no specific paying account.
                    if (pPayBy != -1) strSQL = strSQL + " AND SdTransactions.AccountID = @PayBy";
                }

                //Group by

                strSQL = strSQL + " GROUP BY R.ReservationID,R.IsConference,R.Conf_ReservationID,SdTransactions.AccountID,SdTransactions.ContactID,A.Name,(ISNULL(T.Name,'') + ' ' + ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')),A.AccountTypeID";

                // The window covers whole days: for end date D the bound becomes D at 23:59:59, so
                // transactions created any time on the end date are included.
                mStartDate = pStartDate.Date;
                mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

                List<DBParam> lstPars = new List<DBParam>
                {
                    new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate },
                    new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate }
                };

                // The @PayBy parameter is added whenever pPayBy is not -1, independent of which
                // filter branch added the placeholder.
                if (pPayBy != -1) lstPars.Add(new DBParam { Name = "@PayBy", DBType = DbType.Int32, Value = pPayBy });

                DataSet ds = await HelperClass.GetDataSet2(strSQL, lstPars);
                foreach (DataRow row in HelperClass.GetDataSetTable(ds).Rows)
                {
                    RefundReservations rows = new RefundReservations();

                    // Column 0 is the summed amount of the group.
                    Amount = DBUtils.SQLObjectGetDecimal(row[0]);

                    // Only groups whose summed amount is exactly zero are kept; any other total
                    // skips the row.
                    if (Amount != 0) continue;

                    int ReservationID = DBUtils.SQLObjectGetId(row[1]);
                    // Column 2 is the conference reservation ID for conference bookings, else -1.
                    int ConferenceID = DBUtils.SQLObjectGetId(row[2]);
                    int ContactID = DBUtils.SQLObjectGetId(row[3]);
                    int AccountID = DBUtils.SQLObjectGetId(row[4]);

                    rows.ReservationID = ReservationID;
                    rows.ConferenceID = ConferenceID;
                    rows.AccountID = AccountID;
                    rows.ContactID = ContactID;
                    // Column 5 is the account name when there is an account, else the title and
                    // the contact's first and last names joined by spaces.
                    rows.PaymentBy = DBUtils.SQLObjectGetString(row[5]);
                    // Column 6 is the account type, or -1 when there is no account.
                    rows.AccountTypeID = DBUtils.SQLObjectGetId(row[6]);
                    rows.Balance = Amount;

                    lstRefunds.Add(rows);
                }
            }

            // Report

            mRow = 1;

            // By Guest
            if (pGuest || pAll)
            {
                // Account Type Header
                mExcelView.setRowFontBold(mRow);
                // The section header is written on row 1; blocks below start after a blank row.
                mExcelView.setCellValue(mRow, 1, "Guest");
                mRow++;

                foreach (RefundReservations row in lstRefunds)
                {
                    Amount = 0; //reset

                    // Only rows with a contact are listed here. A row with both a contact and an
                    // account appears in both sections when both run.
                    if (row.ContactID > 0)
                    {
                        firstTime = true;
                        validData = false;

                        // Details are fetched per reservation and contact. pRefunds, unless -1,
                        // narrows the list to one payment type, and rows are ordered by comment
                        // text.
                        strSQL = "SELECT Comments,Amount FROM SdTransactions WITH (NOLOCK) WHERE ReservationID = " + row.ReservationID + " AND ContactID = " + row.ContactID;

                        if (pRefunds != -1) strSQL = strSQL + " AND PaymentTypeID = " + pRefunds;

                        strSQL = strSQL + " AND Cancel_TransactionID IS NULL ORDER BY Comments";

                        DataSet ds = await HelperClass.GetDataSet1(strSQL, "");
                        foreach (DataRow rows in HelperClass.GetDataSetTable(ds).Rows)
                        {
                            string description = DBUtils.SQLObjectGetString(rows[0]);

                            decimal totAmount = DBUtils.SQLObjectGetDecimal(rows[1]);

                            // The block header (blank row, bold payer-reservation line, bold
                            // column labels) is written before the first transaction only. A
                            // reservation with no matching transactions leaves nothing on the
                            // sheet and adds 0 to the total.
                            if (firstTime)
                            {
                                mRow++;
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 1, row.PaymentBy + "-" + row.ReservationID);
                                mRow++;
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 1, "Description");
                                mExcelView.setCellValue(mRow, 2, "Amount");
                                mRow++;
                            }

                            mExcelView.setCellValue(mRow, 1, description);
                            mExcelView.setCellValue(mRow, 2, totAmount);

                            Amount += totAmount;
                            firstTime = false;
                            validData = true;

                            mRow++;
                        }

                        // Per-reservation subtotals appear only in unprocessed mode.
                        if (pUnprocessed && validData)
                        {
                            // Guest Total
                            mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 1, "Total");
                            mExcelView.setCellValue(mRow, 2, Amount);
                            mRow++;
                        }

                        // Guest Total
                        totGuest += Amount;
                    }
                }

                // Guest Grand Total
                mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Right);
                // This row is written without advancing mRow; the company section's first
                // increment or the final increment moves past it.
                mExcelView.setCellValue(mRow, 1, "Total Guests");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, totGuest);
            }

            // By Company/Debtor
            if (pAccount || pCompany || pAll)
            {
                // Steps past the guest total row, or adds a blank first row when the guest section
                // did not run.
                mRow++;

                // Account Type Header
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Company");
                mRow++;

                foreach (RefundReservations row in lstRefunds)
                {
                    Amount = 0; //reset

                    // Only rows with an account are listed here.
                    if (row.AccountID > 0)
                    {
                        firstTime = true;
                        validData = false;

                        // With pCompany set, account types 2 and 7 are skipped; with pAccount set,
                        // all other types are skipped. With both set, every type meets one branch,
                        // so no row is listed; with only pAll, nothing is filtered.
                        if ((pCompany || pAccount) && (((pCompany && (row.AccountTypeID == 2 || row.AccountTypeID == 7)) ||
                            (pAccount && (row.AccountTypeID != 2 && row.AccountTypeID != 7)))))
                        {
                            continue;
                        }

                        // Same detail query as the guest section, keyed by AccountID instead of
                        // ContactID; pPayBy is not applied here.
                        strSQL = "SELECT Comments,Amount FROM SdTransactions WITH (NOLOCK) WHERE ReservationID = " + row.ReservationID + " AND AccountID=" + row.AccountID;

                        if (pRefunds != -1) strSQL = strSQL + " AND PaymentTypeID = " + pRefunds;

                        strSQL = strSQL + " AND Cancel_TransactionID IS NULL ORDER BY Comments";

                        DataSet ds = await HelperClass.GetDataSet1(strSQL, "");
                        foreach (DataRow rows in HelperClass.GetDataSetTable(ds).Rows)
                        {
                            string description = DBUtils.SQLObjectGetString(rows[0]);

                            decimal totAmount = DBUtils.SQLObjectGetDecimal(rows[1]);

                            if (firstTime)
                            {
                                mRow++;
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 1, row.PaymentBy + "-" + row.ReservationID);
                                mRow++;
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 1, "Description");
                                mExcelView.setCellValue(mRow, 2, "Amount");
                                mRow++;
                            }

                            mExcelView.setCellValue(mRow, 1, description);
                            mExcelView.setCellValue(mRow, 2, totAmount);

                            Amount += totAmount;
                            firstTime = false;
                            validData = true;

                            mRow++;
                        }

                        // Subtotal written only in unprocessed mode and only when at least one
                        // transaction was listed.
                        if (pUnprocessed && validData)
                        {
                            mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 1, "Total");
                            mExcelView.setCellValue(mRow, 2, Amount);
                            mRow++;
                        }

                        // Company Total
                        totCompany += Amount;
                    }
                }

                // Company Grand Total
                mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Right);
                // Unlike the guest total, mRow is advanced after this row.
                mExcelView.setCellValue(mRow, 1, "Total Company");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, totCompany);
                mRow++;
            }

            // With the company section, this leaves one blank row before the grand total. With
            // only the guest section, the grand total lands directly below "Total Guests".
            mRow++;

            // Overall Total
            mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 1, "Grand Total");
            mExcelView.setRowFontBold(mRow);
            // Each section total is 0 when its section did not run, so the grand total covers only
            // the sections shown.
            mExcelView.setCellValue(mRow, 2, totCompany + totGuest);

            // Unprocessed reports are dated today for both bounds; otherwise the start date and
            // the unadjusted pEndDate are passed.
            return Converter.ConvertFromExcel(mExcelView, reportHeader, reportDescription, pUnprocessed ? Methods.GetCurrentDate() : pStartDate.Date, pUnprocessed ? Methods.GetCurrentDate() : pEndDate);
        }

        #endregion
    }
}
