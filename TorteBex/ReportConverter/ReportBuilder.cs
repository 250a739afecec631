/*
 * Converts between a ClosedXML-backed workbook wrapper and the shared ReportModel, in both
 * directions. FromExcelReport reads every used worksheet in its constructor: the first used row
 * becomes the section's columns and each later row becomes a row of cells, keeping text, bold,
 * underline, colours, alignment and horizontal merges. ToExcelReport does the reverse, also in its
 * constructor: it writes a header block, then each section's columns and rows, advancing a shared
 * row and column cursor that every print method reads and moves. PdfReport only holds the report
 * it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Enums;
using BelraBex;
using static Infrastructure.Common.Models.ReportModel;

namespace TorteBex.ReportConverter
{
    #region FromExcel

    /// <summary>
    /// Does all its parsing in the constructor, so the model returned by GetReportViewer is already
    /// complete once construction returns.
    /// </summary>
    internal class FromExcelReport
    {
        /// <summary>
        /// Workbook wrapper being read; its theme also resolves theme colours.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Model being filled; returned as is by GetReportViewer.
        /// </summary>
        private Infrastructure.Common.Models.ReportModel mReportViewer;
        /// <summary>
        /// Creates the Section, Column, Row and Cell objects for the model.
        /// </summary>
        private ReportBuilder mBuilder;

/// <summary>
///  Convert the Excel ClosedXML spreadsheet into an Report Model so
///  it can be passed back to the client for viewing
/// </summary>
/// <param name="pExcelView">Excel spreadsheet</param>
/// <param name="pHeader">The header for this report</param>
/// <param name="pSubHeaders">Sub Headers for the report (eg Venue and date range)</param>
/// <param name="pDescriptions">Descriptions of option headers for the report</param>
/// <param name="pStartDate">Detail date from</param>
/// <param name="pEndDate">Date date to</param>
/// <param name="pExcludeGeneratedForText">Choice to include or not the header auto generated on viewer model</param>
        public FromExcelReport(ClosedXML pExcelView, string pHeader, List<string> pSubHeaders, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate, bool pExcludeGeneratedForText = false)
        {
            // A null or empty header falls back to the active sheet's name, read before the active
            // sheet is reset to 1 below.
            if (string.IsNullOrEmpty(pHeader))
            {
                pHeader = pExcelView.getActiveSheetName();
            }
            mExcelView = pExcelView;
            mReportViewer = new Infrastructure.Common.Models.ReportModel(pHeader, pSubHeaders, pDescriptions, pStartDate, pEndDate, pExcludeGeneratedForText);
            // Stamps the build time as day/month/year and 24-hour time, overwriting whatever the
            // model set.
            mReportViewer.DateGenerated = Infrastructure.Common.Utilities.Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");
            mBuilder = new ReportBuilder();
            // Makes sheet 1 active before parsing; sheets themselves are fetched by 1-based index.
            mExcelView.setActiveSheet(1);
            parseExcelToViewer();
        }

        /// <summary>
        /// Chooses between a single default page and named pages based on the sheet count.
        /// </summary>
        private void parseExcelToViewer()
        {
            var worksheets = mExcelView.WorkBook.Worksheets;
            // One sheet goes to the default page and keeps it visible. Two or more sheets each
            // become a page named after its sheet, and the default page is hidden. With zero
            // sheets the else branch runs an empty loop, so the default page is hidden and nothing
            // is added.
            if (worksheets.Count == 1)
            {
                mReportViewer.HideDefaultPage = false;
                Section section;
                global::ClosedXML.Excel.IXLWorksheet unused_worksheet;
                section = getWorksheetAsSection(1, out unused_worksheet);
                // Only sections whose Rows and Columns lists are both set are added; an unreadable
                // sheet yields a bare Section.
                if (section.Rows != null && section.Columns != null)
                {
                    mReportViewer.AddSection(section);
                }
            }
            else
            {
                mReportViewer.HideDefaultPage = true;
                // Worksheet indexes are 1-based, so the loop runs from 1 to Count inclusive.
                for (var i = 1; i <= worksheets.Count; i++)
                {
                    Section section;
                    section = getWorksheetAsSection(i, out var t_WorkSheet);
                    if (section.Rows != null && section.Columns != null)
                    {
                        mReportViewer.AddPage(t_WorkSheet.Name, section);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a plain new Section unless the sheet at the index exists and has a non-empty
        /// name. The sheet found is always passed out so the caller can read its name.
        /// </summary>
        private Section getWorksheetAsSection(int pWorksheetIndex, out global::ClosedXML.Excel.IXLWorksheet worksheet)
        {
            var section = new Section();
            var worksheets = mExcelView.WorkBook.Worksheets;
            worksheet = worksheets.Worksheet(pWorksheetIndex);
            if (worksheet != null && string.IsNullOrEmpty(worksheet.Name) == false)
            {
                section = convertSheetToSection(worksheet);
            }
            return section;
        }

        /// <summary>
        /// Reads the sheet's used range. Row one of that range fills section.Columns, honouring
        /// horizontal merges and header stickiness, and every later row fills section.Rows.
        /// </summary>
        private Section convertSheetToSection(global::ClosedXML.Excel.IXLWorksheet pWorksheet)
        {
            var section = mBuilder.NewSection();
            // Per row, 1 means "not inside a merge". A larger value counts the merged cells still
            // to pass in the current merge, and is reset to 1 at the start of every row.
            int mergedCellsToSkip = 0;
            var isFirstRowOfSheet = true;
            global::ClosedXML.Excel.IXLRange workingRange;
            global::ClosedXML.Excel.IXLRanges headerRanges;

            // Any exception while locating the used range or the header ranges returns the section
            // as built so far, so nothing from this sheet is added.
            try
            {
                var firstRowNumber = 0;
                var lastRowNumber = 0;
                var firstColNumber = 0;
                var lastColNumber = 0;
                var firstRowUsed = pWorksheet.FirstRowUsed();
                var firstColUsed = pWorksheet.FirstColumnUsed();

                // The four bounds stay 0 unless the sheet has a used first row and first column.
                if (pWorksheet != null &&
                    firstRowUsed != null &&
                    firstColUsed != null)
                {
                    firstRowNumber = pWorksheet.FirstRowUsed().RowNumber();
                    lastRowNumber = pWorksheet.LastRowUsed().RowNumber();
                    firstColNumber = pWorksheet.FirstColumnUsed().ColumnNumber();
                    lastColNumber = pWorksheet.LastColumnUsed().ColumnNumber();
                }

                workingRange = pWorksheet.Range(
                        firstRowNumber, firstColNumber,
                        lastRowNumber, lastColNumber);
                // Ranges the wrapper treats as column headers; a row matching one of them is
                // marked sticky.
                headerRanges = mExcelView.getColumnHeadersRanges(pWorksheet);
            }
            catch (Exception)
            {
                return section;
            }

            // Only the first row of the used range is read as column titles, even if the sheet's
            // header ranges cover more rows.
            foreach (var row in workingRange.Rows().ToList())
            {
                mergedCellsToSkip = 1;
                if (isFirstRowOfSheet == true)
                {
                    isFirstRowOfSheet = false;
                    var columnCells = row.Cells().ToList();
                    global::ClosedXML.Excel.IXLCell mergedColumnCell = null;
                    var columnsToSpan = 0;
                    var columnWidths = new List<int>();
                    foreach (var cell in columnCells)
                    {
                        // Width of this cell's own sheet column, which is passed to NewColumn even
                        // for the last cell of a merge.
                        var cellWidth = getCellWidthAsPixels(cell);
                        try
                        {
                            var isCellMerged = cell.IsMerged();
                            // Header merge trace for a span of 3 over cells A, B and C. A sets the
                            // counter to 3, remembers A as the source cell and starts widths [wA],
                            // then skips. B hits the ">2" branch, counter 2, widths [wA,wB], then
                            // skips. C hits "==2", widths [wA,wB,wC], counter 1, and falls through
                            // to emit a single column. That column has colSpan 3 and A's text and
                            // style.
                            if (mergedCellsToSkip == 1 && isCellMerged)
                            {
                                mergedCellsToSkip = cell.MergedRange().RangeAddress.ColumnSpan;
                                columnsToSpan = mergedCellsToSkip;
                                mergedColumnCell = cell;
                                columnWidths = new List<int>();
                                columnWidths.Add(cellWidth);
                                continue;
                            }
                            else if (mergedCellsToSkip == 2 && isCellMerged)
                            {
                                // Last cell of the merge: record its width and fall through so the
                                // merged column is emitted here.
                                columnWidths.Add(cellWidth);
                                mergedCellsToSkip -= 1;
                            }
                            else if (isCellMerged && mergedCellsToSkip > 2)
                            {
                                // Middle cell of a merge wider than two: collect its width and
                                // emit nothing.
                                mergedCellsToSkip -= 1;
                                columnWidths.Add(cellWidth);
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs against the active venue and rethrows, so a failure here aborts
                            // the whole workbook parse.
                            Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Buisness, "Error in converting sheet to section:" + ex, ex, false);
                            throw;
                        }

                        // For an unmerged cell this is 1, since the counter was reset at the row
                        // start.
                        var colSpan = mergedCellsToSkip;
                        var widthsNew = new List<int>();
                        var text = string.Empty;
                        var bold = false;
                        var isUnderline = false;
                        var colorFore = string.Empty;
                        var colorBack = string.Empty;
                        var angle = 0;
                        var align = ReportBuilder.XLDrawingHorizontalAlignment.left;

                        // No pending merge: the column takes this cell's own text, style and
                        // colours.
                        if (mergedColumnCell == null)
                        {
                            text = cell.GetFormattedString();
                            bold = cell.Style.Font.Bold;
                            isUnderline = cell.Style.Font.Underline == global::ClosedXML.Excel.XLFontUnderlineValues.None ? false : true;
                            angle = 0;
                            align = getCellAlignment(cell);
                            getCellColor(cell.Style.Font, cell.Style.Fill, out colorBack, out colorFore);
                        }
                        else
                        {
                            // Closing a merge: span, collected widths, text and style all come
                            // from the merge's first cell.
                            colSpan = columnsToSpan;
                            widthsNew = columnWidths;
                            text = mergedColumnCell.GetFormattedString();
                            bold = mergedColumnCell.Style.Font.Bold;
                            isUnderline = mergedColumnCell.Style.Font.Underline == global::ClosedXML.Excel.XLFontUnderlineValues.None ? false : true;
                            angle = 0;
                            align = getCellAlignment(mergedColumnCell);
                            getCellColor(mergedColumnCell.Style.Font, mergedColumnCell.Style.Fill, out colorBack, out colorFore);
                        }
                        var columnToAdd = mBuilder.NewColumn(text, bold, isUnderline, colorBack, colorFore, angle, 0, cellWidth, colSpan > 0 ? colSpan : 0, align, widthsNew);
                        // Cleared so the next unmerged cell is not treated as closing a merge.
                        mergedColumnCell = null;
                        columnToAdd.Style.Sticky = checkIfRangeIsHeader(headerRanges, row.AsRange());
                        section.Columns.Add(columnToAdd);
                    }
                }
                else
                {
                    const int defaultRowHeight = 30;
                    // Rows built from a sheet carry -1 as id and entity type and a fixed height of
                    // 30.
                    var rowToAdd = mBuilder.NewRow(-1, unchecked((EntityTypeEnum)(-1)), false, false, string.Empty, string.Empty, 0, defaultRowHeight);
                    {
                        var rowCells = row.Cells().ToList();
                        for (var i = 0; i < rowCells.Count; i++)
                        {
                            var cell = rowCells[i];
                            var value = cell.GetFormattedString();
                            var bold = cell.Style.Font.Bold;
                            var underline = cell.Style.Font.Underline == global::ClosedXML.Excel.XLFontUnderlineValues.None ? false : true;
                            var fontSize = 0;
                            var align = getCellAlignment(cell);
                            var cellNumberFormat = cell.Style.NumberFormat;
                            getCellColor(cell.Style.Font, cell.Style.Fill, out var backColor, out var foreColor);
                            try
                            {
                                // Body-row merges work differently from the header. The first
                                // merged cell is emitted at once with the full span as its
                                // colspan, and the following cells of that merge are skipped. For
                                // a span of 3, A sets the counter to 3 and is emitted with span 3;
                                // B drops it to 2 and C to 1, and both are skipped.
                                var merged = cell.IsMerged();
                                if (mergedCellsToSkip == 1 && merged)
                                {
                                    mergedCellsToSkip = cell.MergedRange().RangeAddress.ColumnSpan;
                                }
                                else if (mergedCellsToSkip != 1 && merged)
                                {
                                    // Covered by the preceding merged cell, so no cell is added
                                    // for it.
                                    mergedCellsToSkip -= 1;
                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Buisness, "Error in converting sheet to section:" + ex, ex, false);
                                throw;
                            }

                            // Keeps the cell's Excel number format string so the export can
                            // reapply it.
                            var cellToAdd = mBuilder.NewCell(value, -1, unchecked((EntityTypeEnum)(-1)), bold, underline, backColor, foreColor, fontSize, mergedCellsToSkip > 0 ? mergedCellsToSkip : 0, align,
                                cellNumberFormat.Format);
                            rowToAdd.Cells.Add(cellToAdd);
                        }
                        // Stickiness is decided per whole row, by comparing the row's range with
                        // the header ranges.
                        rowToAdd.Style.Sticky = checkIfRangeIsHeader(headerRanges, row.AsRange());
                        section.Rows.Add(rowToAdd);
                    }
                }
            }
            return section;
        }

        /// <summary>
        /// True only when the header range collection is non-null, non-empty and contains the given
        /// range.
        /// </summary>
        private bool checkIfRangeIsHeader(global::ClosedXML.Excel.IXLRanges pHeaderRanges, global::ClosedXML.Excel.IXLRange pRange)
        {
            if (pHeaderRanges != null
                && pHeaderRanges.Count > 0
                && pHeaderRanges.Contains(pRange))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// When the first used row is not row 1, repeatedly deletes row 1 while it is empty,
        /// shifting the data up. It returns the first used row number found afterwards.
        /// </summary>
        private int startOnFirstDataRow(global::ClosedXML.Excel.IXLWorksheet pWorksheet)
        {
            var firstRow = pWorksheet.FirstRowUsed().RowNumber();
            if (firstRow != 1) { while (pWorksheet.Row(1).IsEmpty()) { pWorksheet.Row(1).Delete(); } }
            firstRow = pWorksheet.FirstRowUsed().RowNumber();
            return firstRow;
        }

        /// <summary>
        /// Converts the column width to pixels at 9 per unit: a width of 10 becomes 90.
        /// GetColWidthAsExcelUnits divides by the same factor.
        /// </summary>
        private int getCellWidthAsPixels(global::ClosedXML.Excel.IXLCell cell)
        {
            var pixeledWidth = 9D;
            return Convert.ToInt32(cell.WorksheetColumn().Width * pixeledWidth);
        }

        /// <summary>
        /// Only Center and Right are mapped; every other horizontal alignment, General included,
        /// becomes left.
        /// </summary>
        private ReportBuilder.XLDrawingHorizontalAlignment getCellAlignment(global::ClosedXML.Excel.IXLCell cell)
        {
            switch (cell.Style.Alignment.Horizontal)
            {
                case global::ClosedXML.Excel.XLAlignmentHorizontalValues.Center: return ReportBuilder.XLDrawingHorizontalAlignment.center;
                case global::ClosedXML.Excel.XLAlignmentHorizontalValues.Right: return ReportBuilder.XLDrawingHorizontalAlignment.right;
                default: return ReportBuilder.XLDrawingHorizontalAlignment.left;
            }
        }

        /// <summary>
        /// The first out value comes from the font colour, with black as default; the second comes
        /// from the fill background, with transparent as default.
        /// </summary>
        private void getCellColor(global::ClosedXML.Excel.IXLFont pFont, global::ClosedXML.Excel.IXLFill pFill, out string outFontColor, out string outBackColor)
        {
            outFontColor = getColorFromExcel(pFont.FontColor, true);
            outBackColor = getColorFromExcel(pFill.BackgroundColor, false);
        }

        /// <summary>
        /// Starts from a default (black for text, transparent for background) that is kept for any
        /// colour type or theme colour not matched below.
        /// </summary>
        private string getColorFromExcel(global::ClosedXML.Excel.XLColor pExcelColor, bool pIsForeColor)
        {
            var color = "";
            if (pIsForeColor)
            {
                color = System.Drawing.Color.Black.ToHtmlColor();
            }
            else
            {
                color = System.Drawing.Color.Transparent.ToHtmlColor();
            }

            // Direct and indexed colours use their resolved Color. Theme colours are looked up in
            // the workbook's own theme.
            switch (pExcelColor.ColorType)
            {
                case global::ClosedXML.Excel.XLColorType.Color: color = pExcelColor.Color.ToHtmlColor(); break;
                case global::ClosedXML.Excel.XLColorType.Indexed: color = pExcelColor.Color.ToHtmlColor(); break;
                case global::ClosedXML.Excel.XLColorType.Theme:
                    switch (pExcelColor.ThemeColor)
                    {
                        case global::ClosedXML.Excel.XLThemeColor.Background1: color = mExcelView.WorkBook.Theme.Background1.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.Text1: color = mExcelView.WorkBook.Theme.Text1.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.Background2: color = mExcelView.WorkBook.Theme.Background2.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.Text2: color = mExcelView.WorkBook.Theme.Text2.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.Accent1: color = mExcelView.WorkBook.Theme.Accent1.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.Accent2: color = mExcelView.WorkBook.Theme.Accent2.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.Accent3: color = mExcelView.WorkBook.Theme.Accent3.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.Accent4: color = mExcelView.WorkBook.Theme.Accent4.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.Accent5: color = mExcelView.WorkBook.Theme.Accent5.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.Accent6: color = mExcelView.WorkBook.Theme.Accent6.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.Hyperlink: color = mExcelView.WorkBook.Theme.Hyperlink.Color.ToHtmlColor(); break;
                        case global::ClosedXML.Excel.XLThemeColor.FollowedHyperlink: color = mExcelView.WorkBook.Theme.FollowedHyperlink.Color.ToHtmlColor(); break;
                    }
                    break;
            }
            return color;
        }

        /// <summary>
        /// Gives back the model filled during construction.
        /// </summary>
        internal Infrastructure.Common.Models.ReportModel GetReportViewer()
        {
            return mReportViewer;
        }
    }
    #endregion FromExcel


    #region ToExcel

    /// <summary>
    /// Convert the Report Model to an Excel ClosedXML spreadsheet so it can
    /// be passed back to CLOUD for downloading.
    /// </summary>
    public class ToExcelReport
    {
        /// <summary>
        /// Public so callers can reach the workbook built in the constructor.
        /// </summary>
        public ClosedXML mExcelView;

        private Infrastructure.Common.Models.ReportModel mReport;

        /// <summary>
        /// The slashes and colons are quoted so they stay literal rather than becoming the
        /// culture's separators. The same string serves as the .NET parse pattern and as the Excel
        /// number format.
        /// </summary>
        public const string ExcelDateFormat = @"dd""/""MM""/""yyyy";
        public const string ExcelDateTimeFormat = @"dd""/""MM""/""yyyy HH"":""mm"":""ss";

        /// <summary>
        /// Write cursor, 1-based, shared by every print and style method. Each method relies on the
        /// position left by the one before.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        /// <summary>
        /// Builds the whole workbook at once; GetBytes can be called right after construction.
        /// </summary>
        public ToExcelReport(Infrastructure.Common.Models.ReportModel pReport)
        {
            mReport = pReport;
            mExcelView = new ClosedXML(mReport.Header);
            mCol = 1;
            mRow = 1;
            mExcelView.setAllContentAlignment(System.Drawing.ContentAlignment.MiddleLeft);
            convertToExcel();
        }

        /// <summary>
        /// Header first on sheet 1. If the report has pages, the default sections are written to
        /// sheet 1 unless HideDefaultPage is set, and each page gets its own sheet. Without pages,
        /// only the default sections are written.
        /// </summary>
        private void convertToExcel()
        {
            printHeader();
            if (mReport.Pages != null && mReport.Pages.Count > 0)
            {
                var page = 1;
                var defaultSheetIsOnUse = false;
                // When the default page is shown, its sections share sheet 1 with the header, so
                // every page then needs a new sheet.
                if (mReport.HideDefaultPage == false)
                {
                    printSections(mReport.Sections);
                    defaultSheetIsOnUse = true;
                }
                foreach (var p in mReport.Pages)
                {
                    mCol = 1;
                    // Each later page gets a new sheet with the row cursor reset and its own
                    // header block. The page counter tracks which sheet was just written.
                    if (defaultSheetIsOnUse == true)
                    {
                        mExcelView.addSheet(p.Name);
                        mRow = 1;
                        page += 1;
                        mExcelView.setAllContentAlignment(System.Drawing.ContentAlignment.MiddleLeft);
                        printHeader();
                    }
                    else
                    {
                        // With the default page hidden, the first page reuses sheet 1 by renaming
                        // it. The header is not reprinted, and its sections continue below the
                        // header already printed there.
                        mExcelView.setActiveSheetName(p.Name);
                        defaultSheetIsOnUse = true;
                        mExcelView.setAllContentAlignment(System.Drawing.ContentAlignment.MiddleLeft);
                    }
                    printSections(p.Sections);
                    // Row heights are fitted on the sheet just written, then sheet 1 is made
                    // active again once all pages are done.
                    mExcelView.setActiveSheet(page);
                    adjustToContents();
                }
                mExcelView.setActiveSheet(1);
                return;
            }
            // No pages: only the default sections are printed, on sheet 1.
            printSections(mReport.Sections);
            adjustToContents();
        }

        private void adjustToContents()
        {
            mExcelView.adjustRowsToContents();
        }

        /// <summary>
        /// Reverse of the 9-pixels-per-unit width conversion, rounded to the nearest whole unit.
        /// For example, 90 gives 10 and 95 gives 11.
        /// </summary>
        public double GetColWidthAsExcelUnits(double pWidth)
        {
            var pixeledWidth = 9D;
            return Convert.ToInt32(pWidth / pixeledWidth);
        }

        /// <summary>
        /// Writes the header block from the current row in column 1 and leaves one blank row after
        /// it.
        /// </summary>
        private void printHeader()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            // The first line is the active venue's name in bold 10-point, followed by a blank row.
            mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Name);
            mRow++;
            mRow++;
            mCol = 1;
            // Trial balance reports, matched case-insensitively in the header text, show their
            // descriptions in bold instead of the header. They fall back to the header when there
            // are no descriptions, and skip sub-headers and the generated date.
            if (mReport.Header.ToLower().Contains("trial balance"))
            {
                if (mReport.Description != null && mReport.Description.Count > 0)
                {
                    foreach (string d in mReport.Description)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mCol, d);
                        mRow++;
                    }
                }
                else
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, mReport.Header);
                    mRow++;
                }
            }
            else
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, mReport.Header);
                mRow++;

                // Each sub-header takes one bold row under the header.
                foreach (string s in mReport.SubHeaders)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, s);
                    mRow++;
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Generated on " + mReport.DateGenerated);
                mRow++;

                // Descriptions, when present, come after one empty row and are not bold.
                if (mReport.Description != null && mReport.Description.Count > 0)
                {
                    mExcelView.setCellValue(mRow, mCol, "");
                    mRow++;
                    foreach (string d in mReport.Description)
                    {
                        mExcelView.setCellValue(mRow, mCol, d);
                        mRow++;
                    }
                }
            }
            mRow++;
        }

        /// <summary>
        /// Each section is its column row followed by its data rows, with two blank rows after it.
        /// </summary>
        private void printSections(List<Section> pSections)
        {
            foreach (var s in pSections)
            {
                printColumns(s);
                printRows(s.Rows);
                mRow++;
                mRow++;
            }
        }

        /// <summary>
        /// Writes the section's titles in one row starting at column 1. Each column's style is
        /// applied at the cursor before moving on.
        /// </summary>
        private void printColumns(Section pSection)
        {
            mCol = 1;
            foreach (var c in pSection.Columns)
            {
                // Each title is written with a leading apostrophe.
                mExcelView.setCellValue(mRow, mCol, "'" + c.Text);
                setColumnStyles(c.Style);
                mCol++;
            }
            mRow++;
        }

        /// <summary>
        /// Writes each row, then its sub-rows straight below it recursively, and groups and
        /// collapses those sub-rows.
        /// </summary>
        private void printRows(List<Row> pRows)
        {
            foreach (var r in pRows)
            {
                setRowStyles(r.Style);
                printRowCells(r.Cells);
                // Row number of the first sub-row, taken before the cursor moves past the parent.
                var mRowSubs = mRow + 1;
                if (r.SubRows != null && r.SubRows.Count > 0)
                {
                    mRow++;
                    printRows(r.SubRows);
                    // Groups from the first sub-row to that row plus the sub-row count, then
                    // collapses the grouped rows.
                    mExcelView.group(mRowSubs, mRowSubs + r.SubRows.Count);
                    mExcelView.collapseRows();
                }
                mRow++;
            }
        }

        /// <summary>
        /// Writes one row's cells from column 1. Empty cells are skipped but still use up a column,
        /// and a merged cell's style moves the cursor past its span.
        /// </summary>
        private void printRowCells(List<Cell> pRowCells)
        {
            mCol = 1;
            var cell = string.Empty;
            foreach (var rc in pRowCells)
            {
                cell = rc.Text;
                if (string.IsNullOrEmpty(cell) == false)
                {
                    // A leading "+" forces text format for the cell.
                    if (cell.StartsWith("+"))
                    {
                        mExcelView.setCellFormatText(mRow, mCol);
                    }
                    else if (cell.StartsWith(GarletorCache.ActiveVenue.CurrencySymbol + " "))
                    {
                        // Currency amounts such as "$ 1,234.50" lose the symbol, spaces and commas
                        // and are written as "1234.50". With an empty symbol, the prefix test
                        // above reduces to a leading space.
                        if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.CurrencySymbol))
                        {
                            cell = cell.Replace(GarletorCache.ActiveVenue.CurrencySymbol, "").Replace(" ", string.Empty).Replace(",", string.Empty).Trim();
                        }
                        else
                        {
                            cell = cell.Replace(" ", string.Empty).Replace(",", string.Empty).Trim();
                        }
                    }
                    else
                    {
                        // Text containing ":" or "-" but no "/", for example "12:30", is kept as
                        // text.
                        if ((cell.Contains(":") || cell.Contains("-")) && cell.Contains("/") == false)
                        {
                            mExcelView.setCellFormatText(mRow, mCol);
                        }
                        else if (cell.Contains("/") == false && cell.Contains(",") == false && cell.Contains(".") == false &&
                            cell.Length >= 7 && cell.Length <= 15)
                        {
                            // No "/", "," or "." and a length of 7 to 15 characters, such as a
                            // ten-digit number: kept as text.
                            mExcelView.setCellFormatText(mRow, mCol);
                        }
                        else if (cell.Contains(","))////is a combination of decimal number and a thousands placeholder
                        {
                            if (double.TryParse(cell.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var x))
                            {
                                // Forced to text only when replacing commas with dots gives a
                                // parseable number. "12,5" becomes "12.5" and qualifies, while
                                // "1,234.56" becomes "1.234.56", fails to parse and is left alone.
                                mExcelView.setCellFormatText(mRow, mCol);
                            }
                        }////else all we do is upload data entered anyway.
                    }

                    // Date handling depends on the cell's own number format, matched
                    // case-insensitively. It parses the original text, not the cleaned value.
                    var numFormat = rc.Style.NumberFormat?.ToLower() ?? "";
                    if (numFormat.Contains("hh:mm:ss") && DateTime.TryParseExact(rc.Text.Trim(), ExcelDateTimeFormat,
                        System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None,
                        out var dt))
                    {
                        // A date-time with a parseable value is written as a real DateTime, and
                        // its format is set on both the cell and the whole column.
                        mExcelView.setCellValue(mRow, mCol, dt);
                        mExcelView.setCellFormat(mRow, mCol, ToExcelReport.ExcelDateTimeFormat);
                        mExcelView.setColFormat(mCol, ToExcelReport.ExcelDateTimeFormat);
                    }
                    else if (numFormat.Contains("dd/mm/yyyy") && DateTime.TryParseExact(rc.Text.Trim(), ExcelDateFormat,
                        System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d))
                    {
                        // Same for a date without a time, using the date-only format.
                        mExcelView.setCellValue(mRow, mCol, d);
                        mExcelView.setCellFormat(mRow, mCol, ToExcelReport.ExcelDateFormat);
                        mExcelView.setColFormat(mCol, ToExcelReport.ExcelDateFormat);
                    }
                    else
                    {
                        // Everything else is written as the possibly cleaned text.
                        mExcelView.setCellValue(mRow, mCol, cell);
                    }
                    mExcelView.setCellWrapText(mRow, mCol);
                    setCellStyles(rc.Style);
                }
                // Advances even for empty cells so later cells keep their column positions.
                mCol++;
            }
        }

        /// <summary>
        /// Applies row-wide font, colour and height. A colour string that cannot be parsed is
        /// swallowed, and a transparent background is not applied.
        /// </summary>
        private void setRowStyles(RowStyle pRowStyle)
        {
            if (pRowStyle.Bold)
            {
                mExcelView.setRowFontBold(mRow);
            }
            if (pRowStyle.FontSize > 0)
            {
                mExcelView.setRowFontSize(mRow, pRowStyle.FontSize);
            }
            if (pRowStyle.Underline)
            {
                mExcelView.setRowFontUnderline(mRow);
            }

            if (false == string.IsNullOrEmpty(pRowStyle.FontColor))
            {
                try
                {
                    var color = getColorFromViewer(pRowStyle.FontColor);
                    mExcelView.setRowFontColor(mRow, color);
                }
                catch
                {
                    //sorry about the fail :(  but don't kill the show
                }
            }
            if (false == string.IsNullOrEmpty(pRowStyle.BackColor))
            {
                try
                {
                    var color = getColorFromViewer(pRowStyle.BackColor);
                    if (color.Name != "Transparent")
                    {
                        mExcelView.setRowColor(mRow, color);
                    }
                }
                catch
                {
                    //sorry about the fail :(  but don't kill the show
                }
            }
            if (pRowStyle.Height > 0)
            {
                mExcelView.setRowHeight(mRow, pRowStyle.Height);
            }
        }

        /// <summary>
        /// Styles the cell at the cursor; a null style does nothing.
        /// </summary>
        private void setCellStyles(CellStyle pCellStyle)
        {
            if (pCellStyle == null)
            {
                return;
            }

            if (pCellStyle.Bold)
            {
                mExcelView.setCellFontBold(mRow, mCol);
            }

            // Left is the default, and an unrecognised alignment string also leaves it left. The
            // same value is reused for the merge below.
            var horizontalAlign = global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left;
            if (false == string.IsNullOrEmpty(pCellStyle.Alignment))
            {
                switch (pCellStyle.Alignment)
                {
                    case "left": horizontalAlign = global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left; break;
                    case "center": horizontalAlign = global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center; break;
                    case "right": horizontalAlign = global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right; break;
                    default: break;
                }
                mExcelView.setCellAlignment(mRow, mCol, horizontalAlign);
            }
            if (pCellStyle.FontSize > 0)
            {
                mExcelView.setCellFontSize(mRow, mCol, pCellStyle.FontSize);
            }
            if (pCellStyle.Underline)
            {
                mExcelView.setCellFontUnderline(mRow, mCol);
            }
            if (false == string.IsNullOrEmpty(pCellStyle.FontColor))
            {
                try
                {
                    var color = getColorFromViewer(pCellStyle.FontColor);
                    mExcelView.setCellFontColor(mRow, mCol, color);
                }
                catch
                {
                    //sorry about the fail :(  but don't kill the show
                }
            }
            if (false == string.IsNullOrEmpty(pCellStyle.BackColor))
            {
                try
                {
                    var color = getColorFromViewer(pCellStyle.BackColor);
                    if (color.Name != "Transparent")
                    {
                        mExcelView.setCellColor(mRow, mCol, color);
                    }
                }
                catch
                {
                    //sorry about the fail :(  but don't kill the show
                }
            }
            if (false == string.IsNullOrEmpty(pCellStyle.NumberFormat))
            {
                mExcelView.setCellFormat(mRow, mCol, pCellStyle.NumberFormat);
            }
            // A MergeCols of 3 merges the current cell with the next two, bottom-aligned. The
            // cursor then moves 2 columns so the caller's increment lands just after the merge.
            if (pCellStyle.MergeCols > 1)
            {
                int skip = pCellStyle.MergeCols - 1;
                mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + skip, horizontalAlign, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Bottom);
                mCol += skip;
            }
        }

        /// <summary>
        /// Styles the title cell at the cursor and the whole sheet column under it.
        /// </summary>
        private void setColumnStyles(ColStyle pColStyle)
        {
            // Makes the entire title row bold, once per column.
            mExcelView.setRowFontBold(mRow);
            if (false == string.IsNullOrEmpty(pColStyle.Alignment))
            {
                switch (pColStyle.Alignment)
                {
                    case "left": mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left); break;
                    case "center": mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center); break;
                    case "right": mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right); break;
                    default: break;
                }
            }
            if (pColStyle.FontSize > 0)
            {
                mExcelView.setColFontSize(mCol, pColStyle.FontSize);
            }

            if (false == string.IsNullOrEmpty(pColStyle.FontColor))
            {
                try
                {
                    var color = getColorFromViewer(pColStyle.FontColor);
                    mExcelView.setCellFontColor(mRow, mCol, color);
                }
                catch
                {
                    //sorry about the fail :(  but don't kill the show
                }
            }
            if (false == string.IsNullOrEmpty(pColStyle.BackColor))
            {
                try
                {
                    var color = getColorFromViewer(pColStyle.BackColor);
                    if (color.Name != "Transparent")
                    {
                        mExcelView.setCellColor(mRow, mCol, color);
                    }
                }
                catch
                {
                    //sorry about the fail :(  but don't kill the show
                }
            }
            // Width is stored in pixels and converted to Excel units before being set.
            if (pColStyle.Width > 0)
            {
                var width = GetColWidthAsExcelUnits(pColStyle.Width);
                mExcelView.setColWidth(mCol, width);
            }
            // A merged title spans MergeCols cells and passes the per-cell widths along. Left and
            // right alignment are kept, and anything else is centred.
            if (pColStyle.MergeCols > 1)
            {
                int skip = pColStyle.MergeCols - 1;
                if (pColStyle.Alignment == "left")
                {
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + skip, pColStyle.MergedWidths, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Bottom);
                }
                else if (pColStyle.Alignment == "right")
                {
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + skip, pColStyle.MergedWidths, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Bottom);
                }
                else
                {
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + skip, pColStyle.MergedWidths, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Bottom);
                }

                // Skips the cursor past the merged cells, as in setCellStyles.
                mCol += skip;
            }
        }

        /// <summary>
        /// Strings containing "#" are parsed by ColorConverter; any other string is looked up as a
        /// colour name.
        /// </summary>
        private System.Drawing.Color getColorFromViewer(string pStringColor)
        {
            System.Drawing.Color color;
            if (pStringColor.Contains("#"))
            {
                color = (System.Drawing.Color)new System.Drawing.ColorConverter().ConvertFromString(pStringColor);
            }
            else
            {
                color = System.Drawing.Color.FromName(pStringColor);
            }
            return color;
        }

        /// <summary>
        /// Serialises the built workbook into a byte array.
        /// </summary>
        internal byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
    #endregion ToExcel

    #region PDF

    /// <summary>
    /// Convert the Report Model so it can be passed back
    /// to CLOUD, either for viewing or downloading.
    /// </summary>
    public class PdfReport
    {
        private Infrastructure.Common.Models.ReportModel mReport;

        /// <summary>
        /// Stores the report.
        /// </summary>
        public PdfReport(Infrastructure.Common.Models.ReportModel pReport)
        {
            mReport = pReport;
        }

        public byte[] GetBytes()
        {
            byte[] bytes = new byte[0];
            return bytes;
        }
    }
    #endregion PDF

}
