/*
 * Builds a reservations revenue spreadsheet for a date range and converts it into a report model.
 * One large SQL query returns rows for each master or standalone reservation whose stay overlaps
 * the range. A reservation can have several rows, split by payment type, bank date and expense
 * type, and every row carries group-wide totals from correlated subqueries. A single pass over
 * these rows, which are ordered by reservation ID, folds each run of rows into one ReportRowStruct
 * and collects every payment and expense type it sees. The sheet is then written with fixed
 * columns, one extra column per collected payment or expense type, and a totals row, and is passed
 * to Converter.ConvertFromExcel. Venue 16961 gets four extra query columns and two extra sheet
 * columns, so the query, the reader, the header, the row writer and the totals row must all follow
 * that branch the same way.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
    /// <summary>
    /// The sheet and its write cursor live in instance fields, and ReservationsRevenueReport
    /// recreates the sheet and resets the cursor on each call.
    /// </summary>
    public class ReservationsRevenue
    {
        #region PRIVATE STRUCT DECLARATIONS
        [Serializable]
        private struct Payment
        {
            /// <summary>
            /// Payment type ID read from query column 15; a Payment is only created when this is
            /// above zero.
            /// </summary>
            public int PaymentTypeID;
            /// <summary>
            /// The per-type sum from column 19, plus the AllocatedPayments column when that sum
            /// came back as DBNull or null.
            /// </summary>
            public decimal Amount;
        }

        [Serializable]
        private struct Expense
        {
            /// <summary>
            /// Expense type ID read from the ExpenseTypeID column; an Expense is only created when
            /// this is above zero.
            /// </summary>
            public int ExpenseTypeID;
            /// <summary>
            /// The per-type sum read just after ExpenseTypeID, plus the ExpenseAllocated column
            /// when that sum came back as DBNull or null.
            /// </summary>
            public decimal Amount;
        }

        [Serializable]
        private struct ReportRowStruct
        {
            /// <summary>
            /// Name of the account in R.Other_AccountID, shown under Booking Company.
            /// </summary>
            public string BookedBy;
            public string Guest;
            /// <summary>
            /// Full name of the contact linked to the booking account, or an empty string when the
            /// reservation has no Other_AccountID.
            /// </summary>
            public string BookedByAgent;
            public DateTime DateArrival;
            public DateTime DateDepart;
            public int Pax;
            /// <summary>
            /// Pax multiplied by nights; for example, 2 guests staying from the 1st to the 4th give
            /// 2 * 3 = 6.
            /// </summary>
            public int BedsSold;
            /// <summary>
            /// The active room count of the group, or 1 for a standalone booking, multiplied by
            /// nights.
            /// </summary>
            public int RoomsSold;
            /// <summary>
            /// Gross accommodation amount minus its Tax1.
            /// </summary>
            public decimal AccomTotal;
            /// <summary>
            /// Gross accommodation divided by BedsSold, or zero when BedsSold is 0; 3000 over 6
            /// beds gives 500.
            /// </summary>
            public decimal Rate;
            public string RateName;
            /// <summary>
            /// Up to ten non-cancelled invoice IDs joined with " , ".
            /// </summary>
            public string Invoice;
            public decimal Levies;
            public decimal VAT;
            /// <summary>
            /// Sum of the reservation's (or group's) transactions whose expense type is External.
            /// </summary>
            public decimal Comms;
            public decimal SubStantialLevies;
            public decimal ExternalTransfers;
            public decimal Extras;
            /// <summary>
            /// Gross sum of accommodation, levies, external transfers, sustainability levies,
            /// extras and Comms; unlike the per-category fields, it does not take the tax out.
            /// </summary>
            public decimal Total;
            /// <summary>
            /// Bank dates in dd/MM/yyyy, one per distinct payment type, joined with commas.
            /// </summary>
            public string PaymentDate;
            public List<Payment> Payments;
            public List<Expense> Expenses;
            /// <summary>
            /// Total plus the collected payment amounts plus the non-External expense amounts.
            /// </summary>
            public decimal TotalOutstanding;
            /// <summary>
            /// ID of the master or standalone reservation; it is written to the Folio column.
            /// </summary>
            public int ResID;
            /// <summary>
            /// User ID from Responsible_UserID; GarletorUser.UserDisplayName turns it into a name
            /// when the row is written.
            /// </summary>
            public int ResponsibleEmployee;
        }
        #endregion
        /// <summary>
        /// Sheet wrapper that every header, data and total write goes through.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based column and row cursor shared by all writes; both are set back to 1 before the
        /// header row.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        /// <summary>
        /// An empty or null pProductTypes makes the product filter IN ( 0 ), so the list decides
        /// which reservations appear at all.
        /// </summary>
        public async Task<ReportModel> ReservationsRevenueReport(DateTime pStartDate, DateTime pEndDate,
            List<TypeStruct> pProductTypes)
        {
            // The three description lines added below are passed, together with header, to the
            // converter at the end.
            List<string> rowdescription = new List<string>();
            ReportModel reportmodel = new ReportModel("Reservations Revenue", new List<string>(), rowdescription,
                pStartDate, pEndDate,
                false)
            {
                DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss")
            };
            string header = "Reservations Revenue";
            rowdescription.Add(
                "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive. ");
            rowdescription.Add(
                "The figures displayed reflect the totals of ALL transactions recorded on the reservations.");
            rowdescription.Add(
                "Only the master room of group bookings will be displayed on the report. All charges and extras for all rooms in a group booking are added together and displayed on the report next to the master room.");

            // Created on every call, so no content from an earlier run is left in the sheet.
            mExcelView = new ClosedXML("Reservations Revenue");
            // Payment and expense type IDs across all reservations, in order of first appearance.
            // They decide the dynamic columns, and the header loops and row loops must walk them
            // in the same order to keep the values under the right headings.
            List<int> paymenttypes = new List<int>();
            List<int> expensetypes = new List<int>();
            try
            {
                // Only the two dates are passed as parameters, and they are used only in the final
                // overlap filter; every other value is concatenated into the SQL text.
                List<DBParam> pparameters = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate;
                pparameters.Add(param);
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate;
                pparameters.Add(param);

                // R is the reservation row of the outer query; the T1 alias used in cond is reused
                // by several other subqueries below.
                const string talias = "T1";
                const string ralias = "R";
                // Extras filter: non-cancelled transactions posted to the group master when R
                // belongs to a group, or to R itself otherwise, whose product type is of the Extra
                // kind. It is reused for both the extras amount and the extras tax sums.
                string cond = "FROM SdTransactions " + talias + " WITH (NOLOCK) WHERE ((" + ralias +
                              ".Group_ReservationID IS NOT NULL AND " + talias +
                              ".ReservationID = " +
                              ralias + ".Group_ReservationID) OR (" + ralias + ".Group_ReservationID IS NULL AND " +
                              talias + ".ReservationID = " + ralias +
                              ".ReservationID)) AND " + talias + ".Cancel_TransactionID IS NULL AND " + talias +
                              ".ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT PT.ProductTypeID FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType = " +
                              (int)ProductType.Extra + "))";
                // For venue 16961, product type 1019 and subcategory 1000 are taken out of extras.
                // The venue-only columns appended to qry below sum exactly those products, so each
                // amount appears in only one column.
                if (GarletorCache.ActiveVenue.VenueID == 16961)
                {
                    cond += " AND " + talias + ".ProductID NOT IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID = 1019)";
                    cond += " AND " + talias + ".ProductID NOT IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.SubCategoryID = 1000)";
                }

                // The reading loop walks these columns by index, so their order is fixed: 0
                // account name, 1 guest name, 2 agent name, 3–4 arrival and departure, 5
                // responsible user, 6 pax (adults plus three child counts summed over active rooms
                // of the group), 7 rooms (1, or the active room count of the group), 8–9
                // accommodation amount and tax, 10 rate name, 11 invoices, 12–13 extras amount and
                // tax, 14 bank date, 15 payment type, 16–17 levy amount and tax, 18 reservation
                // ID, 19 per-payment-type sum.
                string proc =
                    "SELECT (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +
                    " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=" + ralias +
                    ".Other_AccountID),(SELECT ISNULL(" + GarletorCache.GetSharedTableName("SdContacts") + ".FirstName,'') + ' ' + ISNULL(" + GarletorCache.GetSharedTableName("SdContacts") +
                    ".LastName,'') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") +
                    ".ContactID=" + ralias +
                    ".ContactID),(CASE WHEN " + ralias + ".Other_AccountID IS NOT NULL THEN (SELECT ISNULL(" + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname,'') + ' ' + ISNULL(" +
                    GarletorCache.GetSharedTableName("SdContacts") +
                    ".Lastname,'') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") +
                    ".ContactID = (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".ContactID FROM " + GarletorCache.GetSharedTableName("SdAccounts") +
                    " WITH (NOLOCK) WHERE " +
                    GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = " + ralias + ".Other_AccountID)) ELSE (SELECT '') END),"
                    + ralias + ".DateArrival," + ralias + ".DateDepart, " + ralias +
                    ".Responsible_UserID,(SELECT SUM(R1.Adults + R1.Child1 + R1.Child2 + R1.Child3) FROM SdReservations R1 WITH (NOLOCK)" +
                    " WHERE ((" + ralias + ".Group_ReservationID IS NULL AND R1.ReservationID = " + ralias + ".ReservationID) " +
                    "OR (" + ralias + ".Group_ReservationID IS NOT NULL AND R1.Group_ReservationID = " + ralias + ".Group_ReservationID))" +
                    " AND R1.IsActive = " + DatabaseHandler.SQLBoolean(true) + ")," +
                    "(CASE WHEN (R.Group_ReservationID IS NULL) THEN (SELECT 1) ELSE (SELECT COUNT(*) FROM SdReservations R1 WITH (NOLOCK) WHERE R1.Group_ReservationID = " +
                    ralias + ".Group_ReservationID AND R1.IsActive = 1) END),"
                        + "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE ((" + ralias +
                    ".Group_ReservationID IS NOT NULL AND T.ReservationID = " +
                    ralias + ".Group_ReservationID) OR (" + ralias + ".Group_ReservationID IS NULL AND T.ReservationID = " +
                    ralias + ".ReservationID)) AND T.Cancel_TransactionID IS NULL AND T.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT PT.ProductTypeID FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType = " +
                    (int)ProductType.Accommodation + ")))," +
                    "(SELECT SUM(T.Tax1) FROM SdTransactions T WITH (NOLOCK) WHERE ((" + ralias +
                    ".Group_ReservationID IS NOT NULL AND T.ReservationID = " +
                    ralias + ".Group_ReservationID) OR (" + ralias +
                    ".Group_ReservationID IS NULL AND T.ReservationID = " +
                    ralias + ".ReservationID)) AND T.Cancel_TransactionID IS NULL AND T.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT PT.ProductTypeID FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType = " +
                    (int)ProductType.Accommodation + "))),(SELECT Name FROM GarletorRateNames WITH (NOLOCK) WHERE GarletorRateNames.RateNameID=" +
                    ralias + ".RateNameID)," +
                    "(SELECT SUBSTRING((SELECT" +
                    " ' , ' + CAST(ST1.InvoiceID AS VARCHAR(50))" +
                    " AS[text()] " +
                    "FROM SxInvoiceTransaction ST1 WITH (NOLOCK)" +
                    " Where " +
                    "ST1.InvoiceID IS NOT NULL" +
                    " " +
                    " AND " +
                    "ST1.InvoiceID IN(SELECT Top 10 InvoiceID " +
                    "FROM SxInvoiceTransaction SIT WITH (NOLOCK)" +
                    " WHERE" +
                    " InvoiceID is not null " +
                    " AND" +
                    " SIT.TransactionID IN (SELECT T2.TransactionID FROM SdTransactions T2 WITH (NOLOCK) WHERE ((" +
                    ralias + ".Group_ReservationID IS NOT NULL AND T2.ReservationID = " +
                    ralias + ".Group_ReservationID) OR (" + ralias + ".Group_ReservationID IS NULL AND T2.ReservationID = " +
                    ralias + ".ReservationID)) AND T2.Cancel_TransactionID IS NULL )" +
                    " AND " +
                    "SIT.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " " +
                    "ORDER BY SIT.InvoiceID DESC) " +
                    "GROUP BY ST1.InvoiceID " +
                    "ORDER BY ST1.InvoiceID " +
                    "FOR XML PATH ('')), 4, 1000) [InvoiceID])" +
                    ",(SELECT SUM(T1.Amount) " + cond + "),(SELECT SUM(T1.Tax1) " + cond + "),T.BankDate,T.PaymentTypeID," +
                    "(SELECT SUM(T1.Amount) FROM SdTransactions T1 WITH (NOLOCK) WHERE T1.LevyID IS NOT NULL AND T1.LevySource_TransactionID IN (SELECT T2.TransactionID FROM SdTransactions T2 WITH (NOLOCK) WHERE ((" +
                    ralias + ".Group_ReservationID IS NOT NULL AND T2.ReservationID = " +
                    ralias + ".Group_ReservationID) OR (" + ralias +
                    ".Group_ReservationID IS NULL AND T2.ReservationID = " + ralias + ".ReservationID)) AND T2.Cancel_TransactionID IS NULL AND T2.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT PT.ProductTypeID FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType = " +
                    (int)ProductType.Accommodation +
                    "))))," +
                    "(SELECT SUM(T1.Tax1) FROM SdTransactions T1 WITH (NOLOCK) WHERE T1.LevyID IS NOT NULL AND T1.LevySource_TransactionID IN (SELECT T2.TransactionID FROM SdTransactions T2 WITH (NOLOCK) WHERE ((" +
                    ralias + ".Group_ReservationID IS NOT NULL AND T2.ReservationID = " +
                    ralias + ".Group_ReservationID) OR (" + ralias + ".Group_ReservationID IS NULL AND T2.ReservationID = " +
                    ralias + ".ReservationID)) AND T2.Cancel_TransactionID IS NULL AND T2.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT PT.ProductTypeID FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType = " +
                    (int)ProductType.Accommodation +
                    ")))),R.ReservationID,(CASE WHEN (T.PaymentTypeID IS NOT NULL) THEN " +
                    "(SELECT SUM(Amount) FROM SdTransactions T1 WITH (NOLOCK) WHERE ((" + ralias +
                    ".Group_ReservationID IS NOT NULL AND T1.ReservationID = " +
                    ralias + ".Group_ReservationID) OR (" + ralias + ".Group_ReservationID IS NULL AND T1.ReservationID = " +
                    ralias + ".ReservationID)) AND T1.Cancel_TransactionID IS NULL AND T1.PaymentTypeID=T.PaymentTypeID) ELSE (SELECT 0) END)";

                // Each total in proc follows the same group rule: it sums transactions on the
                // group master when R is grouped, and on R otherwise, so a master row carries
                // charges for the whole group. The invoice column takes the ten highest
                // non-cancelled invoice IDs linked to those transactions and lists them in
                // ascending order as " , 5 , 7" through FOR XML PATH. SUBSTRING from position 4
                // then drops the leading separator, which leaves "5 , 7".
                string qry = proc;
                // Venue-only columns 20–23: amount and tax for product type 1019, then amount and
                // tax for subcategory 1000. The reader assigns them in this order to susLevies,
                // susVat, extTransfers and extTransferVat.
                if (GarletorCache.ActiveVenue.VenueID == 16961)
                {
                    qry +=
                        ",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE ((" +
                        ralias + ".Group_ReservationID IS NOT NULL AND T.ReservationID = " +
                        ralias + ".Group_ReservationID) OR (" + ralias +
                        ".Group_ReservationID IS NULL AND T.ReservationID = " +
                        ralias + ".ReservationID)) AND T.Cancel_TransactionID IS NULL AND T.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID = 1019))";
                    qry +=
                        ",(SELECT SUM(T.Tax1) FROM SdTransactions T WITH (NOLOCK) WHERE ((" +
                        ralias + ".Group_ReservationID IS NOT NULL AND T.ReservationID = " +
                        ralias + ".Group_ReservationID) OR (" + ralias +
                        ".Group_ReservationID IS NULL AND T.ReservationID = " +
                        ralias + ".ReservationID)) AND T.Cancel_TransactionID IS NULL AND T.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID = 1019))";
                    qry +=
                        ",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE ((" +
                        ralias + ".Group_ReservationID IS NOT NULL AND T.ReservationID = " +
                        ralias + ".Group_ReservationID) OR (" + ralias +
                        ".Group_ReservationID IS NULL AND T.ReservationID = " +
                        ralias + ".ReservationID)) AND T.Cancel_TransactionID IS NULL AND T.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.SubCategoryID = 1000))";
                    qry +=
                        ",(SELECT SUM(T.Tax1) FROM SdTransactions T WITH (NOLOCK) WHERE ((" +
                        ralias + ".Group_ReservationID IS NOT NULL AND T.ReservationID = " +
                        ralias + ".Group_ReservationID) OR (" + ralias +
                        ".Group_ReservationID IS NULL AND T.ReservationID = " +
                        ralias + ".ReservationID)) AND T.Cancel_TransactionID IS NULL AND T.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.SubCategoryID = 1000))";

                }
                // Tax1 over all non-cancelled transactions of the reservation or group; it is read
                // as VAT.
                qry +=
                    ",(SELECT SUM(T.Tax1) FROM SdTransactions T WITH (NOLOCK) WHERE ((" +
                    ralias + ".Group_ReservationID IS NOT NULL AND T.ReservationID = " +
                    ralias + ".Group_ReservationID) OR (" + ralias + ".Group_ReservationID IS NULL AND T.ReservationID = " +
                    ralias + ".ReservationID)) AND T.Cancel_TransactionID IS NULL)";

                // Amount of transactions with the External expense type; it is read into
                // commission and shown as part of Total.
                qry +=
                    ",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE ((" +
                    ralias + ".Group_ReservationID IS NOT NULL AND T.ReservationID = " +
                    ralias + ".Group_ReservationID) OR (" + ralias + ".Group_ReservationID IS NULL AND T.ReservationID = " +
                    ralias + ".ReservationID)) AND T.Cancel_TransactionID IS NULL AND T.ExpenseTypeID=" +
                    (int)ExpenseType.External + ")";
                // The joined transaction's expense type; it is also a GROUP BY key, so different
                // expense types produce separate rows.
                qry += ",T.ExpenseTypeID AS ExpenseTypeID";
                // Per-expense-type sum across the reservation or group, or 0 when the row has no
                // expense type; it is read right after ExpenseTypeID.
                qry +=
                    ",(CASE WHEN (T.ExpenseTypeID IS NOT NULL) THEN (SELECT SUM(Amount) FROM SdTransactions T1 WITH (NOLOCK) WHERE ((" +
                    ralias + ".Group_ReservationID IS NOT NULL AND T1.ReservationID = " + ralias +
                    ".Group_ReservationID) OR (" + ralias +
                    ".Group_ReservationID IS NULL AND T1.ReservationID = " + ralias +
                    ".ReservationID)) AND T1.Cancel_TransactionID IS NULL AND T1.ExpenseTypeID=T.ExpenseTypeID) ELSE (SELECT 0) END)";
                // Amounts of allocated, non-cancelled invoice-transaction links on the
                // reservation's invoices whose transaction has this row's payment type. It is read
                // by name, and only as the fallback when column 19 is null.
                qry +=
                    ",(CASE WHEN (T.PaymentTypeID IS NOT NULL) THEN (SELECT SUM(sx.Amount) FROM SxInvoiceTransaction sx WITH (NOLOCK) "
                          +
                          " WHERE sx.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " and sx.IsAllocated = " +
                          DatabaseHandler.SQLBoolean(true) +
                          " AND sx.InvoiceID IN (Select I.InvoiceID from SdInvoices I WITH (NOLOCK) WHERE ((" +
                          ralias + ".Group_ReservationID IS NOT NULL AND I.ReservationID = " +
                          ralias + ".Group_ReservationID) OR (" + ralias +
                          ".Group_ReservationID IS NULL AND I.ReservationID = " +
                          ralias + ".ReservationID)) AND ((" + ralias +
                          ".ContactID IS NULL OR (" + ralias +
                          ".ContactID IS NOT NULL AND I.ContactID = " + ralias +
                          ".ContactID)) OR (" + ralias + ".Other_AccountID IS NULL OR (" + ralias +
                          ".Other_AccountID IS NOT NULL AND I.AccountID = " +
                          ralias + ".Other_AccountID))) AND sx.TransactionID IN(Select PT.TransactionID from SdTransactions PT WITH (NOLOCK) Where PT.Cancel_TransactionID IS NULL AND PT.PaymentTypeID = T.PaymentTypeID))) ELSE (SELECT 0) END)  AS AllocatedPayments";
                // The same allocated sum as AllocatedPayments, but matched on the row's expense
                // type; it is read by name as the fallback for the expense sum.
                qry +=
                    ",(CASE WHEN (T.ExpenseTypeID IS NOT NULL) THEN (SELECT SUM(sx.Amount) " +
                    "FROM SxInvoiceTransaction sx WITH (NOLOCK) WHERE sx.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " and sx.IsAllocated = " +
                    DatabaseHandler.SQLBoolean(true) +
                    " and sx.InvoiceID IN (Select I.InvoiceID from SdInvoices I WITH (NOLOCK) WHERE ((" +
                    ralias + ".Group_ReservationID IS NOT NULL AND I.ReservationID = " +
                    ralias + ".Group_ReservationID) OR (" + ralias +
                    ".Group_ReservationID IS NULL AND I.ReservationID = " +
                    ralias + ".ReservationID)) AND ((" + ralias + ".ContactID IS NULL OR (" + ralias +
                    ".ContactID IS NOT NULL AND I.ContactID = " + ralias +
                    ".ContactID)) OR (" + ralias + ".Other_AccountID IS NULL OR (" + ralias +
                    ".Other_AccountID IS NOT NULL AND I.AccountID = " +
                    ralias + ".Other_AccountID))) AND sx.TransactionID IN(Select PT.TransactionID from SdTransactions PT WITH (NOLOCK) " +
                    " WHERE " +
                    " PT.Cancel_TransactionID IS NULL AND PT.ExpenseTypeID = T.ExpenseTypeID))) ELSE (SELECT 0) END) " +
                    "AS ExpenseAllocated";
                // Keeps only master or standalone reservations (Group_ReservationID null or equal
                // to ReservationID) that are active, not no-shows and not cancelled. It joins
                // their own or group transactions, plus transactions allocated as payments to
                // their invoices. The overlap test is arrival on or before @EndDate and departure
                // after @StartDate: with a range of the 10th to the 12th, an arrival on the 12th
                // is kept and a departure on the 10th is dropped.
                qry +=
                    " FROM SdReservations R WITH (NOLOCK) " +
                          " LEFT OUTER JOIN SdTransactions T on (T.ReservationID = R.ReservationID OR (R.Group_ReservationID IS NOT NULL AND T.ReservationID = R.Group_ReservationID)) OR T.TransactionID  IN " +
                          " (SELECT sx.TransactionID FROM SxInvoiceTransaction sx WITH (NOLOCK) WHERE " +
                          "sx.IsCancelled =" + DatabaseHandler.SQLBoolean(false) +
                          " AND sx.IsAllocated = " + DatabaseHandler.SQLBoolean(true) +
                          " AND sx.InvoiceID IN (Select I.InvoiceID from SdInvoices I WITH (NOLOCK) WHERE ( (" +
                          ralias + ".Group_ReservationID IS NOT NULL AND I.ReservationID = " +
                          ralias + ".Group_ReservationID) OR (" + ralias +
                          ".Group_ReservationID IS NULL AND I.ReservationID = " +
                          ralias + ".ReservationID)) AND ((" + ralias + ".ContactID IS NULL OR (" +
                          ralias + ".ContactID IS NOT NULL AND I.ContactID = " + ralias +
                          ".ContactID)) OR (" + ralias + ".Other_AccountID IS NULL OR (" + ralias +
                          ".Other_AccountID IS NOT NULL AND I.AccountID = " +
                          ralias + ".Other_AccountID))) AND sx.IsPayment = " + DatabaseHandler.SQLBoolean(true) + ")) WHERE (" +
                          ralias + ".Group_ReservationID IS NULL OR " + ralias +
                          ".Group_ReservationID = " + ralias + ".ReservationID) AND " + ralias + ".NoShow=" +
                          DatabaseHandler.SQLBoolean(false) + " AND " + ralias + ".ReservationStatusID <> " +
                          (int)ReservationStatusType.Cancelled + " AND " + ralias + ".IsActive = " +
                          DatabaseHandler.SQLBoolean(true) +
                          " AND T.Cancel_TransactionID IS NULL AND " + ralias +
                          ".DateArrival <= @EndDate AND " + ralias + ".DateDepart > @StartDate";
                
                // Restricts the reservation's own product to the selected product types; IDs 3 and
                // 7 produce "IN (3 , 7)".
                qry += " AND " + ralias + ".ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (";
                if (!GarletorCache.ListIsNullOrEmpty(pProductTypes))
                {
                    for (int i = 0; i < pProductTypes.Count; i++)
                    {
                        if (i != 0)
                        {
                            qry += " , ";
                        }

                        qry += pProductTypes[i].TypeID;
                    }
                }
                else
                {
                    // With no product types, "IN ( 0 )" keeps the SQL valid, and only a product
                    // type with ID 0 could match.
                    qry += " 0 ";
                }

                qry += "))";

                // GROUP BY gives one row per reservation, payment type, bank date and expense
                // type. ORDER BY ReservationID keeps each reservation's rows together, and the
                // loop relies on this to detect where one reservation ends.
                qry +=
                    " GROUP BY T.PaymentTypeID,R.Group_ReservationID,R.ReservationID,R.Other_AccountID,R.ContactID,R.DateArrival,R.DateDepart,R.RateNameID,T.BankDate,T.ExpenseTypeID, R.Responsible_UserID ORDER BY R.ReservationID,T.PaymentTypeID,T.ExpenseTypeID ";
                DataTable ptable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(qry, pparameters));
                // -1 means no reservation has been read yet, so the first row never triggers a
                // flush.
                int resid = -1;
                int pax = 0;
                int rooms = 0;
                decimal roomtotal = 0;
                decimal roomvat = 0;
                decimal extras = 0;
                decimal extrasvat = 0;
                string bookedby = string.Empty;
                decimal levies = 0;
                decimal levyvat = 0;
                decimal vat = 0;
                decimal commission = 0;
                decimal susLevies = 0;
                decimal susVat = 0;
                decimal extTransfers = 0;
                decimal extTransferVat = 0;
                string guest = string.Empty;
                string bookedbyagent = string.Empty;
                string invoice = string.Empty;
                DateTime arrivalDate = DateTime.MinValue;
                DateTime departureDate = DateTime.MinValue;
                int responsibleEmployee = 0;
                string ratenameDesc = string.Empty;
                DateTime paymentDate = DateTime.MinValue;
                string paymentdates = string.Empty;
                int expensetypeID = -1;
                List<Payment> payments = new List<Payment>();
                int paymenttypeid = -1;
                List<Expense> expenses = new List<Expense>();
                List<ReportRowStruct> reportrows = new List<ReportRowStruct>();
                decimal amountallocated = 0;
                decimal expenseallocated = 0;

                // Index of the reservation ID column. After the first row it is set from ctr to
                // 18; its starting value is not read, because resid > 0 is false on the first row
                // and short-circuits the test.
                int columnidx = 17;
                foreach (DataRow dr in ptable.Rows)
                {
                    // A different reservation ID means all rows of the previous reservation have
                    // been read, so its totals are packed into a report row before this row
                    // overwrites them.
                    if (resid > 0 && resid != DBUtils.SQLObjectGetId(dr[columnidx]))
                    {
                        ReportRowStruct rstruct = new ReportRowStruct();
                        rstruct.Pax = pax;
                        rstruct.ResID = resid;
                        // Nights are the whole days between departure and arrival; pax times
                        // nights gives beds sold.
                        rstruct.BedsSold = pax * (departureDate - arrivalDate).Days;
                        rstruct.RoomsSold = rooms * (departureDate - arrivalDate).Days;
                        rstruct.RateName = ratenameDesc;
                        rstruct.AccomTotal = roomtotal - roomvat;
                        rstruct.BookedBy = bookedby;
                        rstruct.BookedByAgent = bookedbyagent;
                        rstruct.DateArrival = arrivalDate;
                        rstruct.DateDepart = departureDate;
                        rstruct.ResponsibleEmployee = responsibleEmployee;
                        rstruct.Extras = extras - extrasvat;
                        rstruct.Guest = guest;
                        rstruct.Invoice = invoice;
                        rstruct.Levies = levies - levyvat;
                        rstruct.PaymentDate = paymentdates;
                        rstruct.ExternalTransfers = extTransfers - extTransferVat;
                        rstruct.SubStantialLevies = susLevies - susVat;
                        rstruct.VAT = vat;
                        rstruct.Comms = commission;
                        // Built from gross amounts, so the tax subtracted in the category fields
                        // above is still included here.
                        rstruct.Total = roomtotal + levies + extTransfers + susLevies + extras + rstruct.Comms;
                        // Adds the payment and expense amounts gathered from all of this
                        // reservation's rows.
                        rstruct.TotalOutstanding = rstruct.Total + amountallocated + expenseallocated;
                        rstruct.Payments = payments;
                        rstruct.Expenses = expenses;
                        rstruct.Rate = rstruct.BedsSold == 0 ? decimal.Zero : roomtotal / rstruct.BedsSold;

                        // The row is stored through GarletorCache.DeepCopy before the accumulators
                        // below are reset.
                        reportrows.Add((ReportRowStruct)(GarletorCache.DeepCopy(rstruct)));

                        // Only the accumulators have to start over here; the other per-reservation
                        // values are overwritten by every row read below. The new list instances
                        // keep the stored row's Payments and Expenses apart from the next
                        // reservation's.
                        roomtotal = 0;
                        extras = 0;
                        levies = 0;
                        susLevies = 0;
                        extTransfers = 0;
                        roomvat = 0;
                        paymentdates = string.Empty;
                        payments = new List<Payment>();
                        amountallocated = 0;
                        expenseallocated = 0;
                        expenses = new List<Expense>();

                    }

                    // Read by position in query order. Values repeated on every row of a
                    // reservation just overwrite the previous copy with the same figure.
                    int ctr = 0;
                    bookedby = DBUtils.SQLObjectGetString(dr[ctr++]);
                    guest = DBUtils.SQLObjectGetString(dr[ctr++]);
                    bookedbyagent = DBUtils.SQLObjectGetString(dr[ctr++]).Trim();
                    arrivalDate = DBUtils.SQLObjectGetDateTime(dr[ctr++]);
                    departureDate = DBUtils.SQLObjectGetDateTime(dr[ctr++]);
                    responsibleEmployee = DBUtils.SQLObjectGetId(dr[ctr++]);
                    pax = DBUtils.SQLObjectGetId(dr[ctr++]);
                    rooms = DBUtils.SQLObjectGetId(dr[ctr++]);
                    roomtotal = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                    roomvat = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                    ratenameDesc = DBUtils.SQLObjectGetString(dr[ctr++]);
                    invoice = DBUtils.SQLObjectGetString(dr[ctr++]).Trim();
                    extras = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                    extrasvat = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                    paymentDate = DBUtils.SQLObjectGetDateTime(dr[ctr++]);
                    paymenttypeid = DBUtils.SQLObjectGetId(dr[ctr++]);
                    levies = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                    levyvat = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                    // Records where the reservation ID sits, for the change test at the top of the
                    // next iteration.
                    columnidx = ctr;
                    resid = DBUtils.SQLObjectGetId(dr[ctr++]);

                    // Rows with no joined payment carry a null payment type, which becomes a value
                    // of zero or less and is skipped.
                    if (paymenttypeid > 0)
                    {
                        // Only the first row of each payment type adds an amount, because column
                        // 19 already sums all of that type's transactions. Later rows of the same
                        // type differ only in bank date or expense type and would count the sum
                        // again.
                        if (
                            !payments.Any(
                                delegate (Payment P)
                                {
                                    return P.PaymentTypeID == paymenttypeid;
                                }))
                        {
                            decimal extAllocatedAmt = 0;
                            // When the per-type sum is null, the allocated-payment sum for this
                            // type is used instead.
                            if (dr[ctr] == DBNull.Value || dr[ctr] == null)
                            {
                                extAllocatedAmt = DBUtils.SQLObjectGetDecimal(dr["AllocatedPayments"]);
                            }

                            payments.Add(new Payment
                            {
                                PaymentTypeID = paymenttypeid,
                                Amount = DBUtils.SQLObjectGetDecimal(dr[ctr]) + extAllocatedAmt
                            });
                            // Dates are joined with commas, so two payment types give
                            // "dd/MM/yyyy,dd/MM/yyyy"; each type contributes the bank date of the
                            // first row seen for it.
                            if (!string.IsNullOrEmpty(paymentdates))
                            {
                                paymentdates += ",";
                            }

                            paymentdates += paymentDate.ToString("dd/MM/yyyy");
                            // The same amount that went into the Payment also goes into
                            // TotalOutstanding.
                            amountallocated += DBUtils.SQLObjectGetDecimal(dr[ctr]) + extAllocatedAmt;

                        }
                        // Collected across all reservations, so each type gets one sheet column
                        // even if only one reservation uses it.
                        if (!paymenttypes.Contains(paymenttypeid))
                        {
                            paymenttypes.Add(paymenttypeid);
                        }
                    }

                    // Steps past column 19 whether or not a payment was read, so the next reads
                    // start at the correct column on every path.
                    ctr += 1;
                    // These four reads must follow the order of the venue-only columns appended to
                    // qry.
                    if (GarletorCache.ActiveVenue.VenueID == 16961)
                    {
                        susLevies = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                        susVat = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                        extTransfers = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                        extTransferVat = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                    }

                    // The total Tax1 of the whole reservation or group, followed by the External
                    // expense sum.
                    vat = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                    commission = DBUtils.SQLObjectGetDecimal(dr[ctr++]);
                    expensetypeID = DBUtils.SQLObjectGetId(dr[ctr++]);
                    if (expensetypeID > 0)
                    {
                        // Handled like payments: only the first row of each expense type adds its
                        // already-summed amount.
                        if (
                            !expenses.Any(
                                delegate (Expense P)
                                {
                                    return P.ExpenseTypeID == expensetypeID;
                                }))
                        {
                            decimal extAllocatedAmt = 0;
                            if (dr[ctr] == DBNull.Value || dr[ctr] == null)
                            {
                                extAllocatedAmt = DBUtils.SQLObjectGetDecimal(dr["ExpenseAllocated"]);
                            }

                            expenses.Add(new Expense
                            {
                                ExpenseTypeID = expensetypeID,
                                Amount = DBUtils.SQLObjectGetDecimal(dr[ctr]) + extAllocatedAmt
                            });

                            // The External sum already enters Total through Comms, so adding it
                            // here would count it twice in TotalOutstanding.
                            if (expensetypeID != (int)ExpenseType.External)
                            {
                                expenseallocated += DBUtils.SQLObjectGetDecimal(dr[ctr]) + extAllocatedAmt;
                            }
                        }

                        // Collected in order of first appearance, which sets the order of the
                        // expense columns.
                        if (!expensetypes.Contains(expensetypeID))
                        {
                            expensetypes.Add(expensetypeID);
                        }
                    }
                }

                // Flushes the last reservation, because no later row can trigger it. With an empty
                // result, resid stays -1 and no row is added.
                if (resid > 0)
                {
                    ReportRowStruct rstruct = new ReportRowStruct();
                    rstruct.ResID = resid;
                    rstruct.Pax = pax;
                    rstruct.BedsSold = pax * (departureDate - arrivalDate).Days;
                    rstruct.RoomsSold = rooms * (departureDate - arrivalDate).Days;
                    rstruct.RateName = ratenameDesc;
                    rstruct.AccomTotal = roomtotal - roomvat;
                    rstruct.BookedBy = bookedby;
                    rstruct.BookedByAgent = bookedbyagent;
                    rstruct.DateArrival = arrivalDate;
                    rstruct.DateDepart = departureDate;
                    rstruct.ResponsibleEmployee = responsibleEmployee;
                    rstruct.Extras = extras - extrasvat;
                    rstruct.Guest = guest;
                    rstruct.Invoice = invoice;
                    rstruct.Levies = levies - levyvat;
                    rstruct.PaymentDate = paymentdates;
                    rstruct.ExternalTransfers = extTransfers - extTransferVat;
                    rstruct.SubStantialLevies = susLevies - susVat;
                    rstruct.VAT = vat;
                    rstruct.Comms = commission;
                    rstruct.Total = roomtotal + levies + extTransfers + susLevies + extras + rstruct.Comms;
                    rstruct.TotalOutstanding = rstruct.Total + amountallocated + expenseallocated;
                    rstruct.Payments = payments;
                    rstruct.Expenses = expenses;
                    rstruct.Rate = rstruct.BedsSold == 0 ? decimal.Zero : roomtotal / rstruct.BedsSold;
                    reportrows.Add((ReportRowStruct)(GarletorCache.DeepCopy(rstruct)));
                }

                // Header row. Without the venue columns, the fixed columns are 1 Folio to 15 VAT,
                // then 16 Extras, 17 Total and 18 Payment Date. With them, 16 and 17 are the two
                // venue columns, which pushes Payment Date to 20.
                mCol = 1;
                mRow = 1;
                // Marks row 1 as the column-header range of the sheet.
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontSize(mRow, 12);
                mExcelView.setRowHeight(mRow, 30);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 8.00);
                mExcelView.setCellValue(mRow, mCol, "Folio");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mCol += 1;
                mExcelView.setRowFontSize(mRow, 12);
                mExcelView.setRowHeight(mRow, 30);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 39.5);
                mExcelView.setCellValue(mRow, mCol, "Booking Company");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 26.17);
                mExcelView.setCellValue(mRow, mCol, "Guest Name");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 26.17);
                mExcelView.setCellValue(mRow, mCol, "Booking Agent");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 26.17);
                mExcelView.setCellValue(mRow, mCol, "Responsible Employee");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 26.17);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, mCol, "Arrival Date");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 13.50);
                mExcelView.setCellValue(mRow, mCol, "Pax");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 16.33);
                mExcelView.setCellValue(mRow, mCol, "Beds Sold");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 16.50);
                mExcelView.setCellValue(mRow, mCol, "Rooms Sold");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                // Currency format is set on the whole column, so data cells below take it too.
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 27.33);
                mExcelView.setCellValue(mRow, mCol, "Lodge Income");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Rate");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Rate Name");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Invoice");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Tourism Levy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "VAT");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mCol += 1;
                // The two venue columns sit between VAT and Extras here, in the same position the
                // row writer and totals skip list expect.
                if (GarletorCache.ActiveVenue.VenueID == 16961)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 21.83);
                    mExcelView.setCellValue(mRow, mCol, "Sustainability Levies");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mCol += 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 21.83);
                    mExcelView.setCellValue(mRow, mCol, "External Transfers");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mCol += 1;
                }
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Extras");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Total");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mCol += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Payment Date");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mCol += 1;
                // One column per payment type, named through GarletorPaymentType, in the order of
                // the paymenttypes list.
                if (!GarletorCache.ListIsNullOrEmpty(paymenttypes))
                {
                    for (int i = 0; i < paymenttypes.Count; i++)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setColWidth(mCol, 21.83);
                        mExcelView.setCellValue(mRow, mCol,
                            GarletorPaymentType.GetPaymentTypeName(paymenttypes[i]));
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mCol += 1;
                    }
                }
                // Expense columns follow the payment columns, in the order of the expensetypes
                // list.
                if (!GarletorCache.ListIsNullOrEmpty(expensetypes))
                {
                    for (int i = 0; i < expensetypes.Count; i++)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setColWidth(mCol, 21.83);
                        mExcelView.setCellValue(mRow, mCol,
                            GarletorExpenseType.GetExpenseTypeName(expensetypes[i]));
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mCol += 1;
                    }
                }
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Total Outstanding");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mCol += 1;
                // One past the last used column; the totals loop stops before it.
                int totalcol = mCol;
                mRow += 1;
                // Row 2 stays empty and data starts at row 3, which is firstdatarow.
                int firstdatarow = mRow + 1;

                foreach (var t in reportrows)
                {
                    mRow += 1;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, t.ResID);
                    mExcelView.setCellValue(mRow, mCol++, t.BookedBy);
                    mExcelView.setCellValue(mRow, mCol++, t.Guest);
                    mExcelView.setCellValue(mRow, mCol++, t.BookedByAgent);
                    // Shows the responsible user's display name instead of the stored ID.
                    mExcelView.setCellValue(mRow, mCol++, GarletorUser.UserDisplayName(t.ResponsibleEmployee));
                    mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                    mExcelView.setCellValue(mRow, mCol++, t.DateArrival);
                    // Counts and amounts are written as text; amounts use two decimals.
                    mExcelView.setCellValue(mRow, mCol++, t.Pax.ToString());
                    mExcelView.setCellValue(mRow, mCol++, t.BedsSold.ToString());
                    mExcelView.setCellValue(mRow, mCol++, t.RoomsSold.ToString());
                    mExcelView.setCellValue(mRow, mCol++, t.AccomTotal.ToString("0.00"));
                    mExcelView.setCellValue(mRow, mCol++, t.Rate.ToString("0.00"));
                    mExcelView.setCellValue(mRow, mCol++, t.RateName);
                    mExcelView.setCellValue(mRow, mCol++, t.Invoice);
                    mExcelView.setCellValue(mRow, mCol++, t.Levies.ToString("0.00"));
                    mExcelView.setCellValue(mRow, mCol++, t.VAT.ToString("0.00"));
                    if (GarletorCache.ActiveVenue.VenueID == 16961)
                    {
                        mExcelView.setCellValue(mRow, mCol++, t.SubStantialLevies.ToString("0.00"));
                        mExcelView.setCellValue(mRow, mCol++, t.ExternalTransfers.ToString("0.00"));
                    }
                    mExcelView.setCellValue(mRow, mCol++, t.Extras.ToString("0.00"));
                    mExcelView.setCellValue(mRow, mCol++, t.Total.ToString("0.00"));
                    // A single dd/MM/yyyy date is exactly 10 characters, so the date format is
                    // applied only when the cell holds one date or none.
                    if (t.PaymentDate.Length <= 10)
                    {
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                    }
                    mExcelView.setCellValue(mRow, mCol++, t.PaymentDate);
                    // Walks the shared type list so each amount lands under its heading; a type
                    // this reservation lacks leaves its cell blank.
                    foreach (int paymentid in paymenttypes)
                    {
                        bool found = false;
                        for (int j = 0; j < t.Payments.Count; j++)
                        {
                            if (t.Payments[j].PaymentTypeID == paymentid)
                            {
                                mExcelView.setCellValue(mRow, mCol++, t.Payments[j].Amount.ToString("0.00"));

                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            mCol += 1;
                        }
                    }
                    // Same alignment for expense columns, which follow the payment columns.
                    foreach (int expenseid in expensetypes)
                    {
                        bool found = false;
                        for (int j = 0; j < t.Expenses.Count; j++)
                        {
                            if (t.Expenses[j].ExpenseTypeID == expenseid)
                            {
                                mExcelView.setCellValue(mRow, mCol++, t.Expenses[j].Amount.ToString("0.00"));

                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            mCol += 1;
                        }
                    }
                    mExcelView.setCellValue(mRow, mCol++, t.TotalOutstanding.ToString("0.00"));
                }
                // The totals row follows the last data row directly.
                mRow += 1;

                // "Total:" goes in column 6, and sums start at column 7 (Pax).
                mCol = 6;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total:");
                while (mCol < totalcol)
                {
                    // Skips Rate Name (12), Invoice (13) and Payment Date (20 with the venue
                    // columns, otherwise 18), since these hold text.
                    if (mCol == 12 || mCol == 13 || mCol == (GarletorCache.ActiveVenue.VenueID == 16961 ? 20 : 18))
                    {
                        mCol += 1;
                        continue;
                    }

                    // With one reservation, data is in row 3 and totals in row 4, so each column
                    // sums rows 3 to 3. With no reservations, the totals row is row 3 itself and
                    // gets the literal "0.00".
                    if (mRow > firstdatarow)
                    {
                        mExcelView.setCellSumFormula(mRow, mCol, firstdatarow, mCol, mRow - 1, mCol, 0);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol, "0.00");
                    }
                    mCol += 1;
                }
            }
            catch (Exception ex)
            {
                // Rethrows any failure as a new Exception with the same message and the original
                // as its inner exception.
                throw new Exception(ex.Message, ex);
            }

            // The sheet, header and description lines are converted into the returned report
            // model.
            return Converter.ConvertFromExcel(mExcelView, header, rowdescription, pStartDate, pEndDate);

        }
    }
}
