/*
 * Builds the CRS transactions report. It lays out an eight-column sheet in a ClosedXML wrapper and
 * queries transactions on reservations that carry a channel. It writes one row per transaction and
 * then a bold total row, and finally passes the sheet to Converter.ConvertFromExcel to get the
 * ReportModel. The sheet, the write cursor (mRow, mCol) and the two running totals are instance
 * fields that CRSTransactionsReport sets up and advances as it goes. The two flags widen the SQL
 * filter beyond product type 0 to take in channel payments and channel extras.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using DatabaseHandlers;
using ClosedXML.Excel;
using BelraBex;
using TorteBex.ReportConverter;
using Infrastructure.Common.Models;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Each call to CRSTransactionsReport replaces mExcelView with a new sheet and restarts the
    /// cursor at row 1, column 1.
    /// </summary>
    public class CRSTransactions
    {
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor holding the 1-based row and column of the next cell. mCol is advanced with
        /// ++ after each cell, so the cells follow the header order.
        /// </summary>
        private int mCol, mRow;
        /// <summary>
        /// Running sums of the tax and amount columns, added to for each data row and written into
        /// the total row.
        /// </summary>
        private decimal mTotalTax, mTotalAmount;

        /// <summary>
        /// The dates bound BankDate for payment lines and DateEffective for all other lines,
        /// inclusive at both ends. mPayments and mExtras each add one OR alternative to the type
        /// filter.
        /// </summary>
        public async Task<ReportModel> CRSTransactionsReport(DateTime pStartDate, DateTime pEndDate, Boolean mPayments, Boolean mExtras)
        {
            string lSql = "";
            List<string> description = new List<string>();

            string header = "CRS Transactions";
            description.Add("Current Reservations");
            description.Add("This report generates a list of all accommodation transactions for reservations created by external channels, where the effective date falls between the user specified period.");
            description.Add("The option is given to include payments and extras created by these channels.");

            mExcelView = new ClosedXML("CRSTransactions");
            mCol = 1; mRow = 1;
            mCol = 1;

            // Row 1 is registered as the column header range and set bold. The mCol++ calls then
            // place the eight headers in columns 1 to 8.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "CRS Folio");
            mExcelView.setCellValue(mRow, mCol++, "PMS Folio");
            mExcelView.setCellValue(mRow, mCol++, "Description");
            mExcelView.setCellValue(mRow, mCol++, "Tax");
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");
            // Moves to the first data row and resets mCol, so the column formatting below starts
            // again at column 1.
            ++mRow; mCol = 1;
            mExcelView.setPageOrientation(true);

            // Formats the eight columns in header order: two whole-number folios, a text
            // description, tax and amount as currency, two dates and a date-time capture stamp.
            mExcelView.setColFormat(mCol, @"0"); mExcelView.setColFontBold(mCol); mExcelView.setColFontSize(mCol, 10); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left); mExcelView.setColWidth(mCol++, 16);
            mExcelView.setColFormat(mCol, @"0"); mExcelView.setColFontBold(mCol); mExcelView.setColFontSize(mCol, 10); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left); mExcelView.setColWidth(mCol++, 16);
            mExcelView.setColFormat(mCol, @"@"); mExcelView.setColFontSize(mCol, 10); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left); mExcelView.setColWidth(mCol++, 50);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 10); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 10); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 16);
            mExcelView.setColFormat(mCol, @"dd/MM/yyyy"); mExcelView.setColFontSize(mCol, 10); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left); mExcelView.setColWidth(mCol++, 16);
            mExcelView.setColFormat(mCol, @"dd/MM/yyyy"); mExcelView.setColFontSize(mCol, 10); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left); mExcelView.setColWidth(mCol++, 16);
            mExcelView.setColFormat(mCol, @"dd/MM/yyyy  HH:mm:ss"); mExcelView.setColFontSize(mCol, 10); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left); mExcelView.setColWidth(mCol++, 17);

            // Payment lines (PaymentTypeID set) are filtered by BankDate and other lines by
            // DateEffective. Lines with a Cancel_TransactionID are excluded. The group opened by
            // "AND ((" always admits products whose ProductTypeType is 0.
            lSql = "SELECT SdReservations.CRSFolio ,SdTransactions.ReservationID ,SdTransactions.Comments ,SdTransactions.Tax1 ,SdTransactions.Amount ,SdTransactions.DateEffective " +
                ",SdTransactions.BankDate ,SdTransactions.DateCreated FROM SdTransactions WITH (NOLOCK) INNER JOIN sdreservations WITH (NOLOCK) ON SdTransactions.reservationID = sdreservations.reservationid LEFT JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID LEFT JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdReservations.ChannelID is not null AND " +
                "((SdTransactions.PaymentTypeID is not null and SdTransactions.BankDate>=@StartDate and SdTransactions.BankDate<=@EndDate) or (SdTransactions.PaymentTypeID is null and SdTransactions.DateEffective>=@StartDate and SdTransactions.DateEffective<=@EndDate))" +
                " AND ((SdTransactions.ProductID is not null AND GarletorProductTypes.ProductTypeType = " + 0 + ")";
            // With both flags false the group holds only the type-0 branch. Each flag appends an
            // OR branch that requires CRS_TransactionID. For example, with mPayments alone the
            // clause becomes ((type-0 product) OR (payment with a CRS id)).
            if (mPayments)
                lSql += " OR (SdTransactions.PaymentTypeID is not null AND SdTransactions.CRS_TransactionID IS NOT NULL)";
            if (mExtras)
                lSql += " OR (SdTransactions.ProductID is not null AND SdTransactions.CRS_TransactionID IS NOT NULL)";
            // Closes the group opened at the end of the base query, so it has to come after the
            // optional branches.
            lSql += ")";

            var lParams = new List<Infrastructure.Common.Structs.DBParam>();

            // The dates go in as DateTime parameters and are not spliced into the SQL text.
            Infrastructure.Common.Structs.DBParam pDepartment = new Infrastructure.Common.Structs.DBParam();
            pDepartment.Name = "@StartDate";
            pDepartment.DBType = System.Data.DbType.DateTime;
            pDepartment.Value = pStartDate;
            lParams.Add(pDepartment);

            Infrastructure.Common.Structs.DBParam pDepartment2 = new Infrastructure.Common.Structs.DBParam();
            pDepartment2.Name = "@EndDate";
            pDepartment2.DBType = System.Data.DbType.DateTime;
            pDepartment2.Value = pEndDate;
            lParams.Add(pDepartment2);

            var lDs = await HelperClass.GetDataSet2(lSql, lParams);
            var table = HelperClass.GetDataSetTable(lDs);
            foreach (System.Data.DataRow dr in table.Rows)
            {
                // The select order fixes these indexes: 0 CRS folio, 1 reservation id, 2 comments,
                // 3 tax, 4 amount, 5 effective, 6 bank, 7 created. A CRS folio that the id reader
                // turns into zero or less is shown blank; any other value is written as its number
                // in text.
                mCol = 1; mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(dr[0]) <= 0 ? "" : "" + DBUtils.SQLObjectGetId(dr[0]) + ""));
                mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(dr[1]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[2]));
                // Totals and the tax cell use the null-tolerant reader, while the amount cell
                // uses Convert.ToDecimal, so the two are read separately.
                mTotalTax += DBUtils.SQLObjectGetDecimal(dr[3]);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[3]));
                mTotalAmount += DBUtils.SQLObjectGetDecimal(dr[4]);
                mExcelView.setCellValue(mRow, mCol++, Convert.ToDecimal(dr[4]));
                // Dates are written as text from DateTime.ToString. The effective and capture
                // dates are converted without a null check, unlike the bank date.
                mExcelView.setCellValue(mRow, mCol++, Convert.ToDateTime(dr[5]).ToString());
                // A null bank date leaves the cell blank.
                mExcelView.setCellValue(mRow, mCol++, dr.IsNull(6) ? "" : Convert.ToDateTime(dr[6]).ToString());
                mExcelView.setCellValue(mRow, mCol++, Convert.ToDateTime(dr[7]).ToString());
                ++mRow;
            }
            // The total row is the row right after the last data row, so with no data it is row 2.
            // The totals sit under Tax (column 4) and Amount (column 5).
            mExcelView.setRowFontBold(mRow); mExcelView.setCellValue(mRow, 1, "Total");
            mExcelView.setCellValue(mRow, 4, mTotalTax);
            mExcelView.setCellValue(mRow, 5, mTotalAmount);

            // The converter receives the filled sheet together with the title, the description
            // lines and the date range.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
    }
}
