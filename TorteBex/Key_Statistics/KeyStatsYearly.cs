/*
 * Builds a twelve-month revenue workbook that splits accommodation transaction amounts by one
 * reservation dimension, such as nationality, business source, reservation type, booker, payer or
 * market category, and passes it to the report converter. KeyStatsYearlyReport chooses the
 * dimension, writes the two-row month header through printKeyStatsYearlyPerMonthHeader, and builds
 * one SQL statement whose product and reservation-type filters come from
 * getSelectedParametersString. The fields are shared state: mRow and mCol are the write cursor
 * used by the header helper, and mExcelView is the sheet every method writes to.
 * checkBoxInclCompTypes must be set before the SQL text is built, because the filter helper reads
 * it. Each result row fills one month's amount and percentage pair on its item's row, and a row of
 * SUM formulas closes the sheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using Infrastructure.Common.Models;

using BelraBex;
using static BelraBex.SdlCache;


using ClosedXML;

using DatabaseHandlers;
using Infrastructure.Common.Structs;

namespace TorteBex.Key_Statistics
{
    public class KeyStatsYearly
    {
        /// <summary>
        /// Worksheet cursor, 1-based. printKeyStatsYearlyPerMonthHeader writes at mRow - 1 and mRow
        /// and moves mCol on by two per call.
        /// </summary>
        private int mCol = 1, mRow = 1;
        private DateTime mStartDate;
        private ClosedXML mExcelView;
        /// <summary>
        /// Read by getSelectedParametersString to decide whether complimentary reservation types
        /// are filtered out.
        /// </summary>
        private bool checkBoxInclCompTypes;

        /// <summary>
        /// Only the first true flag picks the dimension, checked in this order: nationality,
        /// business source, reservation type, booked by, payment responsibility, market text.
        /// contID becomes the SQL expression for the item key, and contName the expression for its
        /// label, which falls back to 'Unspecified' or 'Guest'.
        /// </summary>
        public async Task<ReportModel> KeyStatsYearlyReport(DateTime pStartDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, List<TypeStruct> pProductTypes)
        {
            checkBoxInclCompTypes = pIncludeCompTypes;
            mStartDate = pStartDate;
            string reportName = "", contID = "", contName = "";
            
            this.mCol = this.mRow = 1;
            // The report always starts on the first of the month. A start of 17 March 2024 covers
            // March 2024 to February 2025 and binds @Date to 1 March 2024.
            mStartDate = new DateTime(mStartDate.Year, mStartDate.Month, 1);

            if(pNationality == true)
            {
                reportName = "Nationality";
                contID = SdlCache.GetSharedTableName("SdContacts") + ".CountryID";
                contName = "isnull((select name from slcountries WITH (NOLOCK) where CountryID=" + SdlCache.GetSharedTableName("SdContacts") + ".CountryID), 'Unspecified')";
            }
            else if(pBusSource == true)
            {
                reportName = "Business Source";
                contID = "X.ReferalID";
                contName = "isnull((select name from SdlReferals WITH (NOLOCK) where ReferalID=X.ReferalID), 'Unspecified')";
            }
            else if(pResType == true)
            {
                reportName = "Reservation Types";
                contID = "X.ReservationTypeID";
                contName = "isnull((select Code from SdlReservationTypes WITH (NOLOCK) where ReservationTypeID=X.ReservationTypeID), 'Unspecified')";
            }
            else if(pBookedBy == true)
            {
                reportName = "Booked By";
                contID = "X.Other_AccountID";
                contName = "isnull((select name from " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) where accountID=X.Other_AccountID), 'Guest')";
            }
            else if(pPayResp == true)
            {
                reportName = "Payment Responsibility";
                contID = "X.Agent_AccountID";
                contName = "isnull((select name from " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) where accountID=X.Agent_AccountID), 'Guest')";
            }
            else if(pResText1 == true)
            {
                reportName = ActiveVenue.ReservationText1.Trim();
                contID = "X.MarketCategoryID";
                contName = "isnull((select Name from SdlMarketCategories WITH (NOLOCK) where MarketCategoryID=X.MarketCategoryID), 'Unspecified')";
            }

            List<string> description = new List<string>();
            List<string> subHeaders = new List<string>();
            string header = "Key Statistics Yearly Per Month";
            description.Add("Key Statistics Yearly Per Month");
            subHeaders.Add(reportName + " from " + mStartDate.ToString("MMMM yyyy") + " to " + mStartDate.AddMonths(11).ToString("MMMM yyyy"));

            mExcelView = new ClosedXML("KeyStatisticsYearlyPerMonth");
            mCol = 1;mRow = 1;

            // Row 1 gets the merged month names and row 2 the Amount and % C. captions. The
            // post-increment leaves mRow at 2, so the header helper writes month names at mRow -
            // 1. Column 1 holds item labels, and mCol ends at 2, the first month column.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFormatText(mRow++);
            mExcelView.setRowFormatText(this.mRow);
            mExcelView.setRowFontBold(this.mRow);
            mExcelView.setColWidth(this.mCol, 17);
            mExcelView.setColFontBold(this.mCol);            
            mExcelView.setColFormatText(this.mCol++);

            // Each call fills two columns, so the twelve months take columns 2 to 25 and leave 26
            // and 27 for totalCol and its percentage.
            for(int i=0; i<12; i++)
            {
                printKeyStatsYearlyPerMonthHeader(mStartDate.AddMonths(i).ToString("MMMM yyyy"));
            }

            decimal gGrandTotal, totalAmount, totalPerc, allToTal = 0;
            int lastID, lastItemID, month = 0, year = 0, totalCol = 26;
            decimal yearTotal=0, yearPercTotal=0;

            int startCol = 2;
            // -2 marks that no item row has been started yet, so the first key change writes no
            // earlier totals.
            lastID = -2;

            string sql, sqlYear, sqlMonth;

            // These refer to the CTE row, so each subquery is bounded to the calendar month of its
            // result row.
            sqlYear = "(YEAR(mycte.DateValue))";
            sqlMonth = "(MONTH(mycte.DateValue))";

            // Base subquery: the sum of non-cancelled, non-transferred amounts on products of
            // ProductTypeType 0. The source reservation must be active, not a no-show, not status
            // 5, not a conference, and must pass the product filter. The IN (...) subquery is left
            // open here, and each use appends more conditions or closes it.
            string strSelectedParameters = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK)  INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdlProductTypes.ProductTypeType = " + 0.ToString() + " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1" +
                    " AND SdTransactions.IsTransferred=" + DatabaseHandler.SQLBoolean(false) +
                    " AND SdTransactions.TransferedFrom_ReservationID in (select Z.reservationid from sdreservations Z WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Z.ContactID where Z.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND Z.NoShow=" + DatabaseHandler.SQLBoolean(false) + " and Z.ReservationStatusID<>" + 5 + " and Z.IsConference=" + DatabaseHandler.SQLBoolean(false) + getSelectedParametersString("Z", pProductTypes);

            // Per-item month amount, read as result column 5. It is the base sum limited to the
            // row's month, plus a null-safe match between the subquery reservation's dimension
            // value and the outer row's. Replace rewrites contID from the outer aliases (the
            // contacts table, X) to the subquery aliases (C, Z). For business source this compares
            // Z.ReferalID with X.ReferalID, and two nulls also count as a match.
            string sqlDimensionAmount = ",(" + strSelectedParameters + " AND SdTransactions.DateEffective >= CONVERT(DATETIME, CONVERT(VARCHAR, " + sqlYear + ") + '-' + CONVERT(VARCHAR, " + sqlMonth + ") + '-1') AND SdTransactions.DateEffective <= DATEADD(DAY, -1, DATEADD(MONTH, 1, (CONVERT(DATETIME, CONVERT(VARCHAR, " + sqlYear + ") + '-' + CONVERT(VARCHAR, " + sqlMonth + ") + '-1')))) and ((" + contID.Replace(SdlCache.GetSharedTableName("SdContacts") + ".", "C.").Replace("X.", "Z.") + " is null and " + contID + " is null) or (" + contID.Replace(SdlCache.GetSharedTableName("SdContacts") + ".", "C.").Replace("X.", "Z.") + " is not null and " + contID + " is not null and " + contID.Replace(SdlCache.GetSharedTableName("SdContacts") + ".", "C.").Replace("X.", "Z.") + "=" + contID + "))))";

            // mycte builds the twelve month starts from @Date by recursion. Result columns are
            // read by index: 0 is the month total over all items, 1 the twelve-month total, 2 the
            // item key, 3 the month, 4 the year, 5 the item's month amount and 6 its label.
            // Grouping also by T.DateEffective can return the same item and month more than once,
            // and ordering by key, year and month keeps those repeats next to each other.
            sql = "WITH mycte AS (\tSELECT CAST(" +
                "@Date" +
                " AS DATETIME) DateValue UNION ALL SELECT DATEADD(MONTH,1,DateValue) FROM mycte WHERE DATEADD(MONTH,1,DateValue) < DATEADD(MONTH,12,@Date)) " +
                "select (" + strSelectedParameters + " AND SdTransactions.DateEffective >= CONVERT(DATETIME, CONVERT(VARCHAR, " + sqlYear + ") + '-' + CONVERT(VARCHAR, " + sqlMonth + ") + '-1') AND SdTransactions.DateEffective <= DATEADD(DAY, -1, DATEADD(MONTH, 1, (CONVERT(DATETIME, CONVERT(VARCHAR, " + sqlYear + ") + '-' + CONVERT(VARCHAR, " + sqlMonth + ") + '-1')))))),(" + strSelectedParameters + ") AND SdTransactions.DateEffective >= @Date AND SdTransactions.DateEffective < DATEADD(MONTH,12,@Date))," + contID + "," + sqlMonth + " as MonthVal," + sqlYear + " as YearVal" +
                sqlDimensionAmount +
                "," + contName +
                " FROM mycte INNER JOIN SdTransactions T WITH (NOLOCK) ON ((MONTH(mycte.DateValue)=(CASE WHEN ((MONTH(T.DateEffective) < MONTH(@Date)) AND (YEAR(T.DateEffective) = YEAR(@Date))) THEN MONTH(@Date) ELSE MONTH(T.DateEffective) END)) AND (YEAR(mycte.DateValue)=(CASE WHEN YEAR(T.DateEffective) < YEAR(@Date) THEN YEAR(@Date) ELSE YEAR(T.DateEffective) END))) INNER JOIN SdReservations X WITH (NOLOCK) " +
                "ON X.ReservationID=T.ReservationID INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = X.ContactID where X.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND X.NoShow=" + DatabaseHandler.SQLBoolean(false) + " and X.ReservationStatusID<>" + 5 + " and X.IsConference=" + DatabaseHandler.SQLBoolean(false) + " and T.DateEffective <= DATEADD(YEAR, 1, @Date) and T.DateEffective >= @Date " + getSelectedParametersString("X", pProductTypes) +
                " group by " + contID + ", YEAR(T.DateEffective), MONTH(T.DateEffective), YEAR(mycte.DateValue), MONTH(mycte.DateValue), T.DateEffective order by " + contID + ", YearVal, MonthVal";

            try
            {
                List<DBParam> parameters = new List<DBParam>();
                DBParam tempParam = new DBParam();
                tempParam.Name = "@Date";
                tempParam.DBType = DbType.DateTime;
                tempParam.Value = mStartDate.Date;
                parameters.Add(tempParam);

                // @Date is bound as a DateTime parameter holding the month-normalized start.
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters));

                foreach (DataRow rR in dt.Rows)
                {
                    this.mCol = 1;
                    // Repeats of the same item, month and year are skipped, so each month cell is
                    // written once. The zero checks let the first row through.
                    if(month== 0 || month != Convert.ToInt32(rR[3]) || year == 0 || year != Convert.ToInt32(rR[4]) || lastID != DBUtils.SQLObjectGetId(rR[2]))
                    {
                        gGrandTotal = DBUtils.SQLObjectGetDecimal(rR[0]);
                        allToTal = DBUtils.SQLObjectGetDecimal(rR[1]);
                        lastItemID = DBUtils.SQLObjectGetId(rR[2]);

                        month = Convert.ToInt32(rR[3]);
                        year = Convert.ToInt32(rR[4]);

                        totalAmount = DBUtils.SQLObjectGetDecimal(rR[5]);

                        // A new item key starts a new sheet row. First, the finished row gets its
                        // year total in column 26 and that total as a percentage of rR[1], the
                        // twelve-month total, in column 27. The divisor is 1 when that total is
                        // zero or negative.
                        if (lastID != lastItemID)
                        {
                            if (lastID != -2)
                            {
                                mExcelView.setCellValue(this.mRow, totalCol, yearTotal);

                                mExcelView.setCellValue(this.mRow, totalCol+1, (yearTotal/(allToTal<=0?1:allToTal))*100);
                            }
                            yearTotal = 0;yearPercTotal = 0;
                            this.mRow++;
                            lastID = lastItemID;
                            mExcelView.setCellValue(this.mRow, 1, DBUtils.SQLObjectGetString(rR[6]));
                        }

                        DateTime monthStart = new DateTime(year, month, 1);

                        int colValue = 0;
                        // Maps the month to its Amount column, and the % column is the next one.
                        // With a start of October 2023, December 2023 lands at 2 + (12 - 10) * 2 =
                        // 6 and January 2024 at 2 + (12 - 10 + 1) * 2 = 8.
                        if (mStartDate.Year == monthStart.Year)
                        {
                            colValue = startCol + ((monthStart.Month - mStartDate.Month) * 2);
                        }
                        else
                        {
                            colValue = startCol + ((12 - mStartDate.Month + monthStart.Month) * 2);
                        }
                        yearTotal += totalAmount;
                        mExcelView.setCellValue(this.mRow, colValue++, totalAmount);

                        // Share of the month's total across all items: 250 of 1000 gives 25. A
                        // zero or negative month total divides by 1 instead.
                        totalPerc = totalAmount / (gGrandTotal <= 0 ? 1 : gGrandTotal) * 100;
                        yearPercTotal += totalPerc;
                        mExcelView.setCellValue(this.mRow, colValue, totalPerc);
                    }
                }
                // The loop writes totals only when the key changes, so the last item's year totals
                // are written here.
                mExcelView.setCellValue(this.mRow, totalCol, yearTotal);

                mExcelView.setCellValue(this.mRow, totalCol + 1, (yearTotal / (allToTal <= 0 ? 1 : allToTal)) * 100);
                // mRow now points at the Total row below the last item.
                this.mRow++;
                mExcelView.setCellValue(this.mRow, 1, "Total");
                mExcelView.setColWidth(totalCol, 15);
                mExcelView.setColWidth(totalCol+1, 12);
                mExcelView.setCellValue(2, totalCol, "Total Amount");
                mExcelView.setCellValue(2, totalCol + 1, "Total % C");

                mExcelView.setColAlignment(totalCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(totalCol + 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

                mExcelView.setColFormat(totalCol, mExcelView.getCurrencyFormat());
                mExcelView.setColFormat(totalCol + 1, "0");

                this.mCol = 2;
                // Thirteen pairs cover the twelve month pairs plus the total pair in columns 26
                // and 27. Each formula sums from row 2 to the last item row. getCellName(2, mCol)
                // runs before mCol++, so both ends name the same column. Row 2 holds caption text,
                // which SUM ignores.
                for (int c = 0; c < 13; c++)
                {
                    this.mExcelView.setCellFormula1(this.mRow, this.mCol, "=Sum(" + this.mExcelView.getCellName(2, this.mCol) + ":" + this.mExcelView.getCellName(this.mRow - 1, this.mCol++) + ")");
                    this.mExcelView.setCellFormula1(this.mRow, this.mCol, "=Sum(" + this.mExcelView.getCellName(2, this.mCol) + ":" + this.mExcelView.getCellName(this.mRow - 1, this.mCol++) + ")");
                }

                mExcelView.setPageOrientation(true);
                mExcelView.setActiveSheetName(reportName);

                // Sorts the item rows by the Total Amount column. The range stops at mRow - 1, so
                // the Total row stays last.
                mExcelView.Sort(2, 1, mRow - 1, totalCol + 1, totalCol, false);
                
                mExcelView.setBordersThin(2, 1, this.mRow, totalCol + 1, System.Drawing.Color.Black, ClosedXML.BorderSide.All);


                mExcelView.FitToPage();
            }
            catch (Exception exception)
            {
                // The caught exception is kept as InnerException, and only its message is copied.
                throw new Exception(exception.Message, exception);
            }
            // pStartDate is passed as given, not the month-normalized value, as the period start.
            // The end month is eleven months after mStartDate.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, subHeaders, description,
                pStartDate, mStartDate.AddMonths(11), true);
        }

        /// <summary>
        /// Writes one month's header at the cursor: the month name merged across two cells in row
        /// mRow - 1, then Amount (currency format) and % C. (whole-number format) in row mRow. It
        /// then moves mCol on by two. Widths and formats are set on whole columns, so data written
        /// later takes them on.
        /// </summary>
        private void printKeyStatsYearlyPerMonthHeader(string pSourceHeader)
        {
            mExcelView.setCellValue(this.mRow - 1, this.mCol, pSourceHeader);
            mExcelView.setColAlignment(this.mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.mergeAndAlign(this.mRow - 1, this.mCol, this.mRow - 1, this.mCol + 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Center);
            mExcelView.setColWidth(this.mCol, 15);
            mExcelView.setColAlignment(this.mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(this.mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(this.mRow, this.mCol++, "Amount");
            mExcelView.setColWidth(this.mCol, 15);
            mExcelView.setColAlignment(this.mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(this.mCol, "0");
            mExcelView.setCellValue(this.mRow, this.mCol++, "% C.");
        }

        /// <summary>
        /// Returns an SQL fragment starting with " AND " for a WHERE clause on the given alias. It
        /// ORs together ProductID tests for each active accommodation product whose type has a
        /// matching TypeID above zero in pProductTypes. For products 3 and 7 on alias X it yields "
        /// AND (X.ProductID = 3 OR X.ProductID = 7)".
        /// </summary>
        private string getSelectedParametersString(string pTableAlias, List <TypeStruct> pProductTypes)
        {
            string strSelectedParameters = "", delimiter;
            delimiter = "";
            // A blank or empty alias gets no dot, which leaves bare column names.
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias += ".";
            }

            if (pProductTypes.Count > 0)
            {
                foreach (SdhProductModel Prod in SdlCache.Products)
                {
                    if (Prod.IsActive)
                    {
                        if (BelraBex.SdhProductType.IsTypeAccommodation(Prod.ProductTypeID))
                        {
                           if (pProductTypes.Find((TypeStruct PT) => PT.TypeID == Prod.ProductTypeID).TypeID > 0)
                            {
                                delimiter = pTableAlias + "ProductID = " + Prod.ProductID.ToString() + " OR ";
                            }
                        }
                    }
                    // delimiter holds the current product's test or stays empty. Clearing it keeps
                    // a skipped product from adding the previous test again.
                    strSelectedParameters += delimiter;
                    delimiter = "";
                }
            }

            if (!string.IsNullOrEmpty(strSelectedParameters.Trim()))
            {
                // Removes the trailing " OR " (four characters) left by the last product.
                strSelectedParameters = strSelectedParameters.Substring(0, (strSelectedParameters.Length - 4));
                strSelectedParameters = " AND (" + strSelectedParameters + ")";
            }
            else
            {
                // When pProductTypes is empty or no product matches, the filter asks for a null
                // ProductID instead of dropping the condition.
                strSelectedParameters = " AND " + pTableAlias + "ProductID IS NULL";
            }            

            // The X and Z aliases used by KeyStatsYearlyReport always pass the alias check, so
            // complimentary reservations are excluded whenever the include flag is false.
            if(this.checkBoxInclCompTypes == false && !pTableAlias.Contains("SdTransactions"))
            {
                strSelectedParameters += " AND " + pTableAlias + "ReservationTypeID" + " <>" + (int)Infrastructure.Common.Enums.ReservationTypes.Complimentary;
            }

            return strSelectedParameters;
        }
    }
}
