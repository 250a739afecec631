/*
 * Builds an "Income by Sales Type" spreadsheet report of POS product sales over a date range and
 * returns it converted to a ReportModel. IncomeBySalesTypeReport stores the range, creates the
 * sheet and resets the cursor, then awaits printRevenueBySalesTypeReport, which writes the header
 * row, runs one SQL query and writes one row per transaction line. A totals row is written after
 * each run of consecutive rows with the same sales type. For each row, getTaxPercent and removeTax
 * derive the tax-exclusive sales value from the tax rate of the product's category.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using ClosedXML.Excel;

using DatabaseHandlers;

using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

using BelraBex;
using System.Text;

namespace TorteBex.POS_And_Stock {
	/// <summary>
	/// The fields hold state for one report run, so IncomeBySalesTypeReport must set them before
	/// the print step reads them.
	/// </summary>
	public class IncomeBySalesType {

		/// <summary>
		/// Sheet being filled. It is replaced on every call to IncomeBySalesTypeReport and handed
		/// to the converter once printing ends.
		/// </summary>
		private ClosedXML	mExcelView;
		/// <summary>
		/// Write cursor: the 1-based row and column of the next cell. Header and data writes
		/// advance it with post-increment.
		/// </summary>
		private int			mRow;
		private int			mCol;
		/// <summary>
		/// Reporting range. The print step widens it to whole days before the query uses it.
		/// </summary>
		private DateTime	mStart;
		private DateTime	mEnd;

		/// <summary>
		/// pStatusID selects the rows: 1 gives Sit Downs, 2 Take Outs and 3 Cash Sales. Any other
		/// value applies no sales-type filter.
		/// </summary>
		public async Task<ReportModel> IncomeBySalesTypeReport(DateTime pStartDate, DateTime pEndDate, int pStatusID) {
			mStart			= pStartDate;
			mEnd			= pEndDate;

			List<string> description = new List<string>();
			string header = "Income by Sales Type";
			description.Add("This report displays a list of your POS income by Sales Type (Sit Downs, Take Outs or Cash Sales) which were created in between the user selected period. The report is ordered by date and then by table ID.");
			// Each call starts from a new sheet and resets the cursor to cell (1,1), so earlier
			// output does not carry over.
			mExcelView		= new ClosedXML("Income by Sales Type");
			mRow			= 1;
			mCol			= 1;
			// Conversion has to wait until printing has completed, because it reads the finished
			// sheet.
			await printRevenueBySalesTypeReport(pStatusID);
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		private async Task printRevenueBySalesTypeReport(int pStatusID) {
			// Widens the range to whole days. For example, an end of 14:30 on some day becomes
			// 23:59:59 on that day, and the start drops to midnight, so the inclusive query bounds
			// cover every transaction on both days.
			mStart		= mStart.Date;
			mEnd		= mEnd.Date.AddDays(1).AddSeconds(-1);

			// Header row: each column's width, alignment and number format is set here, so data
			// cells written later in that column inherit it.
			mExcelView.setRowFontBold(mRow);
			mExcelView.addRowToColumnHeadersRange(mRow);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setColWidth(mCol, 13);
			mExcelView.setCellValue(mRow, mCol++, "Sales Type");
			mExcelView.setRowFontBold(mRow);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setColWidth(mCol, 13);
			mExcelView.setCellValue(mRow, mCol++, "Table Name");
			mExcelView.setColWidth(mCol, 13);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Terminal Id");
			mExcelView.setColWidth(mCol, 22);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "User");
			mExcelView.setColWidth(mCol, 12);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			// This date format is set on the column, but the data rows write the date as a string
			// (see the effective-date cell below).
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setCellValue(mRow, mCol++, "Effective Date");
			mExcelView.setColWidth(mCol, 10);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Folio");
			mExcelView.setColWidth(mCol, 20);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Category");
			mExcelView.setColWidth(mCol, 20);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Sub Category");
			mExcelView.setColWidth(mCol, 22);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Product");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
			mExcelView.setColWidth(mCol, 8);
			mExcelView.setCellValue(mRow, mCol++, "Quantity");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColWidth(mCol, 18);
			mExcelView.setCellValue(mRow, mCol++, "Cost Price / Unit (Excl.)");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColWidth(mCol, 12);
			mExcelView.setCellValue(mRow, mCol++, "Unit Price");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColWidth(mCol, 14);
			mExcelView.setCellValue(mRow, mCol++, "Total Sales (Excl.)");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColWidth(mCol, 14);
			mExcelView.setCellValue(mRow, mCol++, "Total Sales (Incl.)");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColWidth(mCol, 17);
			mExcelView.setCellValue(mRow, mCol++, " Gross Profit (Excl.)");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColWidth(mCol, 18);
			// The last header cell also post-increments mRow, so data starts on row 2.
			mExcelView.setCellValue(mRow++, mCol++, "Gross Profit % (Excl.)");

			// Column resets to 1 so the data loop begins at the first column.
			mCol = 1;

			// Failures from the query or while writing rows are wrapped below. The header writes
			// above sit outside this block.
			try {
				StringBuilder sqlQ = new StringBuilder();
				sqlQ.Append("SELECT"																																																																																															);
				// Classifies each tab by its name. The "Take Out" test runs first, so a name
				// containing both phrases counts as Take Out, and any tab matching neither phrase
				// is Sit Down.
				sqlQ.Append(" CASE WHEN tab.Name LIKE '%Take Out%' THEN 'Take Out' WHEN tab.Name LIKE '%Sale%' THEN 'Cash Sale' ELSE 'Sit Down' END  AS 'Sales Type'"																																																			);
				sqlQ.Append(",T.POSTerminalIds"																																																																																													);
				// LTRIM removes the leading space left when FirstName is null or empty.
				sqlQ.Append(",LTRIM((SELECT ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '') FROM SdUsers U WITH (NOLOCK) WHERE U.UserId = T.UserId)) AS Staff"																																																			);
				sqlQ.Append(",T.DateEffective"																																																																																													);
				sqlQ.Append(",T.ReservationId"																																																																																													);
				// Uses the transaction's own CategoryID when it matches a product type, and
				// otherwise falls back to the product's ProductTypeId.
				sqlQ.Append(",ISNULL((SELECT PT.Name FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeId = T.CategoryID), (SELECT PT.Name FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeId = (SELECT ProductTypeId FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId=T.ProductId))) AS Category");
				sqlQ.Append(",(SELECT Name FROM SdlSubCategories SC WITH (NOLOCK) WHERE SC.SubCategoryID = (SELECT SubCategoryId FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId=T.ProductId)) AS SubCategory"																																						);
				sqlQ.Append(",T.Comments"																																																																																														);
				sqlQ.Append(",T.Quantity"																																																																																														);
				sqlQ.Append(",T.UnitPrice"																																																																																														);
				sqlQ.Append(",T.Amount"																																																																																															);
				sqlQ.Append(",T.CostPrice"																																																																																														);
				sqlQ.Append(",T.Amount - T.CostPrice"																																																																																											);
				sqlQ.Append(",ISNULL(CAST((((T.Amount / NULLIF((T.CostPrice * T.Quantity), 0)) - 1) * 100) AS NVARCHAR) + '%', 'No Cost Price')"																																																	);
				sqlQ.Append(",tab.Name"																																																																																															);
				// Result column 15 uses the same fallback but returns the ProductTypeId. It is the
				// key passed to getTaxPercent for each row.
				sqlQ.Append(",ISNULL((SELECT ProductTypeId FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeId = T.CategoryID), (SELECT ProductTypeId FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeId = (SELECT ProductTypeId FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId=T.ProductId))) AS Category");

				sqlQ.Append(" FROM SdTransactions T WITH (NOLOCK)"																																																																																							);
				sqlQ.Append(" INNER JOIN SdPosTabs tab WITH (NOLOCK) ON T.PosTabID = tab.PosTabID"																																																																															);
				// Both bounds are inclusive, which is why the end was moved to 23:59:59.
				sqlQ.Append(" WHERE T.DateEffective >= @Start AND T.DateEffective <= @End");
				sqlQ.Append(" AND T.ProductId IS NOT NULL");
				// Excludes cancelled lines and keeps only products whose product type has
				// ProductTypeType 1.
				sqlQ.Append(" AND T.Cancel_TransactionId IS NULL");
				sqlQ.Append(" AND T.ProductId IN (SELECT P.ProductId FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeId IN (SELECT PT.ProductTypeId FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType=" + 1 + "))");
				// These name tests mirror the CASE above, so the filtered set agrees with the
				// Sales Type label shown on each row.
				if (pStatusID == 3) {//this will run the report for Cash sales only.
				 	sqlQ.Append(" AND T.PosTabID IN (SELECT tab.PosTabID FROM SdPosTabs tab WITH (NOLOCK) WHERE tab.Name LIKE '%Sale%')");
					} else if (pStatusID == 2) {//this will run the report for Take Outs only.
					sqlQ.Append(" AND T.PosTabID IN (SELECT tab.PosTabID FROM SdPosTabs tab WITH (NOLOCK) WHERE tab.Name LIKE '%Take Out%')");
					} else if (pStatusID == 1) {// this will run the report for Sit Downs only.
					sqlQ.Append(" AND T.PosTabID NOT IN (SELECT tab.PosTabID FROM SdPosTabs tab WITH (NOLOCK) WHERE (tab.Name LIKE '%Sale%' OR tab.Name LIKE '%Take Out%'))");
				} //else is when we want to list all tabs as not filter was applied
				// Rows are ordered by tab creation, not by sales type. The same type can therefore
				// appear in several separate runs, and each run gets its own totals row.
				sqlQ.Append(" ORDER BY tab.DateCreated ASC, tab.PosTabID"																																																																																											);

				// Sales type of the current group. It starts empty, so the first row always counts
				// as a group change.
				string tempRevName = "";
				string str;

					List<DBParam> parameters = new List<DBParam>() { new DBParam() {
						Name = "@Start",
						DBType = DbType.DateTime,
						Value = mStart
					}, new DBParam() {
						Name = "@End",
						DBType = DbType.DateTime,
						Value = mEnd
					}};


					DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlQ.ToString(), parameters));

					decimal costPriceExcl = 0;
					decimal unitPriceTotal = 0;
					decimal grandTotal = 0;
					decimal SalesExclTotal = 0;
					decimal SalesInclTotal = 0;
					decimal grossPerc = 0;
					// These are 1-based sheet columns that match the header layout. "Totals :"
					// goes under Product, and the sums go under the cost, unit price, sales, gross
					// profit and percentage columns.
					int totalColTextIndex = 9, totalCostPriceExclIndex = 11, totalUnitPriceIndex = 12,
					totalSalesExclIndex = 13, totalSalesInclIndex = 14, totalColAmountIndex = 15, totalGrossPercIndex = 16;
					// Stays false until the first row has been seen, so no totals row is written
					// before any data.
					bool printTotals = false;

					/*** Print the Revnue data ***/
					foreach (DataRow D in dt.Rows) {
						mCol = 1;

						/* set the tempRevName as the current Revenue Name */
						str = DBUtils.SQLObjectGetString(D[0]) == "" ? "< None >" : DBUtils.SQLObjectGetString(D[0]).Trim();
						// A type change closes the previous group: its totals are written, the
						// accumulators are cleared, and the new type is recorded.
						if (str != tempRevName) {
							if (printTotals) {
								/* Totals */
								mExcelView.setRowFontBold(mRow);
								mExcelView.setCellAlignment(mRow, totalColTextIndex, XLDrawingHorizontalAlignment.Right);
								mExcelView.setCellValue(mRow, totalColTextIndex, "Totals :");
								mExcelView.setColFormat(totalCostPriceExclIndex, mExcelView.getCurrencyFormat());
								mExcelView.setCellValue(mRow, totalCostPriceExclIndex, costPriceExcl);
								mExcelView.setColFormat(totalUnitPriceIndex, mExcelView.getCurrencyFormat());
								mExcelView.setCellValue(mRow, totalUnitPriceIndex, unitPriceTotal);

								mExcelView.setColFormat(totalSalesExclIndex, mExcelView.getCurrencyFormat());
								mExcelView.setCellValue(mRow, totalSalesExclIndex, SalesExclTotal);
								mExcelView.setColFormat(totalSalesInclIndex, mExcelView.getCurrencyFormat());
								mExcelView.setCellValue(mRow, totalSalesInclIndex, SalesInclTotal);
								mExcelView.setColFormat(totalColAmountIndex, mExcelView.getCurrencyFormat());
								mExcelView.setCellValue(mRow, totalColAmountIndex, grandTotal);
								// The group percentage is total gross profit over total
								// tax-exclusive sales, not the average of the row percentages.
								// Rows with 100 and 200 sales and 40 and 50 profit give 90 / 300 =
								// 30.00%. The divisor becomes 1 when sales are zero or negative,
								// which avoids dividing by zero.
								mExcelView.setCellValue(mRow, totalGrossPercIndex, ((grandTotal / (SalesExclTotal <= 0 ? 1 : SalesExclTotal)) * 100).ToString("0.00") + "%");

								costPriceExcl = 0;
								unitPriceTotal = 0;
								grandTotal = 0;
								SalesExclTotal = 0;
								SalesInclTotal = 0;
								grossPerc = 0;
								// Two increments leave one blank row between a totals row and the
								// next group.
								mRow++;
								mRow++;
							} else {
								printTotals = true;
							}

							tempRevName = str;
						}

						// Folio comes from ReservationId. Values of zero or less leave the cell
						// blank.
						int folio = DBUtils.SQLObjectGetId(D[4]);
						decimal total = DBUtils.SQLObjectGetDecimal(D[12]);
						// Result column 10 is the tax-inclusive Amount. With Amount 115 and a 15%
						// tax rate, removeTax gives 115 / 1.15 = 100.
						decimal salesExcl = removeTax(DBUtils.SQLObjectGetDecimal(D[10]), await getTaxPercent(DBUtils.SQLObjectGetId(D[15])));
						decimal salesIncl = DBUtils.SQLObjectGetDecimal(D[10]);
						// Gross profit is tax-exclusive sales minus result column 11 (CostPrice).
						// Sales of 100 with a cost of 60 give 40.
						decimal totCostAmountExcl = removeTax(DBUtils.SQLObjectGetDecimal(D[10]), await getTaxPercent(DBUtils.SQLObjectGetId(D[15]))) - DBUtils.SQLObjectGetDecimal(D[11]);
						decimal totCostExcl = DBUtils.SQLObjectGetDecimal(D[11]);
						decimal UnitPrice = DBUtils.SQLObjectGetDecimal(D[9]); ;
						decimal totSalesIncl = DBUtils.SQLObjectGetDecimal(D[10]);
						// Row margin on sales: 40 / 100 × 100 = 40.00%. When sales are zero or
						// less it divides by 1, so the value equals the profit × 100.
						decimal grossPercRow = (totCostAmountExcl / (salesExcl <= 0 ? 1 : salesExcl)) * 100;

						// Result columns are reordered to fit the header: the tab name (14) is
						// placed second, and Comments (7) is shown as Product.
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[0]));
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[14]));
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[1]));
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[2]));
						// The effective date is written as text, so the column's date format does
						// not apply to it.
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(D[3]).ToString());
						mExcelView.setCellValue(mRow, mCol++, folio > 0 ? folio.ToString() : "");
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[5]));
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[6]));
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[7]));
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(D[8]));
						mExcelView.setCellValue(mRow, mCol++, totCostExcl);
						mExcelView.setCellValue(mRow, mCol++, UnitPrice);
						mExcelView.setCellValue(mRow, mCol++, salesExcl.ToString());
						mExcelView.setCellValue(mRow, mCol++, totSalesIncl);
						mExcelView.setCellValue(mRow, mCol++, totCostAmountExcl);
						mExcelView.setCellValue(mRow, mCol++, grossPercRow.ToString("0.00") + "%");

						// Running sums for the current group; they are cleared whenever the sales
						// type changes.
						costPriceExcl += totCostExcl;
						unitPriceTotal += UnitPrice;

						SalesExclTotal += salesExcl;
						SalesInclTotal += totSalesIncl;
						grandTotal += totCostAmountExcl;
						grossPerc += grossPercRow;

						mRow++;
					}

					// The loop writes totals only when a new group begins, so the last group's
					// totals are written here. When there are no rows, only the header remains.
					if (dt.Rows.Count > 0) {
						/* print the Group total after the last row */

						/* Totals */
						mExcelView.setRowFontBold(mRow);
						mExcelView.setCellAlignment(mRow, totalColTextIndex, XLDrawingHorizontalAlignment.Right);
						mExcelView.setCellValue(mRow, totalColTextIndex, "Totals :");
						mExcelView.setColFormat(totalCostPriceExclIndex, mExcelView.getCurrencyFormat());
						mExcelView.setCellValue(mRow, totalCostPriceExclIndex, costPriceExcl);
						mExcelView.setColFormat(totalUnitPriceIndex, mExcelView.getCurrencyFormat());
						mExcelView.setCellValue(mRow, totalUnitPriceIndex, unitPriceTotal);

						mExcelView.setColFormat(totalSalesExclIndex, mExcelView.getCurrencyFormat());
						mExcelView.setCellValue(mRow, totalSalesExclIndex, SalesExclTotal);
						mExcelView.setColFormat(totalSalesInclIndex, mExcelView.getCurrencyFormat());
						mExcelView.setCellValue(mRow, totalSalesInclIndex, SalesInclTotal);
						mExcelView.setColFormat(totalColAmountIndex, mExcelView.getCurrencyFormat());
						mExcelView.setCellValue(mRow, totalColAmountIndex, grandTotal);
						mExcelView.setCellValue(mRow, totalGrossPercIndex, ((grandTotal / (SalesExclTotal <= 0 ? 1 : SalesExclTotal)) * 100).ToString("0.00") + "%");
					}

			} catch(Exception e) {
				// Wraps the original exception as the inner exception so the caller still sees the
				// cause.
				throw new Exception("Could not run report", e);
			}
		}

		/// <summary>
		/// Returns the Percentage of the tax linked to the product type where IsMainCategory is
		/// false. When several rows match, the last one wins, and when none match the result is 0.
		/// The data loop calls this twice for every row, once for each tax-exclusive figure.
		/// </summary>
		private async Task<decimal> getTaxPercent(int productTypeID) {
			decimal taxPercent = 0;
			foreach (DataRow row in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = " + productTypeID + " AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(false), "")).Rows) {
				// An empty value, for example from a DBNull, is read as 0. Any other text must
				// parse as a decimal, or the exception surfaces through the report's wrapper.
				taxPercent = row[0].ToString().Length > 0 ? decimal.Parse(row[0].ToString()) : 0;
			}

			return taxPercent;
		}

		/// <summary>
		/// Removes tax from a tax-inclusive amount by dividing by (1 + rate/100). A 0% rate returns
		/// the amount unchanged.
		/// </summary>
		private decimal removeTax(decimal pAmmount, decimal pTaxPercentage) {
			return pAmmount / (1 + (pTaxPercentage / 100));
		}
	}
}
