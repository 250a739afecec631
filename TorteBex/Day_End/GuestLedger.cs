/*
 * Builds the guest ledger report for one reconciliation ID as a ReportModel with a single
 * six-column section. doGuestLedgerPrint fetches the reconciliation data, converts it into
 * printable rows through BelraBex.DayEndAnalysisClass, sets the guest label and day-end date as
 * header messages and defines the columns. LoadData writes each ledger row and, when the row
 * carries a tag with a description, appends that row's sub-items directly below it, coloured by
 * transaction type. The reconciliation data loaded at the start is passed through to each sub-item
 * call, and both methods share the instance's ReportBuilder.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;

namespace TorteBex.Day_End
{
    public class GuestLedger
    {
        /// <summary>
        /// One builder per instance, used for every section, column, row and cell this class
        /// creates.
        /// </summary>
        private ReportBuilder mBuilder;

        public GuestLedger()
        {
            mBuilder = new ReportBuilder();
        }
        /// <summary>
        /// The data is loaded before any report object is built, so a failure in either data call
        /// surfaces before the model exists.
        /// </summary>
        public ReportModel doGuestLedgerPrint(int pReconID)
        {
            try
            {
                //Load the data
                AccountingReconStruct pReconData = BelraBex.GarletorMonthEnds.GetGuestLedgerReportData(pReconID);
                GuestLedgerPrintingData pGuestLedgerReportData = new GuestLedgerPrintingData();
                // itemData supplies both the header labels below and the Rows list LoadData walks,
                // so it must be set before either is read.
                pGuestLedgerReportData.itemData = BelraBex.DayEndAnalysisClass.GuestLedgerPrintReport(pReconData, pReconID);

                List<String> pMessegeList = new List<string>();

                pMessegeList.Add("Guest Ledger for:" + pGuestLedgerReportData.itemData.Labels.GuestLabel);
                pMessegeList.Add("Day-end Date:" + pGuestLedgerReportData.itemData.Labels.Date);

                // The current date fills both date arguments, and DateGenerated formats it as
                // day/month/year with a 24-hour time to the second.
                DateTime fieldselected = Methods.GetCurrentDate();

                //Create the report model
                ReportModel reportModel = new ReportModel("Guest Ledger Report", new List<string>(),
                                                          pMessegeList, fieldselected, fieldselected,
                                                          false) { DateGenerated = fieldselected.ToString("dd/MM/yyyy HH:mm:ss") };

                //Create the new section based on the data
                ReportModel.Section reportSection = mBuilder.NewSection();

                // LoadData must add cells in this same order: description, folio, capture date,
                // effective date, Dr, Cr.
                reportSection.Columns.Add(mBuilder.NewColumn("Description", canMergeCells: true, width: 150, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Folio", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Capture Date", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Effective Date", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Dr", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right));
                reportSection.Columns.Add(mBuilder.NewColumn("Cr", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right));

                // The loaded reconciliation data is passed on so each sub-item lookup works from
                // the same struct.
                reportSection.Rows.AddRange(LoadData(pGuestLedgerReportData, pReconData, pReconID));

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
        /// Each parent row is immediately followed by its sub-items, so a tagged row with two
        /// sub-items followed by an untagged row yields four rows in that order.
        /// </summary>
        List<ReportModel.Row> LoadData(GuestLedgerPrintingData pGuestLedgerPrintingData, AccountingReconStruct pReportData, int pReconID)
        {
            List<ReportModel.Row> pRowList = new List<ReportModel.Row>();
            List<GuestLedgerRow> pGuestPrintList = pGuestLedgerPrintingData.itemData.Rows;

            ReportModel.Row reportRow;
            foreach (GuestLedgerRow guestLedger in pGuestPrintList)
            {
                reportRow = mBuilder.NewRow(fontBold: guestLedger.FontBold);

                reportRow.Cells.Add(mBuilder.NewCell(guestLedger.Header, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                // Top-level rows have no folio value; the blank cell keeps the dates and amounts
                // under their own columns.
                reportRow.Cells.Add(mBuilder.NewCell("", horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(guestLedger.CaptureDate, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(guestLedger.EffectiveDate, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(guestLedger.DR, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(guestLedger.CR, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                pRowList.Add(reportRow);

                // Sub-items are fetched only when both Tag and its Description are non-null; any
                // non-null description qualifies, with no fixed list of names as in the debtors
                // report.
                if (guestLedger.Tag != null)
                {
                    if (guestLedger.Tag.Description != null)
                    {
                        List<GuestLedgerRow> dropdownlist = BelraBex.DayEndAnalysisClass.GuestLedgerPrintReportSubItems(pReportData, guestLedger, pReconID);

                        foreach (GuestLedgerRow itemsRow in dropdownlist)
                        {
                            reportRow = mBuilder.NewRow(fontBold: itemsRow.FontBold);

                            // These cells omit the alignment argument and take NewCell's default,
                            // unlike the parent row's cells, which are set to left.
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.Description));
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.Folio));
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.CaptureDate));
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.EffectiveDate));
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.DR));
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.CR));

                            // AR rows are green, GL blue and CS orange; any other type leaves the
                            // row's font colour as the builder set it.
                            if (itemsRow.TransTypeID == Infrastructure.Common.Enums.tranType.AR)
                                reportRow.Style.FontColor = "green";
                            else if (itemsRow.TransTypeID == Infrastructure.Common.Enums.tranType.GL)
                                reportRow.Style.FontColor = "blue";
                            else if (itemsRow.TransTypeID == Infrastructure.Common.Enums.tranType.CS)
                                reportRow.Style.FontColor = "orange";

                            pRowList.Add(reportRow);
                        }

                    }
                }

            }
            return pRowList;
        }
    }
}
