/*
 * Builds the parts of a report model: sections, columns, rows and cells. Each part is created with
 * its text or entity fields and then styled in place. Columns, rows and cells all send their bold,
 * underline, colour and font-size arguments through one shared helper, then set their own extra
 * style fields such as width, height, merge span, alignment or number format. Each public method
 * returns a new object, and the class keeps no state between calls.
 */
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
            /// <summary>
            /// The member names are stored as text by ToString, so their lower-case spelling is the
            /// exact value written into styles.
            /// </summary>
            left,
            center,
            right
        }

        #endregion

        #region Methods

        public ReportModel.Section NewSection()
        {
            return new ReportModel.Section();
        }

        public ReportModel.Column NewColumn(string text, bool isHeader = false, bool isUnderline = false, string backColor = "", string fontColor = "", int angle = 0, int fontSize = 0, int width = 0, int mergeCols = 0, XLDrawingHorizontalAlignment horizontalAlignment = XLDrawingHorizontalAlignment.left, List<int> mergedWidths = null, bool canMergeCells = false)
        {
            var column = new ReportModel.Column { Text = text };
            // isHeader is passed as the bold flag, so a header column is simply a bold one.
            setFont(column.Style, isHeader, isUnderline, backColor, fontColor, fontSize);
            column.Style.Angle = angle;
            column.Style.Width = width;
            // A merged heading keeps the widths of the columns it spans.
            column.Style.MergeCols = mergeCols;
            // A null list is replaced with an empty one, so the style never holds null widths.
            column.Style.MergedWidths = mergedWidths ?? new List<int>();
            // Example: center is stored as the string "center".
            column.Style.Alignment = horizontalAlignment.ToString();
            return column;
        }

        public ReportModel.Row NewRow(int entityID = -1, ReportModel.EntityTypeEnum entityType = ReportModel.EntityTypeEnum.UNDEFINED, bool fontBold = false, bool isUnderline = false, string backColor = "", string fontColor = "", int fontSize = 0, int height = 0)
        {
            var row = new ReportModel.Row { EntityID = entityID, EntityType = entityType };
            setFont(row.Style, fontBold, isUnderline, backColor, fontColor, fontSize);
            row.Style.Height = height;
            return row;
        }

        public ReportModel.Row NewEmptyRow(int height)
        {
            // Only height is named, so every other argument keeps NewRow's defaults.
            var row = NewRow(height: height);
            // The row gets one empty cell, so it is never cell-less.
            row.Cells.Add(NewCell(string.Empty));
            return row;
        }

        public ReportModel.Cell NewCell(string text, int entityID = -1, ReportModel.EntityTypeEnum entityType = ReportModel.EntityTypeEnum.UNDEFINED, bool isBold = false, bool isUnderline = false, string backColor = "", string fontColor = "", int fontSize = 0, int mergeCols = 0, XLDrawingHorizontalAlignment horizontalAlignment = XLDrawingHorizontalAlignment.left, string numberFormat = "")
        {
            var cell = new ReportModel.Cell { Text = text, EntityID = entityID, EntityType = entityType };
            setFont(cell.Style, isBold, isUnderline, backColor, fontColor, fontSize);
            cell.Style.MergeCols = mergeCols;
            cell.Style.Alignment = horizontalAlignment.ToString();
            cell.Style.NumberFormat = numberFormat;
            return cell;
        }

        /// <summary>
        /// Writes straight onto the style object passed in, so the caller's new column, row or cell
        /// is changed in place.
        /// </summary>
        private static void setFont(ReportModel.TextStyle pStyle, bool pBold, bool pUnderline, string pBackColor, string pFontColor, int pFontSize)
        {
            pStyle.Bold = pBold;
            pStyle.Underline = pUnderline;
            pStyle.BackColor = pBackColor;
            pStyle.FontColor = pFontColor;
            pStyle.FontSize = pFontSize;
        }

        #endregion
    }
}
