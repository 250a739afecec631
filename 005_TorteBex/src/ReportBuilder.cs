using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace TorteBex
{
    /// <summary>
    /// Makes the sections, columns, rows and cells of a report model, with their styles.
    /// </summary>
    public class ReportBuilder
    {
        #region Types

        /// <summary>
        /// The horizontal alignment that a column or cell style carries, named as the client reads it.
        /// </summary>
        public enum XLDrawingHorizontalAlignment
        {
            left,
            center,
            right
        }

        #endregion

        #region Methods

        public ReportModel.Section NewSection()
        {
            throw new NotImplementedException();
        }

        public ReportModel.Column NewColumn(string text, bool isHeader = false, bool isUnderline = false, string backColor = "", string fontColor = "", int angle = 0, int fontSize = 0, int width = 0, int mergeCols = 0, XLDrawingHorizontalAlignment horizontalAlignment = XLDrawingHorizontalAlignment.left, List<int> mergedWidths = null, bool canMergeCells = false)
        {
            throw new NotImplementedException();
        }

        public ReportModel.Row NewRow(int entityID = -1, ReportModel.EntityTypeEnum entityType = ReportModel.EntityTypeEnum.UNDEFINED, bool fontBold = false, bool isUnderline = false, string backColor = "", string fontColor = "", int fontSize = 0, int height = 0)
        {
            throw new NotImplementedException();
        }

        public ReportModel.Row NewEmptyRow(int height)
        {
            throw new NotImplementedException();
        }

        public ReportModel.Cell NewCell(string text, int entityID = -1, ReportModel.EntityTypeEnum entityType = ReportModel.EntityTypeEnum.UNDEFINED, bool isBold = false, bool isUnderline = false, string backColor = "", string fontColor = "", int fontSize = 0, int mergeCols = 0, XLDrawingHorizontalAlignment horizontalAlignment = XLDrawingHorizontalAlignment.left, string numberFormat = "")
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
