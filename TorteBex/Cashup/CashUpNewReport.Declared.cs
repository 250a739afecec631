using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.HelperClasses;

namespace TorteBex.Cashup
{
    /// <summary>
    /// Members of CashUpNewReport that the report uses and none of its other pieces holds: the
    /// header, the payment sections, the totals and the cell formats of the sheet.
    /// </summary>
    public partial class CashUpNewReport
    {
        #region private functions

        /// <summary>
        /// Creates the sheet pFileName and writes the report's title and header lines.
        /// </summary>
        private async Task PrintHeaderAsync(string pTitle, string pFileName, string pRestaurantName, string pUser, string pDate, string pTerminal, string pCashupNumbers, string pExtra)
        {
            mExcel = new ClosedXML(pFileName);
            mRow = 1;
            mExcel.setRowFontBold(mRow);
            mExcel.setRowFontSize(mRow, 14);
            mExcel.setCellValue(mRow++, 1, pTitle);
            // The header lines that are given follow the title, one a row.
            foreach (var line in new[] { pRestaurantName, pUser, pDate, pTerminal, pCashupNumbers, pExtra })
            {
                if (string.IsNullOrEmpty(line) == false)
                {
                    mExcel.setRowFontBold(mRow);
                    mExcel.setCellValue(mRow++, 1, line);
                }
            }
            mRow++;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Writes the section pHeading of the payments pPayments whose categories are the keys of
        /// pCategories.
        /// </summary>
        private async Task HandleCashupPayments(List<TransCashupItem> pPayments, string pHeading, Dictionary<string, decimal> pCategories, CashupReportDataPosting pPostingData, decimal pClosedFrom)
        {
            // The payments of the section's categories, a line per category with its total and the
            // section's total below them. A section without a category is left out.
            if (pCategories == null || pCategories.Count == 0)
            {
                return;
            }
            mRow++;
            _formatSingle(mRow, 1);
            _setHeadingBold(mRow, 0);
            _setValue(pHeading, mRow, 0);
            mRow++;
            decimal total = 0;
            foreach (var category in pCategories.Keys.OrderBy(k => k))
            {
                var amount = Math.Round(pPayments.Where(p => p.Category == category).Sum(p => p.Amount), 2);
                _setValue(category.Trim(), mRow, 0, TextAlign.Left);
                _setCurrency(amount, mRow, 1);
                total += amount;
                mRow++;
            }
            _setHeadingBold(mRow, 0);
            _setValue("Total", mRow, 0);
            _setTotalCol(total, mRow, 1);
            mRow++;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Writes the final total of the cash-ups pCashUpIDs.
        /// </summary>
        private async Task getFinalTotal(List<int> pCashUpIDs)
        {
            // The cash that the drawer should hold: the counted denominations against the cash, the
            // closures to accounts and reservations and the float of the cash-ups.
            var denominations = await getCashDenominations(pCashUpIDs);
            var closedToAccount = await getClosedToAmount("Closed to Account", pCashUpIDs);
            var closedToReservation = await getClosedToAmount("Closed to Reservation", pCashUpIDs);
            var floatAmount = await getClosedToAmount("Float Amount", pCashUpIDs);
            mRow += 2;
            _formatSingle(mRow, 1);
            _setHeadingBold(mRow, 0);
            _setValue("FINAL TOTAL", mRow, 0);
            mRow++;
            foreach (var line in new[] { ("Cash Denominations", denominations), ("Closed to Account", closedToAccount), ("Closed to Reservation", closedToReservation), ("Float Amount", floatAmount) })
            {
                _setValue(line.Item1, mRow, 0);
                _setCurrency(Math.Round(line.Item2, 2), mRow, 1);
                mRow++;
            }
            _setHeadingBold(mRow, 0);
            _setValue("Total", mRow, 0);
            _setTotalCol(Math.Round(denominations + closedToAccount + closedToReservation + floatAmount, 2), mRow, 1);
            mRow++;
        }

        /// <summary>
        /// Writes the deviation between the users' counted amounts and the computer's amounts.
        /// </summary>
        private void _setDeviation(CashupReportDataPosting pPostingData)
        {
            getComputerUserValues(pPostingData.ceditUpIds, out var userCash, out var userPayout, out var userRefundCash, out var computerCash, out var computerPayout, out var computerRefundCash, out var userPayments);
            if (userPayments == null)
            {
                return;
            }
            mRow += 2;
            _setHeadingBold(mRow, 0);
            _setValue("DEVIATION", mRow, 0);
            var col = 1;
            foreach (var header in new[] { "User", "Computer", "Deviation" })
            {
                _setHeadingBold(mRow, col);
                _setValue(header, mRow, col++);
            }
            mRow++;
            // The computer's amounts are negative where the user's are counted positive: the deviation is
            // their sum.
            foreach (var line in new[] { ("Cash", userCash, computerCash), ("Payouts", userPayout, computerPayout), ("Cash Refunds", userRefundCash, computerRefundCash) })
            {
                _setValue(line.Item1, mRow, 0);
                _setCurrency(line.Item2, mRow, 1);
                _setCurrency(line.Item3, mRow, 2);
                var deviation = line.Item2 + line.Item3;
                if (deviation != 0)
                {
                    _setTotalRed(deviation, mRow, 3);
                }
                else
                {
                    _setCurrency(deviation, mRow, 3);
                }
                mRow++;
            }
        }

        /// <summary>
        /// pValue rounded to six decimal places.
        /// </summary>
        private decimal referToSixDecimalPlaces(decimal pValue)
        {
            return Math.Round(pValue, 6);
        }

        private void _check(string pValue, int pRow, int pCol)
        {
            // An empty key leaves its cell blank.
            if (string.IsNullOrEmpty(pValue))
            {
                sheet.setCellValue(pRow, pCol + 1, null);
            }
        }

        private void _setValue(string pValue, int pRow, int pCol, TextAlign pAlign = TextAlign.Left)
        {
            // Columns count from 0. A label aligned to the right stands in the cell before pCol, beside the
            // value that it names.
            var col = pAlign == TextAlign.Right && pCol > 0 ? pCol : pCol + 1;
            sheet.setCellFormatText(pRow, col);
            sheet.setCellValue(pRow, col, pValue);
            sheet.setCellAlignment(pRow, col, pAlign == TextAlign.Right ? XLDrawingHorizontalAlignment.Right : XLDrawingHorizontalAlignment.Left);
        }

        private void _setCurrency(decimal pValue, int pRow, int pCol)
        {
            sheet.setCellValue(pRow, pCol + 1, pValue);
            sheet.setCellFormat(pRow, pCol + 1, sheet.getCurrencyFormat());
            sheet.setCellAlignment(pRow, pCol + 1, XLDrawingHorizontalAlignment.Right);
        }

        private void _setDate(string pValue, int pRow, int pCol)
        {
            if (DateTime.TryParseExact(pValue, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                sheet.setCellValue(pRow, pCol + 1, date);
                sheet.setCellFormat(pRow, pCol + 1, "dd/mm/yyyy hh:mm:ss");
            }
            else
            {
                _setValue(pValue, pRow, pCol);
            }
        }

        private void _setDescription(string pValue, int pRow, int pCol)
        {
            _setValue(pValue, pRow, pCol);
            sheet.setCellWrapText(pRow, pCol + 1);
        }

        private void _setTotalCol(decimal pValue, int pRow, int pCol)
        {
            _setCurrency(pValue, pRow, pCol);
            sheet.setCellFontBold(pRow, pCol + 1);
            sheet.setBordersThin(pRow, pCol + 1, pRow, pCol + 1, Color.Black, ClosedXML.BorderSide.Bottom);
        }

        private void _setTotalCol(decimal pValue, int pRow, int pCol, BackgroundColor pBackground, Font pFont, FontStyle pFontStyle)
        {
            _setTotalCol(pValue, pRow, pCol);
            setCellStyle(pRow, pCol, pBackground, pFont, pFontStyle);
        }

        private void _setTotalRed(decimal pValue, int pRow, int pCol)
        {
            sheet.setCellValue(pRow, pCol + 1, pValue);
            sheet.setCellFontColor(pRow, pCol + 1, Color.Red);
            sheet.setCellAlignment(pRow, pCol + 1, XLDrawingHorizontalAlignment.Right);
        }

        private void _setHeadingBold(int pRow, int pCol)
        {
            sheet.setCellFontBold(pRow, pCol + 1);
        }

        private void _setHeadingBold(int pRow, int pCol, BackgroundColor pBackground, Font pFont)
        {
            setCellStyle(pRow, pCol, pBackground, pFont, FontStyle.Bold);
        }

        private void _formatSingle(int pRow, int pCol)
        {
            sheet.setBordersThin(pRow, pCol, pRow, pCol + 1, Color.Black, ClosedXML.BorderSide.Bottom);
        }

        private void _formatSingleLine(int pRow, int pCol)
        {
            sheet.setBordersThin(pRow, pCol + 1, pRow, pCol + 1, Color.Black, ClosedXML.BorderSide.Bottom);
        }

        private void _formatBoldOne(int pRow, int pCol)
        {
            sheet.setCellFontBold(pRow, pCol + 1);
            sheet.setBordersThin(pRow, pCol + 1, pRow, pCol + 1, Color.Black, ClosedXML.BorderSide.Bottom);
        }

        private void _formatBoldOneSale(int pRow, int pCol)
        {
            _formatBoldOne(pRow, pCol);
            sheet.setRangeRowColor(pRow, pCol + 1, pCol + 6, getColor(BackgroundColor.ThorPearl));
        }

        private void _formatHeading(int pRow, int pCol)
        {
            sheet.setCellFontBold(pRow, pCol + 1);
            sheet.setCellColor(pRow, pCol + 1, getColor(BackgroundColor.ThorPearl));
        }

        private void _formatHeadingRight(int pRow, int pCol)
        {
            _formatHeading(pRow, pCol);
            sheet.setCellAlignment(pRow, pCol + 1, XLDrawingHorizontalAlignment.Right);
        }

        /// <summary>
        /// The report's sheet, made on the first write when no header made it.
        /// </summary>
        private ClosedXML sheet
        {
            get { return mExcel ?? (mExcel = new ClosedXML("CashupReport")); }
        }

        private static Color getColor(BackgroundColor pBackground)
        {
            switch (pBackground)
            {
                case BackgroundColor.ThorPearl: return Color.FromArgb(242, 239, 233);
                default: return Color.Transparent;
            }
        }

        private void setCellStyle(int pRow, int pCol, BackgroundColor pBackground, Font pFont, FontStyle pFontStyle)
        {
            var style = sheet.WorkBook.Worksheet(sheet.getActiveSheetName()).Cell(pRow, pCol + 1).Style;
            style.Fill.BackgroundColor = XLColor.FromColor(getColor(pBackground));
            style.Font.FontName = pFont.Name;
            style.Font.FontSize = pFont.Size;
            style.Font.Bold = pFontStyle.HasFlag(FontStyle.Bold);
        }

        #endregion private functions
    }
}
