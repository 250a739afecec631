/*
 * Shared spreadsheet helpers for imports. ConvertFileToWorkbook loads an uploaded file's bytes
 * into a ClosedXML workbook, ReadFileToDataTable copies a cell range into a DataTable of strings,
 * and GetValue turns possibly null cells into text.
 */
using Infrastructure.Common.Structs;
using ClosedXML.Excel;
using System;
using System.Data;
using System.Threading.Tasks;
using System.IO;

namespace TorteBex.Imports
{
    public class ImportHelper
    {
        public static async Task<XLWorkbook> ConvertFileToWorkbook(PostedFile pFileData)
        {
            using (var xMemStream = new MemoryStream())
            {
                await xMemStream.WriteAsync(pFileData.Data, 0, pFileData.Data.Length);
                // Writing leaves the stream position at the end, so it is rewound for the workbook
                // to read from the start.
                xMemStream.Seek(0, SeekOrigin.Begin);

                return new XLWorkbook(xMemStream);
            }
        }

        public static DataTable ReadFileToDataTable(IXLRange pRange)
        {
            var xTable = new DataTable();

            var xCol = 1;
            // Adds one table column per range column, named "1", "2" and so on; cells are then
            // stored by 0-based index, so range column 1 lands at table index 0.
            foreach (var xRow in pRange.Columns())
            {
                xTable.Columns.Add(xCol.ToString());
                xCol++;
            }

            foreach (var xRowData in pRange.Rows())
            {
                xTable.Rows.Add();
                xCol = 0;

                foreach (var cell in xRowData.Cells())
                {
                    xTable.Rows[xTable.Rows.Count - 1][xCol] = cell.Value.ToString();
                    xCol++;
                }
            }

            return xTable;
        }

        public static string GetValue(object pObject)
        {
            if (pObject != null)
                return pObject.ToString();

            return "";
        }
    }
}
