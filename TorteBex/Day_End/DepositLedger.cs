/*
 * Builds the deposit ledger report for one reconciliation ID as a ReportModel with a single
 * six-column section. doDepositLedgerPrint fetches the reconciliation data, converts it into
 * printable rows through BelraBex.DayEndAnalysisClass, puts the deposit label and day-end date
 * into the header messages and defines the columns. LoadData then writes each ledger row and, for
 * every one of them, asks for its sub-items and appends them directly beneath it, coloured by
 * transaction type. The reconciliation data loaded at the start is passed through to each sub-item
 * call.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;

namespace TorteBex.Day_End
{
    public class DepositLedger
    {
        /// <summary>
        /// One builder per instance, shared by the report method and LoadData for every section,
        /// column, row and cell.
        /// </summary>
        private ReportBuilder mBuilder;

        public DepositLedger()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// The data calls run before any report object is built, so a failure in either surfaces
        /// before the model exists.
        /// </summary>
        public ReportModel doDepositLedgerPrint(int pReconID)
        {
            try
            {
                //Load the data
                AccountingReconStruct pReconData = BelraBex.GarletorMonthEnds.GetDepositLedgerReportData(pReconID);
                DepositLedgerPrintingData pDepositLedgerReportData = new DepositLedgerPrintingData();
                // itemData provides both the header labels used below and the Rows list LoadData
                // iterates, so it must be assigned first.
                pDepositLedgerReportData.itemData = BelraBex.DayEndAnalysisClass.DepositLedgerPrintReport(pReconData, pReconID);

                List<String> pMessegeList = new List<string>();

                // The header uses DpLabel for the ledger name, where the other ledger reports use
                // GuestLabel.
                pMessegeList.Add("Deposit Ledger for:" + pDepositLedgerReportData.itemData.Labels.DpLabel);
                pMessegeList.Add("Day-end Date:" + pDepositLedgerReportData.itemData.Labels.Date);

                // One current date fills both date arguments, and DateGenerated formats it as
                // day/month/year with a 24-hour time to the second.
                DateTime fieldselected = Methods.GetCurrentDate();

                //Create the report model
                ReportModel reportModel = new ReportModel("Deposit Ledger Report", new List<string>(),
                                                          pMessegeList, fieldselected, fieldselected,
                                                          false) { DateGenerated = fieldselected.ToString("dd/MM/yyyy HH:mm:ss") };

                //Create the new section based on the data
                ReportModel.Section reportSection = mBuilder.NewSection();

                // Six columns; LoadData must add cells in this same order: description, folio,
                // capture date, effective date, Dr, Cr.
                reportSection.Columns.Add(mBuilder.NewColumn("Description", canMergeCells: true, width: 150, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Folio", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Capture Date", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Effective Date", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Dr", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right));
                reportSection.Columns.Add(mBuilder.NewColumn("Cr", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right));

                // The reconciliation data loaded above is passed on, so every sub-item lookup
                // works from the same struct.
                reportSection.Rows.AddRange(LoadData(pDepositLedgerReportData, pReconData, pReconID));

                reportModel.AddSection(reportSection);

                return reportModel;
            }
            catch (Exception)
            {
                // Rethrows the original exception unchanged, keeping its stack trace for the
                // caller.
                throw;
            }
        }

        /// <summary>
        /// Each parent row is followed at once by its sub-items; for example, two ledger rows with
        /// three and zero sub-items yield five rows: parent, three sub-items, parent.
        /// </summary>
        List<ReportModel.Row> LoadData(DepositLedgerPrintingData DepositLedgerPrintingData, AccountingReconStruct pReportData, int pReconID)
        {
            List<ReportModel.Row> pRowList = new List<ReportModel.Row>();
            List<DepositLedgerRow> pGuestPrintList = DepositLedgerPrintingData.itemData.Rows;

            ReportModel.Row reportRow;
            foreach (DepositLedgerRow depositLedger in pGuestPrintList)
            {
                reportRow = mBuilder.NewRow(fontBold: depositLedger.FontBold);

                reportRow.Cells.Add(mBuilder.NewCell(depositLedger.OBHeader, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                // Top-level rows carry no folio, so a blank cell keeps the following values under
                // their own columns.
                reportRow.Cells.Add(mBuilder.NewCell("", horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(depositLedger.CaptureDate, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(depositLedger.EffectiveDate, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(depositLedger.DR, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(depositLedger.CR, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                pRowList.Add(reportRow);

                // Called for every top-level row with no tag check; an empty list simply adds
                // nothing after that row.
                List<DepositLedgerRow> dropdownlist = BelraBex.DayEndAnalysisClass.DepositLedgerPrintReportSubItems(pReportData, depositLedger, pReconID);

                foreach (DepositLedgerRow itemsRow in dropdownlist)
                {
                    reportRow = mBuilder.NewRow(fontBold: itemsRow.FontBold);

                    reportRow.Cells.Add(mBuilder.NewCell(itemsRow.Description));
                    reportRow.Cells.Add(mBuilder.NewCell(itemsRow.Folio));
                    reportRow.Cells.Add(mBuilder.NewCell(itemsRow.CaptureDate));
                    reportRow.Cells.Add(mBuilder.NewCell(itemsRow.EffectiveDate));
                    // Sub-item amounts are right-aligned here, while the parent row's amount cells
                    // are set to left.
                    reportRow.Cells.Add(mBuilder.NewCell(itemsRow.DR, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right));
                    reportRow.Cells.Add(mBuilder.NewCell(itemsRow.CR, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right));

                    // AR rows are green, GL blue and CS orange; any other type leaves the row's
                    // font colour as the builder set it.
                    if (itemsRow.TransTypeID == Infrastructure.Common.Enums.tranType.AR)
                        reportRow.Style.FontColor = "green";
                    else if (itemsRow.TransTypeID == Infrastructure.Common.Enums.tranType.GL)
                        reportRow.Style.FontColor = "blue";
                    else if (itemsRow.TransTypeID == Infrastructure.Common.Enums.tranType.CS)
                        reportRow.Style.FontColor = "orange";

                    pRowList.Add(reportRow);
                }
            }
            return pRowList;
        }
    }
}
