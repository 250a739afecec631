/*
 * Builds a spreadsheet report of deposits held at a close. getDeposits runs one SQL batch of
 * chained CTEs: it flags transactions, links other transactions back to the flagged ones, and
 * returns one row per flagged transaction with its net amount. DepositsOnHandReport writes a
 * header row and then one row per result. Each amount goes to a company block if the row has an
 * account name and to a guest block otherwise, and the sheet ends with company, guest and grand
 * totals. The sheet is built through the instance fields excelView, mCol and mRow, which are reset
 * at the start of each report call, and is then handed to FromExcelReport to build the returned
 * model.
 */
using System;
using BelraBex;
using DatabaseHandlers;
using System.Data;
using ClosedXML.Excel;
using System.Threading.Tasks;
using TorteBex.ReportConverter;
using System.Collections.Generic;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;

namespace TorteBex.Accounting_Close_and_Post
{
    public class DepositsonHand
	{
        /// <summary>
        /// Worksheet being built; a new one is created by each DepositsOnHandReport call.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// One-based cursor; each setCellValue call uses mCol++ so the column moves right after
        /// every write, and skipped cells are left blank with a bare mCol++.
        /// </summary>
        private int mCol = 0, mRow = 0;

        /// <summary>
        /// Lays out nine columns: three dates, invoice, company name and amount, folio, guest name
        /// and amount. It reads the query result by position, so the SELECT column order in
        /// getDeposits must not change.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> DepositsOnHandReport(DateTime pCloseDate, int pExportId)
        {
            var totalCol = 0;
            List<string> description = new List<string>();
            string header = "Deposits On Hand";
            description.Add("Deposits On Hand on Close no : " + pExportId.ToString() + " - " + pCloseDate.ToString("dd/MM/yyyy"));
            description.Add("This report details all deposits received on or before the date specified. it uses the bank date to determine the selection and must appear on a 'close'.");
            excelView = new ClosedXML("Deposits On Hand");
            mCol = 1;
            mRow = 1;

            mCol = 1;
            excelView.setRowFontBold(mRow);
            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Created Date");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Bank Date");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setCellValue(mRow, mCol++, "Effective Date");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setCellValue(mRow, mCol++, "Invoice #");
            // Remembers column 5, the Company Allocation column, as where the totals row starts,
            // so the totals line up under the company and guest blocks.
            totalCol = mCol;

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setCellValue(mRow, mCol++, "Company Allocation");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol++, "Amount");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(mRow, mCol++, "Folio");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setCellValue(mRow, mCol++, "Guest Allocation");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol++, "Amount");

            // Running sums of the company-side and guest-side amounts, rounded only after all rows
            // are read.
            decimal accountTotal = decimal.Zero, guestTotal = decimal.Zero;

            mRow++;
            // The close date is passed as both start and end, and pApplied is false. With a
            // positive export id this takes the third filter branch in getDeposits.
            foreach (DataRow r in (await getDeposits(pExportId, pCloseDate.Date, pCloseDate.Date, false)).Rows)
            {
                mCol = 1;
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[0]).ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[1]).ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[2]).ToString("dd/MM/yyyy"));
                // A missing or non-positive invoice id gives an empty cell instead of a zero.
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(r[3]) > 0 ? DBUtils.SQLObjectGetId(r[3]).ToString() : "");
                // Column 4 is the account name. If it has text the row counts as a company
                // deposit; if it is null or empty the row counts as a guest deposit.
                if (!string.IsNullOrEmpty(DBUtils.SQLObjectGetString(r[4])))
                {
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[4]));
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(r[6]));
                    // Leaves Folio blank and skips the guest columns, so the row ends at column 7
                    // with columns 8 and 9 empty.
                    mCol++;
                    accountTotal += DBUtils.SQLObjectGetDecimal(r[6]);
                }
                else
                {
                    // Leaves columns 5 and 6 (company name and amount) blank so the guest values
                    // land in columns 7 to 9.
                    mCol++;
                    mCol++;
                    // The folio shown is the reservation id, column 7 of the query result; a
                    // non-positive value prints as empty.
                    var folioNumber = DBUtils.SQLObjectGetId(r[7]);
                    excelView.setCellValue(mRow, mCol++, folioNumber > 0 ? folioNumber.ToString() : "");
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[5]));
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(r[6]));
                    guestTotal += DBUtils.SQLObjectGetDecimal(r[6]);
                }
                mRow++;
            }

            // Each subtotal is rounded to two places, and the grand total is the rounded sum of
            // the rounded subtotals. For example, 10.004 and 5.004 become 10.00 and 5.00, giving
            // 15.00.
            guestTotal = Math.Round(guestTotal, 2);
            accountTotal = Math.Round(accountTotal, 2);
            var anyTotal = Math.Round(accountTotal + guestTotal, 2);

            // Totals row: "Company Total" in column 5 and its value in 6, column 7 blank, "Guest
            // Total" in column 8 and its value in 9.
            excelView.setRowFontBold(mRow);
            excelView.setCellAlignment(mRow, totalCol, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(mRow, totalCol++, "Company Total");
            excelView.setCellValue(mRow, totalCol++, accountTotal);
            totalCol++;
            excelView.setCellAlignment(mRow, totalCol, XLDrawingHorizontalAlignment.Right);
            // Captures column 8 so the grand total on the next row sits directly under the guest
            // total label.
            var guestTotalCol = totalCol;
            excelView.setCellValue(mRow, totalCol++, "Guest Total");
            excelView.setCellValue(mRow, totalCol++, guestTotal);
            mRow++;
            excelView.setRowFontBold(mRow);
            // The grand total goes on its own bold row below, in columns 8 and 9.
            excelView.setCellAlignment(mRow, guestTotalCol, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(mRow, guestTotalCol++, "Grand Total");
            excelView.setCellValue(mRow, guestTotalCol++, anyTotal);
            // The close date is used as both range dates, and the empty list is passed where no
            // extra lines are given.
            FromExcelReport ss = new FromExcelReport(excelView, header, new List<string>(), description, pCloseDate, pCloseDate, false);
            return ss.GetReportViewer();
        }

        /// <summary>
        /// Returns columns in this order: created date, bank date, effective date, invoice id,
        /// account name, contact name, net amount and reservation id. DepositsOnHandReport reads
        /// them by index.
        /// </summary>
        private async Task<DataTable> getDeposits(int pExportID, DateTime pStartDate, DateTime pEndDate, bool pApplied)
        {
            var Params = new List<DBParam>();
            var pr = new DBParam();

            // Both dates are cut to midnight, and the SQL compares them through
            // SQLSetDateNoTimeStr, so only the calendar day matters.
            pr.Name = "@StartDate";
            pr.DBType = DbType.DateTime;
            pr.Value = pStartDate.Date;
            Params.Add(pr);

            pr = new DBParam();
            pr.Name = "@EndDate";
            pr.DBType = DbType.DateTime;
            pr.Value = pEndDate.Date;
            Params.Add(pr);

            // Extra filter that is inserted right after "T.PaymentTypeID IS NOT NULL" in the
            // Transactions CTE. It narrows only that branch of the WHERE clause and leaves the
            // other two branches unchanged.
            var isDepositTransactionMatchingQuery = string.Empty;

            if (pExportID <= 0)
            {
                // Used when there is no export id: keep transactions already banked by the start
                // date whose effective date is after it.
                isDepositTransactionMatchingQuery += " AND " + DBUtils.SQLSetDateNoTimeStr("BankDate") + "<=" + DBUtils.SQLSetDateNoTimeStr("@StartDate") + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + ">" + DBUtils.SQLSetDateNoTimeStr("@StartDate");
            }
            else if (pApplied)
            {
                // Applied mode keeps transactions exported before this export whose effective date
                // falls in the range after the start and up to the end.
                isDepositTransactionMatchingQuery += " AND Pastel_ExportID<" + pExportID + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + ">" + DBUtils.SQLSetDateNoTimeStr("@StartDate") + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + "<=" + DBUtils.SQLSetDateNoTimeStr("@EndDate");
            }
            else
            {
                // Default mode keeps transactions in this export or earlier whose effective date
                // is still after the end date.
                isDepositTransactionMatchingQuery += " AND Pastel_ExportID<=" + pExportID + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + ">" + DBUtils.SQLSetDateNoTimeStr("@EndDate");
            }
            // Placeholders: {0} and {2} fill the fixed payment type and product ids, {1} the
            // filter, {4} and {8} the true and false boolean literals, and the rest the export id.
            // MatchCandidates holds the rows flagged 1. ContactID and AccountID are mapped to -1
            // because NULL never equals NULL in SQL, so rows without a contact or account can
            // still match. BaseResult takes each row flagged 0 and sets the id it settles against.
            // That is its own refund id, then its cancellation id, then a candidate with no
            // lower-id match for the same reservation, contact and account.
            var sql = string.Format(
                @"
						;WITH RefundablePaymentTypes AS (SELECT PaymentTypeID  
													FROM GarletorPaymentTypes WITH (NOLOCK)
													WHERE ShowRefund = 1)
						,Transactions AS (
											SELECT 
												 CASE 
															WHEN T.PaymentTypeID = {0} AND T.Amount < 0 THEN 1
															WHEN T.PaymentTypeID IS NOT NULL AND R.PaymentTypeID IS NULL THEN 1
															ELSE 0
											 END AS IsRefundCandidate
												,Cancellation_TransactionID
												,Refund_TransactionID
												,T.DateCreated
												,T.DateEffective
												,T.ProductID
												,T.PaymentTypeID
												,T.TransactionID
												,T.BankDate
												,T.ReservationID
												,T.AccountID
												,T.ContactID
												,T.Pastel_ExportID
												,T.Amount
											FROM SdTransactions T WITH (NOLOCK)
											LEFT JOIN RefundablePaymentTypes R WITH (NOLOCK) ON R.PaymentTypeID = T.PaymentTypeID
											WHERE ((T.PaymentTypeID IS NOT NULL {1}) OR (R.PaymentTypeID IS NOT NULL AND T.Amount > 0) OR (T.ProductID={2})) AND Pastel_ExportID>0 AND Pastel_ExportID<={3} AND ReservationID IS NOT NULL
						)
						,MatchCandidates AS (
						SELECT DISTINCT
										ReservationID,
										ISNULL(ContactID, -1) AS ContactID,
										ISNULL(AccountID, -1) AS AccountID,
										TransactionID,
										Pastel_ExportID,
										DateEffective
									FROM Transactions WITH (NOLOCK)
									WHERE IsRefundCandidate = {4} AND Pastel_ExportID <= {5}
						)
						, BaseResult AS (
										SELECT 
										(
											CASE 
												WHEN T.Refund_TransactionID IS NOT NULL THEN T.Refund_TransactionID 
												WHEN T.Cancellation_TransactionID IS NOT NULL THEN T.Cancellation_TransactionID 
												WHEN (NOT EXISTS (
												SELECT 1 
												FROM MatchCandidates MC2 WITH (NOLOCK)
												WHERE MC2.ReservationID = MC.ReservationID
												AND MC2.ContactID = MC.ContactID
												AND MC2.AccountID = MC.AccountID
												AND MC2.TransactionID < MC.TransactionID
												AND MC2.Pastel_ExportID <= {6}
												)) THEN MC.TransactionID 
											END
										) AS Refund_TransactionID
										,T.TransactionID
										,T.Pastel_ExportID
										,COALESCE(MC.DateEffective, RT.DateEffective, CT.DateEffective) AS DateEffective
										,T.Amount
										FROM Transactions T WITH (NOLOCK) 
										OUTER APPLY(SELECT TOP 1 MC.TransactionID, MC.DateEffective, MC.ReservationID,MC.AccountID,MC.ContactID FROM MatchCandidates MC WITH (NOLOCK) 
															WHERE MC.ReservationID = T.ReservationID
															AND MC.ContactID = ISNULL(T.ContactID, -1)
															AND MC.AccountID = ISNULL(T.AccountID, -1)
															AND MC.Pastel_ExportID <= {7}) MC
										LEFT JOIN SdTransactions RT WITH (NOLOCK) ON RT.TransactionID=T.Refund_TransactionID
										LEFT JOIN SdTransactions CT WITH (NOLOCK) ON CT.TransactionID=T.Cancellation_TransactionID
										WHERE T.IsRefundCandidate={8} AND T.Pastel_ExportID <= {9} AND T.Pastel_ExportID > 1
						)
						, RefundCanFees AS (
							SELECT 
							T.TransactionID
							,(CASE WHEN (T.DateEffective > @EndDate) THEN 1 ELSE 0 END) AS OrigTranIsDeposit
							,T.Amount
							,T.Refund_TransactionID
							FROM BaseResult T WITH (NOLOCK)
						)
					",
                31, isDepositTransactionMatchingQuery, 3, pExportID,
                DatabaseHandler.SQLBoolean(true), pExportID, pExportID, pExportID, DatabaseHandler.SQLBoolean(false), pExportID);

            // Outputs only flagged rows, through the join to MatchCandidates, adding the amounts
            // of BaseResult rows that point at each one. For example, a 100 deposit with one -30
            // linked row nets to 70. ISNULL gives 0 when no row links, because SUM over no rows is
            // NULL. Account and contact names come from shared tables named by GarletorCache.
            sql += @" SELECT T.DateCreated,T.BankDate,T.DateEffective,Inv.InvoiceID,A.Name,C.Name,T.Amount + ISNULL(RCF.Amount,0),T.ReservationID
							FROM Transactions T WITH (NOLOCK)
							INNER JOIN MatchCandidates MC WITH (NOLOCK) ON MC.TransactionID=T.TransactionID
							OUTER APPLY (SELECT SUM(RCF.Amount) AS Amount FROM RefundCanFees RCF WITH (NOLOCK) WHERE RCF.Refund_TransactionID=T.TransactionID) RCF
							OUTER APPLY (SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = T.TransactionID AND SxInvoiceTransaction.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + @") Inv
							OUTER APPLY (SELECT Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" A WITH (NOLOCK) WHERE A.AccountID = T.AccountID) A
							OUTER APPLY (SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) AS Name FROM " + GarletorCache.GetSharedTableName("SdContacts") + @" C WITH (NOLOCK) WHERE C.ContactID = T.ContactID) C
						";

            // Runs the batch with the two date parameters and returns its first result table
            // through HelperClass.
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, Params));
        }


    }
}
