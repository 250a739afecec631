/*
 * Builds a stock-take sheet for one schedule by writing cells through a `ClosedXML` wrapper one
 * row at a time. `GenerateExcel` stores the schedule, storage area and ordering, writes the header
 * row with `setupExcel`, then fills one row per product in `packReportBody`. The shared
 * `mRow`/`mCol` cursors carry the write position from the header into the body. After generation,
 * `GetBytes` serialises the sheet and `ToReport` converts it to a `ReportModel`.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Infrastructure.Common;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;


namespace TorteBex.POS_And_Stock
{
	public class StockTakeList
	{
		public enum OrderByType
		{
			None,
			Product,
			Category,
			CategorySubCategory
		}

		/// <summary>
		/// Sheet wrapper that every method writes into. It is created once per instance and
		/// returned by `GenerateExcel`.
		/// </summary>
		private ClosedXML mExcelView;

		/// <summary>
		/// One-based write cursor. It starts at the header row and moves down as rows are written.
		/// </summary>
		private int mRow;

		private int mCol;

		private string mHeader;

		private int mScheduleID;

		private int mStorageAreaID;

		private List<string> mDescription = new List<string>();

		private OrderByType mOrderBy;

		/// <summary>
		/// Both cursors start at 1, so the header lands in row 1, column 1.
		/// </summary>
		public StockTakeList()
		{
			mExcelView = new ClosedXML("Stock List");
			mRow = 1;
			mCol = 1;
			mHeader = "Stock Item List";
			mDescription = new List<string>();
		}

		/// <summary>
		/// The parameter shares the field's name, so `this.` is what stores it in the field;
		/// without it the field would stay 0. The header must be written first, because the body
		/// starts at the row `setupExcel` leaves in `mRow`.
		/// </summary>
		public async Task<ClosedXML> GenerateExcel(int mScheduleID, int pStorageAreaID, OrderByType pOrderBy)
		{
			this.mScheduleID = mScheduleID;
			mStorageAreaID = pStorageAreaID;
			mOrderBy = pOrderBy;
			mHeader = "Stock Item List";
			setupExcel();
			await generateReport();
			return mExcelView;
		}

		private void setupExcel()
		{
			// Column order here fixes the indexes `packReportBody` writes to: 1 name, 2
			// description, 3 measure, 5 smaller product, 6 its measure, 8 barcode, 9 sub category.
			// Columns 4 and 7 get only a heading and are left blank for counted units.
			mExcelView.setRowFontBold(mRow);
			mExcelView.setColFormatText(mCol);
			mExcelView.setColWidth(mCol, 17.0);
			mExcelView.setColFontSize(mCol, 8.0);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Product");
			mCol++;
			mExcelView.setColFormatText(mCol);
			mExcelView.setColWidth(mCol, 17.0);
			mExcelView.setColFontSize(mCol, 8.0);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Product Description");
			mCol++;
			mExcelView.setColWidth(mCol, 11.0);
			mExcelView.setColFontSize(mCol, 8.0);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Measure");
			mCol++;
			mExcelView.setColWidth(mCol, 13.0);
			mExcelView.setColFontSize(mCol, 8.0);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setCellValue(mRow, mCol, "Number of Units");
			mCol++;
			mExcelView.setColWidth(mCol, 13.0);
			mExcelView.setColFontSize(mCol, 8.0);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Smaller Product");
			mCol++;
			mExcelView.setColWidth(mCol, 13.0);
			mExcelView.setColFontSize(mCol, 8.0);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Measure");
			mCol++;
			mExcelView.setColWidth(mCol, 13.0);
			mExcelView.setColFontSize(mCol, 8.0);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setCellValue(mRow, mCol, "Number of Units");
			mCol++;
			mExcelView.setColWidth(mCol, 15.0);
			mExcelView.setColFontSize(mCol, 8.0);
			// Text format keeps barcodes from being read as numbers.
			mExcelView.setColFormatText(mCol);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Barcode");
			mCol++;
			// The ninth column exists only when sub categories are shown; the body fills column 9
			// under the same condition.
			if (mOrderBy == OrderByType.CategorySubCategory)
			{
				mExcelView.setColWidth(mCol, 14.0);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
				mExcelView.setCellValue(mRow, mCol, "Sub Category");
				mCol++;
			}
			mRow++;
		}

		private async Task generateReport()
		{
			await packReportBody();
		}

		/// <summary>
		/// Returns only product IDs, ordered in SQL. `Category` sorts by product type name, and
		/// `CategorySubCategory` sorts by type then sub category name. The product name is always
		/// the last key. Each prefix ends with a comma so it joins the final sub-select, for
		/// example `ORDER BY (type),(sub),(product)`.
		/// </summary>
		private async Task<DataTable> getProducts()
		{
			string cText = "(SELECT Name FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeId=GarletorStockTake.ProductTypeId),";
			string cSub = "(SELECT Name FROM GarletorSubCategories SC WITH (NOLOCK) WHERE SC.SubCategoryId=GarletorStockTake.SubCategoryId),";
			return HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT ProductID FROM GarletorStockTake WITH (NOLOCK) WHERE ScheduleID=" + DBUtils.SQLSetIdStr(mScheduleID) + " ORDER BY " + ((mOrderBy == OrderByType.Category) ? cText : ((mOrderBy == OrderByType.CategorySubCategory) ? (cText + cSub) : "")) + "(SELECT Name FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID=GarletorStockTake.ProductID)", ""));
		}

		private void packReportHeadder()
		{
			mCol = 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Name);
			mExcelView.setCellValue(mRow, mCol++, $"Generated on {Methods.GetCurrentDate():dd/MM/yyyy  HH:mm:ss}");
			mCol++;
			mRow++;
			mRow++;
		}

		private async Task packReportBody()
		{
			DataTable dt = await getProducts();
			// `pProductType` holds the previous row's type name. A bold heading row, preceded by a
			// skipped row, is written each time the current product's type name differs from it.
			string pProductType = "";
			string cProductType = "";
			foreach (DataRow dr in dt.Rows)
			{
				BrameviaProductModel product = BrameviaProduct.GetProduct(DBUtils.SQLObjectGetId(dr[0]));
				// Every ordering except `Product`, including `None`, groups rows under type
				// headings.
				if (mOrderBy != OrderByType.Product)
				{
					cProductType = BrameviaProductType.GetName(product.ProductTypeID);
					if (pProductType != cProductType)
					{
						mRow++;
						mExcelView.setCellValue(mRow, 1, cProductType);
						mExcelView.setRowFontBold(mRow);
						mRow++;
					}
				}
				mExcelView.setCellValue(mRow, 1, product.Name);
				mExcelView.setCellValue(mRow, 2, product.Description);
				switch (BrameviaProduct.GetProductMeasurementType(product.ProductID))
				{
				case MeasurementTypes.Volume:
					if (product.IsBulkProduct)
					{
						mExcelView.setCellValue(mRow, 3, "Bulk Volume (litre)");
						break;
					}
					// Writes the name of the first cached volume whose millilitre amount equals
					// `SalesQuantity`. If nothing matches, column 3 stays empty; the weight branch
					// works the same way with `AmountInMG`.
					foreach (GarletorProductVolumeModel item in GarletorCache.ProductVolumes)
					{
						if (product.SalesQuantity == item.AmountInML)
						{
							mExcelView.setCellValue(mRow, 3, item.Name);
							break;
						}
					}
					break;
				case MeasurementTypes.Weight:
					if (product.IsBulkProduct)
					{
						mExcelView.setCellValue(mRow, 3, "Bulk Weight (kg)");
						break;
					}
					foreach (GarletorProductWeightModel productWeight in GarletorCache.ProductWeights)
					{
						if (product.SalesQuantity == productWeight.AmountInMG)
						{
							mExcelView.setCellValue(mRow, 3, productWeight.Name);
							break;
						}
					}
					break;
				default:
					mExcelView.setCellValue(mRow, 3, "Units");
					break;
				}
				if (product.SmallUnitsProductID > 0)
				{
					BrameviaProductModel smallProduct = BrameviaProduct.GetProduct(product.SmallUnitsProductID);
					if (smallProduct != null)
					{
						mExcelView.setCellValue(mRow, 5, smallProduct.Name);
						// For ID 1 the quantity is shown as millilitres. For ID 2 it is divided by
						// 1000 and shown in grams, so 2500 becomes "2.5 gram" under the "0.##"
						// format. Zero or negative quantities, or other IDs, leave column 6 empty.
						switch (smallProduct.MeasurementTypeID)
						{
						case 1:
							if (smallProduct.SalesQuantity > 0m)
							{
								mExcelView.setCellValue(mRow, 6, smallProduct.SalesQuantity.ToString("0.##") + " ml");
							}
							break;
						case 2:
							if (smallProduct.SalesQuantity > 0m)
							{
								mExcelView.setCellValue(mRow, 6, (smallProduct.SalesQuantity / 1000m).ToString("0.##") + " gram");
							}
							break;
						}
					}
				}
				// The barcode is wrapped in literal double quotes.
				mExcelView.setCellValue(mRow, 8, "\"" + product.BarCode + "\"");
				if (mOrderBy == OrderByType.CategorySubCategory)
				{
					SubCategoryModel subCategory = SubCategory.GetSubCategory(product.SubCategoryID);
					if (subCategory != null)
					{
						mExcelView.setCellValue(mRow, 9, subCategory.Name);
					}
				}
				mRow++;
				// The previous type is only tracked when headings are in use.
				if (mOrderBy != OrderByType.Product)
				{
					pProductType = cProductType;
				}
			}
			// Only `Product` ordering, which has no heading rows, gets a final `Sort`. It is
			// passed `mRow`, the row after the last product.
			if (mOrderBy == OrderByType.Product)
			{
				mExcelView.Sort(9, 1, mRow, 4, 1, true);
			}
		}

		/// <summary>
		/// Serialises whatever has been written so far, so call it after `GenerateExcel` completes.
		/// </summary>
		public byte[] GetBytes()
		{
			return mExcelView.GetAsStreamBytes();
		}

		/// <summary>
		/// Both dates come from separate `GetCurrentDate` calls. `mDescription` stays empty in this
		/// class, so the report carries only the "Stock Item List" header.
		/// </summary>
		public ReportModel ToReport()
		{
			DateTime dateReportRun = Methods.GetCurrentDate();
			DateTime toConvert = Methods.GetCurrentDate();
			return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, dateReportRun, toConvert);
		}
	}
}
