/*
 * Imports a stock-take count from an uploaded spreadsheet. The first worksheet is read into a
 * string table, and each data row is matched by name to an active stock product in
 * BelraBex.SdlCache. Its quantity is scaled by measurement type and by an optional small-product
 * count, then saved as a recording for the given schedule and storage area. Problems are collected
 * in the out error message instead of being thrown, and once it holds text no further row is
 * saved. The schedule is completed and an activity logged only when the message stays empty.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using System;
using System.Linq;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System.IO;
using ClosedXML.Excel;
using Logging;

namespace TorteBex.Imports
{
    public class StockTakeImport : ImportHelper
    {
        /// <summary>
        /// Returns true on success; on false, pErrorMessage holds newline-prefixed problems for
        /// each row, though it may be empty when the failure came from an exception or from
        /// completion.
        /// </summary>
        public static bool ImportStockTake(PostedFile pFileData, int pStockTakeScheduleID, int pStorageAreaID, int pActiveUserID, out string pErrorMessage)
        {
            pErrorMessage = "";

            try
            {
                // .Result blocks until the workbook is built; an unreadable file throws here and
                // ends in the outer catch.
                var xWorkbook = ConvertFileToWorkbook(pFileData).Result;

                var xSheet = xWorkbook.Worksheets.Worksheet(1);
                var xLastRow = xSheet.LastRowUsed().RowNumber();

                // Only columns A to H are read, giving table indexes 0 to 7; table row 0 is sheet
                // row 1.
                var xTable = ReadFileToDataTable(xSheet.Range(1, 1, xLastRow, 8));

                if (xTable != null)
                {
                    var xMissingProductsCount = 0;

                    if (Path.GetExtension(pFileData.FileName) == ".csv" || (pFileData.FileName.EndsWith(".csv")))
                    {
                        for (int i = 0; i < xTable.Rows.Count; i++)
                        {
                            var xProductName = xTable.Rows[i].ItemArray[1].ToString().Split(',');
                            for (int r = 0; r < xProductName.Length; r++)
                            {
                                xTable.Rows[i].ItemArray[r + 1] = xProductName[r].Trim();
                            }
                        }
                    }

                    // Product data starts at table index 7, which is sheet row 8.
                    for (var r = 7; r <= xTable.Rows.Count; r++)
                    {
                        SdhProductModel xProduct = null;

                        #region check for missing stock
                        if (xMissingProductsCount == 0)
                        {
                            for (var rm = 7; rm < xTable.Rows.Count; rm++)
                            {
                                if (!string.IsNullOrEmpty(GetValue(xTable.Rows[rm].ItemArray[0])))
                                {
                                    if (!(string.IsNullOrEmpty(GetValue(xTable.Rows[rm].ItemArray[2])) && string.IsNullOrEmpty(GetValue(xTable.Rows[rm].ItemArray[3])) && string.IsNullOrEmpty(GetValue(xTable.Rows[rm].ItemArray[4])) && string.IsNullOrEmpty(GetValue(xTable.Rows[rm].ItemArray[5]))))
                                    {
                                        xMissingProductsCount++;
                                    }
                                }
                            }
                        }
                        #endregion

                        // A failure inside one row is caught here, so processing moves on to the
                        // next row.
                        try
                        {
                            // Check if product name field has a value
                            if (string.IsNullOrEmpty(GetValue(xTable.Rows[r].ItemArray[0])) || (string.IsNullOrEmpty(GetValue(xTable.Rows[r].ItemArray[2])) && string.IsNullOrEmpty(GetValue(xTable.Rows[r].ItemArray[3])) && string.IsNullOrEmpty(GetValue(xTable.Rows[r].ItemArray[4])) && string.IsNullOrEmpty(GetValue(xTable.Rows[r].ItemArray[5]))))
                                continue;

                            // Check Units or SmallProductUnits is filled in
                            if (string.IsNullOrEmpty(GetValue(xTable.Rows[r].ItemArray[3])) && string.IsNullOrEmpty(GetValue(xTable.Rows[r].ItemArray[6])))
                            {
                                // A row with neither a unit count at index 3 nor a small-product
                                // count at index 6 is reported and not saved, and the message then
                                // stops every later row from saving.
                                pErrorMessage += "\n" + GetValue(xTable.Rows[r].ItemArray[0]) + " (Value is empty)";
                                continue;
                            }

                            var xFindName = GetValue(xTable.Rows[r].ItemArray[0]);
                            // Takes the first product that is active, a stock item and named
                            // exactly like the cell text, with a case-sensitive match; the
                            // non-short-circuit & evaluates all three tests.
                            foreach (var xSdhProduct in BelraBex.SdlCache.Products)
                            {
                                if (xSdhProduct.IsActive & xSdhProduct.IsStockItem & xSdhProduct.Name == xFindName)
                                {
                                    xProduct = xSdhProduct;
                                    break;
                                }
                            }

                            if (xProduct == null)
                            {
                                pErrorMessage += "\n" + xFindName + " (Could not find product)";
                                continue;
                            }

                            // Stays 0 when index 3 is blank, so the small-product amount added
                            // below becomes the whole quantity.
                            var xClosestQty = default(decimal);

                            var xQtyString = GetValue(xTable.Rows[r].ItemArray[3]);
                            if (!string.IsNullOrEmpty(xQtyString))
                                xClosestQty = Convert.ToDecimal(xQtyString);

                            switch ((MeasurementTypes)xProduct.MeasurementTypeID)
                            {
                                case MeasurementTypes.Quantity:
                                    {
                                        // Counted items are truncated toward zero, so 3.7 becomes
                                        // 3.
                                        xClosestQty = (int)xClosestQty;
                                        break;
                                    }
                                case MeasurementTypes.Weight:
                                    {
                                        if (xProduct.IsBulkProduct)
                                        {
                                            // A bulk product is scaled by 1,000,000, so 2.5
                                            // becomes 2,500,000. Other weighed products with a
                                            // positive SalesQuantity are multiplied by it, so 4 ×
                                            // 250 = 1000. Otherwise the value is kept.
                                            xClosestQty = xClosestQty * 1000000;
                                        }
                                        else if (xProduct.SalesQuantity > 0)
                                        {
                                            xClosestQty = xClosestQty * xProduct.SalesQuantity;
                                        }
                                        break;
                                    }
                                case MeasurementTypes.Volume:
                                    {
                                        if (xProduct.IsBulkProduct)
                                        {
                                            // Works the same as weight, but bulk scales by 1000,
                                            // so 1.5 becomes 1500.
                                            xClosestQty = xClosestQty * 1000;
                                        }
                                        else if (xProduct.SalesQuantity > 0)
                                        {
                                            xClosestQty = xClosestQty * xProduct.SalesQuantity;
                                        }
                                        break;
                                    }
                            }

                            // Small product quantity
                            if (!string.IsNullOrEmpty(GetValue(xTable.Rows[r].ItemArray[4])) && !string.IsNullOrEmpty(GetValue(xTable.Rows[r].ItemArray[6])))
                            {
                                // Needs both a small-product name at index 4 and a count at index
                                // 6. The count is multiplied by the small product's SalesQuantity
                                // and added, so 3 × 100 adds 300 to the quantity.
                                SdhProductModel xSmallProduct = null;

                                try
                                {
                                    var xSmallProductName = GetValue(xTable.Rows[r].ItemArray[4]);
                                    // Unlike the main lookup, this one requires IsSmallProduct and
                                    // active status but not IsStockItem.
                                    xSmallProduct = BelraBex.SdlCache.Products.FirstOrDefault(p => p.IsSmallProduct && p.IsActive && p.Name == xSmallProductName);

                                    if (xSmallProduct != null)
                                    {
                                        var xSmallProductQty = Convert.ToDecimal(GetValue(xTable.Rows[r].ItemArray[6]));

                                        if (xSmallProduct.SalesQuantity > 0)
                                        {
                                            xClosestQty += xSmallProductQty * xSmallProduct.SalesQuantity;
                                        }
                                        else
                                            pErrorMessage += "\n" + xSmallProduct.Name + " (Invalid sales quantity)";
                                    }
                                    else
                                        pErrorMessage += "\n" + xSmallProductName + " (Could not find small product)";
                                }
                                catch (Exception ex)
                                {
                                    // An error is reported only when the small product was found,
                                    // for example a non-numeric count at index 6; the message then
                                    // blocks this row's save.
                                    if (xSmallProduct != null)
                                    {
                                        pErrorMessage += "\n" + xSmallProduct.Name + " (" + ex.Message + ")";
                                    }
                                }
                            }

                            // Any message, from this row or an earlier one, ends the import here;
                            // recordings already saved are not undone in this method.
                            if (string.IsNullOrEmpty(pErrorMessage))
                            {
                                BelraBex.StockTakeSchedule.SaveStockTakeRecording(pStockTakeScheduleID, xProduct, pActiveUserID, Methods.GetCurrentDate(),
                                    xClosestQty, pStorageAreaID).Wait();
                            }
                            else
                                return false;
                        }
                        catch (Exception ex)
                        {
                            // Only a row whose product was resolved is removed from the schedule's
                            // stock list and reported; an exception raised before the lookup
                            // leaves no message.
                            if (xProduct != null)
                            {
                                BelraBex.StockTakeSchedule.RemoveProductFromStockList(pStockTakeScheduleID, xProduct.ProductID).Wait();
                                pErrorMessage += "\n" + xProduct.Name + " (" + ex.Message + ")";
                            }
                        }
                    }


                    // The schedule is completed only when no row added an error.
                    if (string.IsNullOrEmpty(pErrorMessage))
                    {
                        if (BelraBex.StockTakeSchedule.CompleteStockTake(pStockTakeScheduleID, pActiveUserID).Result)
                        {
                            // The activity is logged only after CompleteStockTake reports success.
                            BelraBex.SdlActivityLog.AddActivity("User completed stock take #" + pStockTakeScheduleID, ActivityCategory.INVENTORY, -1, pActiveUserID).Wait();
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the per-row handler, such as an unreadable file or a
                // throwing completion call, is logged and turned into false.
                CustomLogger.CreateLog(-1, LordaliaLogType.ERROR, "", ex, false);
                return false;
            }

            return true;
        }
    }
}
