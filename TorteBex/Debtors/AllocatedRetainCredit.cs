/*
 * Writes a spreadsheet of payment transactions of type 31 marked CreditNotePaid whose effective
 * date falls in a range, then converts it into a ReportModel. The public method creates the sheet
 * and resets the row and column cursor. printAllocatedRetainCredit then writes a header row, one
 * row per transaction and a total row, moving the cursor as it goes. The cursor fields are shared
 * between both methods, so the sheet and cursor must be set before printing.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Debtors
{
    public class AllocatedRetainCredit
    {
        ClosedXML mExcelView;
        /// <summary>
        /// mRow advances once per written row; mCol moves across cells and is set back to 1 before
        /// each new row.
        /// </summary>
        int mCol, mRow;

        #region Report

        /// <summary>
        /// The sheet is converted only after printing has finished, with a single description line.
        /// </summary>
        public async Task<ReportModel> AllocatedRetainCreditReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();
            var header = "Allocated Retain Credit";
            // Add List:
            description.Add("Allocated Retain Credit");

            mExcelView = new ClosedXML(header);
            mRow = 1;
            mCol = 1;

            await printAllocatedRetainCredit(pStartDate, pEndDate);

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        #endregion Report

        /// <summary>
        /// Sets up five columns on row 1 with width, format, alignment and title. The Amount column
        /// uses the sheet's currency format, and the text columns use "@".
        /// </summary>
        private async Task printAllocatedRetainCredit(DateTime pStartDate, DateTime pEndDate)
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Debtor");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Description");

            mRow++;

            mCol = 1;
            Decimal lAmount = 0;

            // Extends the end to 23:59:59 of its day, so the whole end date is included.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);


            // Positions are 0 effective, 1 created, 2 reservation, 3 a NULL filler, 4 account
            // name, 5 amount and 6 comments. The account name comes from a subquery and is NULL
            // when no account matches.
            string lQuery = "SELECT  SdTransactions.DateEffective,SdTransactions.DateCreated,SdTransactions.ReservationID,(SELECT NULL),(SELECT  "
                    + GarletorCache.GetSharedTableName("SdAccounts")
                    + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE "
                    + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName,"
                    + "SdTransactions.Amount,SdTransactions.Comments"
                    + " FROM SdTransactions WITH (NOLOCK) "
                    + " WHERE SdTransactions.Cancel_TransactionID IS NULL "
                    + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate "
                    + " AND (PaymentTypeID=" + 31 + ")"
                    + " AND CreditNotePaid=" + DatabaseHandler.SQLBoolean(true);

            List<DBParam> lParams = new List<DBParam>();

            DBParam lParam = new DBParam();
            lParam.Name = "@StartDate";
            lParam.DBType = DbType.DateTime;
            lParam.Value = pStartDate.Date;
            lParams.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@EndDate";
            lParam.DBType = DbType.DateTime;
            lParam.Value = pEndDate;
            lParams.Add(lParam);

            var lTbl = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lQuery, lParams));

            Decimal lTotal = default(Decimal);

            // Writes the cells in header order by reading positions 4, 1, 0, 5 and 6, and sums the
            // amounts.
            foreach (DataRow lRow in lTbl.Rows)
            {
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lRow[4]).Trim());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lRow[1]).ToString(""));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lRow[0]).ToString(""));
                lAmount = DBUtils.SQLObjectGetDecimal(lRow[5]);
                lTotal = lTotal + lAmount;
                mExcelView.setCellValue(mRow, mCol++, lAmount);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lRow[6]).Trim());
                mRow++;
                mCol = 1;
            }

            // The label goes in column 1 and the total in column 4 under Amount. With no rows, the
            // total row sits directly under the header and shows 0.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total");
            mCol = 4;
            mExcelView.setCellValue(mRow, mCol++, lTotal);
        }
    }
}
