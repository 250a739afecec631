/*
 * Builds an Excel report of reservations in a date range whose guest and company balances don't
 * add up to zero, then converts it to a ReportModel. OutstandingBalancesReport creates the sheet
 * in mExcelView and can write a title block. It then lays out nine formatted columns, fetches rows
 * from SdhReservation, writes one line per non-zero reservation while keeping running sums, and
 * ends with a bold totals row. GetBytes reads the same mExcelView, so it only works after the
 * report method has run.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Threading.Tasks;
using DatabaseHandlers;
using ClosedXML.Excel;
using BelraBex;

namespace TorteBex.Reservations
{
    public class OutstandingBalances
    {
        private ClosedXML mExcelView;
        /// <summary>
        /// mRow is the next sheet row to write; it starts at 1, so without the title block the
        /// column headings land on row 1.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        /// <summary>
        /// pReservationStatus goes to the data query unchanged; pPrintHeader only controls the
        /// title block on the sheet, since the description list is always passed to the converter.
        /// </summary>
        public async Task<ReportModel> OutstandingBalancesReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus, bool pPrintHeader = false)
        {
            // Running sums for the totals row; they only grow for reservations that pass the
            // zero-balance check below.
            decimal TotGuestbal = 0, TotCompanyBal = 0, Tot = 0;

            List<string> description = new List<string>();
            string header = $"Reservations with outstanding balances for a specified period";

            description.Add("Reservations with outstanding balances for a specified period");
            description.Add("This report creates a list of all reservations that fall between a user specified time period that have outstanding balances due.");
            description.Add("The report includes No Show bookings with outstanding balances.");

            mExcelView = new ClosedXML("Reservations with outstanding balances for a specified period");

            if (pPrintHeader)
            {
                mRow = mExcelView.setHeader("Reservations with outstanding balances for a specified period");
                // Steps back one row from the value setHeader returns, so the first description
                // line is written on that row.
                mRow--;
                mCol = 1;
                mExcelView.setCellValue(mRow++, mCol, "This report creates a list of all reservations that fall between a user specified time period that have outstanding balances due.");
                mExcelView.setCellValue(mRow++, mCol, "The report includes No Show bookings with outstanding balances.");

                // Leaves a blank row between the description lines and the column headings.
                mRow++;
            }


            // Sets the font size on columns 1 to 9, the nine data columns.
            for (int i = 1; i < 10; i++)
                mExcelView.setColFontSize(i, 8);

            // The heading row is registered and made bold before it is filled; widths, alignments
            // and formats here are set per column rather than per cell.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Folio");
            mExcelView.setColWidth(1, 9);
            mExcelView.setCellValue(mRow, 2, "Product");
            mExcelView.setColWidth(2, 13);
            mExcelView.setCellValue(mRow, 3, "Arrival Date");
            mExcelView.setColWidth(3, 20);
            mExcelView.setCellValue(mRow, 4, "Departure Date");
            mExcelView.setColWidth(4, 20);
            mExcelView.setCellValue(mRow, 5, "Guest");
            mExcelView.setColWidth(5, 16);
            mExcelView.setCellValue(mRow, 6, "BookedBy");
            mExcelView.setColWidth(6, 16);
            mExcelView.setCellValue(mRow, 7, "Guest Balance");
            mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(7, 16);
            mExcelView.setCellValue(mRow, 8, "Company Balance");
            mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(8, 16);

            mExcelView.setCellValue(mRow, 9, "Total");
            mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(9, 16);

            // Column 1 gets the text format "@", columns 3 and 4 a day/month/year date format, and
            // columns 7 to 9 the workbook's currency format.
            mExcelView.setColFormat(1, "@");
            mExcelView.setColFormat(3, "dd/MM/yyyy");
            mExcelView.setColFormat(4, "dd/MM/yyyy");
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(9, mExcelView.getCurrencyFormat());

            // Moves below the heading row before any data is written.
            mRow++;
            var mReservationBalanceDetail = await SdhReservation.GetOutstandingBalanceReportData(pStartDate, pEndDate, pReservationStatus);
            // A null or empty result skips straight to the totals row, which then shows zeros.
            if (!SdlCache.ListIsNullOrEmpty(mReservationBalanceDetail))
            {
                foreach (OutstandingBalanceReportData mReservation in mReservationBalanceDetail)
                {
                    // Only the combined balance decides whether a row is written: a company
                    // balance of 150 and a guest balance of -150 give 0, so that reservation is
                    // left out of both the sheet and the totals.
                    decimal TotalBalance = mReservation.BalanceCompany + mReservation.BalanceGuest;
                    if (!SdlCache.IsZero(TotalBalance))
                    {

                        mExcelView.setCellValue(mRow, 1, mReservation.ReservationID);
                        // Empty text fields get placeholders: no product becomes "Not Specified",
                        // no guest "None" and no company "<Guest>".
                        mExcelView.setCellValue(mRow, 2, (mReservation.ProductName == "" ? "Not Specified" : mReservation.ProductName));
                        mExcelView.setCellValue(mRow, 3, mReservation.DateArrival.ToString());
                        mExcelView.setCellAlignment(mRow, 3, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, 4, mReservation.DateDepart.ToString());
                        mExcelView.setCellAlignment(mRow, 4, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, 5, mReservation.GuestName == "" ? "None" : mReservation.GuestName);
                        mExcelView.setCellValue(mRow, 6, mReservation.Company == "" ? "<Guest>" : mReservation.Company);
                        mExcelView.setCellValue(mRow, 7, mReservation.BalanceGuest == 0 ? 0 : mReservation.BalanceGuest);
                        mExcelView.setCellAlignment(mRow, 7, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, 8, mReservation.BalanceCompany == 0 ? 0 : mReservation.BalanceCompany);
                        mExcelView.setCellAlignment(mRow, 8, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, 9, TotalBalance == 0 ? 0 : TotalBalance);
                        mExcelView.setCellAlignment(mRow, 9, XLDrawingHorizontalAlignment.Right);

                        // The totals add the same guest, company and combined values written to
                        // columns 7 to 9 of this row.
                        TotGuestbal += mReservation.BalanceGuest == 0 ? (decimal)0.00 : mReservation.BalanceGuest;
                        TotCompanyBal += mReservation.BalanceCompany == 0 ? (decimal)0.00 : mReservation.BalanceCompany;
                        Tot += TotalBalance;
                        mRow++;
                    }
                }
            }


            // Skips one row so a blank line separates the last reservation from the totals.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Totals:");
            mExcelView.setCellValue(mRow, 7, TotGuestbal);
            mExcelView.setCellAlignment(mRow, 7, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 8, TotCompanyBal);
            mExcelView.setCellAlignment(mRow, 8, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 9, Tot);
            mExcelView.setCellAlignment(mRow, 9, XLDrawingHorizontalAlignment.Right);

            // The sheet, header, description lines and date range are handed to the converter
            // together to produce the returned ReportModel.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Depends on mExcelView having been created by OutstandingBalancesReport; before that call
        /// the field is null.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
