using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex;
using TorteBex.ReportConverter;
using BelraBex;
using Converter = TorteBex.ReportConverter.Converter;

namespace TorteBex.POS_And_Stock
{
    public class IncomeByType
    {
        /// <summary>
        /// Display order of table type sections. Any TableType not in this array is
        /// skipped.
        /// </summary>
        private static readonly PosTableType[] mSectionOrder =
        {
            PosTableType.CasualSale,   // 2
            PosTableType.Delivery,     // 4
            PosTableType.InHouse,      // 1
            PosTableType.SitDown,      // 0
            PosTableType.TakeOut       // 3
        };
        private ClosedXML excelView;
        private int mRow;
        private int mCol;

        /// <summary>
        /// Builds the whole sheet in one pass: headers, one section per table type in
        /// mSectionOrder, then a single grand totals row. The instance fields hold the sheet and
        /// cursor, so one instance should not run two reports at once.
        /// </summary>
        public async Task<ReportModel> IncomeByTypeReport(DateTime pStartDate, DateTime pEndDate)
        {
            string header = "Income by Type";
            List<string> description = new List<string>
            {
                "This report displays all tables by table type e.g Sit Down / Sale / Take Out / Delivery",
                "It also displays the sales, expenses and payments on the tables by creation date of the transactions which fall within the user selected period.",
                "This report excludes deleted tables."
            };

            excelView = new ClosedXML("Income by Type");
            mRow = 1;
            mCol = 1;
            renderHeaders();

            // Headers are rendered before the data is loaded, so data rows always start below row
            // 1.
            DataTable data = await loadData(pStartDate, pEndDate);
            IncomeByTypeTotals grandTotals = new IncomeByTypeTotals();
            // Passed by ref because IncomeByTypeTotals is a struct; a by-value copy would lose
            // every section's additions.
            renderSections(data, ref grandTotals);
            // Grand totals are plain values taken from the rounded row values, not formulas, so
            // they stay correct across the blank separator rows and section total rows.
            renderGrandTotals(grandTotals);

            return Converter.ConvertFromExcel(excelView, header, description, pStartDate, pEndDate);
        }

        private void renderHeaders()
        {
            // Headers on their own row, anchored to row 1.
            excelView.setRowFontBold(mRow);
            // Sets the number format before writing the value, so the covers count is held as a
            // number in the sheet.
            excelView.addRowToColumnHeadersRange(mRow);

            excelView.setCellValue(mRow, mCol, "Table Name");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(mCol, "@");
            excelView.setColWidth(mCol, 15);
            mCol++;

            excelView.setCellValue(mRow, mCol, "Terminal");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(mCol, "@");
            excelView.setColWidth(mCol, 15);
            mCol++;

            excelView.setCellValue(mRow, mCol, "Date Created");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setColWidth(mCol, 15);
            mCol++;

            excelView.setColFormat(mCol, "0");
            excelView.setCellValue(mRow, mCol, "No. of Covers");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            excelView.setColWidth(mCol, 15);
            mCol++;

            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Sales(Incl.)");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;

            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Sales(Excl.)");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;

            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Expenses");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;

            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Payments");
            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;
        }

        /// <summary>
        /// Issue the single aggregating SELECT. The CTEs compute per POS-tab
        /// aggregates so the outer SELECT returns one row per tab with the
        /// columns the renderer expects.
        /// <para>
        /// Column order in the result set:
        /// 0:TableTypeID, 1:Name, 2:DateCreated, 3:Covers, 4:PosTerminalIDs (csv),
        /// 5:Sales, 6:SalesTax, 7:Expenses, 8:Payments.
        /// </para>
        /// </summary>
        private async Task<DataTable> loadData(DateTime pStartDate, DateTime pEndDate)
        {
            // TxAgg applies the date window to transactions, while TabTerm reads all non-cancelled
            // transactions of a tab. A tab therefore still shows its terminal when none of its
            // transactions fall in the period. Products and levies count as sales, and their Tax1
            // is summed separately so the caller can derive the ex-tax value.
            string sql = "WITH TxAgg AS ("
                + " SELECT t.PosTabID,"
                + "        SUM(CASE WHEN (t.ProductID IS NOT NULL OR t.LevyID IS NOT NULL) THEN t.Amount ELSE 0 END) AS Sales,"
                + "        SUM(CASE WHEN (t.ProductID IS NOT NULL OR t.LevyID IS NOT NULL) THEN t.Tax1   ELSE 0 END) AS SalesTax,"
                + "        SUM(CASE WHEN  t.ExpenseTypeID IS NOT NULL                      THEN t.Amount ELSE 0 END) AS Expenses,"
                + "        SUM(CASE WHEN  t.PaymentTypeID IS NOT NULL                      THEN t.Amount ELSE 0 END) AS Payments"
                + " FROM SdTransactions t WITH (NOLOCK)"
                + " WHERE t.Cancel_TransactionID IS NULL"
                + "   AND t.DateCreated >= @StartDate AND t.DateCreated <= @EndDate"
                + " GROUP BY t.PosTabID),"
                + " TabTerm AS ("
                + " SELECT t.PosTabID, MIN(t.PosTerminalIDs) AS PosTerminalIDs"
                + " FROM SdTransactions t WITH (NOLOCK)"
                + " WHERE t.Cancel_TransactionID IS NULL"
                + " GROUP BY t.PosTabID)"
                + " SELECT p.TableTypeID,"
                + "        p.Name,"
                + "        p.DateCreated,"
                + "        p.Covers,"
                + "        term.PosTerminalIDs,"
                + "        ISNULL(tx.Sales,    0) AS Sales,"
                + "        ISNULL(tx.SalesTax, 0) AS SalesTax,"
                + "        ISNULL(tx.Expenses, 0) AS Expenses,"
                + "        ISNULL(tx.Payments, 0) AS Payments"
                + " FROM SdPosTabs p WITH (NOLOCK)"
                + " LEFT JOIN TxAgg   tx   ON tx.PosTabID   = p.PosTabID"
                + " LEFT JOIN TabTerm term ON term.PosTabID = p.PosTabID"
                + " WHERE p.TableTypeID IN (@CasualSale, @Delivery, @InHouse, @SitDown, @TakeOut)"
                + "   AND p.IsDeleted = " + DatabaseHandler.SQLBoolean(false)
                + "   AND p.DateCreated >= @StartDate AND p.DateCreated <= @EndDate"
                + " ORDER BY p.TableTypeID, p.DateCreated, p.PosTabID";

            List<DBParam> parameters = new List<DBParam>
            {
                new DBParam { Name = "@StartDate",   DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam { Name = "@EndDate",     DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) },
                new DBParam { Name = "@CasualSale",  DBType = DbType.Int32,    Value = (int)PosTableType.CasualSale },
                new DBParam { Name = "@Delivery",    DBType = DbType.Int32,    Value = (int)PosTableType.Delivery },
                new DBParam { Name = "@InHouse",     DBType = DbType.Int32,    Value = (int)PosTableType.InHouse },
                new DBParam { Name = "@SitDown",     DBType = DbType.Int32,    Value = (int)PosTableType.SitDown },
                new DBParam { Name = "@TakeOut",     DBType = DbType.Int32,    Value = (int)PosTableType.TakeOut }
            };

            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters));
        }

        /// <summary>
        /// Group rows by TypeID, then render each section in the canonical
        /// display order (CasualSale, Delivery, InHouse, SitDown, TakeOut).
        /// Accumulates across sections into pTotals so the caller can render
        /// grand totals once.
        ///
        /// <para>
        /// Rows render in input order (SQL ORDER BY i.e. DateCreated within each
        /// section). The section's "Totals:" row holds =SUM(...) formulas over
        /// the rows above it.
        /// </para>
        /// </summary>
        private void renderSections(DataTable pData, ref IncomeByTypeTotals pTotals)
        {
            // With no rows, nothing is rendered between the headers and the grand totals, and the
            // grand totals are all zero.
            if (pData == null || pData.Rows == null || pData.Rows.Count == 0)
                return;

            Dictionary<int, List<DataRow>> byType = new Dictionary<int, List<DataRow>>();
            foreach (DataRow row in pData.Rows)
            {
                // Row 0 is TableTypeID. Grouping keeps the SQL order within each bucket, so rows
                // stay sorted by DateCreated then PosTabID inside a section.
                int typeId = DBUtils.SQLGetObjectZeroId(row[0]);
                List<DataRow> bucket;
                if (!byType.TryGetValue(typeId, out bucket))
                {
                    bucket = new List<DataRow>();
                    byType[typeId] = bucket;
                }
                bucket.Add(row);
            }

            // Blank separator row only between sections (no leading/trailing).
            bool isFirst = true;
            // The array order, not the SQL ORDER BY on TableTypeID, decides section order. Types
            // with no rows leave no title, totals or separator.
            foreach (PosTableType section in mSectionOrder)
            {
                List<DataRow> sectionRows;
                if (!byType.TryGetValue((int)section, out sectionRows) || sectionRows.Count == 0)
                    continue;

                if (!isFirst)
                    mRow++;
                isFirst = false;

                renderSection(section, sectionRows, ref pTotals);
            }
        }

        /// <summary>
        /// Render one section:
        /// 1. Pre-compute per-row values (Excl-VAT split + rounding) into a
        ///    typed struct.
        /// 2. Render the section title, one row per data row, and the section
        ///    "Totals:" row last (using =SUM() formulas). Grand totals are
        ///    aggregated from the same rounded rows the user sees.
        /// </summary>
        private void renderSection(PosTableType pSection, List<DataRow> pRows, ref IncomeByTypeTotals pTotals)
        {
            // The title sits on its own row in column 1. Data rows follow directly below it.
            mCol = 1;
            mRow++;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol, pSection.ToString());

            SectionRowValues[] values = buildSectionRowValues(pRows);

            // The formula range starts at the section title row and ends
            // at the last data row.
            int firstDataRow = mRow;

            foreach (SectionRowValues v in values)
            {
                mCol = 1;
                mRow++;

                // Grand totals add the same rounded values, including the residual-adjusted
                // SalesExcl, that are written into the cells.
                pTotals.SalesIncl += v.SalesIncl;
                pTotals.SalesExcl += v.SalesExcl;
                pTotals.Expenses  += v.Expenses;
                pTotals.Payments  += v.Payments;
                pTotals.Covers    += v.Covers;

                excelView.setCellValue(mRow, mCol++, v.TableName);
                excelView.setCellValue(mRow, mCol++, v.Terminal);
                // The date is written as dd/MM/yyyy text, which drops the time of day.
                excelView.setCellValue(mRow, mCol++, v.DateCreated.ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, v.Covers);
                excelView.setCellValue(mRow, mCol++, v.SalesIncl);
                excelView.setCellValue(mRow, mCol++, v.SalesExcl);
                excelView.setCellValue(mRow, mCol++, v.Expenses);
                excelView.setCellValue(mRow, mCol++, v.Payments);
            }

            // Per-section "Totals:" row -- live SUM() formulas over the data
            // rows.
            mCol = 3;
            mRow++;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol++, "Totals:");
            // mRow - 1 is the last data row of this section. Each formula references its own
            // column letter through getCellName.
            excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(firstDataRow, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")"); mCol++;
            excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(firstDataRow, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")"); mCol++;
            excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(firstDataRow, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")"); mCol++;
            excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(firstDataRow, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")"); mCol++;
            excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(firstDataRow, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
        }

        /// <summary>
        /// Compute per-row output values: ex-VAT split, round-half-away-from-zero
        /// at 2dp, and expense/payment rounding. The unrounded ex-VAT values drive a
        /// second pass that folds the per-row rounding residual back into the rows
        /// so the section's "Sales(Excl.)" sums to round(rawTotal,2).
        /// </summary>
        private SectionRowValues[] buildSectionRowValues(List<DataRow> pRows)
        {
            // Ex-tax sales is the raw tax-inclusive sum minus the raw tax sum, rounded only
            // afterwards. For example, 115.005 - 15.0006 = 100.0044, which rounds to 100.00.
            int n = pRows.Count;
            SectionRowValues[] values = new SectionRowValues[n];
            decimal rawExclTotal = 0;

            for (int i = 0; i < n; i++)
            {
                DataRow row = pRows[i];
                decimal salesInclRaw = DBUtils.SQLObjectGetDecimal(row[5]);
                decimal salesTaxRaw  = DBUtils.SQLObjectGetDecimal(row[6]);

                // AwayFromZero is set explicitly because decimal Math.Round defaults to banker's
                // rounding. With it, 2.345 becomes 2.35, where the default would give 2.34.
                decimal salesInclRounded = Math.Round(salesInclRaw, 2, MidpointRounding.AwayFromZero);
                decimal salesExclRaw     = salesInclRaw - salesTaxRaw;

                values[i] = new SectionRowValues
                {
                    TableName   = DBUtils.SQLObjectGetString(row[1]),
                    Terminal    = DBUtils.SQLObjectGetString(row[4]),
                    DateCreated = DBUtils.SQLObjectGetDateTime(row[2]),
                    Covers      = DBUtils.SQLGetObjectZeroId(row[3]),
                    SalesIncl   = salesInclRounded,
                    Expenses    = Math.Round(DBUtils.SQLObjectGetDecimal(row[7]), 2, MidpointRounding.AwayFromZero),
                    Payments    = Math.Round(DBUtils.SQLObjectGetDecimal(row[8]), 2, MidpointRounding.AwayFromZero),
                    RawExcl     = salesExclRaw,
                    SalesExcl   = Math.Round(salesExclRaw, 2, MidpointRounding.AwayFromZero)
                };
                // The raw ex-tax values are summed unrounded, so the section target is rounded
                // only once.
                rawExclTotal += salesExclRaw;
            }

            allocateSalesExclResidual(values, rawExclTotal);
            return values;
        }

        /// <summary>
        /// Round-half-away sums of per-row rounded values do not always equal the
        /// rounded total of the same values before rounding. Walk rows in a stable
        /// order (largest residual first for additions, smallest first for
        /// subtractions) and nudge SalesExcl by one cent until the sum matches
        /// round(rawTotal, 2).
        /// </summary>
        private void allocateSalesExclResidual(SectionRowValues[] pValues, decimal pRawExclTotal)
        {
            int n = pValues.Length;
            if (n == 0)
                return;

            // For example, three rows of raw ex-tax 0.333 each round to 0.33, giving a displayed
            // sum of 0.99. The raw total is 0.999, which rounds to 1.00, so one cent is added.
            decimal targetRounded = Math.Round(pRawExclTotal, 2, MidpointRounding.AwayFromZero);
            decimal currentRounded = 0;
            for (int i = 0; i < n; i++)
                currentRounded += pValues[i].SalesExcl;

            // Each adjustment is one cent; the residual is therefore integer
            // multiples of 0.01.
            int adjustments = (int)Math.Round((targetRounded - currentRounded) / 0.01m, 0, MidpointRounding.AwayFromZero);
            if (adjustments == 0)
                return;

            int[] order = new int[n];
            for (int i = 0; i < n; i++)
                order[i] = i;

            bool isAdding = adjustments > 0;

            // Sort by residual in a stable direction so we apply adjustments
            // deterministically. When isAdding, the rows where rounding
            // went DOWN (residual positive) gain back a cent first.
            Array.Sort(order, (a, b) => {
                // The residual is the raw value minus the rounded value. A positive residual means
                // the row was rounded down.
                decimal rA = pValues[a].RawExcl - pValues[a].SalesExcl;
                decimal rB = pValues[b].RawExcl - pValues[b].SalesExcl;
                int cmp = isAdding ? rB.CompareTo(rA) : rA.CompareTo(rB);
                if (cmp != 0) return cmp;
                // Ties fall back to the row index, so equal residuals always give the same order
                // between runs.
                return a.CompareTo(b);
            });

            decimal step = isAdding ? 0.01m : -0.01m;
            int remaining = Math.Abs(adjustments);
            for (int i = 0; i < remaining; i++)
            {
                // The modulo wraps around if more cents are needed than there are rows. Each row
                // then receives a further cent in the same order.
                int rowIndex = order[i % n];
                pValues[rowIndex].SalesExcl += step;
            }
        }

        private void renderGrandTotals(IncomeByTypeTotals pTotals)
        {
            // Aligned to the same columns as the section totals rows, with the label in column 3.
            mCol = 3;
            mRow++;
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol++, "Grand Totals:");
            excelView.setCellValue(mRow, mCol++, pTotals.Covers);
            excelView.setCellValue(mRow, mCol++, pTotals.SalesIncl);
            excelView.setCellValue(mRow, mCol++, pTotals.SalesExcl);
            excelView.setCellValue(mRow, mCol++, pTotals.Expenses);
            excelView.setCellValue(mRow, mCol++, pTotals.Payments);
        }

        /// <summary>
        /// Pre-rounded per-row aggregates returned by buildSectionRowValues. Shared
        /// between the renderer loop (per-row cells) and the residual allocator.
        /// </summary>
        private struct SectionRowValues
        {
            public string TableName;
            public string Terminal;
            public DateTime DateCreated;
            public int Covers;
            public decimal SalesIncl;
            public decimal SalesExcl;
            public decimal Expenses;
            public decimal Payments;
            /// <summary>
            /// Kept alongside the rounded SalesExcl so the residual per row can be recomputed while
            /// sorting.
            /// </summary>
            public decimal RawExcl;  // unrounded -- drives allocateSalesExclResidual
        }

        /// <summary>
        /// A value type, so it must be passed by ref to accumulate across sections.
        /// </summary>
        private struct IncomeByTypeTotals
        {
            public int Covers;
            public decimal SalesIncl;
            public decimal SalesExcl;
            public decimal Payments;
            public decimal Expenses;
        }
    }
}
