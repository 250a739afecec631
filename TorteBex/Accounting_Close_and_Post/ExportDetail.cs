/*
 * Builds a spreadsheet of posting detail lines for a close-and-post export, a day-end or a
 * month-end. The first constructor loads the summary for a reconciliation range, fills in sub-rows
 * that are missing, packs everything into a printing-data object and hands it to the second
 * constructor. The second constructor does the layout: a title block, one header row from
 * printReportHeaders, then the data rows from loadData. Those steps share the mRow/mCol cursor, so
 * they have to run in that order. Callers then read the result through GetExcelView or GetBytes.
 */
using System;
using ClosedXML.Excel;
using BelraBex;
using System.Collections.Generic;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using System.Data.SqlClient;

namespace TorteBex.Accounting_Close_and_Post {
    public class ExportDetail
    {
        /// <summary>
        /// Column cursor shared by the layout methods. printReportHeaders advances it across the
        /// twelve headers, leaving it at 13, and loadData sets it back to 1 at the start of each
        /// data row.
        /// </summary>
        private int mCol=1;
        /// <summary>
        /// Row cursor shared by the constructor, printReportHeaders and loadData. Each writes at
        /// the current row and moves it on, so the calls must follow the layout order.
        /// </summary>
        private int mRow=1;
        /// <summary>
        /// Workbook view that every write goes to. It is returned by GetExcelView and serialized by
        /// GetBytes.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Main method, this will call build and the other methods required
        /// </summary>
        public ExportDetail(int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            // The data source depends on the report type: AccountingExport reads a single export
            // by pReconID, while every other type reads a summary that spans pStartReconID to
            // pReconID.
            AccountingExportStruct AccSummary;
            if(AccountingType==ReportAccountingType.AccountingExport)
                AccSummary = GarletorAccountingExports.GetAccountingExportData(pReconID);
            else
                AccSummary = GarletorMonthEnds.GetAcountingSummaryData(AccountingType, pStartReconID, pReconID);

            // Rows whose sub-row list is null or empty have their sub-items loaded here, so that
            // loadData can print them under their parent row.
            AccountingSummaryExportModel AccountingSummaryModel = DayEndAnalysisClass.AccountingSummaryExportPrintReport(AccSummary,pStartReconID,pReconID, AccountingType, pDisplayRevCentres);
            for (int i = 0; i < AccountingSummaryModel.Rows.Count; i++)
            {
                AccountingSummaryExportRow R = AccountingSummaryModel.Rows[i];
                if (GarletorCache.ListIsNullOrEmpty(R.SubRows))
                    R.SubRows = DayEndAnalysisClass.AccountingSummaryExportPrintReportSubItems(R, pStartReconID, pReconID, AccountingType, pDisplayRevCentres, AccSummary);
                // Writing R back into the list keeps the new SubRows if the row type is a value
                // type, because in that case R would be a copy of the list element.
                AccountingSummaryModel.Rows[i] = R;
            }
            
            int _ReconID = pReconID;
            AccountingSummaryExportPrintingData AccExportPrintData = new AccountingSummaryExportPrintingData();
            AccExportPrintData.itemData.Labels = AccountingSummaryModel.Labels;
            AccExportPrintData.itemData.ReportData = AccSummary;
            AccExportPrintData.itemData.Rows = AccountingSummaryModel.Rows;
            AccExportPrintData.itemData.Totals = AccountingSummaryModel.Totals;
            // The layout happens in a second instance built by the other constructor, and this
            // instance keeps only that instance's view. The start ID is passed through so the
            // title and date range cover the whole span.
            ExportDetail ExDetail = new ExportDetail(_ReconID, AccExportPrintData, pStartReconID);
            mExcelView = ExDetail.GetExcelView();

        }

        /// <summary>
        /// Constructor builds the excel view
        /// </summary>
        /// <param name="pExportID">the Reconciliation primary key</param>
        public ExportDetail(int pExportID, AccountingSummaryExportPrintingData pGuestLedgerPrintingData, int pStartReconID=-1)
        {
            // A start ID of -1 (the default) is treated as equal to the export ID. The title then
            // shows one number and the date line shows only the close date.
            mExcelView = new ClosedXML("Posting details report");
            if (pStartReconID == -1)
                pStartReconID = pExportID;
            mCol = 1;
            mRow = 1;
            try
            {
                //Print the venue name and etc          
                mExcelView.setRowFontBold(mRow);
                // The venue name goes in row 1 in bold. The extra increment after it leaves row 2
                // blank.
                mExcelView.setCellValue(mRow++, mCol, GarletorCache.ActiveVenue.Name);
                mRow++;

                string slVenue = "Sales - ";
                // Builds the report title from the accounting type and the ID range. For example,
                // MonthEnd with start 10 and export 12 gives "Sales - Month-end #10 To #12". A
                // type not listed in the switch gives "Sales - #10 To #12".
                switch (pGuestLedgerPrintingData.itemData.ReportData.Balances.ReportAccountingType)
                {
                    case (ReportAccountingType.MonthEnd):
                        slVenue += "Month-end";
                        break;
                    case (ReportAccountingType.DayEnd):
                        slVenue += "Day-end";
                        break;
                    case (ReportAccountingType.AccountingExport):
                        slVenue += "Close-and-post";
                        break;
                }
                slVenue += " #" + pStartReconID.ToString();
                if (pStartReconID != pExportID)
                    slVenue += " To #" + pExportID.ToString();
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, mCol, slVenue);
                //Report dates
                mExcelView.setRowFontBold(mRow);
                string ReportDate = "Generated for ";
                // A date range is shown only when the start and export IDs differ; otherwise only
                // the close date is printed. Both dates use the dd/MM/yyyy format.
                if (pStartReconID != pExportID)
                    ReportDate += pGuestLedgerPrintingData.itemData.ReportData.Balances.FromDate.ToString("dd/MM/yyyy")+" To ";
                ReportDate += pGuestLedgerPrintingData.itemData.ReportData.Balances.CloseDate.ToString("dd/MM/yyyy");
                mExcelView.setCellValue(mRow++, mCol, ReportDate);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, mCol, "Generated on " + Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"));
                // Leaves a blank row after the "Generated on" line. Counting from row 1, this
                // places the header row on row 7 and the first data row on row 8.
                mRow++;

                //Print report headings
                printReportHeaders();

                //Print the data
                loadData(pGuestLedgerPrintingData);
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the twelve column headers across the current row, from left to right. It advances
        /// only mCol, not mRow. The column order set here must match the order in which loadData
        /// writes each row's fields.
        /// </summary>
        private void printReportHeaders()
        {
            mExcelView.setColWidth(mCol, 15); //Debtor
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Debtor");

            mExcelView.setColWidth(mCol, 12); //GL Code
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "GL Code");

            mExcelView.setColWidth(mCol, 13); //GL Description
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "GL Description");

            mExcelView.setColWidth(mCol, 10); //Folio
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 12); //Effective Date
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");

            mExcelView.setColWidth(mCol, 12); //Bank Date
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");

            mExcelView.setColWidth(mCol, 12); //Capture Date
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            // The amount columns (Excl. Tax, Tax, Incl. Tax and Total Credit) get a two-decimal
            // format for the whole column. Tax % gets right alignment but no number format.
            mExcelView.setColWidth(mCol, 12); //Excl Tax
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Excl. Tax");

            mExcelView.setColWidth(mCol, 12); //Tax  
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 12); //Incl Tax  
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Incl. Tax");

            mExcelView.setColWidth(mCol, 12); //Tax Percentage
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax %");

            mExcelView.setColWidth(mCol, 12); //Credit
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Total Credit");
        }

        /// <summary>
        /// Writes one bold row for each summary item, followed by its sub-rows without bold. It
        /// starts on the row below the headers.
        /// </summary>
        private void loadData(AccountingSummaryExportPrintingData pGuestLedgerPrintingData)
        {
            List<AccountingSummaryExportRow> AccSummaryItems = pGuestLedgerPrintingData.itemData.Rows;

            try
            {        
                // printReportHeaders does not advance mRow, so move past the header row here.
                mRow++;
                foreach (AccountingSummaryExportRow AccSum in AccSummaryItems)
                {
                    // Row output starts below the header row, which was stepped past above.
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    // For summary rows only, a leading "-" or "+" is removed from the debtor and
                    // the rest is trimmed, so "- D100" becomes "D100". Sub-rows write the debtor
                    // exactly as given.
                    if (AccSum.Debtor != null) 
                    {
                        string stringValue = AccSum.Debtor;
                        if (!string.IsNullOrEmpty(stringValue) && (stringValue.StartsWith("-")||stringValue.StartsWith("+")))
                            mExcelView.setCellValue(mRow, mCol, stringValue.Substring(1).Trim());
                        else
                            mExcelView.setCellValue(mRow, mCol, stringValue);
                    }
                    mCol++;
                    // A null field leaves its cell empty, but mCol still advances. This keeps
                    // every later value under its own header.
                    if (AccSum.GLCode != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.GLCode);
                    mCol++;
                    if (AccSum.GLDescription != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.GLDescription);
                    mCol++;
                    if (AccSum.Folio != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.Folio);
                    mCol++;
                    if (AccSum.EffectiveDate != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.EffectiveDate);
                    mCol++;
                    if (AccSum.BankDate != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.BankDate);
                    mCol++;
                    if (AccSum.CaptureDate != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.CaptureDate);
                    mCol++;
                    if (AccSum.ExclTax != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.ExclTax);
                    mCol++;
                    if (AccSum.Tax != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.Tax);
                    mCol++;
                    if (AccSum.InclTax != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.InclTax);
                    mCol++;
                    if (AccSum.TaxPercentage != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.TaxPercentage);
                    mCol++;
                    if (AccSum.TotalCredit != null)
                        mExcelView.setCellValue(mRow, mCol, AccSum.TotalCredit);
                    // Sub-rows go on the rows directly after their parent, and the row cursor
                    // carries on from there for the next summary item.
                    mRow++;
                    if (AccSum.SubRows != null && AccSum.SubRows.Count > 0)
                    {
                        foreach (AccountingSummaryExportRow SubAccSum in AccSum.SubRows)
                        {
                            mCol = 1;
                            if (SubAccSum.Debtor != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.Debtor);
                            mCol++;
                            if (SubAccSum.GLCode != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.GLCode);
                            mCol++;
                            if (SubAccSum.GLDescription != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.GLDescription);
                            mCol++;
                            if (SubAccSum.Folio != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.Folio);
                            mCol++;
                            if (SubAccSum.EffectiveDate != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.EffectiveDate);
                            mCol++;
                            if (SubAccSum.BankDate != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.BankDate);
                            mCol++;
                            if (SubAccSum.CaptureDate != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.CaptureDate);
                            mCol++;
                            if (SubAccSum.ExclTax != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.ExclTax);
                            mCol++;
                            if (SubAccSum.Tax != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.Tax);
                            mCol++;
                            if (SubAccSum.InclTax != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.InclTax);
                            mCol++;
                            if (SubAccSum.TaxPercentage != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.TaxPercentage);
                            mCol++;
                            if (SubAccSum.TotalCredit != null)
                                mExcelView.setCellValue(mRow, mCol, SubAccSum.TotalCredit);
                            mRow++;
                        }
                    }
                }
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the view built by the constructor. The first constructor uses this to take over
        /// the layout done by the instance it creates.
        /// </summary>
        public ClosedXML GetExcelView()
        {
            return mExcelView;
        }

        /// <summary>
        /// Serializes the finished workbook to bytes through the view, for saving or download.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
