/*
 * Builds a spreadsheet of guests whose active, non-no-show reservations at the active venue depart
 * within a date range, showing room nights, reservation count and amount paid. CRMReport fixes the
 * range and creates the sheet. doCRMReport then writes the header row, runs one query that returns
 * one row per reservation, and turns each row into a CRMReportData. Reservations that share an
 * email address, compared without regard to case, are merged into one line with summed totals,
 * while reservations without an email stay one line each. The lines are written below the header,
 * and the sheet goes to Converter.ConvertFromExcel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using ClosedXML.Excel;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using BelraBex;

namespace TorteBex.Contact_And_Accounts
{
    /// <summary>
    /// One report line. It starts as a single reservation and, after grouping, may hold the totals
    /// of several reservations that share an email address.
    /// </summary>
    public struct CRMReportData
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Email { get; set; }
        public string Bookedby { get; set; }
        public int RoomNights { get; set; }
        /// <summary>
        /// The count is kept as text. It starts null, becomes "1" through string concatenation, and
        /// is parsed back to an int while grouping.
        /// </summary>
        public string NoOfRes { get; set; }
        public decimal TotalSpent { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        /// <summary>
        /// Filled from the query for each reservation; grouped lines do not copy it, and it is
        /// never written to the sheet.
        /// </summary>
        public int ContactID { get; set; }
    }

    public class CRM
    {
        #region Private Variables
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        /// <summary>
        /// The range bounds are shared with doCRMReport through these fields, so CRMReport must set
        /// them before that call.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        #endregion

        #region Public Functions
        /// <summary>
        /// Method used to set up excel headers, set cell column sizes,
        /// set cell alignment then return the "mExcelView" value to
        /// create an excelfile using ClosedXML
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <returns></returns> 
        public async Task<ReportModel> CRMReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            // The end is moved to the last second of its day so that departures at any time on
            // that day match: 2024-03-31 becomes 2024-03-31 23:59:59.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            List<string> description = new List<string>();
            String header = "CRM Report";
            description.Add("This report displays a list of contacts where the departure date falls between the user specified time period.");
        
            mExcelView = new ClosedXML(header);
            mCol = 1;
            // Row 1 takes the headers; doCRMReport moves mRow to 2 before any data is written.
            mRow = 1;

            #region doCRMReport
            await doCRMReport();
            #endregion
            ReportModel aReturnReport = Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
            return aReturnReport;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Get the reservations data from the database then
        /// load this data into the right headers in the excelfile
        /// </summary>
        private async Task doCRMReport()
        {
            string lEmail = "";
            int lTotalRoomNights = 0;
            List<CRMReportData> lCRMLIST = new List<CRMReportData>();
            List<CRMReportData> lCRMLIST2 = new List<CRMReportData>();
            
            mCol = 1;           
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 15);           
            mExcelView.setCellValue(mRow, mCol, "Guest First Name");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mCol++;
            
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Guest Last name");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Email");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Booked By");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Room Nights");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "No of Reservations");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Total Spent");
            // Column 7 gets the sheet's currency format, and TotalSpent is later written to it as
            // a decimal rather than as text.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);

            // Data starts on the row directly under the headers.
            mRow++;

            try
            {
                // Each result row is one reservation. TotalSpent adds two sums. The first covers
                // non-cancelled payment transactions at the active venue, linked to the
                // reservation directly or through Conf_ReservationID when that is set. The second
                // covers allocated, non-cancelled invoice payments on the reservation's invoices
                // whose transaction has no ReservationID. ISNULL turns an empty sum into 0. ORDER
                // BY Email keeps reservations with the same address next to each other, which the
                // grouping loop depends on.
                string lCRMQuery = "SELECT " +
                                    "(SELECT TOP 1(SdContacts.Firstname) FROM SdContacts WITH (NOLOCK) " +
                                    "WHERE SdContacts.ContactID = SdReservations.ContactID) as Firstname, " +
                                    "(SELECT TOP 1(SdContacts.Lastname) FROM SdContacts WITH (NOLOCK) " +
                                    "WHERE SdContacts.ContactID = SdReservations.ContactID) as Lastname, " +
                                    "(SELECT TOP 1 SdContacts.EmailAddress FROM SdContacts WITH (NOLOCK) " +
                                    "WHERE(SdContacts.ContactID = SdReservations.ContactID)) as Email, " +
                                    "(SELECT SdAccounts.Name FROM SdAccounts WITH (NOLOCK) WHERE SdAccounts.AccountID = SdReservations.Other_AccountID) as BookedBy, " +
                                    "(SELECT SdReservations.ReservationID) as NoOfReservations " +
                                    ",(SELECT isnull(SUM(SdTransactions.Amount), 0) " +
                                    " FROM SdTransactions AS SdTransactions WITH (NOLOCK) " +
                                    "WHERE SdTransactions.VenueID =" + GarletorCache.ActiveVenue.VenueID +
                                    "AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL " +
                                    "AND((SdTransactions.Conf_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) " +
                                    "OR(SdTransactions.Conf_ReservationID IS NOT NULL AND SdTransactions.Conf_ReservationID = SdReservations.ReservationID)) " +
                                    "AND SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID + ") " +
                                    "+(SELECT isnull(SUM(SxInvoiceTransaction.Amount), 0) FROM SxInvoiceTransaction WITH (NOLOCK)  " +
                                    "INNER JOIN SdInvoices WITH (NOLOCK) " +
                                    "ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID  INNER JOIN SdTransactions " +
                                    "ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID  " +
                                    "WHERE SdInvoices.AccountID IS NOT NULL AND SdInvoices.AccountID IS NOT NULL " +
                                    "AND SdInvoices.ReservationID IS NOT NULL AND SdInvoices.ReservationID = SdReservations.ReservationID " +
                                    "AND SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsCancelled =  " + DatabaseHandler.SQLBoolean(false)
                                     + " AND SxInvoiceTransaction.IsPayment = " + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.Cancel_TransactionID IS NULL " +
                                    "AND(SdTransactions.PaymentTypeID IS NOT NULL OR SdTransactions.ExpenseTypeID IS NOT NULL) " +
                                    "AND IsAllocated = " + DatabaseHandler.SQLBoolean(true) + " AND SdInvoices.AccountID IS NOT NULL " +
                                    "AND SdInvoices.AccountID IS NOT NULL AND SdInvoices.ReservationID IS NOT NULL " +
                                    "AND SdInvoices.ReservationID = SdReservations.ReservationID " +
                                    "AND SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false)
                                    + " AND SxInvoiceTransaction.IsPayment = " + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.ReservationID IS NULL) as TotalSpent, " +
                                    "SdReservations.DateArrival, SdReservations.DateDepart " +
                                    ", (SELECT TOP 1(SdContacts.ContactID) FROM SdContacts WITH (NOLOCK) " +
                                    "WHERE SdContacts.ContactID = SdReservations.ContactID) AS ContactID " +
                                    "FROM SdReservations WITH (NOLOCK) " +
                                    "WHERE SdReservations.DateDepart >= @StartDate " +
                                    "AND SdReservations.DateDepart <= @EndDate " +
                                    "AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow = " + DatabaseHandler.SQLBoolean(false) +
                                    " AND SdReservations.TempStorage = " + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID =" + GarletorCache.ActiveVenue.VenueID +
                                    " ORDER BY Email, TotalSpent";

                List<DBParam> aParamList = new List<DBParam>();
                DBParam aParam = new DBParam();
                aParam.Name = "@StartDate";
                aParam.DBType = DbType.DateTime;
                // @StartDate is midnight of the start day and @EndDate is 23:59:59 of the end day.
                // Both bounds are inclusive through >= and <=.
                aParam.Value = mStartDate;
                aParamList.Add(aParam);

                DBParam aParam2 = new DBParam();
                aParam2.Name = "@EndDate";
                aParam2.DBType = DbType.DateTime;
                aParam2.Value = mEndDate;
                aParamList.Add(aParam2);

                var aReturnedDataSet = await HelperClass.GetDataSet2(lCRMQuery, aParamList);
                DataTable aResDataTable = HelperClass.GetDataSetTable(aReturnedDataSet);

                // When no rows come back, only the header row is left on the sheet.
                if (aResDataTable != null && aResDataTable.Rows != null && aResDataTable.Rows.Count > 0)
                {
                    // Columns are read by position: 0 first name, 1 last name, 2 email, 3
                    // booked-by account, 5 total paid, 6 arrival, 7 departure, 8 contact ID.
                    // Changing the SELECT order breaks these indexes.
                    foreach (DataRow lItem in aResDataTable.Rows)
                    {
                        lEmail = DBUtils.SQLObjectGetString(lItem[2]);
                        DateTime aArrivalDate = DBUtils.SQLObjectGetDateTime(lItem[6]);
                        DateTime aDepartureDate = DBUtils.SQLObjectGetDateTime(lItem[7]);
                        // Room nights count the calendar days between the date parts: arriving on
                        // the 3rd and departing on the 5th gives 2.
                        lTotalRoomNights = (aDepartureDate.Date - aArrivalDate.Date).Days;
                        CRMReportData listData = new CRMReportData();
                        listData.Firstname = DBUtils.SQLObjectGetString(lItem[0]);
                        listData.Lastname = DBUtils.SQLObjectGetString(lItem[1]);
                        listData.Email = lEmail;
                        listData.Bookedby = DBUtils.SQLObjectGetString(lItem[3]);
                        listData.RoomNights = lTotalRoomNights;
                        // NoOfRes is null on a new struct, and null + 1 concatenates to "1", so
                        // each reservation row counts as one reservation.
                        listData.NoOfRes += 1;
                        listData.TotalSpent = DBUtils.SQLObjectGetDecimal(lItem[5]);
                        listData.DateArrival = DBUtils.SQLObjectGetDateTime(lItem[6]);
                        listData.DateDepart = DBUtils.SQLObjectGetDateTime(lItem[7]);
                        listData.ContactID = DBUtils.SQLObjectGetId(lItem[8]);
                        lCRMLIST.Add(listData);
                    }

                    #region Grouping list by email address
                    // --->
                    // split the list into entries with an email address and
                    // entries without, so guests sharing the same email address
                    // can be combined into one guest
                    List<CRMReportData> filteredArrayNotEmptyEmail = lCRMLIST.Where(x => !string.IsNullOrEmpty(x.Email)).ToList();
                    // An empty address can never equal a non-empty one, so this picks out the rows
                    // that have an email, in query order, matching case-insensitively through
                    // ToUpper.
                    List<CRMReportData> lCRMEmailList = lCRMLIST.Where(x => filteredArrayNotEmptyEmail.Any(y => y.Email.ToUpper() == x.Email.ToUpper())).ToList();

                    // remove entries with an email address, leaving only the empty email entries
                    for (int i = lCRMLIST.Count - 1; i >= 0; i--)
                    {
                        // Walking backwards keeps RemoveAt from shifting rows that have not been
                        // checked yet. Contains compares the structs field by field, so every
                        // identical row is removed.
                        if (lCRMEmailList.Contains(lCRMLIST[i]))
                        {
                            lCRMLIST.RemoveAt(i);
                        }

                    }

                    // bFlag is true only until the first row is handled. tableResult holds the
                    // line for the address being summed, and the three totals below add up its
                    // reservations.
                    bool bFlag = true;
                    CRMReportData tableResult = new CRMReportData();

                    int TotalRoomNights = 0;
                    int NumberOfRes = 0;
                    decimal TotalSpent = 0;
                    string pEmail = "";
                    string pCurrentEmail = "";
                    int aItemNumber = 0;

                    // loop through list, which is ordered by email address
                    foreach (CRMReportData lItem in lCRMEmailList)
                    {
                        // aItemNumber shows when the last row is reached, so the open group can be
                        // added inside the loop.
                        aItemNumber++;
                        pEmail = lItem.Email;

                        if (bFlag)
                        {
                            pCurrentEmail = lItem.Email;
                        }

                        // if current email is the same as the new email
                        if (pCurrentEmail.ToUpper() == pEmail.ToUpper())
                        {
                            // if flag is true
                            if (bFlag)
                            {
                                // add all this items data to the tableResult data
                                tableResult.Firstname = lItem.Firstname;
                                // Name, email and booked-by come from the first row of each
                                // address. Because rows are also ordered by TotalSpent, that is
                                // the reservation with the lowest amount paid.
                                tableResult.Lastname = lItem.Lastname;
                                tableResult.Email = lItem.Email;
                                tableResult.Bookedby = lItem.Bookedby;

                                // add this items data to the running total
                                TotalRoomNights += lItem.RoomNights;
                                NumberOfRes += Convert.ToInt32(lItem.NoOfRes);
                                TotalSpent += lItem.TotalSpent;

                                // put/change cuurent email => to current iteration
                                pCurrentEmail = lItem.Email;
                                bFlag = false;

                                // if list only as 1 item, set the tableResult total room nights to the total room nights etc...
                                if (lCRMEmailList.Count == 1)
                                {
                                    // A one-row list is finished here, because the continue below
                                    // would otherwise skip the last-row check.
                                    tableResult.RoomNights = TotalRoomNights;
                                    tableResult.NoOfRes = NumberOfRes.ToString();
                                    tableResult.TotalSpent = TotalSpent;
                                    lCRMLIST2.Add(tableResult);
                                    break;
                                }

                                // Skipping the last-row check here is only reached when Count is
                                // above 1, so at least one more row remains to close the group.
                                continue;
                            }
                            else
                            {
                                // Same address as the running group, so only the totals grow.
                                TotalRoomNights += lItem.RoomNights;
                                NumberOfRes += Convert.ToInt32(lItem.NoOfRes);
                                TotalSpent += lItem.TotalSpent;
                            }
                        }

                        // if current email is not the same as the new email
                        if (pCurrentEmail.ToUpper() != pEmail.ToUpper())
                        {
                            // A new address closes the previous group: its totals are stored and
                            // its line is added, then the accumulators restart from this row.
                            tableResult.RoomNights = TotalRoomNights;
                            tableResult.NoOfRes = NumberOfRes.ToString();
                            tableResult.TotalSpent = TotalSpent;
                            lCRMLIST2.Add(tableResult);

                            tableResult = new CRMReportData();
                            TotalRoomNights = 0;
                            NumberOfRes = 0;
                            TotalSpent = 0;

                            tableResult.Firstname = lItem.Firstname;
                            tableResult.Lastname = lItem.Lastname;
                            tableResult.Email = lItem.Email;
                            tableResult.Bookedby = lItem.Bookedby;

                            // add this items data to the running total
                            TotalRoomNights += lItem.RoomNights;
                            NumberOfRes += Convert.ToInt32(lItem.NoOfRes);
                            TotalSpent += lItem.TotalSpent;

                            // put/change cuurent email => to current iteration
                            pCurrentEmail = lItem.Email;
                            bFlag = false;
                        }

                        // The last row adds whichever group is open, whether it continued or just
                        // started. For emails a, a, b, the first two rows build one line, b starts
                        // another, and this step adds b's line, giving two lines.
                        if (aItemNumber == lCRMEmailList.Count)
                        {
                            tableResult.RoomNights = TotalRoomNights;
                            tableResult.NoOfRes = NumberOfRes.ToString();
                            tableResult.TotalSpent = TotalSpent;
                            lCRMLIST2.Add(tableResult);
                            break;
                        }

                    }

                    // Reservations without an email come first, one line each, followed by one
                    // merged line per address.
                    lCRMLIST.AddRange(lCRMLIST2);
                    // <---
                    #endregion
                    #region Add data to ClosedXML 

                    if (lCRMLIST != null)
                    {
                        foreach (CRMReportData lItem in lCRMLIST)
                        {
                            // Lines are written from row 2 downward, one sheet row per list entry.
                            mExcelView.setCellValue(mRow, 1, lItem.Firstname);  
                            mExcelView.setCellValue(mRow, 2, lItem.Lastname);
                            mExcelView.setCellValue(mRow, 3, lItem.Email);
                            mExcelView.setCellValue(mRow, 4, lItem.Bookedby);
                            // Room nights go in as text and the reservation count is already text,
                            // while TotalSpent stays a decimal under column 7's currency format.
                            mExcelView.setCellValue(mRow, 5, lItem.RoomNights.ToString());
                            mExcelView.setCellValue(mRow, 6, lItem.NoOfRes);
                            mExcelView.setCellValue(mRow, 7, lItem.TotalSpent); 
                            mRow++;
                        }
                    }
                    #endregion
                }
            }
            catch (Exception exception)
            {
                // The error is rethrown with the same message, and the cause is kept as the inner
                // exception.
                throw new Exception(exception.Message, exception);
            }
        }
        #endregion

    }
}
