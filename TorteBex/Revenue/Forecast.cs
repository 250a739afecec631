/*
 * Builds the Revenue Forecast spreadsheet report. One SQL query selects every active,
 * non-cancelled, non-no-show reservation at the active venue whose arrival date falls in the
 * requested range. Correlated subqueries in that query total each reservation's transactions by
 * kind and count its guests and nights. RevenueForecastReport writes a 25-column header row, then
 * one row per reservation, and adds each figure into running totals that fill a bold totals row at
 * the end. getSelectedParametersString supplies the end of the WHERE clause, which restricts
 * products and complimentary bookings and closes parentheses the main query leaves open. The
 * finished sheet goes to Converter.ConvertFromExcel with the description text and the date range.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Holds no fields; every working value is a local of RevenueForecastReport.
    /// </summary>
    public class Forecast
    {       
        /// <summary>
        /// pStartDate and pEndDate bound only the arrival date, not the departure date.
        /// pComplimentary set to false drops complimentary reservations. pProductTypes chooses
        /// which accommodation and conference products qualify, and an empty list yields no data
        /// rows (see getSelectedParametersString).
        /// </summary>
        public async Task<ReportModel> RevenueForecastReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, List<TypeStruct> pProductTypes)
        {
            ClosedXML excelView = new ClosedXML("Revenue Forecast");

            // row and col are shared cursors. The header block and each data row advance col with
            // col++, and row moves down once per written row, so data starts on row 2.
            int row = 1, col = 1;
            // These defaults are overwritten for every data row before use; they are declared here
            // so the loop can reuse them.
            int productID = -1;
            string bookedBy = "";
            string company = "";
            DateTime created = SqlDateTime.MinValue.Value;
            DateTime arrival = SqlDateTime.MinValue.Value;
            DateTime depart = SqlDateTime.MinValue.Value;
            int adults;
            int children;
            int rateNameID = 0;
            int bedNights = 0;
            int roomNights = 0;
            // Running totals for the footer row, each added to once per result row.
            int adultsTotal = 0;
            int childrenTotal = 0;
            int bnTotal = 0;
            int rnTotal = 0;
            decimal accomTotal = 0;
            decimal nonAccomTotal = 0;
            decimal payTotal = 0;
            decimal expenseTotal = 0;
            decimal leviesTotal = 0;
            decimal forecastTotal = 0;
            decimal tempTotal = 0;
            // These lines are passed unchanged to Converter.ConvertFromExcel at the end of the
            // method.
            List<string> description = new List<string>();
            description.Add("This report is a forecast of accommodation and conference revenue for the period selected.");
            description.Add("It calculates the forecast based on the rate table (or custom rate) associated with each reservation.");
            description.Add("The full value of the reservation is included in the forecast if the " +
                            "arrival date of the reservations falls within the period selected (both dates inclusive)");
            description.Add("The forecast is based on the rate table and a separate column is included which displays any accommodation " +
                "transactions that may have been generated.");
            description.Add("Separate columns display totals for extras, expenses, levies and payments if they were recorded as transactions.");           

            excelView.setPageOrientation(true); 

            // Row 1 is registered as the column-header range and bolded before any headings are
            // written into it.
            excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);

            #region headings
            // Column order here is fixed. The data loop writes values in the same sequence with
            // col++, and the totals row addresses columns 10 to 22 by number, so moving or
            // inserting a heading means changing both places.
            col = 1; row = 1;
            excelView.setColFormat(col, "@"); excelView.setColWidth(col, 13); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Folio");
            excelView.setColFormat(col, "@"); excelView.setColWidth(col, 12); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Room");
            excelView.setColFormat(col, "@"); excelView.setColWidth(col, 12); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Room Type");
            excelView.setColFormat(col, "@"); excelView.setColWidth(col, 12); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Booked By");
            excelView.setColFormat(col, "@"); excelView.setColWidth(col, 12); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Payment Resp");
            excelView.setColFormat(col, "@"); excelView.setColWidth(col, 12); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Guest");
            excelView.setColFormat(col, "@"); excelView.setColWidth(col, 12); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Group");
            excelView.setColFormat(col, "dd/MM/yyyy"); excelView.setColWidth(col, 13); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Created");
            excelView.setColFormat(col, "dd/MM/yyyy"); excelView.setColWidth(col, 8); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Arrival");
            excelView.setColFormat(col, "dd/MM/yyyy"); excelView.setColWidth(col, 8); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Departure");
            excelView.setColFormat(col, "0"); excelView.setColWidth(col, 5); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center); excelView.setCellValue(row, col++, "Adult");
            excelView.setColFormat(col, "0"); excelView.setColWidth(col, 5); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center); excelView.setCellValue(row, col++, "Child");
            excelView.setColFormat(col, "0"); excelView.setColWidth(col, 10); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center); excelView.setCellValue(row, col++, "Bed Nights");
            excelView.setColFormat(col, "0"); excelView.setColWidth(col, 10); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center); excelView.setCellValue(row, col++, "Room Nights");
            // Currency columns 15 to 22 take their number format from the wrapper rather than from
            // a literal; the loop writes decimals into them.
            excelView.setColFormat(col, excelView.getCurrencyFormat()); excelView.setColWidth(col, 17); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); excelView.setCellValue(row, col++, "Accom Rate Forecast");
            excelView.setColFormat(col, excelView.getCurrencyFormat()); excelView.setColWidth(col, 17); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); excelView.setCellValue(row, col++, "Actual Accom Charges");
            excelView.setColFormat(col, excelView.getCurrencyFormat()); excelView.setColWidth(col, 17); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); excelView.setCellValue(row, col++, "Other Charges");
            excelView.setColFormat(col, excelView.getCurrencyFormat()); excelView.setColWidth(col, 17); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); excelView.setCellValue(row, col++, "Levies");
            excelView.setColFormat(col, excelView.getCurrencyFormat()); excelView.setColWidth(col, 17); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); excelView.setCellValue(row, col++, "Total");
            excelView.setColFormat(col, excelView.getCurrencyFormat()); excelView.setColWidth(col, 17); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); excelView.setCellValue(row, col++, "Payments");
            excelView.setColFormat(col, excelView.getCurrencyFormat()); excelView.setColWidth(col, 17); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); excelView.setCellValue(row, col++, "Expenses");            
            excelView.setColFormat(col, excelView.getCurrencyFormat()); excelView.setColWidth(col, 17); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); excelView.setCellValue(row, col++, "Outstanding");
            excelView.setColFormat(col, "@"); excelView.setColWidth(col, 12); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Rate");
            excelView.setColFormat(col, "@"); excelView.setColWidth(col, 12); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Username");
            excelView.setColFormat(col, "@"); excelView.setColWidth(col, 15); excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left); excelView.setCellValue(row, col++, "Reservation Status");
            row++;
            #endregion                      

            try
            {
                // Sums the amounts of non-cancelled transactions whose product type is ACCOMM or
                // CONFS. A transaction counts for this reservation when it was never transferred
                // and its ReservationID matches, or when it was transferred out of this
                // reservation; one transferred in from another reservation does not count here.
                // ISNULL turns an empty set into 0.
                string dSQL = 
                     " (ISNULL((SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) "+
                        "WHERE ((SdTransactions.TransferedFrom_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID)) "+
                            " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN "+
                        "(SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType = " + ((int)PRODUCT_TYPES.ACCOMM) +" OR ProductTypeType = " + ((int)PRODUCT_TYPES.CONFS) + "))),0))";

                // Uses the same attribution rule as dSQL but is limited to DELEGATES product
                // types; this sum fills the Other Charges column.
                string dSQL2 =
                     " (ISNULL((SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) "+
                        "WHERE ((SdTransactions.TransferedFrom_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID)) "+
                            " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN "+
                        "(SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType = " + ((int)PRODUCT_TYPES.DELEGATES) +"))),0))";

                // Sums levy transactions (LevyID set) under the same attribution rule. Unlike
                // dSQL, dSQL2 and dSQL3, this sum has no ISNULL, so a reservation with no levies
                // returns SQL NULL rather than 0.
                string dSQL6 =
                     "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) " +
                        "WHERE ((SdTransactions.TransferedFrom_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID)) " +
                        " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.LevyID IS NOT NULL)";

                // Sums payment transactions (PaymentTypeID set); like dSQL6, it yields NULL rather
                // than 0 when there are none.
                string dSQL7 =
                     "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) " +
                        "WHERE ((SdTransactions.TransferedFrom_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID)) " +
                        " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL)";

                // Sums expense transactions (ExpenseTypeID set), wrapped in ISNULL so an empty set
                // reads as 0.
                string dSQL3 =
                     " (ISNULL((SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) " +
                        "WHERE ((SdTransactions.TransferedFrom_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID)) " +
                        " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL),0))";

                string dSQL4 = "SdReservations.RateTotal";

                // Bed nights are the day difference between arrival and departure times adults
                // plus the three child counts. Example: arrival on the 1st and departure on the
                // 4th with 2 adults and 1 child gives 3 × 3 = 9. The subquery sums over the rows
                // that share this ReservationID.
                string dSQL5 = "(SELECT SUM((DATEDIFF(D, BNResers.DateArrival, BNResers.DateDepart) * (BNResers.Adults + BNResers.Child1 + BNResers.Child2 + BNResers.Child3))) "+
                               "FROM SdReservations AS BNResers WITH (NOLOCK) WHERE BNResers.ReservationID=SdReservations.ReservationID)";

                // Room nights use the same day difference without multiplying by guests, so the
                // example above gives 3.
                string dSQL6a = "(SELECT SUM(DATEDIFF(D, RNResers.DateArrival, RNResers.DateDepart)) "+
                                "FROM SdReservations AS RNResers WITH (NOLOCK) WHERE RNResers.ReservationID=SdReservations.ReservationID)";

                // Adults and children come back as separate columns; the children figure adds
                // Child1, Child2 and Child3.
                string dSQL6adults = "(SELECT SUM(adultResers.Adults) "+
                                     "FROM SdReservations AS adultResers WITH (NOLOCK) WHERE adultResers.ReservationID=SdReservations.ReservationID)";

                string dSQL6children = "(SELECT SUM(childResers.Child1 + childResers.Child2 + childResers.Child3) "+
                                       "FROM SdReservations AS childResers WITH (NOLOCK) WHERE childResers.ReservationID=SdReservations.ReservationID)";

                // The loop reads result columns by position: 0 ReservationID, 1 ProductID, 2
                // Other_AccountID, 3 Agent_AccountID, 4 contact name, 5 GroupName, 6–8 created,
                // arrival and departure, 9 adults, 10 children, 11 RateTotal, 12 accom/conference,
                // 13 delegates, 14 levies, 15 payments, 16 expenses, 17 bed nights, 18 room
                // nights, 19 RateNameID, 20 CustomRateID, 21 UserID, 22 status text, 23
                // IsTentative. Adding or reordering a select item shifts every later index.
                string dSQLMain =
                " SELECT SdReservations.ReservationID,SdReservations.ProductID,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,"+
                "(SELECT FirstName + ' ' + LastName FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID=SdReservations.ContactID)," +
                "SdReservations.GroupName,SdReservations.DateCreated,SdReservations.DateArrival,SdReservations.DateDepart," +
                        dSQL6adults + "," + dSQL6children + "," +
                        dSQL4 + "," +
                        dSQL + "," + dSQL2 + "," + dSQL6 + "," + dSQL7 + "," + dSQL3 + "," +
                        dSQL5 + "," + dSQL6a + "," +
                "SdReservations.RateNameID,SdReservations.CustomRateID,SdReservations.UserID," +
                "(SELECT SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) ,"+
                "SdReservations.IsTentative " +
                " FROM SdReservations WITH (NOLOCK) "+
                " WHERE SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate"+
                " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND SdReservations.ReservationStatusID<>" + ((int)RESERVATION_STATUSES.CANCELLED) +
                " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID=" + BelraBex.SdlCache.ActiveVenue.VenueID +
                " AND ((SdReservations.ProductID IN (SELECT DISTINCT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.IsHidden=" + DatabaseHandler.SQLBoolean(false) +
                                " AND SdlProducts.ProductTypeID IN (SELECT DISTINCT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE (SdlProductTypes.ProductTypeType=" + ((int)PRODUCT_TYPES.ACCOMM) +
                                " OR SdlProductTypes.ProductTypeType=" + ((int)PRODUCT_TYPES.CONFS) + ")))" +                                
                                getSelectedParametersString("SdReservations",pProductTypes,pComplimentary);

                // Only the two date bounds are parameters. Both are cut to midnight with .Date,
                // and the comparison includes both ends. Venue, enum codes and product IDs are
                // concatenated into the SQL text.
                List<DBParam> addParams = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate.Date;
                addParams.Add(param);
                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate.Date;
                addParams.Add(param);
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(dSQLMain, addParams));

                // Each result row becomes one spreadsheet row. With no rows, the totals line lands
                // directly on row 2 with zero values.
                foreach (DataRow dtRow in dt.Rows)
                {
                    col = 1;

                    productID = DBUtils.SQLObjectGetId(dtRow[1]);
                    // Other_AccountID fills Booked By and Agent_AccountID fills Payment Resp; an
                    // empty name in either column is shown as "Guest".
                    bookedBy = await BelraBex.SdlAccount.GetName(DBUtils.SQLObjectGetId(dtRow[2]));
                    company = await BelraBex.SdlAccount.GetName(DBUtils.SQLObjectGetId(dtRow[3]));
                    created = DBUtils.SQLObjectGetDateTime(dtRow[6]);
                    arrival = DBUtils.SQLObjectGetDateTime(dtRow[7]);
                    depart = DBUtils.SQLObjectGetDateTime(dtRow[8]);
                    // The chained assignment stores the row value and adds it to the running total
                    // in one step.
                    adultsTotal += adults = Convert.ToInt32(dtRow[9]);
                    childrenTotal += children = Convert.ToInt32(dtRow[10]);
                    bnTotal += bedNights = Convert.ToInt32(dtRow[17]);
                    rnTotal += roomNights = Convert.ToInt32(dtRow[18]);
                    // Money columns are read into locals so that the same values feed both the row
                    // cells and the running totals.
                    decimal accom = DBUtils.SQLObjectGetDecimal(dtRow[12]);
                    accomTotal += accom;
                    decimal nonAccom = DBUtils.SQLObjectGetDecimal(dtRow[13]);
                    nonAccomTotal += nonAccom;
                    decimal levies = DBUtils.SQLObjectGetDecimal(dtRow[14]);
                    leviesTotal += levies;
                    decimal pay = DBUtils.SQLObjectGetDecimal(dtRow[15]);
                    payTotal += pay;
                    decimal expense = DBUtils.SQLObjectGetDecimal(dtRow[16]);
                    expenseTotal += expense;
                    rateNameID = DBUtils.SQLObjectGetId(dtRow[19]);

                    int customRateID = DBUtils.SQLObjectGetId(dtRow[20]);

                    // The Folio column shows the ReservationID.
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetId(dtRow[0]));
                    excelView.setCellValue(row, col++, BelraBex.SdhProduct.GetProductName(productID));
                    excelView.setCellValue(row, col++, BelraBex.SdhProduct.GetProductDescription(productID));
                    excelView.setCellValue(row, col++, String.IsNullOrEmpty(bookedBy) ? "Guest" : bookedBy);
                    excelView.setCellValue(row, col++, String.IsNullOrEmpty(company) ? "Guest" : company);
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetString(dtRow[4]));
                    excelView.setCellValue(row, col++, DBUtils.SQLObjectGetString(dtRow[5]));
                    // Dates are written as formatted text strings rather than DateTime values.
                    excelView.setCellValue(row, col++, created.ToString("dd/MM/yyyy"));
                    excelView.setCellValue(row, col++, arrival.ToString("dd/MM/yyyy"));
                    excelView.setCellValue(row, col++, depart.ToString("dd/MM/yyyy"));
                    excelView.setCellValue(row, col++, adults);
                    excelView.setCellValue(row, col++, children);
                    excelView.setCellValue(row, col++, bedNights);
                    excelView.setCellValue(row, col++, roomNights);                    
                    // Loads the full reservation by ID and asks SdhReservation for its rate
                    // forecast. This value is the only input to the Accom Rate Forecast column and
                    // to forecastTotal, and it is separate from the transaction sums. Each row
                    // adds two more awaited calls here.
                    forecastTotal += tempTotal = await BelraBex.SdhReservation.GetReservationRateForcast(await BelraBex.SdhReservation.Load(DBUtils.SQLObjectGetId(dtRow[0])));
                    excelView.setCellValue(row, col++, tempTotal);
                    excelView.setCellValue(row, col++, accom);
                    excelView.setCellValue(row, col++, nonAccom);
                    excelView.setCellValue(row, col++, levies);
                    // Total adds the accommodation/conference, delegate and levy sums. Example:
                    // 1000 + 200 + 50 = 1250.
                    excelView.setCellValue(row, col++, accom + nonAccom + levies);
                    excelView.setCellValue(row, col++, pay);
                    excelView.setCellValue(row, col++, expense);
                    // Outstanding adds payments and expenses to that total rather than subtracting
                    // them, so the result depends on the sign stored on those amounts. With a
                    // payment stored as -1250 and no expenses, the example above gives 0.
                    excelView.setCellValue(row, col++, accom + nonAccom + levies + pay + expense);
                    // A RateNameID equal to RATES.CUSTOM shows "Custom Rate". Any other ID is
                    // looked up in the cached RateNames, and an ID not found there leaves the cell
                    // empty.
                    excelView.setCellValue(row, col++, rateNameID != (int)RATES.CUSTOM ? BelraBex.SdlCache.RateNames.Find(R => R.RateNameID == rateNameID)?.Name ?? "" : "Custom Rate");
                    excelView.setCellValue(row, col++, BelraBex.SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(dtRow[21])));
                    // For tentative reservations, the venue's TentativeText is appended in
                    // parentheses after the status description.
                    if (DBUtils.SQLGetObjectBoolean(dtRow[23]))
                    {
                        excelView.setCellValue(row, col++, DBUtils.SQLObjectGetString(dtRow[22]) + " (" + BelraBex.SdlCache.ActiveVenue.TentativeText + ")");
                    }
                    else
                    {
                        excelView.setCellValue(row, col++, DBUtils.SQLObjectGetString(dtRow[22]));
                    }
                    row++;
                }

                // The totals row sits directly below the last data row.
                excelView.setRowFontBold(row);

                // Column 10 carries the date format from the header setup, so it is switched to
                // text before the "Totals :" label is written. Columns 11 to 22 line up with Adult
                // through Outstanding.
                excelView.setCellFormat(row, 10, "@");
                excelView.setCellValue(row, 10, "Totals :");
                excelView.setCellValue(row, 11, adultsTotal);
                excelView.setCellValue(row, 12, childrenTotal);
                excelView.setCellValue(row, 13, bnTotal);
                excelView.setCellValue(row, 14, rnTotal);
                excelView.setCellValue(row, 15, forecastTotal);
                excelView.setCellValue(row, 16, accomTotal);
                excelView.setCellValue(row, 17, nonAccomTotal);
                excelView.setCellValue(row, 18, leviesTotal);
                // The footer's Total and Outstanding are recomputed from the column totals with
                // the same formulas each row uses.
                excelView.setCellValue(row, 19, accomTotal + nonAccomTotal + leviesTotal);
                excelView.setCellValue(row, 20, payTotal);
                excelView.setCellValue(row, 21, expenseTotal);
                excelView.setCellValue(row, 22, accomTotal + nonAccomTotal + leviesTotal + payTotal + expenseTotal);
            }
            catch (Exception Ex)
            {
                // Any failure is rethrown as a plain Exception with the original as
                // InnerException, so callers see only the base type and no report is converted.
                throw new Exception(Ex.Message, Ex);
            }
            // Reached only when the query and the loop finish. The sheet, title, description lines
            // and the untruncated start and end dates go to the converter.
            return Converter.ConvertFromExcel(excelView, "Revenue Forecast", description, pStartDate, pEndDate);
        }
        /// <summary>
        /// Returns SQL to append right after the main query's "((ProductID IN (...)" text. It holds
        /// an AND on the chosen product IDs, an optional complimentary exclusion, a ")" closing the
        /// inner group, an optional OR branch for conference-flagged reservations, and a final ")"
        /// closing the outer group. The result is valid only when the caller has left exactly those
        /// two parentheses open.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias, List<TypeStruct> pProductTypes, bool pComplimentary)
        {
            bool conference = false;
            string displayParams = "";
            // A non-blank alias gets a trailing dot, so columns read as
            // "SdReservations.ProductID"; a blank alias leaves column names unqualified.
            if (!String.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias += ".";
            }
            if (pProductTypes.Count > 0)
            {
                // Scans every cached product and keeps active accommodation or conference products
                // whose ProductTypeID appears in pProductTypes.
                foreach (var Prod in BelraBex.SdlCache.Products)
                {
                    if (Prod.IsActive)
                    {
                        if (BelraBex.SdhProduct.IsAccommodation(Prod.ProductID) || BelraBex.SdhProduct.IsConference(Prod.ProductID))
                        {
                            // A product is selected only when Find returns an entry with TypeID
                            // above 0; entries with a TypeID of 0 or less never select anything.
                            if (pProductTypes.Find(PT => PT.TypeID == Prod.ProductTypeID).TypeID > 0)
                            {
                                // Selecting any conference product sets the flag that later adds
                                // the isconference OR branch.
                                if (BelraBex.SdhProduct.IsConference(Prod.ProductID))
                                {
                                    conference = true;
                                }
                                // Each kept product adds "alias.ProductID = n OR ", and the
                                // trailing " OR " is removed below.
                                displayParams += pTableAlias + "ProductID = " + Prod.ProductID.ToString() + " OR ";
                            }
                        }
                    }
                }
            }
            if (!String.IsNullOrEmpty(displayParams.Trim()))
            {
                // Strips the last four characters, which are the final " OR ". Example:
                // "SdReservations.ProductID = 5 OR SdReservations.ProductID = 9 OR " becomes " AND
                // (SdReservations.ProductID = 5 OR SdReservations.ProductID = 9)".
                displayParams = displayParams.Substring(0, displayParams.Length - 4);
                displayParams = " AND (" + displayParams + ")";
            }
            else
            {
                // No product matched. ProductID IS NULL can never hold together with the caller's
                // ProductID IN (...), and the conference flag is still false, so the whole
                // condition selects no reservations.
                displayParams = " AND " + pTableAlias + "ProductID IS NULL";
            }
            // When complimentary reservations are not wanted, the ReservationTypeID exclusion is
            // added to the product branch here and repeated in the conference branch, so neither
            // path lets them through.
            if (!pComplimentary)
            {
                displayParams += " AND " + pTableAlias + "ReservationTypeID <>" + (int)RESERVATION_TYPES.COMPLIMENTARY;
            }
            // Closes the inner group the caller opened.
            displayParams += ")";
            if (conference)
            {
                // Reservations flagged isconference qualify even if their product is hidden or not
                // among the selected IDs; they still face the venue, date and status filters
                // outside this group. The column uses a fixed table name, not pTableAlias.
                displayParams += " OR (sdreservations.isconference=" + DatabaseHandler.SQLBoolean(true) +
                                 (!pComplimentary ? " AND " + pTableAlias + "ReservationTypeID <>" + (int)RESERVATION_TYPES.COMPLIMENTARY : "") + ")";
            }
            // Closes the outer group, so the appended condition reads AND ((product branch) OR
            // (conference branch)).
            displayParams += ")";
            return displayParams;
        }
    }
}
