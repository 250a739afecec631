/*
 * Builds a spreadsheet of each rate's percentage share of monthly income over the 12 months from
 * the start month, then converts it into a report model. A header row holds the month labels and a
 * total column. Each active cached rate gets a row, plus a final catch-all row named "Inactive".
 * Rows from the "RateOccupancy" stored procedure are summed into matching rows, monthly totals are
 * computed, and each cell becomes the rate's value divided by that month's total. The sheet and
 * its row and column cursor are instance fields that are reset on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using BelraBex;

namespace TorteBex.Marketing
{
    public class IncomePercentageByRate
    {
        /// <summary>
        /// Created anew on every call to the report method.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// The column and row cursors are 1-based, and mCol is usually advanced just after a cell
        /// is written.
        /// </summary>
        private int mCol;
        private int mRow;
        public async Task<ReportModel> IncomePercentageByRateReport(DateTime pStartDate, int pAccountID)
        {
            //Report info
            List<string> description = new List<string>();
            // The account name is added only for a positive account ID, so zero or negative means
            // no account suffix.
            string header = "Income % by Rate" + (pAccountID > 0 ? " for " + BelraBex.GarletorAccount.GetAccountName(pAccountID) : "");
            description.Add(@"This report displays all rate tables that have been used on reservations and then calculates the percentage each contributed to the total income generated for a month.");
            description.Add(@"Accommodation income was used as the only criteria when doing the calculation. The report produces a 12 month running figure starting from the month selected.");
            description.Add(@"Past and future performance can thus be measured.");

            //Create excel object
            mExcelView = new ClosedXML("Income % by Rate");

            // Row 1 is the header row, so rate rows start at row 2.
            mRow = 1;
            mCol = 1;

            //Set Col header(rate)
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColFontBold(mCol);
            // Column 1 holds rate names, and the post-increment leaves the cursor at column 2 for
            // the first month.
            mExcelView.setColWidth(mCol++, 25);

            //Row header
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFormat(mRow, "MMM yyyy");
            mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Center);

            //One column per month
            for (int g = 0; g < 12; g++)
            {
                mExcelView.setColWidth(mCol, 10);
                // Months run from the start month plus 0 to plus 11 in columns 2 to 13, which
                // leaves column 14 for the total.
                mExcelView.setCellValue(mRow, mCol++, pStartDate.AddMonths(g).ToString("MMM yyyy"));
            }

            //Column for totals
            mExcelView.setColWidth(mCol, 10);
            // The post-increment moves the cursor to row 2 for the rate rows.
            mExcelView.setCellValue(mRow++, mCol, "Total");

            // If no rate names are cached, the sheet keeps only its header row.
            if (BelraBex.GarletorCache.RateNames != null)
            {
                //Set up Struct to hold rate, and populate normal rates
                List<rateInfo> rates = new List<rateInfo>();
                foreach (BrameviaRateNameModel a in GarletorCache.RateNames)
                {
                    // Inactive rate names get no row, so their revenue is later found unmatched
                    // and goes to the "Inactive" row.
                    if (a.IsActive)
                    {
                        rateInfo r = new rateInfo();
                        r.Name = a.Name;
                        r.RatenameID = a.RateNameID;
                        // Holds 12 zero slots, indexed by the month offset from the start date.
                        r.Months = new List<int>();
                        for (int i = 0; i < 12; i++)
                        {
                            r.Months.Add(0);
                        }
                        rates.Add(r);
                    }
                }

                //Add in the row for dummy rate (representing a non existant/deleted rate) still being used to book
                rateInfo dummyRate = new rateInfo();
                dummyRate.Name = "Inactive";
                dummyRate.RatenameID = 0;
                dummyRate.Months = new List<int>();
                for (int i = 0; i < 12; i++)
                {
                    dummyRate.Months.Add(0);
                }
                // This row is added last, so rates[rates.Count - 1] below always refers to it.
                rates.Add(dummyRate);

                //Get revenue
                try
                {
                    List<DBParam> param = new List<DBParam>
                    {
                        new DBParam {Name = "@Date", DBType = DbType.DateTime, Value = pStartDate},
                        new DBParam {Name = "@AccID", DBType = DbType.Int32, Value = pAccountID}
                    };

                    // Column 0 of each result row is read as a rate ID, column 1 as a month index
                    // used directly into Months (it must be 0 to 11), and column 2 as an integer
                    // value.
                    DataTable dt = HelperClass.GetDataSetTable(
                        await HelperClass.GetDataSetStoredProcedure2("RateOccupancy", param));

                    foreach (DataRow r in dt.Rows)
                    {
                        int rateNameID = DBUtils.SQLObjectGetId(r[0]);

                        //if no rate id no point processing
                        if (rateNameID > 0)
                        {
                            //Get month number
                            int index = Convert.ToInt32(r[1]);

                            //How much was the rate worth
                            int rateVal = Convert.ToInt32(r[2]);

                            // Matching stops at the first row with the same ID.
                            bool found = false;

                            //Lets match revenue up to the respective rate table row
                            for (int i = 0; i < rates.Count; i++)
                            {
                                if (rates[i].RatenameID == rateNameID)
                                {
                                    found = true;
                                    // Months is a List, a reference type, so this updates the
                                    // shared list even though rates[i] returns a copy of the
                                    // struct.
                                    rates[i].Months[index] += rateVal;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                //Rate does no exist. Assing its revenue to the dummy rate row
                                rates[rates.Count - 1].Months[index] += rateVal;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any query, conversion or index failure surfaces wrapped in this exception.
                    throw new Exception("Could not run report", ex);
                }

                //Get the total for each month
                List<int> monthTotals = new List<int>();
                foreach (rateInfo a in rates)
                {
                    for (int x = 0; x < 12; x++)
                    {
                        // The list grows during the first rate's pass. Because the dummy row
                        // always exists, it ends with exactly 12 entries.
                        if (monthTotals.Count == x)
                            monthTotals.Add(0);

                        monthTotals[x] += a.Months[x];
                    }
                }

                //Add rows of rates to excel
                decimal val;
                decimal rowTotal = 0;
                foreach (rateInfo c in rates)
                {
                    mCol = 1;
                    rowTotal = 0;
                    mExcelView.setCellValue(mRow, mCol++, c.Name);

                    for (int x = 0; x < 12; x++)
                    {
                        // For example, 300 out of a month total of 1200 gives 0.25, which the row
                        // format shows as 25.0%.
                        val = getPercentage(c.Months[x], monthTotals[x]);
                        rowTotal += val;
                        mExcelView.setCellValue(mRow, mCol++, val);
                    }

                    mExcelView.setRowFormat(mRow, "0.0%");
                    mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Center);

                    // This is the plain average of the twelve monthly shares. For example, 0.5 in
                    // one month and 0 in the rest gives about 0.0417.
                    mExcelView.setCellValue(mRow, mCol, rowTotal / 12);

                    mCol++;
                    mRow++;
                }

                mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            }

            // The start date is passed as both ends of the report range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }        

        private decimal getPercentage(int pVal, int pTotalVal)
        {
            // A total of zero or less is replaced with 1, so a month with no income yields 0
            // rather than a division error.
            return ((decimal)pVal / (decimal)(pTotalVal <= 0 ? 1 : pTotalVal));
        }

        /// <summary>
        /// Name and ID come from the cached rate name, or "Inactive" and 0 for the catch-all row.
        /// </summary>
        private struct rateInfo
        {
            public string Name;
            public int RatenameID;
            public List<int> Months;
        }
    }
}
