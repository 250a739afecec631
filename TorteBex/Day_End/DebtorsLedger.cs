/*
 * Builds the debtors ledger report for one reconciliation ID as a ReportModel with a single
 * five-column section. doDebtorLedgerPrint fetches the reconciliation data and turns it into
 * printable rows through BelraBex.DayEndAnalysisClass. It writes the ledger label and day-end date
 * into the header messages, defines the columns and hands the rows to LoadData. LoadData emits
 * each ledger row and, when the row's tag description is one of eight fixed category names,
 * appends that row's sub-items directly beneath it, coloured by transaction type. Both methods
 * share the instance's ReportBuilder.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;

namespace TorteBex.Day_End
{
    public class DebtorsLedger
    {
        /// <summary>
        /// One builder per instance, used for every section, column, row and cell this class
        /// creates.
        /// </summary>
        private ReportBuilder mBuilder;

        public DebtorsLedger()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Both data calls run before any report object is created, so a failure in either surfaces
        /// before the model exists.
        /// </summary>
        public ReportModel doDebtorLedgerPrint(int pReconID)
        {
            try
            {
                //Load the data
                AccountingReconStruct pReconData = BelraBex.GarletorMonthEnds.GetDebtorLedgerReportData(pReconID);
                DebtorLedgerPrintingData pDebtorLedgerReportData = new DebtorLedgerPrintingData();
                // itemData supplies both the header labels read below and the Rows list that
                // LoadData walks, so it must be set before either is used.
                pDebtorLedgerReportData.itemData = BelraBex.DayEndAnalysisClass.DebtorprintReport(pReconData, pReconID);

                List<String> pMessegeList = new List<string>();

                pMessegeList.Add("Debtors (AR) Ledger for:" + pDebtorLedgerReportData.itemData.Labels.GuestLabel);
                pMessegeList.Add("Day-end Date:" + pDebtorLedgerReportData.itemData.Labels.Date);

                // The same current date fills both date arguments of the model, and DateGenerated
                // renders it as day/month/year with a 24-hour time to the second.
                DateTime fieldselected = Methods.GetCurrentDate();

                //Create the report model
                ReportModel reportModel = new ReportModel("Debtor Ledger Report", new List<string>(),
                                                          pMessegeList, fieldselected, fieldselected,
                                                          false) { DateGenerated = fieldselected.ToString("dd/MM/yyyy HH:mm:ss") };

                //Create the new section based on the data
                ReportModel.Section reportSection = mBuilder.NewSection();

                // Column order must match the order in which LoadData adds cells to each row:
                // description, folio, effective date, Dr, Cr.
                reportSection.Columns.Add(mBuilder.NewColumn("Description", canMergeCells: true, width: 150, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Folio", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Effective Date", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportSection.Columns.Add(mBuilder.NewColumn("Dr", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right));
                reportSection.Columns.Add(mBuilder.NewColumn("Cr", canMergeCells: true, width: 90, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right));

                // LoadData gets only the printing data and the ID; pReconData is not passed on to
                // it.
                reportSection.Rows.AddRange(LoadData(pDebtorLedgerReportData, pReconID, false));

                reportModel.AddSection(reportSection);

                return reportModel;
            }
            catch (Exception)
            {
                // Rethrows the caught exception unchanged, so callers see the original exception
                // and stack trace.
                throw;
            }                   
        }

        /// <summary>
        /// Output keeps each parent row immediately ahead of its sub-items; for example, a "Sales"
        /// row with two sub-items followed by an untagged row yields four rows in that order.
        /// </summary>
        List<ReportModel.Row> LoadData(DebtorLedgerPrintingData DebtorLedgerPrintingData,int pReconID, bool subrow = false)
        {
            List<ReportModel.Row> pRowList = new List<ReportModel.Row>();
            List<DebtorLedgerRow> pGuestPrintList = DebtorLedgerPrintingData.itemData.Rows;

            ReportModel.Row reportRow;
            // A fresh struct is passed by ref to every sub-item call in the loop, so whatever one
            // call writes into it is carried into the next call.
            AccountingReconStruct pReportData = new AccountingReconStruct();
            foreach (DebtorLedgerRow debtorLedger in pGuestPrintList)
            {
                // Top-level rows take their description cell from Header, while the sub-item rows
                // below take theirs from Description.
                reportRow = mBuilder.NewRow(fontBold: debtorLedger.FontBold);

                reportRow.Cells.Add(mBuilder.NewCell(debtorLedger.Header, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(debtorLedger.Folio, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(debtorLedger.EffectiveDate, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(debtorLedger.DR, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(debtorLedger.CR, horizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                pRowList.Add(reportRow);

                if (debtorLedger.Tag != null)
                {
                    // These are exact, case-sensitive comparisons; a row with any other
                    // description, or with a null Tag, is printed with no sub-items.
                    if (debtorLedger.Tag.Description == "Refunds Adjustments" || 
                        debtorLedger.Tag.Description == "Deposits Applied Adjustments" ||
                        debtorLedger.Tag.Description == "Payments Adjustments" ||
                        debtorLedger.Tag.Description == "Deposits Applied" ||
                        debtorLedger.Tag.Description == "Sales" ||
                        debtorLedger.Tag.Description == "Expenses" ||
                        debtorLedger.Tag.Description == "Payments" ||
                        debtorLedger.Tag.Description == "Refunds")
                    {
                        var _itemArrayDropDownlist = BelraBex.DayEndAnalysisClass.DebtorLedgerPrintReportSubItems(debtorLedger, pReconID, ref pReportData);
                        foreach (DebtorLedgerRow itemsRow in _itemArrayDropDownlist)
                        {
                            reportRow = mBuilder.NewRow(fontBold: itemsRow.FontBold);

                            // These cells omit the alignment argument and so take NewCell's
                            // default, unlike the parent row's cells, which are set to left.
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.Description));
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.Folio));
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.EffectiveDate));
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.DR));
                            reportRow.Cells.Add(mBuilder.NewCell(itemsRow.CR));

                            // AR rows are green, GL blue and CS orange; any other transaction type
                            // leaves the row's font colour as the builder set it.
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
