/*
 * Wraps a ClosedXML workbook and one current sheet, mSheet, that every row, column, cell, range
 * and formula method writes to. The constructor, addSheet, setActiveSheet and activateSheet change
 * which sheet that is, so calls that follow them land on the new sheet. Values written through
 * setCellValue pass through setValue, which turns numeric text into numbers unless the target cell
 * is already formatted as text. Rows marked as column headers are kept per sheet as row numbers,
 * while named row groups are kept as row objects that shift when rows are inserted or deleted.
 * GetAsStreamBytes saves the whole workbook, every sheet, as bytes once the report is written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using BelraBex;
using ClosedXML.Excel;

namespace TorteBex
{
    /// <summary>
    /// The report sheet that every report writes into: a workbook of the ClosedXML package with
    /// an active sheet, addressed by 1-based row and column numbers.
    /// </summary>
    public class ClosedXML
    {
        #region Types

        /// <summary>
        /// The sides of a range that a thin border is drawn on.
        /// </summary>
        public enum BorderSide
        {
            /// <summary>
            /// Draws the thin outline and the inner grid lines of the range.
            /// </summary>
            All,
            /// <summary>
            /// Sets only the bottom border of the range's style; other sides keep their borders.
            /// </summary>
            Bottom,
            /// <summary>
            /// Sets only the right border of the range's style; other sides keep their borders.
            /// </summary>
            Right
        }

        #endregion

        #region Fields

        /// <summary>
        /// The number format that keeps a value as the text that was written.
        /// </summary>
        private const string TEXT_FORMAT = "@";

        private XLWorkbook mWorkBook;
        /// <summary>
        /// The sheet every writing method acts on; addSheet, setActiveSheet and activateSheet
        /// replace it.
        /// </summary>
        private IXLWorksheet mSheet;
        /// <summary>
        /// Column header rows per sheet, as plain row numbers that stay fixed when rows are
        /// inserted or deleted above them; duplicates are kept as added.
        /// </summary>
        private Dictionary<IXLWorksheet, List<int>> mColumnHeaderRows = new Dictionary<IXLWorksheet, List<int>>();
        // The sheet's own rows, so that they move with the rows inserted above them.
        private Dictionary<string, List<IXLRow>> mNamedRows = new Dictionary<string, List<IXLRow>>();

        #endregion

        #region Properties

        public XLWorkbook WorkBook
        {
            get { return mWorkBook; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the workbook with its first sheet, named through getSheetName, and makes that
        /// sheet current.
        /// </summary>
        public ClosedXML(string pSheetName)
        {
            mWorkBook = new XLWorkbook();
            mSheet = mWorkBook.AddWorksheet(getSheetName(pSheetName));
        }

        #endregion

        #region Sheets and workbook

        /// <summary>
        /// The new sheet becomes current, so later writes go to it. Two names alike in their first
        /// 31 characters become the same sheet name.
        /// </summary>
        public void addSheet(string pSheetName)
        {
            mSheet = mWorkBook.AddWorksheet(getSheetName(pSheetName));
        }

        /// <summary>
        /// pSheet is the 1-based sheet position. Only the target of later writes changes; the tab
        /// shown on opening stays as it was, unlike activateSheet.
        /// </summary>
        public void setActiveSheet(int pSheet)
        {
            mSheet = mWorkBook.Worksheet(pSheet);
        }

        public void activateSheet(int pSheet)
        {
            mSheet = mWorkBook.Worksheet(pSheet);
            mSheet.SetTabActive();
        }

        /// <summary>
        /// Sheet-scoped named rows are keyed by the current sheet name in getNamedRangeKey, so rows
        /// added before a rename are found only under the old name.
        /// </summary>
        public void setActiveSheetName(string pSheetName)
        {
            mSheet.Name = getSheetName(pSheetName);
        }

        public string getActiveSheetName()
        {
            return mSheet.Name;
        }

        /// <summary>
        /// Row 1 of the current sheet is overwritten, and its bold and size 12 apply to the whole
        /// row, not only column A.
        /// </summary>
        public int setHeader(string pHeader)
        {
            // The header takes the first row; the row after the blank one below it is the next free row.
            setRowFontBold(1);
            setRowFontSize(1, 12);
            setCellValue(1, 1, pHeader);
            return 3;
        }

        public void setPageOrientation(bool pLandscape)
        {
            mSheet.PageSetup.PageOrientation = pLandscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;
        }

        public void SetMargins(double pLeft, double pRight, double pTop, double pBottom)
        {
            mSheet.PageSetup.Margins.Left = pLeft;
            mSheet.PageSetup.Margins.Right = pRight;
            mSheet.PageSetup.Margins.Top = pTop;
            mSheet.PageSetup.Margins.Bottom = pBottom;
        }

        public void FitToPage()
        {
            // One page wide; the 0 for height lets the printout run over as many pages tall as it
            // needs.
            mSheet.PageSetup.FitToPages(1, 0);
        }

        public void adjustToContents()
        {
            // Widths follow the contents at the time of the call, so it is meant to run after the
            // values are written.
            mSheet.Columns().AdjustToContents();
        }

        public void adjustRowsToContents()
        {
            mSheet.Rows().AdjustToContents();
        }

        public void setAllContentAlignment(ContentAlignment pAlignment)
        {
            // Sets the sheet's default style, which cells take unless they have an alignment of
            // their own.
            setAlignment(mSheet.Style, pAlignment);
        }

        public byte[] GetAsStreamBytes()
        {
            using (var stream = new MemoryStream())
            {
                mWorkBook.SaveAs(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// pCurrencySymbol wins, then the active venue's symbol, then none. Only null falls
        /// through: an explicit empty string gives the plain format, not the venue's symbol.
        /// Example: "R" gives "\"R\" #,##0.00", showing 1234.5 as R 1,234.50.
        /// </summary>
        public string getCurrencyFormat(string pCurrencySymbol = null)
        {
            var symbol = pCurrencySymbol ?? GarletorCache.ActiveVenue?.CurrencySymbol ?? string.Empty;
            if (string.IsNullOrEmpty(symbol))
            {
                return "#,##0.00";
            }
            // The symbol is quoted so that Excel shows it as literal text in front of the number.
            return "\"" + symbol + "\" #,##0.00";
        }

        #endregion

        #region Ranges

        /// <summary>
        /// Records pRow for the current sheet only; the row number does not follow later row
        /// inserts or deletes.
        /// </summary>
        public void addRowToColumnHeadersRange(int pRow)
        {
            if (mColumnHeaderRows.TryGetValue(mSheet, out var rows) == false)
            {
                rows = new List<int>();
                mColumnHeaderRows[mSheet] = rows;
            }
            rows.Add(pRow);
        }

        /// <summary>
        /// Returns null when the sheet has no header rows recorded. Rows 5 and 9 give
        /// "A5:XFD5,A9:XFD9", each spanning every column of the sheet.
        /// </summary>
        public IXLRanges getColumnHeadersRanges(IXLWorksheet pWorksheet)
        {
            if (mColumnHeaderRows.TryGetValue(pWorksheet, out var rows) == false || rows.Count == 0)
            {
                return null;
            }
            return pWorksheet.Ranges(string.Join(",", rows.ConvertAll(r => "A" + r + ":XFD" + r)));
        }

        /// <summary>
        /// The key is the bare name for workbook scope and the current sheet's name plus "!" plus
        /// the name for sheet scope. The same row on the same sheet is added only once.
        /// </summary>
        public void addRowToNamedRange(int pRow, string pRangeName, XLScope pScope = XLScope.Workbook)
        {
            var key = getNamedRangeKey(pRangeName, pScope);
            if (mNamedRows.TryGetValue(key, out var rows) == false)
            {
                rows = new List<IXLRow>();
                mNamedRows[key] = rows;
            }
            if (rows.Exists(r => r.Worksheet == mSheet && r.RowNumber() == pRow) == false)
            {
                rows.Add(mSheet.Row(pRow));
            }
        }

        /// <summary>
        /// Deletes whole rows from every sheet they sit on, shifting lower rows up, then forgets
        /// the name; an unknown name does nothing.
        /// </summary>
        public void RemoveNamedRangeContent(string pRangeName, XLScope pScope)
        {
            var key = getNamedRangeKey(pRangeName, pScope);
            if (mNamedRows.TryGetValue(key, out var rows) == false)
            {
                return;
            }
            // Deleted from the bottom up, so that the rows still to go keep their numbers.
            rows.Sort((a, b) => b.RowNumber().CompareTo(a.RowNumber()));
            foreach (var row in rows)
            {
                row.Delete();
            }
            mNamedRows.Remove(key);
        }

        public void group(int pFirstRow, int pLastRow)
        {
            // Groups the rows from pFirstRow to pLastRow as one outline level.
            mSheet.Rows(pFirstRow, pLastRow).Group();
        }

        public void collapseRows()
        {
            // Collapses every outline group on the current sheet.
            mSheet.CollapseRows();
        }

        /// <summary>
        /// A span of one row or fewer has nothing to sort and is left as it is.
        /// </summary>
        public void Sort(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, int pSortCol, bool pAscending = true)
        {
            if (pLastRow <= pFirstRow)
            {
                return;
            }
            // The sheet column is turned into a column of the range: pFirstCol 2 and pSortCol 4
            // sort by the range's third column.
            mSheet.Range(pFirstRow, pFirstCol, pLastRow, pLastCol).Sort(pSortCol - pFirstCol + 1, pAscending ? XLSortOrder.Ascending : XLSortOrder.Descending);
        }

        /// <summary>
        /// The alignments are given as drawing enums and mapped to cell alignments through
        /// getHorizontal and getVertical.
        /// </summary>
        public void mergeAndAlign(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, XLDrawingHorizontalAlignment pHorizontal = XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment pVertical = XLDrawingVerticalAlignment.Bottom)
        {
            var range = mSheet.Range(pFirstRow, pFirstCol, pLastRow, pLastCol);
            range.Merge();
            range.Style.Alignment.Horizontal = getHorizontal(pHorizontal);
            range.Style.Alignment.Vertical = getVertical(pVertical);
        }

        /// <summary>
        /// Also sets the widths of the range's first columns, stopping at the end of the list or at
        /// pLastCol: widths 10, 20, 30 over columns 2 to 3 set 10 and 20 and drop 30.
        /// </summary>
        public void mergeAndAlign(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, List<int> pMergedWidths, XLDrawingHorizontalAlignment pHorizontal, XLDrawingVerticalAlignment pVertical)
        {
            mergeAndAlign(pFirstRow, pFirstCol, pLastRow, pLastCol, pHorizontal, pVertical);
            if (pMergedWidths != null)
            {
                for (var i = 0; i < pMergedWidths.Count && pFirstCol + i <= pLastCol; i++)
                {
                    setColWidth(pFirstCol + i, pMergedWidths[i]);
                }
            }
        }

        public void setBordersThin(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, Color pColor, BorderSide pSide)
        {
            // A block drawn with no rows (the last row before the first) is the range of both rows, as a sheet takes it.
            var border = mSheet.Range(Math.Min(pFirstRow, pLastRow), pFirstCol, Math.Max(pFirstRow, pLastRow), pLastCol).Style.Border;
            var color = XLColor.FromColor(pColor);
            switch (pSide)
            {
                case BorderSide.All:
                    border.OutsideBorder = XLBorderStyleValues.Thin;
                    border.OutsideBorderColor = color;
                    border.InsideBorder = XLBorderStyleValues.Thin;
                    border.InsideBorderColor = color;
                    break;
                case BorderSide.Bottom:
                    border.BottomBorder = XLBorderStyleValues.Thin;
                    border.BottomBorderColor = color;
                    break;
                case BorderSide.Right:
                    border.RightBorder = XLBorderStyleValues.Thin;
                    border.RightBorderColor = color;
                    break;
            }
        }

        public void setBorderOutside(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, Color pColor)
        {
            // Only the outline of the range is set; borders inside it keep what they had.
            var border = mSheet.Range(pFirstRow, pFirstCol, pLastRow, pLastCol).Style.Border;
            border.OutsideBorder = XLBorderStyleValues.Thin;
            border.OutsideBorderColor = XLColor.FromColor(pColor);
        }

        public void setRangeColColor(int pCol, int pFirstRow, int pLastRow, Color pColor)
        {
            // Colours only the given span of one column, unlike setColColor, which colours the
            // whole column.
            mSheet.Range(pFirstRow, pCol, pLastRow, pCol).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        public void setRangeRowColor(int pRow, int pFirstCol, int pLastCol, Color pColor)
        {
            mSheet.Range(pRow, pFirstCol, pRow, pLastCol).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        #endregion

        #region Rows

        public void InsertRowsBelow(int pRow, int pCount)
        {
            // Rows below pRow move down, which carries named rows with them but leaves the numbers
            // in mColumnHeaderRows unchanged.
            mSheet.Row(pRow).InsertRowsBelow(pCount);
        }

        public void DeleteRow(int pRow)
        {
            // The row is removed and the rows below move up by one.
            mSheet.Row(pRow).Delete();
        }

        public void setRowFontBold(int pRow)
        {
            mSheet.Row(pRow).Style.Font.Bold = true;
        }

        /// <summary>
        /// Clears bold, italic and underline only; font size and colour stay.
        /// </summary>
        public void setRowFontRegular(int pRow)
        {
            mSheet.Row(pRow).Style.Font.Bold = false;
            mSheet.Row(pRow).Style.Font.Italic = false;
            mSheet.Row(pRow).Style.Font.Underline = XLFontUnderlineValues.None;
        }

        public void setRowFontSize(int pRow, double pSize)
        {
            mSheet.Row(pRow).Style.Font.FontSize = pSize;
        }

        public void setRowFontUnderline(int pRow)
        {
            mSheet.Row(pRow).Style.Font.Underline = XLFontUnderlineValues.Single;
        }

        public void setRowFontColor(int pRow, Color pColor)
        {
            mSheet.Row(pRow).Style.Font.FontColor = XLColor.FromColor(pColor);
        }

        public void setRowColor(int pRow, Color pColor)
        {
            mSheet.Row(pRow).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        public void setRowFormat(int pRow, string pFormat)
        {
            mSheet.Row(pRow).Style.NumberFormat.Format = pFormat;
        }

        /// <summary>
        /// The text format is checked by setValue, so numeric text written into cells that carry
        /// "@" afterwards stays text.
        /// </summary>
        public void setRowFormatText(int pRow)
        {
            mSheet.Row(pRow).Style.NumberFormat.Format = TEXT_FORMAT;
        }

        public void setRowAlignment(int pRow, XLDrawingHorizontalAlignment pAlignment)
        {
            mSheet.Row(pRow).Style.Alignment.Horizontal = getHorizontal(pAlignment);
        }

        public void setRowWrapText(int pRow)
        {
            mSheet.Row(pRow).Style.Alignment.WrapText = true;
        }

        public void setRowHeight(int pRow, double pHeight)
        {
            mSheet.Row(pRow).Height = pHeight;
        }

        #endregion

        #region Columns

        public void DeleteCol(int pCol)
        {
            // The column is removed and the columns to its right move left.
            mSheet.Column(pCol).Delete();
        }

        public void setColWidth(int pCol, double pWidth)
        {
            mSheet.Column(pCol).Width = pWidth;
        }

        public void setColAlignment(int pCol, XLDrawingHorizontalAlignment pAlignment)
        {
            mSheet.Column(pCol).Style.Alignment.Horizontal = getHorizontal(pAlignment);
        }

        public void setColContentAlignment(int pCol, ContentAlignment pAlignment)
        {
            setAlignment(mSheet.Column(pCol).Style, pAlignment);
        }

        public void setColFormat(int pCol, string pFormat)
        {
            // A cell given a format of its own keeps it: the column's format is only its cells' default.
            var column = mSheet.Column(pCol);
            // Each used cell whose format differs from the column's is saved before the change and
            // given its own format back after it. Example: column "0.00", C5 "@"; after
            // setColFormat(3, "#,##0") the other cells show "#,##0" and C5 keeps "@".
            var own = column.CellsUsed(XLCellsUsedOptions.NormalFormats).Where(c => c.Style.NumberFormat.Format != column.Style.NumberFormat.Format).Select(c => (c, c.Style.NumberFormat.Format)).ToList();
            column.Style.NumberFormat.Format = pFormat;
            own.ForEach(o => o.c.Style.NumberFormat.Format = o.Format);
        }

        public void setColFormatText(int pCol)
        {
            // Unlike setColFormat, no cell's own format is kept; all take the text format.
            mSheet.Column(pCol).Style.NumberFormat.Format = TEXT_FORMAT;
        }

        public void setColFontSize(int pCol, double pSize)
        {
            mSheet.Column(pCol).Style.Font.FontSize = pSize;
        }

        public void setColFontBold(int pCol)
        {
            mSheet.Column(pCol).Style.Font.Bold = true;
        }

        public void setColColor(int pCol, Color pColor)
        {
            mSheet.Column(pCol).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        #endregion

        #region Cells

        public string getCellName(int pRow, int pCol)
        {
            // Gives the relative A1 address, row 5 column 3 being "C5", as the formula builders
            // below use it.
            return mSheet.Cell(pRow, pCol).Address.ToString();
        }

        public string getCellText(int pRow, int pCol)
        {
            // Numbers are written with the invariant culture, so 1234.5 reads "1234.5" whatever
            // the machine's culture.
            var value = mSheet.Cell(pRow, pCol).Value;
            if (value.IsNumber)
            {
                return value.GetNumber().ToString(CultureInfo.InvariantCulture);
            }
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public void setCellValue(int pRow, int pCol, object pValue)
        {
            setValue(mSheet.Cell(pRow, pCol), pValue);
        }

        /// <summary>
        /// pCol is the column letter, as in "C".
        /// </summary>
        public void setCellValue(int pRow, string pCol, object pValue)
        {
            setValue(mSheet.Cell(pRow, pCol), pValue);
        }

        public void setCellFormat(int pRow, int pCol, string pFormat)
        {
            // Setting "@" here before setCellValue keeps numeric-looking text as text.
            mSheet.Cell(pRow, pCol).Style.NumberFormat.Format = pFormat;
        }

        public void setCellFormatText(int pRow, int pCol)
        {
            mSheet.Cell(pRow, pCol).Style.NumberFormat.Format = TEXT_FORMAT;
        }

        public void setCellAlignment(int pRow, int pCol, XLDrawingHorizontalAlignment pAlignment = XLDrawingHorizontalAlignment.Left)
        {
            mSheet.Cell(pRow, pCol).Style.Alignment.Horizontal = getHorizontal(pAlignment);
        }

        public void setCellWrapText(int pRow, int pCol)
        {
            mSheet.Cell(pRow, pCol).Style.Alignment.WrapText = true;
        }

        public void setCellFontBold(int pRow, int pCol)
        {
            mSheet.Cell(pRow, pCol).Style.Font.Bold = true;
        }

        public void setCellFontSize(int pRow, int pCol, double pSize)
        {
            mSheet.Cell(pRow, pCol).Style.Font.FontSize = pSize;
        }

        public void setCellFontUnderline(int pRow, int pCol)
        {
            mSheet.Cell(pRow, pCol).Style.Font.Underline = XLFontUnderlineValues.Single;
        }

        public void setCellFontColor(int pRow, int pCol, Color pColor)
        {
            mSheet.Cell(pRow, pCol).Style.Font.FontColor = XLColor.FromColor(pColor);
        }

        public void setCellColor(int pRow, int pCol, Color pColor)
        {
            mSheet.Cell(pRow, pCol).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        public void setCellBorders(int pRow, int pCol, Color pColor)
        {
            var border = mSheet.Cell(pRow, pCol).Style.Border;
            // Medium weight, against the thin weight of setCellBordersThin.
            border.OutsideBorder = XLBorderStyleValues.Medium;
            border.OutsideBorderColor = XLColor.FromColor(pColor);
        }

        public void setCellBordersThin(int pRow, int pCol, Color pColor)
        {
            var border = mSheet.Cell(pRow, pCol).Style.Border;
            border.OutsideBorder = XLBorderStyleValues.Thin;
            border.OutsideBorderColor = XLColor.FromColor(pColor);
        }

        public void addComments(int pRow, int pCol, string pComment)
        {
            // Adds pComment to the cell's comment, keeping any text already in it.
            mSheet.Cell(pRow, pCol).GetComment().AddText(pComment);
        }

        #endregion

        #region Formulas

        public void setCellFormula1(int pRow, int pCol, string pFormula)
        {
            mSheet.Cell(pRow, pCol).FormulaA1 = pFormula;
        }

        public void setCellFormulaR1C1(int pRow, int pCol, string pFormula)
        {
            // R1C1 references count from the target cell: "R[-1]C" is the cell just above it.
            mSheet.Cell(pRow, pCol).FormulaR1C1 = pFormula;
        }

        public void setCellSumFormula1(int pRow, int pCol, string pRange)
        {
            // pRange is written as the whole formula, so it has to hold the full SUM text itself.
            mSheet.Cell(pRow, pCol).FormulaA1 = pRange;
        }

        /// <summary>
        /// Example: (10, 3, 2, 3, 9, 3, 2) puts SUM(C2:C9) in C10 with format "0.00". A pDecimals
        /// of 0 or less leaves the cell's format unchanged.
        /// </summary>
        public void setCellSumFormula(int pRow, int pCol, int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, int pDecimals = 0)
        {
            var cell = mSheet.Cell(pRow, pCol);
            cell.FormulaA1 = "SUM(" + getCellName(pFirstRow, pFirstCol) + ":" + getCellName(pLastRow, pLastCol) + ")";
            if (pDecimals > 0)
            {
                cell.Style.NumberFormat.Format = "0." + new string('0', pDecimals);
            }
        }

        public void setCellFormula(int pRow, int pCol, int pRow1, int pCol1, string pOperator1, int pRow2, int pCol2)
        {
            // Example: (5, 4, 5, 2, "*", 5, 3) writes B5*C5 into D5.
            mSheet.Cell(pRow, pCol).FormulaA1 = getCellName(pRow1, pCol1) + pOperator1 + getCellName(pRow2, pCol2);
        }

        public void setCellFormula(int pRow, int pCol, int pRow1, int pCol1, string pOperator1, int pRow2, int pCol2, string pOperator2, int pRow3, int pCol3)
        {
            mSheet.Cell(pRow, pCol).FormulaA1 = getCellName(pRow1, pCol1) + pOperator1 + getCellName(pRow2, pCol2) + pOperator2 + getCellName(pRow3, pCol3);
        }

        #endregion

        #region Private

        /// <summary>
        /// A sheet name as Excel takes it: at most 31 characters, none of : \ / ? * [ ].
        /// </summary>
        private static string getSheetName(string pSheetName)
        {
            // A null name becomes empty and ends as "Sheet1" below.
            var name = pSheetName ?? string.Empty;
            foreach (var c in new[] { ':', '\\', '/', '?', '*', '[', ']' })
            {
                // Each barred character becomes a space, so "Sales/Day" becomes "Sales Day".
                name = name.Replace(c, ' ');
            }
            if (name.Length > 31)
            {
                // Cut before trimming, so a space left at the end by the cut is trimmed too.
                name = name.Substring(0, 31);
            }
            // Apostrophes are trimmed from both ends, as Excel takes no sheet name that starts or
            // ends with one.
            name = name.Trim().Trim('\'');
            // A name left empty by the cleaning falls back to "Sheet1".
            return name.Length == 0 ? "Sheet1" : name;
        }

        private string getNamedRangeKey(string pRangeName, XLScope pScope)
        {
            // Example: "Totals" in sheet scope on sheet "May" gives the key "May!Totals".
            return pScope == XLScope.Workbook ? pRangeName : mSheet.Name + "!" + pRangeName;
        }

        /// <summary>
        /// Writes pValue into the cell. Text that reads as a plain number is written as that
        /// number, unless the cell is formatted as text or the text starts with an apostrophe,
        /// which is dropped.
        /// </summary>
        private static void setValue(IXLCell pCell, object pValue)
        {
            switch (pValue)
            {
                // Null clears the cell to blank.
                case null:
                    pCell.Value = Blank.Value;
                    break;
                case string text:
                    // "'007" is written as the text "007", even when the cell has a number format.
                    if (text.StartsWith("'"))
                    {
                        pCell.Value = text.Substring(1);
                    }
                    else if (pCell.Style.NumberFormat.Format != TEXT_FORMAT &&
                        double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out var number))
                    {
                        // Only a sign, a decimal point and surrounding spaces are allowed, with
                        // "." as the separator: "007" becomes 7, "-12.50" becomes -12.5, while
                        // "1,234" and "1e5" stay text.
                        pCell.Value = number;
                    }
                    else
                    {
                        pCell.Value = text;
                    }
                    break;
                default:
                    // Dates, numbers, booleans and other objects are converted by ClosedXML with
                    // the invariant culture.
                    pCell.Value = XLCellValue.FromObject(pValue, CultureInfo.InvariantCulture);
                    break;
            }
        }

        /// <summary>
        /// Any alignment not listed, General among them, maps to Left.
        /// </summary>
        private static XLAlignmentHorizontalValues getHorizontal(XLDrawingHorizontalAlignment pAlignment)
        {
            switch (pAlignment)
            {
                case XLDrawingHorizontalAlignment.Center: return XLAlignmentHorizontalValues.Center;
                case XLDrawingHorizontalAlignment.Right: return XLAlignmentHorizontalValues.Right;
                case XLDrawingHorizontalAlignment.Justify: return XLAlignmentHorizontalValues.Justify;
                case XLDrawingHorizontalAlignment.Distributed: return XLAlignmentHorizontalValues.Distributed;
                default: return XLAlignmentHorizontalValues.Left;
            }
        }

        /// <summary>
        /// Any alignment not listed maps to Bottom.
        /// </summary>
        private static XLAlignmentVerticalValues getVertical(XLDrawingVerticalAlignment pAlignment)
        {
            switch (pAlignment)
            {
                case XLDrawingVerticalAlignment.Top: return XLAlignmentVerticalValues.Top;
                case XLDrawingVerticalAlignment.Center: return XLAlignmentVerticalValues.Center;
                case XLDrawingVerticalAlignment.Justify: return XLAlignmentVerticalValues.Justify;
                case XLDrawingVerticalAlignment.Distributed: return XLAlignmentVerticalValues.Distributed;
                default: return XLAlignmentVerticalValues.Bottom;
            }
        }

        /// <summary>
        /// Reads the ContentAlignment name: a name starting with "Top" or "Middle" gives top or
        /// centre, and any other name gives bottom. A name ending with "Left" or "Center" gives
        /// left or centre, and any other name gives right. MiddleRight gives vertical centre and
        /// horizontal right.
        /// </summary>
        private static void setAlignment(IXLStyle pStyle, ContentAlignment pAlignment)
        {
            var name = pAlignment.ToString();
            pStyle.Alignment.Vertical = name.StartsWith("Top") ? XLAlignmentVerticalValues.Top : name.StartsWith("Middle") ? XLAlignmentVerticalValues.Center : XLAlignmentVerticalValues.Bottom;
            pStyle.Alignment.Horizontal = name.EndsWith("Left") ? XLAlignmentHorizontalValues.Left : name.EndsWith("Center") ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.Right;
        }

        #endregion
    }
}
