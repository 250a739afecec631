/*
 * Writes a spreadsheet of deposit lines for three deposit report types. The header row is on row 1
 * and each data row goes below it. The report type is stored before the headers are written
 * because it decides whether there is a single Amount column or three columns (deposit, refund and
 * cancellation fee). Both printing methods share the mRow/mCol cursor.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using ClosedXML.Excel;
using Infrastructure.Common.Structs;

namespace TorteBex.Accounting_Close_and_Post
{
    public class PostingDepositsReports
    {
        private ClosedXML mExcelView;
        private AccountingSummaryDepositsReportType mReportType;
        private int mCol=1;
        private int mRow=1;

        /// <summary>
        /// Main method, this will call build and the other methods required
        /// </summary>
        public PostingDepositsReports(AccountingSummaryDepositsReportType pReportType, List<AccountingSummaryDepositsModel> pReportdata)
        {
            // DepositsOnHandList and DepositsOnHandSummary both use the title "Deposits On Hand".
            // Any other type leaves the title as an empty string.
            string fileName = "";
            if (pReportType == AccountingSummaryDepositsReportType.DepositsApplied)
                fileName = "Deposits Applied";
            else if (pReportType == AccountingSummaryDepositsReportType.DepositsOnHandList)
                fileName = "Deposits On Hand";
            else if (pReportType == AccountingSummaryDepositsReportType.DepositsOnHandSummary)
                fileName = "Deposits On Hand";
            // Must be set before printReportHeaders and loadData, because both branch on it.
            mReportType = pReportType;
            mExcelView = new ClosedXML(fileName);
            mCol = 1;
            mRow = 1;
            try
            {
                //Print report headings
                printReportHeaders();

                //Print the data
                loadData(pReportdata);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the bold header row on row 1. Six text columns come first, then either one amount
        /// column or three, depending on the report type.
        /// </summary>
        private void printReportHeaders()
        {
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Payment Description");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest/Company Name");

            // The width and right alignment here apply to the seventh column in both layouts:
            // "Deposit Amount" in the summary layout and "Amount" otherwise.
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);

            if (mReportType == AccountingSummaryDepositsReportType.DepositsOnHandSummary)
            {
                mExcelView.setCellValue(mRow, mCol++, "Deposit Amount");

                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Refund Amount");

                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Cancellation Fee");
            }
            else
                mExcelView.setCellValue(mRow, mCol++, "Amount");
        }

        /// <summary>
        /// mRow is increased before each write, so the first data row is row 2, directly under the
        /// headers. mCol is set back to 1 for every record.
        /// </summary>
        private void loadData(List<AccountingSummaryDepositsModel> pReportdata)
        {
            try
            {
                string CurrencyFormat=mExcelView.getCurrencyFormat();
                foreach (AccountingSummaryDepositsModel dr in pReportdata)
                {
                    mCol = 1;
                    mRow++;
                    // A row whose trimmed folio is exactly "Total" is shown in bold.
                    if (!string.IsNullOrEmpty(dr.Folio)&&dr.Folio.Trim() == "Total")
                        mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol++, dr.Folio);
                    mExcelView.setCellValue(mRow, mCol++, dr.EffectiveDate);
                    mExcelView.setCellValue(mRow, mCol++, dr.BankDate);
                    mExcelView.setCellValue(mRow, mCol++, dr.CaptureDate);
                    mExcelView.setCellValue(mRow, mCol++, dr.PaymentDescription);
                    // Guest and company names are always joined with a single space, so if one of
                    // them is empty the cell starts or ends with a space.
                    mExcelView.setCellValue(mRow, mCol++, dr.GuestName + " " + dr.CompanyName);
                    // The currency format is applied only to the Amount cell. Refund and
                    // cancellation fee cells get no format here.
                    mExcelView.setCellFormat(mRow, mCol, CurrencyFormat);
                    // Thousands separators are removed before writing, so "1,234.50" becomes
                    // "1234.50". A null or empty amount gives an empty cell.
                    mExcelView.setCellValue(mRow, mCol++, !string.IsNullOrEmpty(dr.Amount) ? dr.Amount.Replace(",", "") : "");
                    if (mReportType == AccountingSummaryDepositsReportType.DepositsOnHandSummary)
                    {
                        mExcelView.setCellValue(mRow, mCol++, !string.IsNullOrEmpty(dr.RefundAmount) ? dr.RefundAmount.Replace(",", "") : "");
                        mExcelView.setCellValue(mRow, mCol++, !string.IsNullOrEmpty(dr.CancellationFee) ? dr.CancellationFee.Replace(",", "") : "");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Serializes the finished workbook to bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
