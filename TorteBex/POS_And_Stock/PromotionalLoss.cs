/*
 * Builds a promotional-loss spreadsheet for a date range. It writes a seven-column header row,
 * then runs one SQL batch that returns two result sets: product-linked promotions and general
 * discounts. Each set becomes a titled section with its own total, followed by a grand total
 * across both sections. The fields excelView, mCol and mRow act as a shared write cursor that each
 * call resets, so concurrent calls on one instance would interfere. The finished sheet goes to
 * ReportConverter together with the header, subheader and description text.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;


namespace TorteBex.POS_And_Stock
{
	public class PromotionalLoss
	{
		/// <summary>
		/// Workbook being filled; a new one is created on every call.
		/// </summary>
		ClosedXML excelView;
		/// <summary>
		/// 1-based column cursor, advanced as each cell is written.
		/// </summary>
		int mCol;
		int mRow;

		/// <summary>
		/// Dates are always applied; the category and product filters are added only when their IDs
		/// are above zero, so 0 or a negative value means no filter.
		/// </summary>
		public async Task<ReportModel> PromotionalLossReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pProductID)
		{
			List<string> description = new List<string>();
            List<string> subHeader = new List<string>();
            string header = "Promotional Loss";
			description.Add("This report displays a list of each recipe with the Cost Price, Selling Price and GP%. \nAlong with any products linked to that recipe.");
			subHeader.Add("Generated for " +  pStartDate.ToString("dd/MM/yyyy HH:mm ") + "to " + pEndDate.ToString("dd/MM/yyyy HH:mm"));

			excelView = new ClosedXML("Promotional Loss");

			// Set up the Headers
			mCol = 1;
			mRow = 1;
			// Row 1 is registered as the column-header range before the seven headings are written
			// across it.
			excelView.addRowToColumnHeadersRange(mRow);
			excelView.setRowFontBold(mRow);
			excelView.setCellValue(mRow, mCol, "Effective Date");
			excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
			excelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
			excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setCellValue(mRow, mCol, "Product Code");
			excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
			excelView.setColWidth(mCol, 15);
			mCol++;
			excelView.setCellValue(mRow, mCol, "Description");
			excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
			excelView.setColWidth(mCol, 15);
            mCol++;
			excelView.setCellValue(mRow, mCol, "Category");
            excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
			excelView.setColWidth(mCol, 15);
			mCol++;
			excelView.setCellValue(mRow, mCol, "Terminal");
            excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setColWidth(mCol, 15);
			mCol++;
			excelView.setCellValue(mRow, mCol, "Quantity");
			excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
			excelView.setColWidth(mCol, 15);
			mCol++;
			excelView.setCellValue(mRow, mCol, "Promotional Value");
			excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
			// Any row written later sets column 7 to the currency format, which replaces this text
			// format.
			excelView.setColFormat(mCol, "@");
			excelView.setColWidth(mCol, 15);
			mCol++;

            List<DBParam> lparams = new List<DBParam>();
			// First statement: promotional transactions (rule set, not cancelled) joined to their
			// product. When there is no rule link, ReplaceValue2 falls back to 1. The column order
			// matters because rows are read by index below: dr[7] is PromotionalValue and dr[8] is
			// Quantity.
			string query = "SELECT T.DateEffective,P.Name,P.Description,(SELECT PT.Name FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID = T.CategoryID) AS Category,T.POSTerminalIDs," +
                           "ISNULL((SELECT SXP.ReplaceValue2 FROM SxPOSRateRules SXP WITH (NOLOCK) WHERE SXP.LinkID = T.POSRateRuleLinkID), 1) AS ReplaceValue2," + 
                           "T.Amount,T.PromotionalValue,T.Quantity FROM SdTransactions T WITH (NOLOCK)" + 
                           " INNER JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID" + 
                           " WHERE T.POSRateRuleID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND DateEffective>= @StartDate AND DateEffective <= @EndDate";
			// Each clause appended here needs its matching parameter added further down, under the
			// same condition.
			if (pCategoryID > 0)
			   { query = query + " AND T.CategoryID=@CategoryID"; }
			if (pProductID > 0)
				{ query = query + " AND T.ProductID=@ProductID"; }
			query = query + " ORDER BY P.Name,T.PosRuleCategoryID DESC,T.CategoryID,T.DateEffective,POSTerminalIDs,T.PromotionalValue,ReplaceValue2,T.Amount,T.Quantity ";
			// This second SELECT in the same batch yields a second table. It holds promotions with
			// no product, so the product columns are NULL, Amount is 0 and Quantity is the
			// constant 1. Category comes from PosRuleCategoryID.
			query = query + " SELECT T.DateEffective,NULL AS ProductName,NULL AS ProductDescription,(SELECT PT.Name FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID = T.PosRuleCategoryID) AS Category,T.POSTerminalIDs," +
                            "ISNULL((SELECT SXP.ReplaceValue2 FROM SxPOSRateRules SXP WITH (NOLOCK) WHERE SXP.LinkID = T.POSRateRuleLinkID), 1) AS ReplaceValue2," + 
                            "0,T.PromotionalValue,1 FROM SdTransactions T WITH (NOLOCK)" +
							" WHERE T.POSRateRuleID IS NOT NULL AND T.ProductID IS NULL AND T.Cancel_TransactionID IS NULL AND DateEffective>= @StartDate AND DateEffective <= @EndDate";
			// Only the category filter applies here, matched on PosRuleCategoryID; these rows have
			// no product to filter on.
			if (pCategoryID > 0)
				{ query = query + " AND T.PosRuleCategoryID=@CategoryID"; }
			query = query + " ORDER BY T.PosRuleCategoryID DESC,T.DateEffective,POSTerminalIDs,T.PromotionalValue,ReplaceValue2,T.Amount";

			lparams = new List<DBParam>();
			lparams.Add(new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate });
			lparams.Add(new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });
			if (pCategoryID > 0)
				{ lparams.Add(new DBParam() { Name = "@CategoryID", DBType = DbType.Int32, Value = pCategoryID }); }
			if (pProductID > 0)
				{ lparams.Add(new DBParam() { Name = "@ProductID", DBType = DbType.Int32, Value = pProductID }); }

			// Tables are handled by index: table 0 is the product section and any later table is
			// labelled as general discount.
			DataSet ds = await HelperClass.GetDataSet2(query, lparams);
			decimal grandTotalPromoValues = 0;
			decimal totalPromoValues = 0;
			mCol = 1;
			if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
			{
				// Leaves one blank row under the header before the first section title.
				mRow = mRow + 1;
				for (int j = 0; j < ds.Tables.Count; j++)
				{
					totalPromoValues = 0;
					DataTable dt = ds.Tables[j];
					mCol = 1;
					mRow = mRow + 1;
					excelView.setCellFontBold(mRow, mCol);
					// The section title spans columns 1 and 2.
					excelView.mergeAndAlign(mRow, 1, mRow, 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Center);
					excelView.setCellValue(mRow, mCol, j == 0 ? "Promotional Loss By Product" : "Promotional Loss By General Discount");
					mRow = mRow + 1;

					foreach (DataRow dr in dt.Rows)
					{
						mCol = 1;
                        // Columns 1 to 5 come from dr[0] to dr[4]. ReplaceValue2 (dr[5]) and
                        // Amount (dr[6]) are selected but never written.
                        excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[0]));
                        excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[1]));
                        excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[2]));
                        excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]));
                        excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[4]));
						decimal promoValue = 0;

						// Quantity is shown only in the product section; the general-discount
						// section gets an empty cell, so promoValue stays 0 there.
						if(j == 0)
						{
                            promoValue = DBUtils.SQLObjectGetDecimal(dr[8]);
                            excelView.setCellValue(mRow, mCol++, promoValue);
						}
                        else
                        {
                            excelView.setCellValue(mRow, mCol++, "");       
                        }

						// When quantity is above zero, value is quantity × PromotionalValue; for
						// example, 3 × 2.50 gives 7.50. Otherwise the PromotionalValue is used as
						// is, which covers every general-discount row.
						decimal value = promoValue > 0 ? promoValue * DBUtils.SQLObjectGetDecimal(dr[7]) : DBUtils.SQLObjectGetDecimal(dr[7]);

						excelView.setColFormat(mCol, excelView.getCurrencyFormat());
						excelView.setCellValue(mRow, mCol++, value);
						// The grand total collects across every table, while totalPromoValues is
						// reset per table.
						grandTotalPromoValues = grandTotalPromoValues + value;
						totalPromoValues = totalPromoValues + value;

						mRow++;
					}

					// The section total is written in column 6 (label) and column 7 (amount), on
					// the row directly after the last data row.
					mCol = 6;
					excelView.setRowFontBold(mRow);
                    excelView.setCellValue(mRow, mCol++, "Total:");
                    excelView.setCellValue(mRow, mCol++, totalPromoValues);
					mRow = mRow + 1;
				}
				// Skips one row so the grand total is separated from the last section total.
				mRow = mRow + 1;
				mCol = 6;
				excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Grand Totals:");
                excelView.setCellValue(mRow, mCol++, grandTotalPromoValues);
				mRow = mRow + 1;
			}

            // When ds is null or has no tables, only the header row is converted.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(excelView, header, subHeader, description, Methods.GetCurrentDate(), Methods.GetCurrentDate(), true);
		}
	}
}
