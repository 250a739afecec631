/*
 * Builds a spreadsheet listing, for each account in the shared cache, every linked rate with its
 * commission, its default contact and an email. A bold header row comes first. The rates are
 * fetched per account into one table that is reused across accounts, and each row of that table
 * becomes one sheet row from row 2 on.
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

namespace TorteBex.Companies
{
    public class AgentRates
    {
        private ClosedXML mExcelView;
        private SdhAccountRates mAccountRates;

        public ReportModel GetAgentRatesReport()
        {
            // A local cursor: row 1 holds the headers and data starts at row 2.
            int mRow = 1;
            mExcelView = new ClosedXML("Agent Rates");
            // The second description line is stamped with the current date and time.
            var description = new List<string>() { "This report generates a list of all rates linked to the existing company/ travel agent / tour operator accounts, ", "as well as the commission basis associated with each rate per account that was set up until the: " + Methods.GetCurrentDate().ToString("dd/MM/yyyy  HH:mm:ss") };

           
            // Marks row 1 as the column header row for the sheet.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            //SET COLUMNS
            mExcelView.setColFontSize(1, 8);
            mExcelView.setCellValue(mRow, 1, "Account");
            mExcelView.setColFontSize(2, 8);
            mExcelView.setCellValue(mRow, 2, "Ratename");
            mExcelView.setColAlignment(3,XLDrawingHorizontalAlignment.Right); 
            mExcelView.setColFontSize(3, 8);
            mExcelView.setCellValue(mRow, 3, "Commission");
            mExcelView.setColFontSize(4, 8);
            mExcelView.setCellValue(mRow, 4, "Default Contact");
            mExcelView.setColFontSize(5, 8);
            mExcelView.setCellValue(mRow, 5, "Email");
            mExcelView.setColWidth(1, 40);
            mExcelView.setColWidth(2, 20);
            mExcelView.setColWidth(3, 12);
            mExcelView.setColWidth(4, 40);
            mExcelView.setColWidth(5, 60);
            mRow++;

            DataTable RatesDetails = null;
            // When the cached account list is null, only the header row is written.
            if (BelraBex.SdlCache.Accounts != null)
            {
                foreach (AccountsStruct lAccount in BelraBex.SdlCache.Accounts)
                {
                    // The shared table is passed by ref and filled for each account; a null result
                    // skips that account.
                    BelraBex.SdlAccount.GetAgentRateData(lAccount.mAccountID, ref RatesDetails);
                    if (RatesDetails != null)
                    {
                        foreach (System.Data.DataRow RateRow in RatesDetails.Rows)
                        {
                            mExcelView.setCellValue(mRow, 1, (RateRow.IsNull("AccountName") ? "" : RateRow["AccountName"].ToString()));
                            mExcelView.setCellValue(mRow, 2, (RateRow.IsNull("RateName") ? "" : RateRow["RateName"].ToString()));
                            // Writes the commission value itself rather than its string form, or
                            // an empty string when it is null.
                            mExcelView.setCellValue(mRow, 3, (RateRow.IsNull("Commission") ? "" : RateRow["Commission"]));
                            // Column 4 is read by position 3 rather than by name.
                            mExcelView.setCellValue(mRow, 4, (RateRow.IsNull(3) ? "" : RateRow[3].ToString()));
                            // Uses UserName unless it is empty. DBNull.ToString() returns an empty
                            // string, so a null UserName falls back to Link, and a null Link gives
                            // an empty cell.
                            mExcelView.setCellValue(mRow, 5, (string.IsNullOrEmpty(RateRow["UserName"].ToString()) ? (RateRow.IsNull("Link") ? "" : RateRow["Link"].ToString()) : RateRow["UserName"].ToString()));
                            mRow++;
                        }

                    }


                }
            }


            // Both ends of the date range are the current date, because this report has no date
            // range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Agent Rates", description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }


    }
}
