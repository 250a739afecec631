/*
 * Builds a two-sheet spreadsheet report of reservations whose IsActive flag is false at the active
 * venue, optionally limited to a date range on arrival or cancellation date. The public method
 * picks the filter, then getFoliosFromRes collects the matching reservation IDs with a count query
 * followed by an ID query. Sheet 1 gets one row per ID from getCancReservation, and sheet 2 gets
 * that reservation's transactions from getResTransDetails, followed by a total row. All the
 * writers share one workbook, a row and column cursor and two running totals held in fields, so
 * the steps must run in this order on one instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using DbType = System.Data.DbType;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Holds report state in fields instead of passing it between methods, so one instance should
    /// build only one report at a time.
    /// </summary>
    public class DetailedCancelledReservations
    {
        /// <summary>
        /// Workbook wrapper written to by every method, created anew at the start of each report.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based write cursor; each writer moves it forward and puts the column back to 1 after
        /// finishing a row.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Running sums of the Tax and Amount columns on sheet 2, written into the final total row.
        /// </summary>
        private decimal mTotalTax;
        private decimal mTotalAmount;

        /// <summary>
        /// Produces the report for pStartDate to pEndDate; pByArrival takes precedence when both
        /// flags are true, and with neither flag no date filter is applied at all.
        /// </summary>
        public async Task<ReportModel> DetailedCancelledReservationsReport(DateTime pStartDate, DateTime pEndDate, bool pByArrival, bool pByCancelled)
        {
            var description = new List<string>();
            var orderBy = "";
            var whereStr = "";
            var header = "Cancelled Reservations with Transactions";
            description.Add("Cancelled Reservations");
            description.Add("All reservations cancelled between the user specified dates including the transactions of those cancelled reservations.");
            description.Add("User has the option to select whether cancelled reservations must be displayed on the report where the arrival date of the reservation falls within the specified user period or where the cancellation date falls within the user specified period.");

            // A fresh workbook and cursor for every call, so nothing from an earlier report's
            // sheets carries over.
            mExcelView = new ClosedXML("Cancelled With Transaction Details");
            mCol = 1;
            mRow = 1;

            // The WHERE fragment names @StartDate and @EndDate, which getFoliosFromRes binds as
            // parameters; both branches still order by arrival date.
            if (pByArrival)
            {
                whereStr = " AND  SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate ";
                orderBy = " ORDER BY SdReservations.DateArrival";
            }
            else if (pByCancelled)
            {
                whereStr = " AND  SdReservations.CancelDate >= @StartDate AND SdReservations.CancelDate <= @EndDate ";
                orderBy = " ORDER BY SdReservations.DateArrival";
            }

            // Passing false selects reservations with IsActive false; the result is null when no
            // reservation matches.
            string[] folioArray = await getFoliosFromRes(pStartDate, pEndDate, false, whereStr, orderBy);

            // With no matching reservations both sheets are skipped, and the report is converted
            // from the empty workbook.
            if (folioArray != null )
            {
                //Sheet 1 : Reservations 
                setFormatting(1);
                // Writes the header on row 1 and leaves mRow at 2, where the first reservation row
                // goes.
                printCancReserHeader();

                for (var i = 0; i < folioArray.Length; i++)
                {
                    // Each reservation is queried on its own by ID, so sheet 1 keeps the
                    // arrival-date order the IDs were fetched in.
                    await getCancReservation(pStartDate, pEndDate, false, " AND SdReservations.ReservationID = " + folioArray[i]);
                }

                //**Sheet 2**
                mRow = mCol = 1;
                // The new sheet is where later formatting and cell writes land, so the cursor is
                // put back to 1 before it is added.
                mExcelView.addSheet("Detailed Transactions");
                setFormatting(2);
                mRow++;            

                //Header Information
                printCancTransHeader();

                //Content
                for (var i = 0; i < folioArray.Length; i++)
                {
                    // Transactions are written reservation by reservation in the same order as
                    // sheet 1, each call adding to mTotalTax and mTotalAmount.
                    await getResTransDetails(" AND SdTransactions.ReservationID = " + folioArray[i]);
                }

                //Row Total
                mExcelView.setRowFontBold(mRow);
                // mRow now points just below the last transaction row, so the total row sits
                // directly under the data; columns 6 and 7 are the Tax and Amount Incl. Tax
                // columns.
                mExcelView.setCellValue(mRow, 1, "Total");
                mExcelView.setCellValue(mRow, 6, mTotalTax);
                mExcelView.setCellValue(mRow, 7, mTotalAmount);
            }

            // The workbook, title, description lines and requested dates are handed to
            // Converter.ConvertFromExcel, and its result is what the caller receives.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Returns the ReservationID of every reservation matching pIsActive, the active venue and
        /// pWhereStr, as strings in pOrderStr order, or null when the count is zero; the array is
        /// sized from a COUNT query run with the same filter.
        /// </summary>
        private async Task<string[]> getFoliosFromRes(DateTime pStartDate, DateTime pEndDate, bool pIsActive, string pWhereStr, string pOrderStr)
        {
            // Stretches the end to the last second of its day, so a 10:00 end time on a day still
            // takes in rows timestamped 23:59:59 on that day; the start is cut to midnight further
            // down.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            var rows = 0;
            string[] folio = null;
            var i = 0;

            // Counts with exactly the same filter as the ID query below, so the array sized from
            // it has one slot per returned ID.
            var qry = "SELECT COUNT( * ) FROM SdReservations WITH (NOLOCK)  WHERE  SdReservations.IsActive=" +
                                       DatabaseHandler.SQLBoolean(pIsActive)+ " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID
                                        + pWhereStr;

            try
            {
                // Both date parameters are always bound, even when pWhereStr does not use them.
                var thisParams = new List<DBParam>();
                var thisParam = new DBParam();
                thisParam.Name = "@StartDate";
                thisParam.DBType = DbType.DateTime;
                thisParam.Value = pStartDate.Date;
                thisParams.Add(thisParam);

                thisParam = new DBParam();
                thisParam.Name = "@EndDate";
                thisParam.DBType = DbType.DateTime;
                thisParam.Value = pEndDate;
                thisParams.Add(thisParam);

                var ds = await HelperClass.GetDataSet2(qry,thisParams);
                var dataTable = HelperClass.GetDataSetTable(ds);

                foreach (DataRow row in dataTable.Rows)
                {
                    // Only an int result is taken, so any other type leaves the count at 0 and the
                    // method returns null.
                    if (row[0].GetType() == typeof(int))
                    {
                        rows = (int)row[0];
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and the original exception kept as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }

            if (rows > 0)
            {

                // One slot per counted reservation, filled in query order by the loop below.
                folio = new string[rows];

                // Same filter as the count plus the ordering clause, which decides the row order
                // on both sheets.
                qry = "SELECT ReservationID FROM SdReservations WITH (NOLOCK)  WHERE  SdReservations.IsActive=" +
                                       DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID
                                          + pWhereStr + pOrderStr;

                try
                {
                    var thisParams = new List<DBParam>();
                    var thisParam = new DBParam();
                    thisParam.Name = "@StartDate";
                    thisParam.DBType = DbType.DateTime;
                    thisParam.Value = pStartDate.Date;
                    thisParams.Add(thisParam);

                    thisParam = new DBParam();
                    thisParam.Name = "@EndDate";
                    thisParam.DBType = DbType.DateTime;
                    thisParam.Value = pEndDate;
                    thisParams.Add(thisParam);

                    var ds = await HelperClass.GetDataSet2(qry, thisParams);
                    var dataTable = HelperClass.GetDataSetTable(ds);

                    foreach (DataRow row in dataTable.Rows)
                    {
                        // Each ID is stored as text because callers append it directly to a SQL
                        // fragment.
                        folio[i] = Convert.ToString(DBUtils.SQLObjectGetId(row[0]));
                        i++;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }
            }
                // Still null here when the count was zero.
                return folio;
        }

        /// <summary>
        /// Sets the per-column formats for the given sheet; column order must match both the header
        /// writer and the row writer for that sheet, and numbers other than 1 or 2 do nothing.
        /// </summary>
        private void setFormatting(int pSheetNumber)
        {
            // Sheet 1 has 14 columns, Folio through Status, and each setColWidth call
            // post-increments mCol to the next column.
            if (pSheetNumber == 1) //Sheet 1
            {
                mExcelView.setPageOrientation(true);

                // Folio is formatted as text, and most other text columns use the "@" text format.
                mCol = 1;     //Folio
                mExcelView.setColFormatText(mCol);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 8);

                mExcelView.setColFormat(mCol, "@"); //Product
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 8);

                mExcelView.setColFormat(mCol, "@"); //Name
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 15);

                mExcelView.setColFormat(mCol, "dd/MM/yyyy"); //Arrival
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 11);

                mExcelView.setColFormat(mCol, "dd/MM/yyyy"); //Departure
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 11);

                mExcelView.setColFormat(mCol, "0"); //Adults
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol++, 6);

                mExcelView.setColFormat(mCol, "0"); //Children
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol++, 8);

                mExcelView.setColFormat(mCol, "@"); //Rate
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 10);

                mExcelView.setColFormat(mCol, "@"); //Booked By
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 15);

                mExcelView.setColFormat(mCol, "@"); //Payment Responsible
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 15);

                mExcelView.setColFormat(mCol, "@"); //User
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 15);

                mExcelView.setColFormat(mCol, "dd/MM/yyyy"); //cancel Date
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 15);

                mExcelView.setColFormat(mCol, "@"); //Can reason
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 20);

                mExcelView.setColFormat(mCol, "@"); //Status
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 20);

            }
            else if (pSheetNumber == 2) //Sheet 2
            {
                // Sheet 2 has 8 columns and uses the other page orientation setting.
                mExcelView.setPageOrientation(false);
 
                mCol = 1; //Folio
                mExcelView.setColFormatText(mCol);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 8);
                
                mExcelView.setColFormat(mCol, "dd/MM/yyyy"); //Effective
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 11);
                
                mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss"); //Captured
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 17);

                mExcelView.setColFormat(mCol, "@"); //Code
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 8);

                mExcelView.setColFormat(mCol, "@"); //Comment
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 15);

                // Tax and Amount Incl. Tax take the wrapper's currency format, and the total row
                // later writes into these same two columns.
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); //Tax
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColWidth(mCol++, 11);

                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); //AmountInclTax
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColWidth(mCol++, 15);

                mExcelView.setColFormat(mCol, "@"); //User
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol++, 15);
            }

        }

        /// <summary>
        /// Writes the 14 bold sheet 1 headings on the current row and marks that row as the
        /// column-header range, then moves the cursor to the first data row.
        /// </summary>
        private void printCancReserHeader()
        {
            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setCellValue(mRow, mCol++, "Product");
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setCellValue(mRow, mCol++, "Adults");
            mExcelView.setCellValue(mRow, mCol++, "Children");
            mExcelView.setCellValue(mRow, mCol++, "Rate");
            mExcelView.setCellValue(mRow, mCol++, "Booked By");
            mExcelView.setCellValue(mRow, mCol++, "Payment Resp.");
            mExcelView.setCellValue(mRow, mCol++, "User");
            mExcelView.setCellValue(mRow, mCol++, "Cancel Date");
            mExcelView.setCellValue(mRow, mCol++, "Cancel Reason");
            mExcelView.setCellValue(mRow, mCol++, "Status");
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Writes one sheet 1 row for every reservation matching pIsActive, the active venue and
        /// pWhereStr; here pWhereStr always selects a single ReservationID, and the date arguments
        /// are not used in the query.
        /// </summary>
        private async Task getCancReservation(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr)
        {
            try
            {
                // Each call starts at column 1 on the current mRow.
                mCol = 1;

                // The contacts and accounts tables are looked up by name at run time, so their
                // names are spliced into the SQL text.
                var shared = SdlCache.GetSharedTableName("SdContacts");

                // The 14 selected columns are read by position below, so adding or reordering a
                // column here means changing every index in the loop; children are the sum of
                // Child1, Child2 and Child3.
                var dTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT " +
                    "SdReservations.ReservationID," +
                    "(SELECT (SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdReservations.ProductID = SdlProducts.ProductID AND SdReservations.ProductID IS NOT NULL ) AS Product," +
                    "(SELECT (ISNULL("+ shared +".Lastname,'') + ' ' + ISNULL("+ shared + ".Firstname,'')) FROM "+ shared +" WITH (NOLOCK) WHERE "+ shared + ".Contactid=SdReservations.ContactID) AS Guest ," +
                    "SdReservations.DateArrival," +
                    "SdReservations.DateDepart," +
                    "SdReservations.Adults," +
                    "(SdReservations.Child1 +  SdReservations.Child2 +  SdReservations.Child3 )," +
                    "(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) WHERE SdlRateNames.RateNameID = SdReservations.RateNameID AND SdReservations.RateNameID IS NOT NULL)AS Ratename," +
                    "(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) " +
                    "WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS BookedBy ," +
                    "(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) " +
                    "WHERE " + SdlCache.GetSharedTableName("SdAccounts") + "" + ".AccountID=SdReservations.Agent_AccountID) AS PayResp ," +
                    "(SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) AS UserName," +
                    "SdReservations.CancelDate," +
                    "SdReservations.CancelReason," +
                    "SdReservations.ReservationStatusID " +
                    "FROM SdReservations WITH (NOLOCK)  " +
                    "LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID " +
                    "WHERE  SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(pIsActive) + " and SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID
                    + pWhereStr));

                // Dates are passed in as strings, rates fall back to "Unspecified" and Booked By
                // and Payment Resp. to "Guest" when empty, and a cancel date equal to
                // SqlDateTime.MinValue is written as an empty cell.
                foreach (DataRow row in dTable.Rows)
                {
                    //Folio
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row[0]));
                    //Product
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[1]).Trim());
                    //Guest
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[2]).Trim());
                    //Arrival
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[3]).ToString());
                    //Departure
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[4]).ToString());
                    //Adults
                    mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(row[5]));
                    //Children
                    mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(row[6]));
                    //Rate
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[7]) != "" ? DBUtils.SQLObjectGetString(row[7]).Trim() : "Unspecified");
                    //Booked By
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[8]) != "" ? DBUtils.SQLObjectGetString(row[8]).Trim() : "Guest");
                    //Payment Resp.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[9]) != "" ? DBUtils.SQLObjectGetString(row[9]).Trim() : "Guest");
                    //User
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[10]).Trim());
                    //CancelDate
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[11]) != SqlDateTime.MinValue ? DBUtils.SQLObjectGetDateTime(row[11]).ToString() : "");
                    //Cancel Reason
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[12]).Trim());
                    //Status
                    var resStatusID = DBUtils.SQLObjectGetId(row[13]);//Status
                    // The status text comes from the cached status list, not from the database
                    // query.
                    var status = SdlCache.ReservationStatuses.FirstOrDefault(RS => RS.ReservationStatusID == resStatusID);
                    // Writes an empty cell when the cached list has no status with that ID.
                    mExcelView.setCellValue(mRow, mCol++, status?.Description ?? "");

                    // Moves to the next row and back to column 1, so the next call or row
                    // continues below.
                    mRow++;
                    mCol = 1;
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the 8 bold sheet 2 headings on row 1 of the current sheet, whatever mRow was
        /// before, and leaves the cursor at row 2, column 1.
        /// </summary>
        private void printCancTransHeader()
        {
            mRow = 1;
            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setCellValue(mRow, mCol++, "Effective");
            mExcelView.setCellValue(mRow, mCol++, "Captured");
            mExcelView.setCellValue(mRow, mCol++, "Code");
            mExcelView.setCellValue(mRow, mCol++, "Comment");
            mExcelView.setCellValue(mRow, mCol++, "Tax");
            mExcelView.setCellValue(mRow, mCol++, "Amount Incl. Tax");
            mExcelView.setCellValue(mRow, mCol++, "User");
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Appends one sheet 2 row for each transaction that has a Cancel_TransactionID, limited to
        /// the active venue and pWhereStr, and adds its tax and amount to the running totals.
        /// </summary>
        private async Task getResTransDetails(string pWhereStr)
        {
            try
            {
                // Eleven columns are read by position; the product, levy, payment and expense
                // names are separate subqueries, and rows are sorted by those names within the
                // reservation.
                var dTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT " +
                          "SdTransactions.ReservationID," +
                          "SdTransactions.DateEffective," +
                          "SdTransactions.DateCreated," +
                          "(SELECT (SdlProducts.Name + ' '  + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdTransactions.ProductID = SdlProducts.ProductID AND SdTransactions.ProductID IS NOT NULL ) AS Product," +
                          "(SELECT SdlLevies.Name " +
                          "FROM SdlLevies WITH (NOLOCK) WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL ) AS Levy," +
                          "(SELECT SdlPaymentTypes.Name " +
                          "FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) AS Payment," +
                          "(SELECT SdlExpenseTypes.Name " +
                          "FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense," +
                          "SdTransactions.Comments," +
                          "(SdTransactions.Tax1), " +
                          "SdTransactions.Amount," +
                          "(SELECT " +
                          "(ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID " +
                          " ) AS UserName FROM SdTransactions WITH (NOLOCK) " +
                          "LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID WHERE SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID + pWhereStr
                          + " ORDER BY Product,Levy,Payment,Expense "));

                foreach (DataRow row in dTable.Rows)
                {
                    // The column is reset per transaction.
                    mCol = 1;

                    // Folio and Effective go in as text, while Captured is passed as a DateTime so
                    // that its column's date-time format applies.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row[0]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[2]));

                    // Only non-empty names among product, levy, payment and expense are written,
                    // all into the Code column; a later name replaces an earlier one.
                    if (DBUtils.SQLObjectGetString(row[3]) != "")
                    {
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(row[3]).Trim());
                    }
                    if (DBUtils.SQLObjectGetString(row[4]) != "")
                    {
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(row[4]).Trim());
                    }
                    if (DBUtils.SQLObjectGetString(row[5]) != "")
                    {
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(row[5]).Trim());
                    }
                    if (DBUtils.SQLObjectGetString(row[6]) != "")
                    {
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(row[6]).Trim());
                    }
                    // Advances past Code exactly once, so Comment stays in column 5 even when all
                    // four names are empty and Code is left blank.
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[7]).Trim());
                    // The tax is added to the total before it is written, so the total row matches
                    // the sum of the column; for example 15.00 and 7.50 give 22.50.
                    mTotalTax = mTotalTax + DBUtils.SQLObjectGetDecimal(row[8]);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row[8]));
                    // Amount is accumulated the same way, for the Amount Incl. Tax column.
                    mTotalAmount = mTotalAmount + DBUtils.SQLObjectGetDecimal(row[9]);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row[9]));

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[10]).Trim());

                    // mRow is only advanced, never reset here, so rows from successive
                    // reservations stack one below another.
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and the original exception kept as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
