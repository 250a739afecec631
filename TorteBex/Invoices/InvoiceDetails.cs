/*
 * Builds an "Invoice Details" spreadsheet of non-cancelled invoices whose effective, created or
 * cancel date falls in a chosen range, then turns it into a ReportModel. GetInvoiceDetailsReport
 * picks the SQL date filter, creates the sheet and writes the formatted header row. It then calls
 * getChargeExpensePaymentAmounts, which runs one query with a correlated subquery per amount and
 * writes one row per invoice and a closing totals row. Both methods share the sheet field and the
 * mRow/mCol cursor, so the header must be written and mRow advanced before the data rows start.
 * The ESD flag adds an ESD invoice number column after the invoice number and an exchange rate
 * column at the end, in both the header and every data row.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using DatabaseHandlers;

using System.Data;
using System.Data.SqlTypes;
using ClosedXML.Excel;
using TorteBex.ReportConverter;








namespace TorteBex.Invoices
{
    public class InvoiceDetails
    {
        /// <summary>
        /// Sheet being built for the current report. GetInvoiceDetailsReport creates a new one on
        /// each call, and getChargeExpensePaymentAmounts writes into it through the shared
        /// mRow/mCol cursor.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// pByDate is one of the ByDate values cast to int and picks which invoice date the range
        /// applies to. pIncludeESD adds the ESD invoice number and exchange rate columns. The data
        /// method is always called here with pIsCancelled false, so the arrival, departure and
        /// nights columns are always written.
        /// </summary>
        public async Task<ReportModel> GetInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate,
            bool pIncludeESD)
        {
            //The first sheet/ tab is generic and explains what the report actually does in a calrified way. 
            mExcelView = new ClosedXML("Invoice Details");

            // Explanatory text handed to Converter.ConvertFromExcel together with the report title
            // and the date range.
            var description = new List<string>
            {
                "This report lists all invoices per  reservation within a selected period.",
                "The effective or creation date can be used as the selection criteria.",
                "The effective date is the date that appears on the invoice. It is set as the creation date unless altered. ",
                "The report displays the invoice number, effective and creation dates, user who created the invoice, folio number, arrival and departure dates, nights, guest name. account, charges, expenses, payments and the total."
              
            };


            // WHERE fragment that compares one invoice date column with the @StartDate and
            // @EndDate parameters bound in getChargeExpensePaymentAmounts. Any pByDate value other
            // than the three ByDate members leaves it empty.
            string lDateStr = "";
            // With the enum's default numbering, 0 filters on IssueDate, 1 on DateCreated and 2 on
            // CancelDate.
            if(pByDate == (int)ByDate.EffectiveDate)
                 lDateStr = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            else if(pByDate == (int)ByDate.CreatedDate)
                lDateStr = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            else if(pByDate == (int)ByDate.Cancelled)
                lDateStr = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";


            // The cursor starts at column 1. Each header block below sets a column's format, font
            // size, width and alignment and then writes its title with mCol++, so the header order
            // must match the order in which the data method writes row cells.
            mCol = 1;
            // The header row is the current mRow. It is marked as the column-header range and made
            // bold before any titles are written into it.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            //before entering sheet 1 data we need to set the current page orientation to landscape since its all landscape thereon after and html css will not change this.
            mExcelView.setPageOrientation(true);
            // "@" is the text number format, so invoice numbers stay as plain text.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Inv. No.");
            
            // The optional ESD invoice number column comes second, so every later column moves
            // right by one when it is present.
            if (pIncludeESD)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "ESD Invoice No.");
            }

            // The date columns use a dd/MM/yyyy format. The data rows write DateTime.ToString()
            // text into them.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective"); //effective date aka issue date

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created By");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 6);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Nights");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Account");

            // The money columns use the currency format from the sheet wrapper, are right-aligned,
            // and share one width of 17.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Accommodation (Excl.)");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Other Charges (Excl.)");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total (Excl.)");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Levies (Excl.)");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total (Incl.)");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Payments");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Expenses");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Allocated Payments & Expenses");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Balance");

            // The exchange rate is the last column and appears only with ESD, matching the last
            // cell written in each data row.
            if (pIncludeESD)
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Exchange Rate");
            }

            // Moves the cursor below the header so the first invoice row lands on the next line.
            mRow++;
            // pIsCancelled is false here, so the cancel date, cancelling user and reason are never
            // added.
            await getChargeExpensePaymentAmounts(pStartDate, pEndDate, lDateStr, pIncludeESD, false);
            // Conversion happens only after the data method has finished writing every row and the
            // totals row.
            return Converter.ConvertFromExcel(mExcelView, "Invoice Details", description, pStartDate, pEndDate);

        }

        /// <summary>
        /// Writes one row per invoice from mRow onwards and then a totals row, or a single message
        /// row when the query returns nothing. pDateStr is inserted directly into the WHERE clause.
        /// pIsCancelled leaves out the stay columns and appends the cancel details instead.
        /// </summary>
        private async Task getChargeExpensePaymentAmounts(DateTime pStartDate, DateTime pEndDate, String pDateStr, 
            bool pIncludeESD, bool pIsCancelled)
        {
            try
            {
                // The trailing // numbers are the ordinal positions read back through lDR[n]
                // below. Inserting or reordering a selected column shifts every later index, so
                // the reads must change with it. Each amount is a correlated subquery over this
                // invoice's SxInvoiceTransaction links. SUM returns NULL when no link matches, and
                // only AllocatedAmount wraps it in ISNULL. Contact and account table names come
                // from SdlCache.GetSharedTableName instead of being written out. NOLOCK reads
                // without taking shared locks.
                String lSQLString = " SELECT " +
                " SdInvoices.InvoiceID, " + //0
                " SdInvoices.IssueDate, " +
                " SdInvoices.DateCreated, " +
                " (SELECT SdUsers.Firstname FROM SdUsers WITH (NOLOCK)  " +
                "  WHERE SdUsers.UserID = SdInvoices.UserID) AS UserName, " +  //3
                " SdInvoices.ReservationID, " +   //4
                " (SELECT SdReservations.DateArrival FROM SdReservations WITH (NOLOCK)  " +
                "  WHERE SdReservations.ReservationID = SdInvoices.ReservationID) AS DateArrival, " +  //5
                " (SELECT SdReservations.DateDepart FROM SdReservations WITH (NOLOCK)  " +
                "  WHERE SdReservations.ReservationID = SdInvoices.ReservationID) AS DateDepart, " +   //6
                " (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' - ' + " +
                SdlCache.GetSharedTableName("SdContacts") + ".Firstname)  " +
                     "  FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK)  " +
                     "  WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = " +
                     "       (SELECT SdReservations.ContactID FROM SdReservations WITH (NOLOCK)  " +
                     "         WHERE SdReservations.ReservationID = SdInvoices.ReservationID)) AS Guest, " + //7
                " (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name  " +
                     "  FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK)  " +
                     "  WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID) AS Account, " + //8
                " SdInvoices.CancelDate, " +  //9
                " (SELECT SdUsers.Firstname FROM SdUsers WITH (NOLOCK)  " +
                "  WHERE SdUsers.UserID = SdInvoices.Cancel_UserID) AS CancUserName, " +    //10
                " SdInvoices.CancelReason, " +    //11
                " (SELECT SUM(SxInvoiceTransaction.Amount)  " +
                "  FROM SxInvoiceTransaction WITH (NOLOCK)  " +
                "  LEFT JOIN SdTransactions WITH (NOLOCK)  " +
                "       ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID  " +
                "  WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                "    AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                "    AND SdTransactions.Cancel_TransactionID IS NULL " +
                "    AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL)) AS Charges, " +    //12
                " (SELECT SUM(IT.Amount)  " +
                "  FROM SxInvoiceTransaction IT WITH (NOLOCK)  " +
                "  LEFT JOIN SdTransactions T WITH (NOLOCK)  " +
                "       ON IT.TransactionID = T.TransactionID  " +
                "  WHERE IT.InvoiceID = SdInvoices.InvoiceID " +
                "    AND IT.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                "    AND T.Cancel_TransactionID IS NULL " +
                "\t\t AND IT.IsAllocated = " + DatabaseHandler.SQLBoolean(false) +
                "    AND T.ExpenseTypeID IS NOT NULL) AS Expenses, " +    //13
                " (SELECT SUM(IT.Amount) " +
                "  FROM SxInvoiceTransaction IT WITH (NOLOCK)  " +
                "  LEFT JOIN SdTransactions T WITH (NOLOCK)  " +
                "       ON IT.TransactionID = T.TransactionID  " +
                "  WHERE IT.InvoiceID = SdInvoices.InvoiceID " +
                "    AND IT.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                "    AND T.Cancel_TransactionID IS NULL " +
                "\t\t AND IT.IsAllocated = " + DatabaseHandler.SQLBoolean(false) +
                "    AND T.PaymentTypeID IS NOT NULL) AS Payments, " +    //14
                " SdInvoices.ESDInvoiceNumber, " +    //15
                " (SELECT SUM(T.Amount - T.Tax1)  " +
                "  FROM SdTransactions T WITH (NOLOCK)  " +
                "  INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK)  " +
                "       ON IT.TransactionID = T.TransactionID  " +
                "  WHERE IT.InvoiceID = SdInvoices.InvoiceID " +
                "    AND T.ProductTypeType = 0 " +
                "    AND T.Cancel_TransactionID IS NULL) AS AccommodationExcl, " +    //16
                " (SELECT SUM(T.Amount - T.Tax1)  " +
                "  FROM SdTransactions T WITH (NOLOCK)  " +
                "  INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK)  " +
                "       ON IT.TransactionID = T.TransactionID  " +
                "  WHERE IT.InvoiceID = SdInvoices.InvoiceID " +
                "    AND T.ProductTypeType = 1 " +
                "    AND T.Cancel_TransactionID IS NULL) AS ExtrasExcl, " +    //17
                " (SELECT SUM(T.Amount - T.Tax1)  " +
                "  FROM SdTransactions T WITH (NOLOCK)  " +
                "  INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK)  " +
                "       ON IT.TransactionID = T.TransactionID  " +
                "  WHERE IT.InvoiceID = SdInvoices.InvoiceID " +
                "    AND T.LevyID IS NOT NULL " +
                "    AND T.Cancel_TransactionID IS NULL) AS Levies, " +    //18
                " (SELECT SUM(T.Amount - T.Tax1)  " +
                "  FROM SdTransactions T WITH (NOLOCK)  " +
                "  INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK)  " +
                "       ON IT.TransactionID = T.TransactionID  " +
                "  WHERE IT.InvoiceID = SdInvoices.InvoiceID" +
                "  AND T.LevyID IS NULL AND PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND IT.IsAllocated = " + DatabaseHandler.SQLBoolean(false) +" " +
                "  AND T.Cancel_TransactionID IS NULL) AS TotalExcl, " +    //19
                " (SELECT SUM(T.Tax1)  " +
                "  FROM SdTransactions T WITH (NOLOCK)  " +
                "  INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK)  " +
                "       ON IT.TransactionID = T.TransactionID  " +
                "  WHERE IT.InvoiceID = SdInvoices.InvoiceID " +
                "    AND T.ExpenseTypeID IS NULL " +
                "\t\t AND IT.IsAllocated = " + DatabaseHandler.SQLBoolean(false) +
                "    AND T.Cancel_TransactionID IS NULL) AS Tax, " +    //20
                " (SELECT SUM(T.Amount)  " +
                "  FROM SdTransactions T WITH (NOLOCK)  " +
                "  INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK)  " +
                "       ON IT.TransactionID = T.TransactionID  " +
                "  WHERE IT.InvoiceID = SdInvoices.InvoiceID " +
                "    AND T.Cancel_TransactionID IS NULL"+
                "  AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND IT.IsAllocated = " + DatabaseHandler.SQLBoolean(false)+") AS TotalIncl "; //21


                // Appended after the //21 column with a leading comma, so it becomes ordinal 22.
                // It is read only when ESD is included.
                lSQLString = lSQLString+ " ,(SELECT SdReservations.CurrencyRate FROM SdReservations WITH (NOLOCK)  " +
                                   "   WHERE SdReservations.ReservationID = SdInvoices.ReservationID) AS ExchangeRate, "; //22

                // Ordinal 23 sums only linked amounts flagged as allocated, which the Expenses,
                // Payments, TotalExcl, Tax and TotalIncl subqueries leave out. An invoice with no
                // allocated links gives 0 instead of NULL.
                lSQLString = lSQLString +
                         "(SELECT ISNULL(SUM(IT.Amount), 0) FROM SxInvoiceTransaction IT WITH(NOLOCK) " +
                         "INNER JOIN SdTransactions T WITH(NOLOCK) " +
                         "ON  T.TransactionID = IT.TransactionID " +
                         "WHERE IT.InvoiceID = SdInvoices.InvoiceID " +
                         "AND IT.IsAllocated = " + DatabaseHandler.SQLBoolean(true) +
                         " AND IT.IsCancelled = " + DatabaseHandler.SQLBoolean(false)  +
                         " AND T.Cancel_TransactionID IS NULL ) AS AllocatedAmount"; //23

                // Whatever the date filter, only invoices not flagged as cancelled are returned.
                lSQLString = lSQLString + " FROM SdInvoices WITH (NOLOCK) " +
                " WHERE "+pDateStr  +
                " AND SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(false);

                var pParameters = new List<DBParam>();

                DBParam p = new DBParam();

                // The parameter names must match the @StartDate and @EndDate placeholders in the
                // date fragment built by the caller.
                p.Name = "@StartDate";
                p.DBType = System.Data.DbType.DateTime;
                // The start is cut to midnight, so the whole first day is included with >=.
                p.Value = pStartDate.Date;
                pParameters.Add(p);

                p = new DBParam();
             
                p.Name = "@EndDate";
                p.DBType = System.Data.DbType.DateTime;
                // The end is pushed to the last second of its day. Any time on the chosen end date
                // becomes that day's 23:59:59, so the <= comparison covers the whole end day.
                p.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);

                pParameters.Add(p);

                // The SQL text and parameter list go to the shared helper. Rows are then read from
                // the table it exposes.
                var lDS = await HelperClass.GetDataSet2(lSQLString, pParameters);

                // Running totals for the final row, added to once per invoice after that invoice's
                // cells are written.
                Decimal mTotalExpense = 0;
                Decimal mTotalPayment = 0;
                Decimal mTotalAccExclude = 0;
                Decimal mTotalOtherExclude = 0;
                Decimal mTotalLevies = 0;
                Decimal mTotalExcludeTotal = 0;
                Decimal mTotalTax = 0;
                Decimal mTotalInclude = 0;
                Decimal mTotalAllocated = 0;
                Decimal mTotalBalance = 0;


                // Becomes true on the first row. It decides between the totals row and the "No
                // Values were returned." message.
                Boolean lShow = false;
                var enumerator = HelperClass.GetDataSetTable(lDS).Rows.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    DataRow lDR = (DataRow) enumerator.Current;

                    lShow = true;

                    // Cells are read by ordinal, using the positions marked in the SELECT. Ordinal
                    // 12 (Charges) is not read here.
                    Decimal mExpense = BelraBex.DBUtils.SQLObjectGetDecimal(lDR[13]);
                    Decimal mPayment = BelraBex.DBUtils.SQLObjectGetDecimal(lDR[14]);
                    Decimal mAccExclude = BelraBex.DBUtils.SQLObjectGetDecimal(lDR[16]);
                    Decimal mOtherExclude = BelraBex.DBUtils.SQLObjectGetDecimal(lDR[17]);
                    Decimal mLevies = BelraBex.DBUtils.SQLObjectGetDecimal(lDR[18]);
                    Decimal mExcludeTotal = BelraBex.DBUtils.SQLObjectGetDecimal(lDR[19]);
                    Decimal mTax = BelraBex.DBUtils.SQLObjectGetDecimal(lDR[20]);
                    Decimal mIncludeTotal = BelraBex.DBUtils.SQLObjectGetDecimal(lDR[21]);
                    Decimal mAllocated = BelraBex.DBUtils.SQLObjectGetDecimal(lDR[23]);
                   
                    // The balance is a plain sum of the four figures, so any amount that should
                    // lower it has to arrive negative from the query. For example, a total incl.
                    // of 1150 with payments of -1000 and no allocated amounts or expenses gives
                    // 150.
                    Decimal mBalance = mIncludeTotal + mPayment + mAllocated + mExpense;

                    // Each data row restarts at column 1 and writes cells in the same order as the
                    // header.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDR[0]));
                    if (pIncludeESD)
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDR[15]));
                    // Effective (IssueDate) and created dates are written as DateTime.ToString()
                    // text into the date-formatted columns.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDR[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDR[2]).ToString());

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(lDR[3]));
                    // An id of -1 from the helper is treated as no reservation, and the folio cell
                    // is left blank. Otherwise the raw value is shown as an integer.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(lDR[4]) != -1 ? Convert.ToInt32(lDR[4]).ToString() : "");
                    // Stay columns appear only for non-cancelled output. This is why the totals
                    // row starts at a different column in the two modes.
                    if (!pIsCancelled)
                    {

                        // A stay is shown only when both arrival and departure differ from
                        // SqlDateTime.MinValue, which the helper's result is compared against to
                        // mean no date. Otherwise three blank cells keep the later columns in
                        // place.
                        if (DBUtils.SQLObjectGetDateTime(lDR[5]) != SqlDateTime.MinValue &&
                            DBUtils.SQLObjectGetDateTime(lDR[6]) != SqlDateTime.MinValue)
                        {
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDR[5]).ToString());
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(lDR[6]).ToString());
                            // Nights are the whole days of the TimeSpan. Arriving on day 1 at
                            // 14:00 and departing on day 3 at 10:00 gives 1 day 20 hours, which
                            // shows as 1.
                            mExcelView.setCellValue(mRow, mCol++,
                                (DBUtils.SQLObjectGetDateTime(lDR[6]) - DBUtils.SQLObjectGetDateTime(lDR[5]))
                                .Days.ToString());
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++, "");
                            mExcelView.setCellValue(mRow, mCol++, "");
                            mExcelView.setCellValue(mRow, mCol++, "");
                        }
                    }
                    // An invoice with no guest name from the contact lookup shows "POS".
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(lDR[7]) != "")
                        ? DBUtils.SQLObjectGetString(lDR[7])
                        : "POS");
                    // An invoice with no account name shows "Guest".
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(lDR[8]) != "")
                        ? DBUtils.SQLObjectGetString(lDR[8])
                        : "Guest");

                    // Each money cell is given the currency format and then receives the decimal
                    // as ToString() text, in header order: accommodation, other charges, total
                    // excl., levies, tax, total incl., payments, expenses, allocated, balance.
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, mAccExclude.ToString());

                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, mOtherExclude.ToString());

                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, mExcludeTotal.ToString());

                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, mLevies.ToString());

                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, mTax.ToString());

                    // Total (Incl.) and Balance are the two bold cells in each row.
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol++, mIncludeTotal.ToString());

                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, mPayment.ToString());

                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, mExpense.ToString());

                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, mAllocated.ToString());

                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol++, mBalance.ToString());


                    // Written only with ESD, to fill the last header column. A zero rate gives an
                    // empty cell.
                    if (pIncludeESD)
                    {
                        Decimal mExchangeRate = BelraBex.DBUtils.SQLObjectGetDecimal(lDR[22]);
                        if (mExchangeRate != 0)
                        {
                            // The custom format keeps up to twelve decimals and drops trailing
                            // zeros, so 1.250000 is shown as "1.25".
                            mExcelView.setCellValue(mRow, mCol++, mExchangeRate.ToString("0.############"));
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++, "");
                        }
                    }

                    // The totals include every returned invoice, so the final row equals the
                    // column sums of the rows above it.
                    mTotalExpense += mExpense;
                    mTotalPayment += mPayment;
                    mTotalAccExclude += mAccExclude;
                    mTotalOtherExclude += mOtherExclude;
                    mTotalLevies += mLevies;
                    mTotalExcludeTotal += mExcludeTotal;
                    mTotalTax += mTax;
                    mTotalInclude += mIncludeTotal;
                    mTotalAllocated += mAllocated;
                    mTotalBalance += mBalance;

                    // Cancel details go after the last column, beyond the header titles written by
                    // GetInvoiceDetailsReport.
                    if (pIsCancelled)
                    {
                        mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(lDR[9]) == SqlDateTime.MinValue)
                            ? ""
                            : DBUtils.SQLObjectGetDateTime(lDR[9]).ToString());
                        mExcelView.setCellValue(mRow, mCol++,
                            DBUtils.SQLObjectGetString(lDR[10]));
                        mExcelView.setCellValue(mRow, mCol++,
                            DBUtils.SQLObjectGetString(lDR[11]));
                    }
                    // Moves to the next row only after all of this invoice's cells are written.
                    mRow++;
                
                }


                // The totals row sits directly under the last invoice row, with "Total" in column
                // 1 and the sums starting at the first money column.
                if (lShow)
                {
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol++, "Total");
                    // In the non-cancelled layout, columns 1 to 10 are invoice number, effective,
                    // created, created by, folio, arrival, departure, nights, guest and account,
                    // so accommodation is column 11.
                    if (pIsCancelled)
                        mCol = 9;
                    else
                        mCol = 11;

                    // The ESD invoice number column moves the money columns one place right, for
                    // example from 11 to 12.
                    if (pIncludeESD)
                        mCol = mCol + 1;
                    // Written in the same order as the row cells, so each total lands under its
                    // column. The optional exchange rate column gets no total.
                    mExcelView.setCellValue(mRow, mCol++, mTotalAccExclude.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mTotalOtherExclude.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mTotalExcludeTotal.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mTotalLevies.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mTotalTax.ToString());

                    mExcelView.setCellValue(mRow, mCol++, mTotalInclude.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mTotalPayment.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mTotalExpense.ToString());
                    
                   
                    mExcelView.setCellValue(mRow, mCol++, mTotalAllocated.ToString());
                    
                    mExcelView.setCellValue(mRow, mCol++, mTotalBalance.ToString());
                    mRow++;
                }

                else
                {
                    // An empty result leaves only this message under the header, in column 1.
                    mExcelView.setCellValue(mRow++, 1, "No Values were returned.");
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new Exception with the same message and the
                // original as its inner exception, so the caller's await sees it.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Declared without explicit values, so the members are 0, 1 and 2 in order. The int passed
        /// as pByDate is compared against these casts.
        /// </summary>
        enum ByDate
        {
            EffectiveDate,
            CreatedDate,
            Cancelled
        }

        /// <summary>
        /// Shared write cursor used by both methods. mRow is not reset by GetInvoiceDetailsReport,
        /// so the header is written at whatever row the instance holds.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

   
    }
}
