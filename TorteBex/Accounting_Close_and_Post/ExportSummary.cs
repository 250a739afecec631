/*
 * doExportSummaryPrint turns one export's printing data into a ReportModel with a title built from
 * the accounting type and export range, the balance period as from/to dates, and a generation
 * time. The model holds a single section whose column headers are matched cell for cell by the
 * rows LoadData builds. Every section, column, row and cell comes from the one ReportBuilder the
 * instance holds, so both methods work through that shared builder.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using static Infrastructure.Common.Models.ReportModel;

namespace TorteBex.Accounting_Close_and_Post
{
    /// <summary>
    /// Builds the printable version of the posting details. It uses the same twelve columns as
    /// ExportDetail, but a ReportModel section holds the layout instead of spreadsheet cells.
    /// </summary>
    public class ExportSummary
    {
        /// <summary>
        /// Created once per instance and shared by both methods.
        /// </summary>
        private ReportBuilder mBuilder;

        public ExportSummary()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Reads the period and accounting type from itemData.ReportData.Balances and the lines
        /// from itemData.Rows; nothing else in the printing data is used.
        /// </summary>
        public ReportModel doExportSummaryPrint(int pFromExportID, int pExportID, AccountingSummaryExportPrintingData pGuestLedgerPrintingData)
        {
            try
            {
                // -1 means a single run, in the same way as ExportDetail. Here the range joiner is
                // a lower-case " to #".
                if (pFromExportID == -1)
                    pFromExportID = pExportID;
                // CloseDate, the end of the balance period, becomes the report's to-date, and
                // FromDate becomes its from-date.
                DateTime ToDate = pGuestLedgerPrintingData.itemData.ReportData.Balances.CloseDate;
                List<string> subHeaders = new List<string>();
                DateTime FromDate = pGuestLedgerPrintingData.itemData.ReportData.Balances.FromDate;
                string _venueOrCompanyName = "Sales - ";
                // Builds the title. For example, MonthEnd with exports 7 to 9 gives "Sales -
                // Month-end #7 to #9". A type not listed adds no label, giving "Sales -  #9" with
                // two spaces.
                switch (pGuestLedgerPrintingData.itemData.ReportData.Balances.ReportAccountingType)
                {
                    case (ReportAccountingType.MonthEnd):
                        _venueOrCompanyName += "Month-end";
                        break;
                    case (ReportAccountingType.DayEnd):
                        _venueOrCompanyName += "Day-end";
                        break;
                    case (ReportAccountingType.AccountingExport):
                        _venueOrCompanyName += "Close-and-post";
                        break;
                }              
                _venueOrCompanyName += " #" + pFromExportID.ToString();
                // Equal ids, including after the -1 case, leave a single "#n".
                if (pFromExportID != pExportID)
                    _venueOrCompanyName += " to #" + pExportID.ToString();
                
                // subHeaders stays empty, so the heading block shows only the title and the
                // from/to dates.
                ReportModel _reportModel = new ReportModel(_venueOrCompanyName, subHeaders, new List<string>(), FromDate,
                    ToDate, false);
                // Day first, on a 24-hour clock, with seconds.
                _reportModel.DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");

                Section _mainReportSection = mBuilder.NewSection();
                // Columns are positional: this order must match the order of cells LoadData adds,
                // twelve each, or values print under the wrong header. Debtor is the only column
                // given 150 where the others have 90.
                _mainReportSection.Columns.Add(mBuilder.NewColumn("Debtor", true, false, "", "", 0, 0, 150, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                _mainReportSection.Columns.Add(mBuilder.NewColumn("GL Code", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                _mainReportSection.Columns.Add(mBuilder.NewColumn("GL Description", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                _mainReportSection.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                // Date columns are right aligned in the header, but LoadData left aligns their
                // cells.
                _mainReportSection.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                _mainReportSection.Columns.Add(mBuilder.NewColumn("Bank Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                _mainReportSection.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                _mainReportSection.Columns.Add(mBuilder.NewColumn("Excl. Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                _mainReportSection.Columns.Add(mBuilder.NewColumn("Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                _mainReportSection.Columns.Add(mBuilder.NewColumn("Incl. Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                _mainReportSection.Columns.Add(mBuilder.NewColumn("Tax %", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                _mainReportSection.Columns.Add(mBuilder.NewColumn("Total Credit", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                _mainReportSection.Rows.AddRange(LoadData(pGuestLedgerPrintingData));
                // This is the model's only section, so the report prints as one table.
                _reportModel.AddSection(_mainReportSection);
                return _reportModel;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only the top-level rows are emitted. The subrow flag is never read and SubRows are never
        /// visited, so this report has no sub-row lines. Boldness comes from each row's FontBold.
        /// Debtor sign markers are printed as they are, unlike ExportDetail.
        /// </summary>
        private List<Row> LoadData(AccountingSummaryExportPrintingData pGuestLedgerPrintingData, bool subrow=false)
        {
            List<Row> data = new List<Row>();

           
            // An empty Rows list gives a section with headers only. A null one throws on the
            // foreach before any row is built.
            foreach (AccountingSummaryExportRow dr in pGuestLedgerPrintingData.itemData.Rows)
            {
                // Each source line becomes one GroupingTotal row, and every cell in it is typed
                // GroupingTotal too.
                Row _row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.GroupingTotal, dr.FontBold, false, "", "", 0, 30);
                    // The four text fields and three date fields are left aligned with the
                    // "General" format, in the same order as the columns.
                    _row.Cells.Add(mBuilder.NewCell(dr.Debtor, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    _row.Cells.Add(mBuilder.NewCell(dr.GLCode, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    _row.Cells.Add(mBuilder.NewCell(dr.GLDescription, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    _row.Cells.Add(mBuilder.NewCell(dr.Folio, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    _row.Cells.Add(mBuilder.NewCell(dr.EffectiveDate, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    _row.Cells.Add(mBuilder.NewCell(dr.BankDate, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    _row.Cells.Add(mBuilder.NewCell(dr.CaptureDate, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    // The money cells use a "0.00" format. Tax % keeps "General", matching the
                    // spreadsheet, which gives that column no number format.
                    _row.Cells.Add(mBuilder.NewCell(dr.ExclTax, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "0.00"));
                    _row.Cells.Add(mBuilder.NewCell(dr.Tax, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "0.00"));
                    _row.Cells.Add(mBuilder.NewCell(dr.InclTax, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "0.00"));
                    _row.Cells.Add(mBuilder.NewCell(dr.TaxPercentage, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General"));
                    _row.Cells.Add(mBuilder.NewCell(dr.TotalCredit, -1, ReportModel.EntityTypeEnum.GroupingTotal, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "0.00"));
                    // One printed row per source line, kept in the source order.
                    data.Add(_row);
                
            }
            return data;
        }
    }
}
