using System;
using System.Collections.Generic;
using System.Drawing;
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
            All,
            Bottom,
            Right
        }

        #endregion

        #region Properties

        public XLWorkbook WorkBook
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region Constructors

        public ClosedXML(string pSheetName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Sheets and workbook

        public void addSheet(string pSheetName)
        {
            throw new NotImplementedException();
        }

        public void setActiveSheet(int pSheet)
        {
            throw new NotImplementedException();
        }

        public void activateSheet(int pSheet)
        {
            throw new NotImplementedException();
        }

        public void setActiveSheetName(string pSheetName)
        {
            throw new NotImplementedException();
        }

        public string getActiveSheetName()
        {
            throw new NotImplementedException();
        }

        public int setHeader(string pHeader)
        {
            throw new NotImplementedException();
        }

        public void setPageOrientation(bool pLandscape)
        {
            throw new NotImplementedException();
        }

        public void SetMargins(double pLeft, double pRight, double pTop, double pBottom)
        {
            throw new NotImplementedException();
        }

        public void FitToPage()
        {
            throw new NotImplementedException();
        }

        public void adjustToContents()
        {
            throw new NotImplementedException();
        }

        public void adjustRowsToContents()
        {
            throw new NotImplementedException();
        }

        public void setAllContentAlignment(ContentAlignment pAlignment)
        {
            throw new NotImplementedException();
        }

        public byte[] GetAsStreamBytes()
        {
            throw new NotImplementedException();
        }

        public string getCurrencyFormat(string pCurrencySymbol = null)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Ranges

        public void addRowToColumnHeadersRange(int pRow)
        {
            throw new NotImplementedException();
        }

        public IXLRanges getColumnHeadersRanges(IXLWorksheet pWorksheet)
        {
            throw new NotImplementedException();
        }

        public void addRowToNamedRange(int pRow, string pRangeName, XLScope pScope = XLScope.Workbook)
        {
            throw new NotImplementedException();
        }

        public void RemoveNamedRangeContent(string pRangeName, XLScope pScope)
        {
            throw new NotImplementedException();
        }

        public void group(int pFirstRow, int pLastRow)
        {
            throw new NotImplementedException();
        }

        public void collapseRows()
        {
            throw new NotImplementedException();
        }

        public void Sort(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, int pSortCol, bool pAscending = true)
        {
            throw new NotImplementedException();
        }

        public void mergeAndAlign(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, XLDrawingHorizontalAlignment pHorizontal = XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment pVertical = XLDrawingVerticalAlignment.Bottom)
        {
            throw new NotImplementedException();
        }

        public void mergeAndAlign(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, List<int> pMergedWidths, XLDrawingHorizontalAlignment pHorizontal, XLDrawingVerticalAlignment pVertical)
        {
            throw new NotImplementedException();
        }

        public void setBordersThin(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, Color pColor, BorderSide pSide)
        {
            throw new NotImplementedException();
        }

        public void setBorderOutside(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, Color pColor)
        {
            throw new NotImplementedException();
        }

        public void setRangeColColor(int pCol, int pFirstRow, int pLastRow, Color pColor)
        {
            throw new NotImplementedException();
        }

        public void setRangeRowColor(int pRow, int pFirstCol, int pLastCol, Color pColor)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Rows

        public void InsertRowsBelow(int pRow, int pCount)
        {
            throw new NotImplementedException();
        }

        public void DeleteRow(int pRow)
        {
            throw new NotImplementedException();
        }

        public void setRowFontBold(int pRow)
        {
            throw new NotImplementedException();
        }

        public void setRowFontRegular(int pRow)
        {
            throw new NotImplementedException();
        }

        public void setRowFontSize(int pRow, double pSize)
        {
            throw new NotImplementedException();
        }

        public void setRowFontUnderline(int pRow)
        {
            throw new NotImplementedException();
        }

        public void setRowFontColor(int pRow, Color pColor)
        {
            throw new NotImplementedException();
        }

        public void setRowColor(int pRow, Color pColor)
        {
            throw new NotImplementedException();
        }

        public void setRowFormat(int pRow, string pFormat)
        {
            throw new NotImplementedException();
        }

        public void setRowFormatText(int pRow)
        {
            throw new NotImplementedException();
        }

        public void setRowAlignment(int pRow, XLDrawingHorizontalAlignment pAlignment)
        {
            throw new NotImplementedException();
        }

        public void setRowWrapText(int pRow)
        {
            throw new NotImplementedException();
        }

        public void setRowHeight(int pRow, double pHeight)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Columns

        public void DeleteCol(int pCol)
        {
            throw new NotImplementedException();
        }

        public void setColWidth(int pCol, double pWidth)
        {
            throw new NotImplementedException();
        }

        public void setColAlignment(int pCol, XLDrawingHorizontalAlignment pAlignment)
        {
            throw new NotImplementedException();
        }

        public void setColContentAlignment(int pCol, ContentAlignment pAlignment)
        {
            throw new NotImplementedException();
        }

        public void setColFormat(int pCol, string pFormat)
        {
            throw new NotImplementedException();
        }

        public void setColFormatText(int pCol)
        {
            throw new NotImplementedException();
        }

        public void setColFontSize(int pCol, double pSize)
        {
            throw new NotImplementedException();
        }

        public void setColFontBold(int pCol)
        {
            throw new NotImplementedException();
        }

        public void setColColor(int pCol, Color pColor)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Cells

        public string getCellName(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        public string getCellText(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        public void setCellValue(int pRow, int pCol, object pValue)
        {
            throw new NotImplementedException();
        }

        public void setCellValue(int pRow, string pCol, object pValue)
        {
            throw new NotImplementedException();
        }

        public void setCellFormat(int pRow, int pCol, string pFormat)
        {
            throw new NotImplementedException();
        }

        public void setCellFormatText(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        public void setCellAlignment(int pRow, int pCol, XLDrawingHorizontalAlignment pAlignment = XLDrawingHorizontalAlignment.Left)
        {
            throw new NotImplementedException();
        }

        public void setCellWrapText(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        public void setCellFontBold(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        public void setCellFontSize(int pRow, int pCol, double pSize)
        {
            throw new NotImplementedException();
        }

        public void setCellFontUnderline(int pRow, int pCol)
        {
            throw new NotImplementedException();
        }

        public void setCellFontColor(int pRow, int pCol, Color pColor)
        {
            throw new NotImplementedException();
        }

        public void setCellColor(int pRow, int pCol, Color pColor)
        {
            throw new NotImplementedException();
        }

        public void setCellBorders(int pRow, int pCol, Color pColor)
        {
            throw new NotImplementedException();
        }

        public void setCellBordersThin(int pRow, int pCol, Color pColor)
        {
            throw new NotImplementedException();
        }

        public void addComments(int pRow, int pCol, string pComment)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Formulas

        public void setCellFormula1(int pRow, int pCol, string pFormula)
        {
            throw new NotImplementedException();
        }

        public void setCellFormulaR1C1(int pRow, int pCol, string pFormula)
        {
            throw new NotImplementedException();
        }

        public void setCellSumFormula1(int pRow, int pCol, string pRange)
        {
            throw new NotImplementedException();
        }

        public void setCellSumFormula(int pRow, int pCol, int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, int pDecimals = 0)
        {
            throw new NotImplementedException();
        }

        public void setCellFormula(int pRow, int pCol, int pRow1, int pCol1, string pOperator1, int pRow2, int pCol2)
        {
            throw new NotImplementedException();
        }

        public void setCellFormula(int pRow, int pCol, int pRow1, int pCol1, string pOperator1, int pRow2, int pCol2, string pOperator2, int pRow3, int pCol3)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
