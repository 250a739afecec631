/*
 * Builds a departmental income spreadsheet from invoiced transactions over a date range and
 * returns it as a ReportModel. GetDepartmentalIncomeForAllReport stores the period and date mode
 * in fields, lays out five columns, then picks one of four filter builders by entity. Each builder
 * passes SQL WHERE and JOIN fragments to InvoiceDepartmentalTax. That method calls
 * getAllDistinctArrays to list the distinct products, levies, expenses and payment types in the
 * period, then queries summed amounts per id through getInvoiceDateTaxAmount and writes one row
 * per id plus a totals row per section. The fields mExcelView, mRow, mCol, mStartDate, mEndDate
 * and mEffective are shared by every method, so the public method must run first to set them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Extensions;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using DataLayer = DatabaseHandlers.DatabaseHandler;
using DBUtils = BelraBex.DBUtils;
using Converter = TorteBex.ReportConverter.Converter;
using GarletorCache = BelraBex.GarletorCache;
using Convert = System.Convert;
// ReSharper disable InconsistentNaming

namespace TorteBex.Invoices
{
    public class DepartmentalInvoices
    {
        /// <summary>
        /// 1-based column cursor. Each row resets it to 1, and every cell write advances it with
        /// mCol++.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// The sheet that every writing method uses. It is created anew in
        /// GetDepartmentalIncomeForAllReport, so the private methods rely on that call having run.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Next row to write. Each data row, header row and totals row increments it, and each
        /// section adds one more increment to leave a blank row. Nothing shown resets it, so a
        /// later call on the same instance writes below the earlier rows.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Start of the period, truncated to midnight of the chosen day.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// End of the period, stretched to the last second of the chosen day so that timestamps
        /// during that day still pass the inclusive &lt;= filter.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// Date mode compared against ByDate.EffectiveDate by both query builders.
        /// </summary>
        private int mEffective;

        // ReSharper disable ArrangeAccessorOwnerBody
        private enum Entity
        {
            /// <summary>
            /// Numeric values that callers pass as pEntity. A value outside 0 to 3 matches no case:
            /// both titles stay empty, no filter builder runs, and the sheet holds only the column
            /// setup.
            /// </summary>
            All = 0,
            Guest = 1,
            Account = 2,
            Company = 3
        }

        private enum ByDate
        {
            /// <summary>
            /// Only EffectiveDate is tested, and it selects SdInvoices.IssueDate. CreatedDate,
            /// Cancelled and any other value all select SdInvoices.DateCreated. Cancellation is
            /// controlled separately by the pIsCancelled flag.
            /// </summary>
            EffectiveDate = 0,
            CreatedDate = 1,
            Cancelled = 2
        }

        /// <summary>
        /// Pairs a category id read from SdTransactions with its display name.
        /// getDistinctProdExpPayIDs fills arrays of these, and InvoiceDepartmentalTax loops over
        /// them.
        /// </summary>
        public struct myNameIDItem
        {
            /// <summary>
            /// Set to 0 when DBUtils.SQLObjectGetId reports -1 for the column value, otherwise set
            /// to the converted id.
            /// </summary>
            public int mID;
            /// <summary>
            /// Trimmed name from the lookup subquery.
            /// </summary>
            public string mName;
        }

        /// <summary>
        /// Sets the shared period and date mode, formats the columns and writes the rows for the
        /// chosen entity, then converts the sheet to a ReportModel. pEffective selects issue date
        /// (0) or creation date (any other value).
        /// </summary>
        public ReportModel GetDepartmentalIncomeForAllReport(DateTime pStartDate,
            DateTime pEndDate, int pEntity, int pEffective)
        {
            // The first switch only names the sheet passed to the ClosedXML constructor. The
            // second switch replaces tHeader with the title that is handed to Converter.
            var tHeader = "";
            switch (pEntity)
            {
                case (int) Entity.All:
                    tHeader = "Departmental Income for All ";
                    break;
                case (int) Entity.Guest:
                    tHeader = "Departmental Income for Guests";
                    break;
                case (int) Entity.Account:
                    tHeader = "Departmental Income for Accounts";
                    break;
                case (int) Entity.Company:
                    tHeader = "Departmental Income for Companies";
                    break;
            }
            mExcelView = new ClosedXML(tHeader);
            mStartDate = pStartDate.Date;
            // Example: an end day given as 10:30 is truncated to midnight, moved forward one day
            // and back one second, giving 23:59:59 on that same day.
            mEndDate = ((pEndDate.Date).AddDays(1)).AddSeconds(-1);
            mEffective = pEffective;

            // Explanatory lines passed to Converter together with the title and period.
            var tList = new List<string>
            {
                "This report summarises all invoiced transactions by product type for the selected period.",
                "The effective or capture date can be used as the selection criteria.",
                "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",
                "The report is produced by product type with totals for charges (sales) expenses (cos) and payments.",
                "A quantity is displayed which is the total quantity per product type  for the period (qty is the number of units sold or recorded for each transaction)."
            };


            // Layout: column 1 holds the text name (width 30, "@" text format), column 2 holds the
            // integer quantity, and columns 3 to 5 hold the currency amounts.
            mCol = 1;

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 30);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "0");
            // mCol is not advanced here because the loop below pre-increments it. The three passes
            // set up columns 3, 4 and 5.
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

            for (var i = 0; i < 3; i++)
            {
                mCol++;
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            } //for

            switch (pEntity)
            {
                case (int) Entity.All:
                    tHeader = "Departmental Income Report - Including Guests, Accounts and Companies";
                    break;
                case (int) Entity.Guest:
                    tHeader = "Departmental Income Report for Guests";
                    break;
                case (int) Entity.Account:
                    tHeader = "Departmental Income for Accounts";
                    break;
                case (int) Entity.Company:
                    tHeader = "Departmental Income Report for Companies";
                    break;
            }
            // Each branch builds different SQL filters but writes through the same
            // InvoiceDepartmentalTax, so all entities produce the same sections and columns.
            switch (pEntity)
            {
                case (int) Entity.All:
                    getInvDepartmentalAll();
                    break;
                case (int) Entity.Guest:
                    getInvDepartmentalGuests();
                    break;
                case (int) Entity.Account:
                    getInvDepartmentalAccounts();
                    break;
                case (int) Entity.Company:
                    getInvDepartmentalCompanies();
                    break;
            }
            // Uses the second title from the switch above and the stored period. mEndDate is
            // already the last second of the end day.
            return Converter.ConvertFromExcel(mExcelView, tHeader, tList, mStartDate, mEndDate);
        } //GetDepartmentalIncomeForAllReport

        /// <summary>
        /// No extra filter, so every invoiced transaction in the period counts.
        /// </summary>
        private void getInvDepartmentalAll()
        {
            var tWhereStr = "";
            var tJoinStr = "";
            InvoiceDepartmentalTax(mStartDate, mEndDate, tWhereStr, tJoinStr, false);
        } //getInvDepartmentalAll

        private void getInvDepartmentalGuests()
        {
            var tWhereStr = "";
            var tJoinStr = "";
            // A guest transaction is one whose SdTransactions.AccountID is NULL. This tests the
            // transaction's account, while the account and company filters test the invoice's.
            tWhereStr = " AND SdTransactions.AccountID IS NULL ";
            InvoiceDepartmentalTax(mStartDate, mEndDate, tWhereStr, tJoinStr, false);
        } //getInvDepartmentalGuests

        private void getInvDepartmentalAccounts()
        {
            var tWhereStr = "";
            var tJoinStr = "";
            // Joins accounts so the account type can be filtered on. The shared table name is
            // resolved through GarletorCache, not hard-coded.
            tJoinStr = " LEFT OUTER JOIN " +
                       GarletorCache.GetSharedTableName("SdAccounts") +
                       " WITH (NOLOCK) " +
                       "ON " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID " +
                       " LEFT OUTER JOIN GarletorAccountTypes WITH (NOLOCK) ON " +
                       GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";
            // Keeps invoices that have an account whose type id is 2 or 7. The literals are
            // concatenated as numbers into the SQL text.
            tWhereStr = " AND SdInvoices.AccountID IS NOT NULL " +
                        " AND ( " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " +
                        2 + " OR " +
                        GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID    = " +
                        7 +
                        " ) ";
            InvoiceDepartmentalTax(mStartDate, mEndDate, tWhereStr, tJoinStr, false);
        } //getInvDepartmentalAccounts

        private void getInvDepartmentalCompanies()
        {
            var tWhereStr = "";
            var tJoinStr = "";
            // Same joins as the account filter, with the table name resolved through
            // GarletorCache.
            tJoinStr = " LEFT OUTER JOIN " +
                       GarletorCache.GetSharedTableName("SdAccounts") +
                       " WITH (NOLOCK) " +
                       "ON " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID " +
                       " LEFT OUTER JOIN GarletorAccountTypes WITH (NOLOCK) ON " +
                       GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";
            // Keeps invoices that have an account whose type id is neither 2 nor 7. If the left
            // join finds no account row, the type id is NULL and both <> tests fail in SQL, so
            // that invoice is excluded here as well.
            tWhereStr = " AND SdInvoices.AccountID IS NOT NULL " +
                        " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " +
                        2 + " AND " +
                        GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <>  " +
                        7;
            InvoiceDepartmentalTax(mStartDate, mEndDate, tWhereStr, tJoinStr, false);
        } //getInvDepartmentalCompanies

        /// <summary>
        /// Writes up to four sections in a fixed order: Charges (products), Levies, Expenses,
        /// Payments. A section is skipped entirely when its id array is null, which happens when
        /// its distinct count is zero. pStartDate and pEndDate feed only the distinct lookups; the
        /// per-id sums read the fields mStartDate and mEndDate instead.
        /// </summary>
        private void InvoiceDepartmentalTax(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr,
            bool pIsCancelled)
        {
            myNameIDItem[] productsArray = null;
            myNameIDItem[] expensesArray;
            myNameIDItem[] paymentsArray;
            myNameIDItem[] leviesArray;
            decimal tAmtExcl;
            decimal tTax;
            decimal tAmtInc;
            decimal lastAmtExcl;
            decimal lastTax;
            decimal lastAmtInc;
            int quantity;
            int lastQuantity = 0;
            var tWhereStr = "";

            // Every caller passes false here, so only non-cancelled invoices are listed.
            getAllDistinctArrays(pStartDate, pEndDate, pWhereStr, pJoinStr, false,
                out productsArray, out leviesArray, out expensesArray, out paymentsArray);

            // Only the Charges section writes the column header row, and it is also the only row
            // registered with addRowToColumnHeadersRange. The other sections write a bold label in
            // column 1.
            if (productsArray != null)
            {
                lastQuantity = 0;
                lastAmtExcl = lastTax = lastAmtInc = 0;
                mCol = 1;
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Charges");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Quantities");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Exl. Tax");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Tax");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow++, mCol++, "Incl Tax");
                // One summing query runs per product. Example: an id of 12 gives " AND
                // SdTransactions.ProductID = 12" followed by the entity filter, which narrows the
                // query to that product within the entity.
                foreach (var item in productsArray)
                {
                    mCol = 1;
                    var tIdStr = " AND SdTransactions.ProductID = ";
                    tWhereStr = tIdStr + item.mID;
                    tWhereStr = tWhereStr + pWhereStr;
                    getInvoiceDateTaxAmount(mStartDate, mEndDate, tWhereStr,
                        pJoinStr, pIsCancelled, out quantity,
                        out tAmtExcl, out tTax, out tAmtInc);
                    mExcelView.setCellValue(mRow, mCol++, item.mName);
                    mExcelView.setCellValue(mRow, mCol++, quantity);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, tAmtExcl);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, tTax);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow++, mCol++, tAmtInc);
                    // Section totals come from the per-row results. For example, rows with (2,
                    // 100, 15, 115) and (1, 50, 7.5, 57.5) give a totals row of (3, 150, 22.5,
                    // 172.5).
                    lastAmtExcl = lastAmtExcl + tAmtExcl;
                    lastTax = lastTax + tTax;
                    lastAmtInc = lastAmtInc + tAmtInc;
                    lastQuantity = lastQuantity + quantity;
                } //foreach
                // Totals row in bold. It sits directly under the last item, and the extra mRow++
                // afterwards leaves one blank row before the next section.
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Totals");
                mExcelView.setCellValue(mRow, mCol++, lastQuantity);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lastAmtExcl);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lastTax);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow++, mCol++, lastAmtInc);
                mRow++;
            }


            // Levies repeat the charges pattern keyed on SdTransactions.LevyID, with a bold label
            // in place of the column headers.
            if (leviesArray != null)
            {
                lastQuantity = 0;
                lastAmtExcl = lastTax = lastAmtInc = 0;
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, mCol, "Levies");
                foreach (var item in leviesArray)
                {
                    mCol = 1;
                    var tIdStr = " AND SdTransactions.LevyID = ";
                    tWhereStr = tIdStr + item.mID;
                    tWhereStr = tWhereStr + pWhereStr;
                    getInvoiceDateTaxAmount(mStartDate, mEndDate, tWhereStr,
                        pJoinStr, pIsCancelled, out quantity,
                        out tAmtExcl, out tTax, out tAmtInc);
                    mExcelView.setCellValue(mRow, mCol++, item.mName);
                    mExcelView.setCellValue(mRow, mCol++, quantity);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, tAmtExcl);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, tTax);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow++, mCol++, tAmtInc);
                    lastAmtExcl = lastAmtExcl + tAmtExcl;
                    lastTax = lastTax + tTax;
                    lastAmtInc = lastAmtInc + tAmtInc;
                    lastQuantity = lastQuantity + quantity;
                } //foreach
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Totals");
                mExcelView.setCellValue(mRow, mCol++, lastQuantity);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lastAmtExcl);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lastTax);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow++, mCol++, lastAmtInc);
                mRow++;
            } //if


            // Expenses repeat the same pattern keyed on SdTransactions.ExpenseTypeID.
            if (expensesArray != null)
            {
                lastQuantity = 0;
                lastAmtExcl = lastTax = lastAmtInc = 0;
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, mCol, "Expenses");
                foreach (var item in expensesArray)
                {
                    mCol = 1;
                    var tIdStr = " AND SdTransactions.ExpenseTypeID = ";
                    tWhereStr = tIdStr + item.mID;
                    tWhereStr = tWhereStr + pWhereStr;
                    getInvoiceDateTaxAmount(mStartDate, mEndDate, tWhereStr,
                        pJoinStr, pIsCancelled, out quantity,
                        out tAmtExcl, out tTax, out tAmtInc);
                    mExcelView.setCellValue(mRow, mCol++, item.mName);
                    mExcelView.setCellValue(mRow, mCol++, quantity);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, tAmtExcl);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, tTax);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow++, mCol++, tAmtInc);
                    lastAmtExcl = lastAmtExcl + tAmtExcl;
                    lastTax = lastTax + tTax;
                    lastAmtInc = lastAmtInc + tAmtInc;
                    lastQuantity = lastQuantity + quantity;
                } //foreach

                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Totals");
                mExcelView.setCellValue(mRow, mCol++, lastQuantity);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lastAmtExcl);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lastTax);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow++, mCol++, lastAmtInc);
                mRow++;
            } //if

            // Payments repeat the same pattern keyed on SdTransactions.PaymentTypeID. Their Amount
            // and Tax1 sums are split into excl, tax and incl exactly as sales are.
            if (paymentsArray != null)
            {
                lastQuantity = 0;
                lastAmtExcl = lastTax = lastAmtInc = 0;
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, mCol, "Payments");
                foreach (var item in paymentsArray)
                {
                    mCol = 1;
                    var tIdStr = " AND SdTransactions.PaymentTypeID = ";
                    tWhereStr = tIdStr + item.mID;
                    tWhereStr = tWhereStr + pWhereStr;
                    getInvoiceDateTaxAmount(mStartDate, mEndDate, tWhereStr,
                        pJoinStr, pIsCancelled, out quantity,
                        out tAmtExcl, out tTax, out tAmtInc);
                    mExcelView.setCellValue(mRow, mCol++, item.mName);
                    mExcelView.setCellValue(mRow, mCol++, quantity);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, tAmtExcl);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, tTax);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow++, mCol++, tAmtInc);
                    lastAmtExcl = lastAmtExcl + tAmtExcl;
                    lastTax = lastTax + tTax;
                    lastAmtInc = lastAmtInc + tAmtInc;
                    lastQuantity = lastQuantity + quantity;
                } //foreach

                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Totals");
                mExcelView.setCellValue(mRow, mCol++, lastQuantity);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lastAmtExcl);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lastTax);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow++, mCol++, lastAmtInc);
                mRow++;
            } //if
        } //InvoiceDepartmentalTax


        /// <summary>
        /// Sums Amount, Tax1 and Quantity over the matching transactions. Amount is treated as the
        /// tax-inclusive figure, and the exclusive figure is derived from it: sums of 115 and 15
        /// give excl 100, tax 15, incl 115.
        /// </summary>
        private void getInvoiceDateTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr,
            bool pIsCancelled, out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            string tQuery;
            var tDateStr = "";
            // The same date-column choice is made in getDistinctProdExpPayIDs, so the ids that are
            // listed and the amounts that are summed use the same date.
            if (mEffective == (int) ByDate.EffectiveDate)
            {
                tDateStr = " AND SdInvoices.IssueDate  >=@StartDate AND SdInvoices.IssueDate  <=@EndDate ";
            }
            else
            {
                tDateStr = " AND SdInvoices.DateCreated  >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            }

            // Recomputing the end of day has no effect on a value that is already 23:59:59: its
            // Date is the same day, so the result is unchanged.
            pEndDate = ((pEndDate.Date).AddDays(1)).AddSeconds(-1);
            // Outputs start at zero, so they stay zero if the result table has no rows.
            amountExcl = tax = amountInc = 0;
            quantity = 0;
            // The joins are LEFT OUTER, but the WHERE test on SdInvoices.IsCancelled fails for a
            // NULL invoice, so only transactions linked to an invoice are counted. pJoinStr must
            // come before WHERE because it adds JOIN clauses.
            tQuery =
                "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Quantity) " +
                " FROM SdTransactions WITH (NOLOCK) " +
                " LEFT OUTER JOIN " +
                " SxInvoiceTransaction WITH (NOLOCK) ON " +
                "SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID" +
                " LEFT OUTER JOIN " +
                " SdInvoices WITH (NOLOCK) ON " +
                "SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" +
                pJoinStr +
                " WHERE SdInvoices.IsCancelled =  "
                + DataLayer.SQLBoolean(pIsCancelled)
                + tDateStr + pWhereStr;
            try
            {
                List<DBParam> sqlParameters = new List<DBParam>();
                DBParam item = new DBParam();
                item.Name = "@StartDate";
                item.DBType = DbType.DateTime;
                item.Value = pStartDate.Date;
                sqlParameters.Add(item);
                item = new DBParam();
                item.Name = "@EndDate";
                item.DBType = DbType.DateTime;
                item.Value = pEndDate;
                sqlParameters.Add(item);
                // GetDataSet2 returns a task; reading Result blocks this synchronous method until
                // the query finishes.
                var tSet = HelperClass.GetDataSet2(tQuery, sqlParameters);
                var tDt = HelperClass.GetDataSetTable(tSet.Result);
                foreach (DataRow tRow in tDt.Rows)
                {
                    // If there were several rows, each one would overwrite the previous values; an
                    // aggregate query without GROUP BY returns a single row.
                    amountInc = DBUtils.SQLObjectGetDecimal(tRow[0]);
                    tax = DBUtils.SQLObjectGetDecimal(tRow[1]);
                    amountExcl = amountInc - tax;
                    // A quantity that SQLObjectGetId reports as -1 becomes 0 instead of being
                    // passed to Convert.ToInt32.
                    quantity = (DBUtils.SQLObjectGetId(tRow[2]) == -1)
                        ? 0
                        : Convert.ToInt32(tRow[2]);
                } //foreach
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception with the same message, keeping the original as
                // InnerException.
                throw new Exception(e.Message, e);
            }
        } //getInvoiceDateTaxAmount


        /// <summary>
        /// Fills the four id and name arrays in the order products, expenses, payments, levies.
        /// Each lookup blocks on Result before the next one starts. An array stays null when its
        /// category has no ids in the period.
        /// </summary>
        private void getAllDistinctArrays(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr,
            bool pIsCancelled,
            out myNameIDItem[] productsArray, out myNameIDItem[] leviesArray, out myNameIDItem[] expensesArray,
            out myNameIDItem[] paymentsArray)
        {
            var tSelectStr = "";
            var tFieldName = "";
            var tOrderStr = "";
            myNameIDItem[] tEmptyArray = null;

            leviesArray = null;
            productsArray = expensesArray = paymentsArray = tEmptyArray;

            // A correlated subquery supplies the display name for each distinct ProductID. For
            // products the name is Name and Description joined with " - ".
            tSelectStr =
                "(SELECT (GarletorProducts.Name + ' - ' + GarletorProducts.Description) FROM GarletorProducts " +
                "WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID) AS Product";
            tFieldName = "ProductID";
            tOrderStr = "";
            productsArray = getDistinctProdExpPayIDs(tSelectStr, pJoinStr, tFieldName, pStartDate, pEndDate,
                pIsCancelled,
                pWhereStr, tOrderStr).Result;


            // Expense names come from GarletorExpenseTypes matched on ExpenseTypeID.
            tSelectStr =
                "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) " +
                "WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense";
            tFieldName = "ExpenseTypeID";
            tOrderStr = "";
            expensesArray = getDistinctProdExpPayIDs(tSelectStr, pJoinStr, tFieldName, pStartDate, pEndDate, pIsCancelled,
                pWhereStr,
                tOrderStr).Result;

            // Payment names come from GarletorPaymentTypes matched on PaymentTypeID.
            tSelectStr =
                "(SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) " +
                "WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment";
            tFieldName = "PaymentTypeID";
            tOrderStr = "";
            paymentsArray = getDistinctProdExpPayIDs(tSelectStr, pJoinStr, tFieldName, pStartDate, pEndDate,
                pIsCancelled, pWhereStr, tOrderStr).Result;

            // Levy names come from GarletorLevies matched on LevyID.
            tSelectStr =
                "(SELECT GarletorLevies.Name FROM GarletorLevies WITH (NOLOCK) " +
                "WHERE GarletorLevies.LevyID = SdTransactions.LevyID) AS Levy";
            tFieldName = "LevyID";
            tOrderStr = "";
            leviesArray = getDistinctProdExpPayIDs(tSelectStr, pJoinStr, tFieldName, pStartDate, pEndDate, pIsCancelled,
                pWhereStr,
                tOrderStr).Result;
        } //getAllDistinctArrays

        /// <summary>
        /// Works in two passes. The first counts the distinct non-null values of pFieldName under
        /// the same filters, and a count of 0 returns null. Otherwise the second query selects each
        /// distinct id with its name subquery into an array sized to that count. pFieldName and
        /// pSelectStr are concatenated directly into the SQL text.
        /// </summary>
        private async Task<myNameIDItem[]> getDistinctProdExpPayIDs(string pSelectStr, string pJoinStr,
            string pFieldName,
            DateTime pStartDate, DateTime pEndDate, bool pIsCancelled, string pWhereStr, string pOrderStr)
        {
            string tQueryStr;
            int i = 0;
            int rows = 0;
            myNameIDItem[] myArray = null;
            var dateStr = "";
            if (mEffective == (int) ByDate.EffectiveDate)
            {
                dateStr = " AND SdInvoices.IssueDate  >=@StartDate AND SdInvoices.IssueDate  <=@EndDate ";
            }
            else
            {
                dateStr = " AND SdInvoices.DateCreated  >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            }
            // INNER JOINs here keep only transactions that are linked to an invoice, which matches
            // the rows that the summing query counts.
            tQueryStr =
                "SELECT COUNT (DISTINCT SdTransactions." + pFieldName +
                " ) FROM SdTransactions WITH (NOLOCK) " +
                " INNER JOIN" +
                " SxInvoiceTransaction WITH (NOLOCK) ON " +
                "SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID" +
                " INNER JOIN" +
                " SdInvoices WITH (NOLOCK) ON " +
                "SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" +
                pJoinStr +
                " WHERE SdInvoices.IsCancelled =  "
                + DataLayer.SQLBoolean(pIsCancelled) +
                " AND SdTransactions." + pFieldName + " IS NOT NULL "
                + dateStr + pWhereStr;
            try
            {

                List<DBParam> sqlParameters = new List<DBParam>();
                DBParam item = new DBParam();
                item.Name = "@StartDate";
                item.DBType = DbType.DateTime;
                item.Value = pStartDate.Date;
                sqlParameters.Add(item);
                item = new DBParam();
                item.Name = "@EndDate";
                item.DBType = DbType.DateTime;
                item.Value = pEndDate;
                sqlParameters.Add(item);
                DataTable tDt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(tQueryStr, sqlParameters));
                // The count is read only when the value arrives as Int32. Any other type leaves
                // rows at 0, so the method returns null.
                if (tDt.Rows[0].ItemArray[0].GetType() == typeof(Int32))
                {
                    rows = Convert.ToInt32(tDt.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }

            if (rows > 0)
            {
                // Repeats the joins, filters and date range of the count query. pOrderStr is
                // appended last; every caller passes an empty string, so row order is whatever the
                // server returns.
                tQueryStr = "SELECT DISTINCT SdTransactions." + pFieldName +
                            " ," + pSelectStr +
                            " FROM SdTransactions WITH (NOLOCK) " +
                            " INNER JOIN" +
                            " SxInvoiceTransaction WITH (NOLOCK) ON " +
                            "SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID" +
                            " INNER JOIN" +
                            " SdInvoices WITH (NOLOCK) ON " +
                            "SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" +
                            pJoinStr +
                            " WHERE SdInvoices.IsCancelled =  "
                            + DataLayer.SQLBoolean(pIsCancelled) +
                            " AND SdTransactions." + pFieldName + " IS NOT NULL "
                            + dateStr + pWhereStr + pOrderStr;
                try
                {
                    List<DBParam> sqlParameters = new List<DBParam>();
                    DBParam item = new DBParam();
                    item.Name = "@StartDate";
                    item.DBType = DbType.DateTime;
                    item.Value = pStartDate.Date;
                    sqlParameters.Add(item);
                    item = new DBParam();
                    item.Name = "@EndDate";
                    item.DBType = DbType.DateTime;
                    item.Value = pEndDate;
                    sqlParameters.Add(item);
                    DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(tQueryStr, sqlParameters));
                    // The array length comes from the first query's count, and i indexes it in row
                    // order.
                    myArray = new myNameIDItem[rows];
                    foreach (DataRow row in dt.Rows)
                    {
                        // An id that SQLObjectGetId reports as -1 is stored as 0.
                        myArray[i].mID = (DBUtils.SQLObjectGetId(row[0]) == -1)
                            ? 0
                            : Convert.ToInt32(row[0]);
                        // The name is trimmed before it is written to column 1 of the sheet.
                        myArray[i].mName = DBUtils.SQLObjectGetString(row[1]).Trim();
                        i++;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message, e);
                }
            }

            // Null when the count was zero or unreadable; otherwise the filled array.
            return myArray;
        }
    }
}
