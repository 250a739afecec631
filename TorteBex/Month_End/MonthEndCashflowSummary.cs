/*
 * Builds a cashflow summary sheet for one month-end and converts it to a ReportModel. The
 * month-end date is read first, because one sum compares transaction dates against it. A single
 * query returns three sums over the month-end's transactions: payments of non-refund types, the
 * subset of those payments that are reservation-linked and future dated, and refunds. Each sum is
 * written as a labelled currency row. A formula row then adds the payments and refunds cells,
 * which it addresses by fixed row numbers.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;

namespace TorteBex.Month_End
{
    /// <summary>
    /// Like MonthEndBalances, it keeps the sheet and row cursor as instance state, with mRow
    /// starting at 1 only when the object is constructed.
    /// </summary>
    public class MonthEndCashflowSummary
    {
        private int mRow = 1;
        private ClosedXML mExcelView;

        public async Task<ReportModel> GetMonthEndCashflowSummaryReport(int pMonthEndID)
        {
            mExcelView = new ClosedXML("Cashflow Summary");

            // Falls back to the current date if the month-end row is missing. That date is then
            // used both in the sub-header and as @MonthEndDate.
            DateTime monthEndDate = await getMonthEndDate(pMonthEndID);

            List<string> description = new List<string> { "This report generates a summary of the cashflow for the user selected Month-end.",
                                                            "Total payments received, future dated deposits received, refunds paid and the total as reflected in the bank can be viewed on the report."};

            // The sub-header shows the month-end ID together with its month and year.
            List<string> subHeaders = new List<string> { String.Format("Cashflow Summary for Month-end ({0} - {1:MMMM yyyy})",
                                                        pMonthEndID, monthEndDate) };

            mExcelView.setColWidth(1, 60);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColWidth(3, 55);

            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);

            // The first sum covers transactions with a payment type that is not flagged
            // ShowRefund. The second sum is limited further to transactions with a reservation and
            // a DateEffective after the month-end date. The third sum covers payment types that
            // are both active and flagged ShowRefund. An inactive ShowRefund type is therefore
            // left out of all three sums.
            string sql = "SELECT (SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE MonthEndID= " + pMonthEndID.ToString() + " AND PaymentTypeID IS NOT NULL AND PaymentTypeID NOT IN (SELECT SdlPaymentTypes.PaymentTypeID FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + "))," +
                         "(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE MonthEndID= " + pMonthEndID.ToString() + " AND DateEffective>@MonthEndDate AND ReservationID IS NOT NULL AND PaymentTypeID IS NOT NULL AND PaymentTypeID NOT IN (SELECT SdlPaymentTypes.PaymentTypeID FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + "))," +
                         "(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE MonthEndID= " + pMonthEndID.ToString() + " AND PaymentTypeID IS NOT NULL AND PaymentTypeID IN (SELECT SdlPaymentTypes.PaymentTypeID FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdlPaymentTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + "))";

            try
            {
                DBParam param;
                List<DBParam> pars = new List<DBParam>();
                param = new DBParam();
                param.Name = "@MonthEndDate";
                param.DBType = System.Data.DbType.DateTime;
                param.Value = monthEndDate;
                pars.Add(param);

                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, pars));
                // A SELECT made only of scalar subqueries returns one row even when every sum is
                // NULL, so this block normally runs.
                if (dt.Rows.Count > 0)
                {
                    // With mRow starting at 1, the heading is on row 1 and the values land on rows
                    // 3, 5, 7 and 9, with a blank row between each.
                    mExcelView.setCellValue(mRow, 1, "Bank statement position");
                    mExcelView.setRowFontBold(mRow);
                    mRow++;
                    mRow++;

                    mExcelView.setCellValue(mRow, 1, "Total payments received");
                    mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDecimal(dt.Rows[0].ItemArray[0]));
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mRow++;
                    mRow++;

                    mExcelView.setCellValue(mRow, 1, "Future dated deposits received");
                    mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDecimal(dt.Rows[0].ItemArray[1]));
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, "(deposits received that must be allocated to suspense account)");
                    mRow++;
                    mRow++;

                    mExcelView.setCellValue(mRow, 1, "Refunds paid");
                    mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDecimal(dt.Rows[0].ItemArray[2]));
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mRow++;
                    mRow++;

                    mExcelView.setCellValue(mRow, 1, "Total as reflected in the bank (Total payments received + Refunds paid)");
                    mExcelView.setRowFontBold(mRow);
                    // The formula names rows 3 and 7 of column 2 directly. Those are where
                    // payments and refunds land only when mRow begins at 1. Future dated deposits
                    // on row 5 are not part of this total.
                    mExcelView.setCellFormula1(mRow, 2, "=(" + mExcelView.getCellName(3, 2) + "+" + mExcelView.getCellName(7, 2) + ")");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the data", ex);
            }

            // The report's date range is passed as the current date for both ends, not the
            // month-end date.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Cashflow Summary", subHeaders, description, Methods.GetCurrentDate(), Methods.GetCurrentDate(), true);
        }
         
        /// <summary>
        /// Returns the current date when no row matches, and the last row read when several do.
        /// Failures are rethrown with the original exception as the inner exception.
        /// </summary>
        private async Task<DateTime> getMonthEndDate (int pMonthEndID)
        {
            DateTime monthEndDate = Methods.GetCurrentDate();

            try
            {
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), "")).Rows)
                {
                    monthEndDate = DBUtils.SQLObjectGetDateTime(dr[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Month-end Date", ex);
            }

            return monthEndDate;
        }
    }
}
