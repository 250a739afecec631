using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.Imports;

namespace TorteBex.Database_Imports
{
    /// <summary>
    /// Imports into the database from spreadsheets.
    /// </summary>
    public class ImportDatabaseActivities
    {
        /// <summary>
        /// The GL codes of the posted spreadsheet: its first sheet laid out as ExportGLCodes
        /// writes it, a header row and then a row a code.
        /// </summary>
        public static async Task<SdlGLCodesWeb> ImportGLCodes(PostedFile pFile)
        {
            SdlGLCodesWeb codes = new SdlGLCodesWeb();
            using (XLWorkbook book = await ImportHelper.ConvertFileToWorkbook(pFile))
            {
                IXLRange range = book.Worksheets.First().RangeUsed();
                if (range == null)
                    return codes;
                DataTable rows = ImportHelper.ReadFileToDataTable(range);
                for (int i = 1; i < rows.Rows.Count; i++)
                {
                    DataRow row = rows.Rows[i];
                    Func<int, int> id = pCol => int.TryParse(ImportHelper.GetValue(row[pCol]), out int value) ? value : 0;
                    codes.GLCodes.Add(new SdlGLCodeModel
                    {
                        GLCodeID = id(0),
                        ProductID = id(1),
                        CategoryID = id(2),
                        SubCategoryID = id(3),
                        IsNonAccom = bool.TryParse(ImportHelper.GetValue(row[4]), out bool nonAccom) && nonAccom,
                        GLAccount = ImportHelper.GetValue(row[5]),
                        GLAccountDescription = ImportHelper.GetValue(row[6])
                    });
                }
            }
            return codes;
        }
    }
}
