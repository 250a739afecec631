/*
 * Builds a turnover sheet from active reservations at the active venue whose arrival date, or
 * departure date when pDeparture is set, falls in a chosen period. SummarisedByResDateReport
 * resets the sheet and its cursors, awaits doTurnOver, then hands the sheet to the report
 * converter. doTurnOver gets reservation IDs from getFoliosFromResTurnOver and uses
 * selectDistinctIDs to find which non-accommodation products, levies, payment types and expense
 * types occur in their transactions. Those ID lists set the dynamic columns of one header row. It
 * then writes one row per reservation, filling each money cell through getAmount, and ends with a
 * totals row. The instance fields carry the sheet, the cursors and the product count between these
 * methods, and each report run resets them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BelraBex;
using Infrastructure.Common.Models;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using ClosedXML.Excel;

namespace TorteBex.Transactions
{
    public class SummarisedByResDate
    {
        /// <summary>
        /// Sheet being built. It is recreated by each report call and passed to the converter once
        /// doTurnOver has filled it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor. While the header is written it is a 1-based sheet column; while a
        /// reservation's values are filled it is reused as a 0-based index into mDataRow.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Sheet row cursor, 1-based. Row 1 is the header, data rows follow it, and the totals row
        /// is written last at the row after the final data row.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Period copy. doTurnOver passes these fields, not its own parameters, to
        /// getFoliosFromResTurnOver.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Count of non-accommodation product IDs, written by selectDistinctIDs("ProductID") and
        /// read by doTurnOver to trim that array. It is reset to 0 before each run, so it stays 0
        /// when no such product is found.
        /// </summary>
        private int mNonAccomProductArraySize;

        /// <summary>
        /// Holds every data row before any is written to the sheet, so a second pass can both write
        /// the rows and add up the column totals.
        /// </summary>
        private DataSet mDataSet;
        /// <summary>
        /// Reused buffer of one row's values, sized to the full column count. Each reservation
        /// overwrites every slot before the row is added, so no value carries over from the
        /// previous reservation.
        /// </summary>
        private object[] mDataRow;

        public async Task<Infrastructure.Common.Models.ReportModel> SummarisedByResDateReport(DateTime pStartDate, DateTime pEndDate, bool pDeparture)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            List<string> description = new List<string>();
            string header = "Summarised by Reservation Date";
            description.Add("This enables the establishment to view the turnover for all guests within the user defined period, either where the Arrival date or the departure date falls in between the user specified period.");
            description.Add("All other reservations and transactions will be ignored.");
            mExcelView = new ClosedXML("Turn Over by Reservation Date");
            // Sheet addresses are 1-based, so both cursors start at 1 for the header row.
            mCol = 1;
            mRow = 1;

            // All writing to mExcelView happens inside doTurnOver. When no reservation matches,
            // the sheet stays empty and the converter receives only the header and description.
            await doTurnOver(pStartDate, pEndDate, pDeparture);
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Collects the matching reservations and the IDs that define the dynamic columns. It
        /// writes the header, buffers one row per reservation in mDataSet, then writes those rows
        /// and a totals row. Nothing is written when no reservation matches.
        /// </summary>
        private async Task doTurnOver(DateTime pStartDate, DateTime pEndDate, bool pDeparture)
        {
            int j;
            int b;
            int index = 0;
            int[] tmp = null;
            int[] LevyIDArray = null;
            int objSize = 0;
            mNonAccomProductArraySize = 0;
            // Returns null when no reservation matches, and that skips the whole block below,
            // header included.
            string[] folioArray = await getFoliosFromResTurnOver(mStartDate, mEndDate, true, pDeparture);
            int[] NonAccomProductIDArray;
            int[] PaymentIDArray;
            int[] ExpenseIDArray;


            if (folioArray != null)
            {

                // The returned array has one slot for every distinct product ID. selectDistinctIDs
                // skips accommodation products, which leaves zeros at the end, and it sets
                // mNonAccomProductArraySize to the number it kept.
                NonAccomProductIDArray = await selectDistinctIDs("ProductID", folioArray);
                // Compacts the array by keeping only the filled slots. For example, distinct
                // products 5 (accommodation), 7 and 9 give [7, 9, 0] with size 2, which becomes
                // [7, 9].
                if (mNonAccomProductArraySize > 0)
                {
                    tmp = new int[mNonAccomProductArraySize];
                    for (j = 0; j < NonAccomProductIDArray.Length; j++)
                    {
                        if (NonAccomProductIDArray[j] > 0)
                        {
                            tmp[index] = NonAccomProductIDArray[j];
                            index++;
                        }
                    }
                }
                // If no non-accommodation product was found, tmp is still null. The whole charges
                // group, Total Charges included, is then left out rather than shown empty.
                NonAccomProductIDArray = tmp;

                LevyIDArray = await selectDistinctIDs("LevyID", folioArray);
                PaymentIDArray = await selectDistinctIDs("PaymentTypeID", folioArray);
                ExpenseIDArray = await selectDistinctIDs("ExpenseTypeID", folioArray);

                // Each group that is present adds one column per ID plus one total column. For
                // example, 2 products, 1 levy, 3 payment types and no expenses give
                // (2+1)+(1+1)+(3+1) = 9.
                if (NonAccomProductIDArray != null)
                {
                    objSize += NonAccomProductIDArray.Length + 1;
                }
                if (LevyIDArray != null)
                {
                    objSize += LevyIDArray.Length + 1;
                }
                if (PaymentIDArray != null)
                {
                    objSize += PaymentIDArray.Length + 1;
                }
                if (ExpenseIDArray != null)
                {
                    objSize += ExpenseIDArray.Length + 1;
                }

                // Writes 18 fixed columns, Arrival through Acc. Each gets its format, width and
                // alignment before its heading. The mCol++ inside setCellValue moves to the next
                // column, so the following set calls apply to that column.
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Arrival");
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Departure");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Folio");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Product");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Product Desc");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Guest");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Nationality");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Booked By");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Rate");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Reservation Type");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Bus. Source");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Res Status");
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColWidth(mCol, 6);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Adults");
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColWidth(mCol, 6);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Child1");
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColWidth(mCol, 6);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Child2");
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColWidth(mCol, 6);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Child3");
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColWidth(mCol, 6);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Nights");
                // Acc is column 18 and the first money column. Every column after it is also
                // currency.
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Acc");
                // Dynamic groups are written in the order charges, levies, payments, expenses,
                // each in its array's ID order. The data fill below follows the same order, and a
                // change to only one side would put values under the wrong headings.
                if (NonAccomProductIDArray != null)
                {
                    for (int i = 0; i < NonAccomProductIDArray.Length; i++)
                    {
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setColWidth(mCol, 16);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductName(NonAccomProductIDArray[i]));
                    }
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColWidth(mCol, 12);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFontBold(mCol);
                    mExcelView.setCellValue(mRow, mCol++, "Total Charges");
                }
                if (LevyIDArray != null)
                {
                    for (b = 0; b < LevyIDArray.Length; b++)
                    {
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setColWidth(mCol, 12);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        // Levy headings come from the cached levy list, matched on mLevyID.
                        mExcelView.setCellValue(mRow, mCol++, SdlCache.Levies.Find(L => L.mLevyID == LevyIDArray[b]).mName);
                    }
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColWidth(mCol, 12);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFontBold(mCol);
                    mExcelView.setCellValue(mRow, mCol++, "Total Levies");
                }
                if (PaymentIDArray != null)
                {
                    for (int i = 0; i < PaymentIDArray.Length; i++)
                    {
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setColWidth(mCol, 12);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, SdlPaymentType.GetPaymentTypeName(PaymentIDArray[i]));
                    }
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColWidth(mCol, 12);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFontBold(mCol);
                    mExcelView.setCellValue(mRow, mCol++, "Total Payments");
                }
                if (ExpenseIDArray != null)
                {
                    for (int i = 0; i < ExpenseIDArray.Length; i++)
                    {
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setColWidth(mCol, 14);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, SdlExpenseType.GetExpenseTypeName(ExpenseIDArray[i]));
                    }
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColWidth(mCol, 12);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFontBold(mCol);
                    mExcelView.setCellValue(mRow, mCol++, "Total Expenses");
                }
                // Header row is bold and size 8. The cursors then move to the first data row and
                // back to column 1.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 8);
                mRow++;
                mCol = 1;

                //DATA
                mDataSet = new DataSet();
                // Column count below must equal the header's column count, because sheet column c
                // is later read from buffer index c-1.
                mDataSet.Clear();
                // Columns are added without a type, so they default to string and every stored
                // value is kept as text. The totals pass parses the text back with
                // Convert.ToDecimal.
                mDataSet.Tables.Add("DataTable");
                // 18 is the count of fixed columns, Arrival through Acc. With the example objSize
                // of 9 the table has 27 columns.
                mDataRow = new object[objSize + 18];
                for (int j2 = 0; j2 < mDataRow.Length; j2++)
                {
                    mDataSet.Tables["DataTable"].Columns.Add();
                }

                // Runs one reservation query per folio. The group totals restart at zero for each
                // reservation.
                for (int i = 0; i < folioArray.Length; ++i)
                {
                    decimal totalExpenses = 0;
                    decimal totalLevies = 0;
                    decimal totalPayments = 0;
                    decimal totalNonAccom = 0;
                    decimal totalAccom = 0;

                    // The ReservationID comes from getFoliosFromResTurnOver. The SELECT column
                    // order fixes the dr indexes used below: dr[0] is DateDepart and dr[12] is
                    // DateArrival.
                    string sql = "SELECT DateDepart,ProductID,ContactID,Other_AccountID,RateNameID,ReservationTypeID,ReferalID,ReservationStatusID,Adults,Child1,Child2,Child3,DateArrival FROM SdReservations WITH (NOLOCK)  WHERE ReservationID = " + folioArray[i].ToString();
                    try
                    {
                        DataTable dt = new DataTable();
                        dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sql));
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Restarts at 0 because mCol now indexes mDataRow, not a sheet column.
                            mCol = 0;
                            // Dates are stored with ToString, so they reach the sheet as text
                            // under the "dd/MM/yyyy" column format.
                            mDataRow[mCol] = DBUtils.SQLObjectGetDateTime(dr[12]).ToString();
                            mCol++;
                            mDataRow[mCol] = DBUtils.SQLObjectGetDateTime(dr[0]).ToString(); ;
                            mCol++;
                            mDataRow[mCol] = folioArray[i];
                            mCol++;
                            mDataRow[mCol] = SdhProduct.GetProductName(DBUtils.SQLObjectGetId(dr[1]));
                            mCol++;
                            mDataRow[mCol] = SdhProduct.GetProductDescription(DBUtils.SQLObjectGetId(dr[1]));
                            mCol++;
                            mDataRow[mCol] = await SdlContact.GetNameSurname(DBUtils.SQLObjectGetId(dr[2]));
                            mCol++;
                            // Nationality comes from the contact's CountryID, which needs a
                            // separate contact load beyond the name lookup above.
                            mDataRow[mCol] = SdlCountry.CountryGet((await LoadContact(DBUtils.SQLObjectGetId(dr[2]))).CountryID.ToString()).Name;
                            mCol++;
                            // An Other_AccountID of -1 or lower means no booking account, shown as
                            // "Guest". Any other value is looked up as an account name.
                            if (DBUtils.SQLObjectGetId(dr[3]) <= -1)
                            {
                                mDataRow[mCol] = "Guest";
                                mCol++;
                            }
                            else
                            {
                                mDataRow[mCol] = await SdlAccount.GetName(DBUtils.SQLObjectGetId(dr[3]));
                                mCol++;
                            }
                            // For the rate, 0 or lower is treated as none, so 0 is not looked up.
                            if (DBUtils.SQLObjectGetId(dr[4]) <= 0)
                            {
                                mDataRow[mCol] = "Unspecified";
                                mCol++;
                            }
                            else
                            {
                                // Placeholder is set first so it stays when the cached rate names
                                // have no match.
                                mDataRow[mCol] = "Unspecified";
                                foreach (SdhRateNameModel SRN in SdlCache.RateNames)
                                {
                                    if (SRN.RateNameID == DBUtils.SQLObjectGetId(dr[4]))
                                    {
                                        mDataRow[mCol] = SRN.Name;
                                        break;
                                    }
                                }
                                mCol++;
                            }
                            // The reservation type threshold is -1, not 0 as for rate and
                            // referral, so an ID of 0 is still searched in the cache.
                            if (DBUtils.SQLObjectGetId(dr[5]) <= -1)
                            {
                                mDataRow[mCol] = "Unspecified";
                                mCol++;
                            }
                            else
                            {
                                mDataRow[mCol] = "Unspecified";
                                foreach (SdlReservationTypeModel SRT in SdlCache.ResTypes)
                                {
                                    if (SRT.ReservationTypeID == DBUtils.SQLObjectGetId(dr[5]))
                                    {
                                        mDataRow[mCol] = SRT.Code;
                                        break;
                                    }
                                }
                                mCol++;
                            }
                            // Business source is the referral. As with the rate, 0 or lower means
                            // none.
                            if (DBUtils.SQLObjectGetId(dr[6]) <= 0)
                            {
                                mDataRow[mCol] = "Unspecified";
                                mCol++;
                            }
                            else
                            {
                                mDataRow[mCol] = "Unspecified";
                                foreach (SdlReferalModel SR in SdlCache.Referals)
                                {
                                    if (SR.ReferalID == DBUtils.SQLObjectGetId(dr[6]))
                                    {
                                        mDataRow[mCol] = SR.Name;
                                        break;
                                    }
                                }
                                mCol++;
                            }
                            // Status description comes from the status record for the
                            // reservation's ReservationStatusID.
                            SdlReservationStatusModel RS = SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(dr[7]));
                            mDataRow[mCol] = RS.Description;
                            mCol++;
                            // Adults and the three child counts are converted to Int16 and stored
                            // as the counts for columns 13 to 16.
                            mDataRow[mCol] = Convert.ToInt16(dr[8]);
                            mCol++;
                            mDataRow[mCol] = Convert.ToInt16(dr[9]);
                            mCol++;
                            mDataRow[mCol] = Convert.ToInt16(dr[10]);
                            mCol++;
                            mDataRow[mCol] = Convert.ToInt16(dr[11]);
                            mCol++;
                            // Nights are whole calendar days between the two dates, with time of
                            // day dropped. Arrival on day 3 at 14:00 and departure on day 5 at
                            // 10:00 gives 2.
                            mDataRow[mCol] = (DBUtils.SQLObjectGetDateTime(dr[0]).Date - DBUtils.SQLObjectGetDateTime(dr[12]).Date).Days;
                            mCol++;

                            // Acc is the sum of this reservation's transactions whose product type
                            // has ProductTypeType 0. It is kept in totalAccom for Total Charges.
                            mDataRow[mCol] = totalAccom = await getAmount(folioArray[i], "ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID WHERE SdlProductTypes.ProductTypeType = " + 0 + " )");
                            mCol++;
                            if (NonAccomProductIDArray != null)
                            {
                                foreach (int y in NonAccomProductIDArray)
                                {
                                    // Each product's amount goes to the same position as its
                                    // heading, because both loops walk NonAccomProductIDArray in
                                    // order.
                                    mDataRow[mCol] = await getAmount(folioArray[i], "ProductID = " + y.ToString());
                                    totalNonAccom += Convert.ToDecimal(mDataRow[mCol]);
                                    mCol++;
                                }
                                // Total Charges is Acc plus all non-accommodation products. It is
                                // written only when the charges group exists.
                                mDataRow[mCol] = totalAccom + totalNonAccom;
                                mCol++;
                            }
                            if (LevyIDArray != null)
                            {
                                foreach (int y in LevyIDArray)
                                {
                                    // Levy amounts are summed per levy ID, and their total fills
                                    // the Total Levies column.
                                    mDataRow[mCol] = await getAmount(folioArray[i], "levyID = " + y.ToString());
                                    totalLevies += Convert.ToDecimal(mDataRow[mCol]);
                                    mCol++;
                                }
                                mDataRow[mCol] = totalLevies;
                                mCol++;
                            }
                            if (PaymentIDArray != null)
                            {
                                foreach (int y in PaymentIDArray)
                                {
                                    // Payment amounts are per payment type, and their running
                                    // total fills Total Payments.
                                    mDataRow[mCol] = await getAmount(folioArray[i], "PaymentTypeID = " + y.ToString());
                                    totalPayments += Convert.ToDecimal(mDataRow[mCol]);
                                    mCol++;
                                }
                                mDataRow[mCol] = totalPayments;
                                mCol++;
                            }
                            if (ExpenseIDArray != null)
                            {
                                foreach (int y in ExpenseIDArray)
                                {
                                    // Expense amounts are per expense type, and their running
                                    // total fills Total Expenses.
                                    mDataRow[mCol] = await getAmount(folioArray[i], "ExpenseTypeID = " + y.ToString());
                                    totalExpenses += Convert.ToDecimal(mDataRow[mCol]);
                                    mCol++;
                                }
                                mDataRow[mCol] = totalExpenses;
                                mCol++;
                            }
                            mDataSet.Tables["DataTable"].NewRow();
                            // Rows.Add with an object array creates a new row from those values,
                            // so mDataRow can be overwritten for the next reservation.
                            mDataSet.Tables["DataTable"].Rows.Add(mDataRow);
                        }
                    }
                    catch (Exception e)
                    {
                        // Rethrows with the same message and the original as inner exception. A
                        // failure on any reservation stops the whole report.
                        throw new Exception(e.Message, e);
                    }
                }
                // Holds running totals per column at 0-based indexes. Entries for text columns
                // stay at zero and are never written.
                decimal[] totalArr = new decimal[mDataSet.Tables["DataTable"].Columns.Count];
                for (int r = 0; r < mDataSet.Tables["DataTable"].Rows.Count; r++)
                {
                    // Sheet column c, 1-based, maps to item index c-1.
                    for (int c = 1; c <= mDataSet.Tables["DataTable"].Columns.Count; c++)
                    {
                        mExcelView.setCellValue(mRow, c, mDataSet.Tables["DataTable"].Rows[r].ItemArray[c - 1]);
                        // Only columns 13 onward, Adults to the last total, are summed. Columns 1
                        // to 12 hold dates and names and are skipped.
                        if (c > 12 && mDataSet.Tables["DataTable"].Rows[r].ItemArray[c - 1] != null)
                        {
                            totalArr[c - 1] += Convert.ToDecimal(mDataSet.Tables["DataTable"].Rows[r].ItemArray[c - 1]);
                        }
                    }
                    mExcelView.setRowFontSize(mRow, 8);
                    mRow++;
                }

                // Totals row is written at mRow, the row after the last data row. Columns 1 to 12
                // are left blank.
                for (int c = 1; c <= mDataSet.Tables["DataTable"].Columns.Count; c++)
                {
                    if (c > 12)
                    {
                        mExcelView.setCellValue(mRow, c, totalArr[c - 1]);
                        // From column 18 (Acc) onward the currency format is applied, while the
                        // count and night totals in 13 to 17 keep the "0" format.
                        if (c > 17)
                        {
                            mExcelView.setColFormat(c, mExcelView.getCurrencyFormat());
                        }
                    }
                }
                mExcelView.setRowFontSize(mRow, 8);
                mExcelView.setRowFontBold(mRow);
            }
        }

        /// <summary>
        /// Returns as strings the IDs of reservations for the active venue whose arrival date, or
        /// departure date when pDeparture is set, lies in the period and whose IsActive matches
        /// pIsActive. Rows are ordered by departure date. Returns null when nothing matches.
        /// </summary>
        private async Task<string[]> getFoliosFromResTurnOver(DateTime pStartDate, DateTime pEndDate, bool pIsActive, bool pDeparture)
        {
            string sql;
            // Moves the end to the last second of its day, so the whole end day is included: day D
            // at any time becomes D 23:59:59. The start is cut to midnight below.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            int rows = 0;
            string[] folio = null;
            int i = 0;
            sql = "";
            string SQLWhere = "";
            SQLWhere = " WITH (NOLOCK) WHERE ";

            // pDeparture chooses which date must fall in the range. Both parameter names are used
            // as the range bounds in either case.
            if (!pDeparture)
            {
                SQLWhere += " (DateArrival >= @DateArrival AND DateArrival <= @DateDepart) ";
            }
            else
            {
                SQLWhere += " (DateDepart >= @DateArrival AND DateDepart <= @DateDepart) ";
            }
            // IsActive and VenueID are put into the SQL text, while the two dates go in as
            // parameters.
            SQLWhere += " AND IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) + " AND VenueID=" + SdlCache.ActiveVenue.VenueID;

            // Counts first so the result array can be sized before the IDs are read.
            sql = "SELECT COUNT(*) From SdReservations" + SQLWhere;
            try
            {
                List<DBParam> parameterList = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@DateArrival";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate.Date;
                parameterList.Add(param);
                param = new DBParam();
                param.Name = "@DateDepart";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate;
                parameterList.Add(param);
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameterList)).Rows)
                {
                    // Only an Int32 count is accepted. For any other type rows stays 0 and the
                    // method returns null.
                    if (dr[0].GetType() == typeof(Int32))
                    { rows = (Int32)dr[0]; }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
            if (rows > 0)
            {
                folio = new string[rows];
                // Ordered by DateDepart, so report rows follow departure order even when the
                // filter is on arrival.
                sql = "SELECT ReservationID From SdReservations " + SQLWhere + " ORDER BY DateDepart";
                try
                {
                    // Parameter list is rebuilt with the same two values for the second query.
                    List<DBParam> parameterList = new List<DBParam>();
                    DBParam param = new DBParam();
                    param.Name = "@DateArrival";
                    param.DBType = DbType.DateTime;
                    param.Value = pStartDate.Date;
                    parameterList.Add(param);
                    param = new DBParam();
                    param.Name = "@DateDepart";
                    param.DBType = DbType.DateTime;
                    param.Value = pEndDate;
                    parameterList.Add(param);
                    foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameterList)).Rows)
                    {
                        // IDs are kept as strings because callers concatenate them straight into
                        // SQL.
                        folio[i] = Convert.ToString(DBUtils.SQLObjectGetId(dr[0]));
                        i++;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message, e);
                }
            }
            return folio;
        }

        /// <summary>
        /// Returns the distinct positive values of pFieldName in the folios' uncancelled
        /// transactions at the active venue. For ProductID, accommodation products are skipped and
        /// their slots are left as trailing zeros. Returns null when no value exists.
        /// </summary>
        private async Task<int[]> selectDistinctIDs(string pFieldName, string[] pFolios)
        {
            string folioString = "";
            int i = 0;
            int rows = 0;
            int[] IDArray = null;
            string sql = "";
            // Builds the IN list. ["12","15"] gives "12 ,15 ,", and the trailing comma is then
            // removed. An empty pFolios would make the Remove index -1 and throw, but doTurnOver
            // calls this only with a non-empty array.
            for (int j = 0; j < pFolios.Length; j++)
            {
                folioString += pFolios[j] + " ,";
            }
            folioString = folioString.Remove(folioString.Length - 1, 1);
            // AND binds before OR. A transaction counts if it sits on a listed reservation and was
            // not transferred, or if it was transferred from a listed reservation. Cancelled
            // transactions, other venues and IDs of 0 or lower are then excluded.
            sql = "SELECT COUNT( DISTINCT " + pFieldName + ") FROM SdTransactions WITH (NOLOCK) WHERE (ReservationID IN (" + folioString + ") AND TransferedFrom_ReservationID IS NULL OR TransferedFrom_ReservationID IN (" + folioString + ") AND TransferedFrom_ReservationID IS NOT NULL) AND Cancel_TransactionID IS NULL AND VenueID=" + SdlCache.ActiveVenue.VenueID + " AND " + pFieldName + " > 0 AND " + pFieldName + " IS NOT NULL";
            try
            {
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sql)).Rows)
                {
                    if (dr[0].GetType() == typeof(Int32))
                        rows = (Int32)dr[0];
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
            if (rows > 0)
            {
                sql = "SELECT DISTINCT " + pFieldName + " FROM SdTransactions WITH (NOLOCK) WHERE (ReservationID IN (" + folioString + ") AND TransferedFrom_ReservationID IS NULL OR TransferedFrom_ReservationID IN (" + folioString + ") AND TransferedFrom_ReservationID IS NOT NULL) AND Cancel_TransactionID IS NULL AND VenueID=" + SdlCache.ActiveVenue.VenueID + " AND " + pFieldName + " > 0 AND " + pFieldName + " IS NOT NULL";
                try
                {
                    // Array is sized to the count of all distinct values. For ProductID the
                    // accommodation products are skipped, so i can end below rows.
                    IDArray = new int[rows];
                    foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sql)).Rows)
                    {
                        if (pFieldName == "ProductID")
                        {
                            if (!BelraBex.SdhProduct.IsAccommodation(DBUtils.SQLObjectGetId(dr[0])))
                            {
                                IDArray[i] = DBUtils.SQLObjectGetId(dr[0]);
                                i++;
                            }
                        }
                        else
                        {
                            IDArray[i] = DBUtils.SQLObjectGetId(dr[0]);
                            i++;
                        }
                    }
                    // Only the ProductID call records its kept count. doTurnOver uses that count
                    // to trim the array, so this call has to come before the trimming step.
                    if (pFieldName == "ProductID")
                    {
                        mNonAccomProductArraySize = i;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message, e);
                }
            }
            return IDArray;
        }

        /// <summary>
        /// Loads a contact by ID. doTurnOver reads its CountryID to find the guest's nationality.
        /// </summary>
        public async Task<SdlContactModel> LoadContact(int pContactID)
        {
            return await SdlContact.Load(pContactID);
        }

        /// <summary>
        /// Sums Amount over one reservation's uncancelled transactions at the active venue that
        /// also meet pWhere. It uses the same transfer rule as selectDistinctIDs and returns 0 when
        /// no transaction matches.
        /// </summary>
        private async Task<decimal> getAmount(string pResID, string pWhere)
        {
            decimal amount = 0;
            try
            {
                // pWhere is placed first and joined with AND. pResID is a single ID placed inside
                // the IN lists.
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE " + pWhere + " AND (ReservationID IN (" + pResID + ") AND TransferedFrom_ReservationID IS NULL OR TransferedFrom_ReservationID IN (" + pResID + ") AND TransferedFrom_ReservationID IS NOT NULL) AND Cancel_TransactionID IS NULL AND VenueID=" + SdlCache.ActiveVenue.VenueID)).Rows)
                {
                    // SUM over no rows returns NULL, and that leaves the amount at 0.
                    if (dr[0] != System.DBNull.Value)
                    {
                        amount = (decimal)dr[0];
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
            return amount;
        }
    }
}
