using System;
using System.Collections.Generic;
using System.Drawing;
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
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the section pHeading of the payments pPayments whose categories are the keys of
        /// pCategories.
        /// </summary>
        private async Task HandleCashupPayments(List<TransCashupItem> pPayments, string pHeading, Dictionary<string, decimal> pCategories, CashupReportDataPosting pPostingData, decimal pClosedFrom)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the final total of the cash-ups pCashUpIDs.
        /// </summary>
        private async Task getFinalTotal(List<int> pCashUpIDs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the deviation between the users' counted amounts and the computer's amounts.
        /// </summary>
        private void _setDeviation(CashupReportDataPosting pPostingData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// pValue rounded to six decimal places.
        /// </summary>
        private decimal referToSixDecimalPlaces(decimal pValue)
        {
            throw new NotImplementedException();
        }

        private void _check(string pValue, int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _setValue(string pValue, int pRow, int pCol, TextAlign pAlign = TextAlign.Left)
        {
            throw new NotImplementedException();
        }

        private void _setCurrency(decimal pValue, int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _setDate(string pValue, int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _setDescription(string pValue, int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _setTotalCol(decimal pValue, int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _setTotalCol(decimal pValue, int pRow, int pCol, BackgroundColor pBackground, Font pFont, FontStyle pFontStyle)
        {
            throw new NotImplementedException();
        }

        private void _setTotalRed(decimal pValue, int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _setHeadingBold(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _setHeadingBold(int pRow, int pCol, BackgroundColor pBackground, Font pFont)
        {
            throw new NotImplementedException();
        }

        private void _formatSingle(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _formatSingleLine(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _formatBoldOne(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _formatBoldOneSale(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _formatHeading(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        private void _formatHeadingRight(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        #endregion private functions
    }
}
