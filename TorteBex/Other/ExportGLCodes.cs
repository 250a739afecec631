using System;
using Infrastructure.Common.Models;

namespace TorteBex.Other
{
    /// <summary>
    /// The GL codes as a spreadsheet.
    /// </summary>
    public class ExportGLCodes
    {
        private ClosedXML mExcelView;

        /// <summary>
        /// The spreadsheet of pData: a header row, then a row a GL code in the same column order,
        /// which ImportDatabaseActivities.ImportGLCodes reads back.
        /// </summary>
        public ExportGLCodes(SdlGLCodesWeb pData)
        {
            mExcelView = new ClosedXML("GL Codes");
            int col = 1;
            foreach (string header in new[] { "GL Code ID", "Product ID", "Category ID", "Sub Category ID", "Non Accommodation", "GL Account", "GL Account Description" })
            {
                mExcelView.setCellValue(1, col++, header);
            }
            mExcelView.setRowFontBold(1);
            // The accounts are codes such as 1000/010: kept as text so they come back unchanged.
            mExcelView.setColFormatText(6);

            int row = 2;
            foreach (SdlGLCodeModel code in pData.GLCodes)
            {
                mExcelView.setCellValue(row, 1, code.GLCodeID);
                mExcelView.setCellValue(row, 2, code.ProductID);
                mExcelView.setCellValue(row, 3, code.CategoryID);
                mExcelView.setCellValue(row, 4, code.SubCategoryID);
                mExcelView.setCellValue(row, 5, code.IsNonAccom);
                mExcelView.setCellValue(row, 6, code.GLAccount ?? "");
                mExcelView.setCellValue(row, 7, code.GLAccountDescription ?? "");
                row++;
            }
            mExcelView.adjustToContents();
        }

        /// <summary>
        /// The spreadsheet.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
