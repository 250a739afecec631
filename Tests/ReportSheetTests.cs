/*
 * Checks how the TorteBex.ClosedXML sheet wrapper writes cells, formulas, named rows, sorting,
 * merges, header ranges and sheet names, reading each result back through the wrapper or through
 * ClosedXML itself. Each test builds a fresh wrapper and writes to its active sheet, which is the
 * newest one added. The last test serialises the workbook to bytes and reopens it with XLWorkbook,
 * so what it checks is what a saved file keeps.
 */
using System.IO;
using ClosedXML.Excel;

namespace Tests
{
    /// <summary>
    /// The rules of the report sheet (TorteBex.ClosedXML) that the reports rely on.
    /// </summary>
    public class ReportSheetTests
    {
        [Fact]
        public void TextThatReadsAsANumberIsANumberUnlessTheCellIsText()
        {
            // The wrapper is built with one named sheet, and later calls address cells on it by
            // row and column, both counted from 1.
            var sheet = new TorteBex.ClosedXML("Values");
            sheet.setCellValue(1, 1, "12.50");
            sheet.setCellValue(2, 1, "7.50");
            // The text format goes on before the value is written, so the leading zero of
            // 0821234567 survives when the cell is read back.
            sheet.setCellFormatText(3, 1);
            sheet.setCellValue(3, 1, "0821234567");
            // A leading apostrophe forces text, and the apostrophe is dropped: the cell reads 42,
            // yet the assertion below finds a text value rather than a number.
            sheet.setCellValue(4, 1, "'42");
            // A1 and A2 were stored as the numbers 12.5 and 7.5, so the sum of A1:A2 is 20 and A1
            // minus A2 is 5.
            sheet.setCellSumFormula(5, 1, 1, 1, 2, 1);
            sheet.setCellFormula(6, 1, 1, 1, "-", 2, 1);
            // getCellName(5, 1) gives A5, so this builds =(A5*2), which evaluates to 20 × 2 = 40.
            sheet.setCellFormula1(7, 1, "=(" + sheet.getCellName(5, 1) + "*2)");
            Assert.Equal("A5", sheet.getCellName(5, 1));
            Assert.Equal("20", sheet.getCellText(5, 1));
            Assert.Equal("5", sheet.getCellText(6, 1));
            Assert.Equal("40", sheet.getCellText(7, 1));
            Assert.Equal("0821234567", sheet.getCellText(3, 1));
            Assert.Equal("42", sheet.getCellText(4, 1));
            Assert.True(sheet.WorkBook.Worksheet(1).Cell(4, 1).Value.IsText);
        }

        [Fact]
        public void NamedRowsAreDeletedFromTheBottomAndSortKeepsRowsWhole()
        {
            // The 44-character name is cut to Excel's 31-character limit, and the colon, which a
            // sheet name may not hold, becomes a space.
            var sheet = new TorteBex.ClosedXML("A sheet name: longer than thirty-one letters");
            Assert.Equal("A sheet name  longer than thirt", sheet.getActiveSheetName());
            for (var row = 1; row <= 5; row++)
            {
                sheet.setCellValue(row, 1, "Row " + row);
                sheet.setCellValue(row, 2, 10 - row);
            }
            // Rows 2 and 4 join one workbook-scoped range, and RemoveNamedRangeContent deletes
            // both, leaving Row 1, Row 3 and Row 5 in rows 1 to 3.
            sheet.addRowToNamedRange(2, "Delete");
            sheet.addRowToNamedRange(4, "Delete");
            sheet.RemoveNamedRangeContent("Delete", XLScope.Workbook);
            Assert.Equal(new[] { "Row 1", "Row 3", "Row 5" }, Enumerable.Range(1, 3).Select(r => sheet.getCellText(r, 1)));
            // Sorts rows 1 to 3 over columns 1 and 2 by column 2, ascending. Column 2 holds 9, 7
            // and 5, so the rows come back as Row 5, Row 3, Row 1, and B1 reads 5, which shows
            // each row moved whole.
            sheet.Sort(1, 1, 3, 2, 2, true);
            Assert.Equal(new[] { "Row 5", "Row 3", "Row 1" }, Enumerable.Range(1, 3).Select(r => sheet.getCellText(r, 1)));
            Assert.Equal("5", sheet.getCellText(1, 2));
        }

        [Fact]
        public void HeaderRowsAreKnownPerSheetAndTheWorkbookOpensAgain()
        {
            var sheet = new TorteBex.ClosedXML("First");
            sheet.setCellValue(1, 1, "Name");
            sheet.setCellValue(1, 2, "Amount");
            sheet.addRowToColumnHeadersRange(1);
            sheet.setCellValue(2, 1, "Bob");
            sheet.setCellValue(2, 2, 12.5m);
            sheet.mergeAndAlign(3, 1, 3, 2, XLDrawingHorizontalAlignment.Right);
            // addSheet makes the new sheet the active one, so the next setCellValue lands on
            // Second, not First.
            sheet.addSheet("Second");
            sheet.setCellValue(1, 1, "Other");
            var first = sheet.WorkBook.Worksheet(1);
            // Only row 1 of the first sheet was registered as a header row, so the range of row 2
            // is not in the set, and the second sheet, which has none, gives null.
            var headers = sheet.getColumnHeadersRanges(first);
            Assert.True(headers.Contains(first.Range(1, 1, 1, 2)));
            Assert.False(headers.Contains(first.Range(2, 1, 2, 2)));
            Assert.Null(sheet.getColumnHeadersRanges(sheet.WorkBook.Worksheet(2)));
            Assert.Equal("Second", sheet.getActiveSheetName());
            // Reopening from GetAsStreamBytes shows that the decimal 12.5, the merge of A3:B3 with
            // its right alignment, and the second sheet all survive saving.
            using (var opened = new XLWorkbook(new MemoryStream(sheet.GetAsStreamBytes())))
            {
                var sheet1 = opened.Worksheet("First");
                Assert.Equal(12.5, sheet1.Cell(2, 2).Value.GetNumber());
                Assert.True(sheet1.Cell(3, 1).IsMerged());
                Assert.Equal(XLAlignmentHorizontalValues.Right, sheet1.Cell(3, 1).Style.Alignment.Horizontal);
                Assert.Equal("Other", opened.Worksheet(2).Cell(1, 1).GetString());
            }
        }
    }
}
