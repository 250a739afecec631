/*
 * Builds an invoice report as a spreadsheet and converts it to a ReportModel: one row per
 * non-cancelled invoice in a date range, with a column of summed amounts for each product (or
 * product type), levy, expense type and payment type found on those invoices, a total column after
 * each group, and a totals row at the end. GetAllInvoicesReport picks an entity filter, stores the
 * selection in fields and calls getInvoices through a per-entity wrapper that supplies extra WHERE
 * and JOIN text. getInvoices gets the distinct IDs and names from getAllDistinctArrays, writes the
 * header row and builds one correlated subquery per amount column. printInvoices then runs the
 * main query and writes the rows. The fields mRow, mCol and mExcelView are shared, so the header
 * row must be written before printInvoices continues on the next row.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace TorteBex.Invoices
{
    /// <summary>
    /// Holds per-report state in fields, so one instance builds one report at a time; each call to
    /// GetAllInvoicesReport overwrites the selection fields and creates a new spreadsheet.
    /// </summary>
    public class AlInvoices
    {
        /// <summary>
        /// Current spreadsheet column, 1-based; reset to 1 at the start of the header and of each
        /// data row.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Current spreadsheet row, 1-based; the header goes on row 1 and each data row moves it
        /// down by one; it is never set back to 1 by the methods shown.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Compared with the literal "All Invoices" in printInvoices to decide whether the
        /// responsible employee name is selected and written.
        /// </summary>
        private string mReportDisplayName = "";

        /// <summary>
        /// Spreadsheet being filled; created in GetAllInvoicesReport and passed to
        /// Converter.ConvertFromExcel at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// When true, a "Responsible Employee" header column is added after the amount columns.
        /// </summary>
        private bool mRespEmployee;

        private AllInvoicesSelectionStruct mInvoicesInfo;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Starts as the caller's choice, but getInvoices overwrites it with ProductType when more
        /// than 200 distinct products are found.
        /// </summary>
        private int mSummarisedBy;
        /// <summary>
        /// Compared with ByDate values to pick which invoice date the date range filters on.
        /// </summary>
        private int mByDates;

        /// <summary>
        /// Ordinals compared with the int SummarisedBy in the selection: Product is 0 and
        /// ProductType is 1.
        /// </summary>
        private enum SummarisedBy
        {
            Product,
            ProductType
        }

        /// <summary>
        /// Ordinals compared with the int Entity in the selection: All 0, Guest 1, Account 2,
        /// Company 3.
        /// </summary>
        private enum Entity
        {
            All,
            Guest,
            Account,
            Company
        }

        /// <summary>
        /// Ordinals compared with the int ByDate in the selection: EffectiveDate 0, CreatedDate 1,
        /// Cancelled 2.
        /// </summary>
        private enum ByDate
        {
            EffectiveDate, CreatedDate, Cancelled
        }

        /// <summary>
        /// Entry point: sets the shared fields from the arguments, fills mExcelView through one of
        /// the four entity methods and converts it to a ReportModel. If Entity matches none of the
        /// enum values, no query runs and an empty spreadsheet with an empty name is converted.
        /// </summary>
        public async Task<ReportModel> GetAllInvoicesReport(DateTime pStartDate, DateTime pEndDate, AllInvoicesSelectionStruct pInvoicesInfo)
        {
            var reportName = "";
            // Only the All entity fills this list; the other entities pass an empty description to
            // the converter.
            var description = new System.Collections.Generic.List<string>();

            mRespEmployee = pInvoicesInfo.RespEmpCheckbox;
            // The first chain only sets the display name used for the spreadsheet and for the "All
            // Invoices" check in printInvoices.
            if (pInvoicesInfo.Entity == (int)Entity.All)
                reportName = "All Invoices";
            else if (pInvoicesInfo.Entity == (int)Entity.Guest)
                reportName = "Guest Invoices";
            else if (pInvoicesInfo.Entity == (int)Entity.Account)
                reportName = "Account Invoices";
            else if (pInvoicesInfo.Entity == (int)Entity.Company)
                reportName = "Company Invoices";
            // For All this keeps "All Invoices", even though reportName is changed to "Invoices"
            // below for the converted model.
            mReportDisplayName = reportName;

            // Created before any rows are written, since getInvoices and printInvoices write into
            // this object.
            mExcelView = new ClosedXML(reportName);
            mInvoicesInfo = pInvoicesInfo;
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            mSummarisedBy = pInvoicesInfo.SummarisedBy;
            mByDates = pInvoicesInfo.ByDate;

            // The second chain picks the invoice filter; each branch awaits its query before
            // conversion, so the spreadsheet is complete when the converter runs.
            if (pInvoicesInfo.Entity == (int)Entity.All)
            {
                description = new System.Collections.Generic.List<string>
                {
                    "This report lists all invoices with an effective or creation date that falls within the period selected.",
                    "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",
                    "The report can be filtered by guest, account, company or all invoices.",
                    "The report can be summarized by product or product type.",
                    "All sales(charges), expenses and payments are detailed for each invoice."
                };
                // The converted model is titled "Invoices" here, while the spreadsheet keeps "All
                // Invoices".
                reportName = "Invoices";
                await getAllInvoices();
            }
            else if (pInvoicesInfo.Entity == (int)Entity.Guest)
            {
                reportName = "Guest Invoices";

                await getGuestInvoices();

            }
            else if (pInvoicesInfo.Entity == (int)Entity.Account)
            {
                reportName = "Account Invoices";

                await getAccountInvoices();

            }
            else if (pInvoicesInfo.Entity == (int)Entity.Company)
            {
                reportName = "Company Invoices";

                await getCompanyInvoices();

            }

            // pStartDate and pEndDate are passed unchanged; the queries themselves widen them to
            // whole days.
            return Converter.ConvertFromExcel(mExcelView, reportName, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// No extra WHERE or JOIN text, so every non-cancelled invoice in the date range is
        /// included.
        /// </summary>
        private async Task getAllInvoices()
        {
            await getInvoices("", "");
        }

        /// <summary>
        /// Limits the report to invoices that have no account attached.
        /// </summary>
        private async Task getGuestInvoices()
        {
            var tWhereStr = "";
            tWhereStr = " AND SdInvoices.AccountID IS NULL ";

            await getInvoices(tWhereStr, "");
        }

        /// <summary>
        /// Joins the account and account type tables so the WHERE text can test the account's type
        /// ID.
        /// </summary>
        private async Task getAccountInvoices()
        {
            var tWhereStr = "";
            var tJoinStr = "";
            // The account table name comes from SdlCache.GetSharedTableName, so the same resolved
            // name must be used in the join, here and in the WHERE text.
            tJoinStr = " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID " +
                " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            // Keeps invoices with an account whose AccountTypeID is 2 or 7; getCompanyInvoices
            // takes the complement of these two IDs.
            tWhereStr = " AND SdInvoices.AccountID IS NOT NULL " +
                " AND ( " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " + 2 + " OR " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID    = " + 7 + " ) ";

            await getInvoices(tWhereStr, tJoinStr);
        }

        /// <summary>
        /// Same joins as getAccountInvoices, with the opposite test on the account type.
        /// </summary>
        private async Task getCompanyInvoices()
        {
            var tWhereStr = "";
            var tJoinStr = "";
            tJoinStr = " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID " +
                " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            // Keeps invoices with an account whose AccountTypeID is neither 2 nor 7; together with
            // the account and guest filters this splits invoices by account.
            tWhereStr = " AND SdInvoices.AccountID IS NOT NULL " +
                " AND " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + 2 +
                " AND " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <>  " + 7;

            await getInvoices(tWhereStr, tJoinStr);
        }

        /// <summary>
        /// An ID with its display name, used for each column heading and for the ID in that
        /// column's subquery.
        /// </summary>
        public struct myNameIDItem
        {
            public int mID;
            public string mName;
        }

        /// <summary>
        /// Writes the header row and builds the list of amount subqueries for one entity filter,
        /// then calls printInvoices with the same WHERE and JOIN text. The groups are written in a
        /// fixed order (products or product types, levies, expenses, payments), and the header
        /// cells and the SQL columns must stay in that same order so each amount lands under its
        /// heading.
        /// </summary>
        private async Task getInvoices(string pWhereStr, string pJoinStr)
        {
            // Counts the amount columns, including one total column per non-null group;
            // printInvoices uses it to read that many query columns. For example 3 products, no
            // levies, 2 expenses and 1 payment give (3+1)+(2+1)+(1+1) = 9.
            var tArraySize = 0;
            var tSqlStr = "";

            var tProductsArray = new myNameIDItem[0];
            myNameIDItem[] tProdTypesArray = null;
            var tLeviesArray = new myNameIDItem[0];
            var tExpensesArray = new myNameIDItem[0];
            var tPaymentsArray = new myNameIDItem[0];

            // Always asks for non-cancelled invoices; a group comes back null when no transaction
            // in range has that kind of ID.
            getAllDistinctArrays(mStartDate, mEndDate, pWhereStr, pJoinStr, false, out tProductsArray, out tLeviesArray, out tExpensesArray, out tPaymentsArray);

            if (tProductsArray != null)
            {
                // More than 200 product columns, or a ProductType choice, switches to product type
                // columns; clearing tProductsArray makes the later branches use tProdTypesArray
                // instead.
                if (tProductsArray.Length > 200 || (mSummarisedBy == (int)SummarisedBy.ProductType))
                {
                    mSummarisedBy = (int)SummarisedBy.ProductType;
                    tProdTypesArray = await getDistinctProdTypesArray(tProductsArray);
                    tProductsArray = null;
                }
            }

            // The six fixed columns come first: invoice number, two invoice dates, arrival date,
            // folio and payment responsibility, which leaves amounts starting at column 7.
            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Invoice No.");
            // Column styles are set for mCol after it has moved past the previous heading, so each
            // width and format here applies to the column that is labelled next.
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrivals Date");
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Payment Responsibility");

            // Each amount column has a currency format, and after each group a bold "Total" column
            // follows.
            if (tProductsArray != null)
            {
                for (var i = 0; i < tProductsArray.Length; i++)
                {
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, tProductsArray[i].mName);
                }
                mExcelView.setColFontBold(mCol);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Total");
                // Each group adds its item count plus one for its total column.
                tArraySize = tArraySize + tProductsArray.Length + 1;
            }
            else
            {
                // Only reached when products were replaced by product types or returned null.
                if (tProdTypesArray != null)
                {
                    for (var i = 0; i < tProdTypesArray.Length; i++)
                    {
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setColWidth(mCol, 17);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol++, tProdTypesArray[i].mName);
                    }
                    mExcelView.setColFontBold(mCol);
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Total");
                    tArraySize = tArraySize + tProdTypesArray.Length + 1;
                }
            }
            if (tLeviesArray != null)
            {
                for (var i = 0; i < tLeviesArray.Length; i++)
                {
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, tLeviesArray[i].mName);
                }
                mExcelView.setColFontBold(mCol);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Total");
                tArraySize = tArraySize + tLeviesArray.Length + 1;
            }
            if (tExpensesArray != null)
            {
                for (var i = 0; i < tExpensesArray.Length; i++)
                {
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, tExpensesArray[i].mName);
                }
                mExcelView.setColFontBold(mCol);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Total");
                tArraySize = tArraySize + tExpensesArray.Length + 1;
            }
            if (tPaymentsArray != null)
            {
                for (var i = 0; i < tPaymentsArray.Length; i++)
                {
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, tPaymentsArray[i].mName);
                }
                mExcelView.setColFontBold(mCol);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Total");
                tArraySize = tArraySize + tPaymentsArray.Length + 1;
            }
            // This adds only the heading; the name values are selected and written only when the
            // display name is "All Invoices".
            if (mRespEmployee)
            {
                mExcelView.setColFontBold(mCol);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 18);
                mExcelView.setCellValue(mRow, mCol++, "Responsible Employee");
            }
            // Data rows start on the row after the header.
            mRow++;


            // Each item becomes a correlated subquery summing non-cancelled invoice transaction
            // amounts for the current invoice and that ID; a subquery with no matching rows gives
            // NULL. Each ends with a comma, and the last comma is trimmed before use.
            if (tProductsArray != null)
            {
                for (var i = 0; i < tProductsArray.Length; i++)
                {
                    tSqlStr = tSqlStr + "( SELECT SUM(SxInvoiceTransaction.Amount) " +
                    "FROM SxInvoiceTransaction WITH (NOLOCK) " +
                    "LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                    " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdTransactions.ProductID = " + tProductsArray[i].mID + " ),";
                }
                // The group total sums every non-cancelled transaction on the invoice that has any
                // product ID, not only the listed ones.
                tSqlStr = tSqlStr + "( SELECT SUM (SxInvoiceTransaction.Amount) " +
                    "FROM SxInvoiceTransaction WITH (NOLOCK)  " +
                    "LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                    " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdTransactions.ProductID IS NOT NULL),";
            }
            else
            {
                if (tProdTypesArray != null)
                {
                    for (var i = 0; i < tProdTypesArray.Length; i++)
                    {
                        // A product type column sums transactions whose product belongs to that
                        // type, found through the SdlProducts table.
                        tSqlStr = tSqlStr + "( SELECT SUM(SxInvoiceTransaction.Amount) " +
                        "FROM SxInvoiceTransaction WITH (NOLOCK) " +
                        "LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                        "WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                        " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                        " AND SdTransactions.ProductID IN " +
                        "(SELECT ProductId FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID = " + tProdTypesArray[i].mID + ")),";
                    }
                    // Same total as in the product case: all transactions with a product, whatever
                    // their type.
                    tSqlStr = tSqlStr + "( SELECT SUM (SxInvoiceTransaction.Amount) " +
                        "FROM SxInvoiceTransaction WITH (NOLOCK)  " +
                        "LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                        "WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                        " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                        " AND SdTransactions.ProductID IS NOT NULL),";
                }
            }

            if (tLeviesArray != null)
            {
                for (var i = 0; i < tLeviesArray.Length; i++)
                {
                    // One column per levy ID.
                    tSqlStr = tSqlStr + "( SELECT SUM(SxInvoiceTransaction.Amount) " +
                    "FROM SxInvoiceTransaction WITH (NOLOCK) " +
                    "LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                    " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdTransactions.LevyID = " + tLeviesArray[i].mID + " ),";
                }
                // Levy total: all non-cancelled transactions on the invoice with any levy ID.
                tSqlStr = tSqlStr + "(SELECT SUM(SxInvoiceTransaction.Amount) FROM SxInvoiceTransaction WITH (NOLOCK)  " +
                    "LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                    " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdTransactions.LevyID IS NOT NULL ),";
            }
            if (tExpensesArray != null)
            {
                for (var i = 0; i < tExpensesArray.Length; i++)
                {
                    // One column per expense type ID.
                    tSqlStr = tSqlStr + "( SELECT SUM(SxInvoiceTransaction.Amount) " +
                    "FROM SxInvoiceTransaction WITH (NOLOCK) " +
                    "LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                    " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdTransactions.ExpenseTypeID = " + tExpensesArray[i].mID + " ),";
                }
                // Expense total: all non-cancelled transactions on the invoice with any expense
                // type.
                tSqlStr = tSqlStr + "(SELECT SUM(SxInvoiceTransaction.Amount) FROM SxInvoiceTransaction WITH (NOLOCK)  " +
                    "LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                    " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdTransactions.ExpenseTypeID IS NOT NULL ),";
            }
            if (tPaymentsArray != null)
            {
                for (var i = 0; i < tPaymentsArray.Length; i++)
                {
                    // One column per payment type ID.
                    tSqlStr = tSqlStr + "( SELECT SUM(SxInvoiceTransaction.Amount) " +
                    "FROM SxInvoiceTransaction WITH (NOLOCK) " +
                    "LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                    " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdTransactions.PaymentTypeID = " + tPaymentsArray[i].mID + " ),";
                }
                // Payment total: all non-cancelled transactions on the invoice with any payment
                // type.
                tSqlStr = tSqlStr + "(SELECT SUM(SxInvoiceTransaction.Amount) FROM SxInvoiceTransaction WITH (NOLOCK)  " +
                    "LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "WHERE SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                    " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdTransactions.PaymentTypeID IS NOT NULL ),";
            }

            // When every group was null, nothing is queried and the spreadsheet holds only the
            // header row.
            if (tSqlStr.Length > 0)
            {
                // Removes the trailing comma left by the last subquery so the text can be placed
                // inside the main SELECT list.
                tSqlStr = tSqlStr.Remove(tSqlStr.Length - 1, 1);
                await printInvoices(mStartDate, mEndDate, tSqlStr, pWhereStr, pJoinStr, false, tArraySize);
            }
        }

        /// <summary>
        /// Fetches the distinct products, expense types, payment types and levies used on matching
        /// invoice transactions. Each lookup waits for its result before the next starts; any array
        /// is left null when nothing matches.
        /// </summary>
        private void getAllDistinctArrays(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled,
            out myNameIDItem[] productsArray, out myNameIDItem[] leviesArray,
            out myNameIDItem[] expensesArray, out myNameIDItem[] paymentsArray)
        {
            string tSelectStr;
            string tFieldName;
            string tOrderStr;

            productsArray = expensesArray = paymentsArray = null;
            leviesArray = null;

            // The product name is built as "Name - Description" by a correlated subquery on
            // SdlProducts.
            tSelectStr = "(SELECT (SdlProducts.Name + ' - ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID) AS Product";
            tFieldName = "ProductID";
            // An empty order string means the SQL sets no row order, so column order follows
            // whatever order the database returns.
            tOrderStr = "";
            productsArray = getDistinctProdExpPayIDs(tSelectStr, pJoinStr, tFieldName, pStartDate, pEndDate, pIsCancelled, pWhereStr, tOrderStr).Result;
            
            tSelectStr = "(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense";
            tFieldName = "ExpenseTypeID";
            tOrderStr = "";
            expensesArray = getDistinctProdExpPayIDs(tSelectStr, pJoinStr, tFieldName, pStartDate, pEndDate, pIsCancelled, pWhereStr, tOrderStr).Result;
            
            tSelectStr = "(SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment";
            tFieldName = "PaymentTypeID";
            tOrderStr = "";
            paymentsArray = getDistinctProdExpPayIDs(tSelectStr, pJoinStr, tFieldName, pStartDate, pEndDate, pIsCancelled, pWhereStr, tOrderStr).Result;
            
            tSelectStr = "(SELECT SdlLevies.Name FROM SdlLevies WITH (NOLOCK) WHERE SdlLevies.LevyID = SdTransactions.LevyID) AS Levy";
            tFieldName = "LevyID";
            tOrderStr = "";
            leviesArray = getDistinctProdExpPayIDs(tSelectStr, pJoinStr, tFieldName, pStartDate, pEndDate, pIsCancelled, pWhereStr, tOrderStr).Result;
        }

        /// <summary>
        /// Runs two queries with the same joins and filters: a COUNT DISTINCT of pFieldName and
        /// then the DISTINCT ID and name rows. Returns null when the count is zero or its value is
        /// not an Int32, otherwise an array of size count filled in query order.
        /// </summary>
        private async Task<myNameIDItem[]> getDistinctProdExpPayIDs(string pSelectStr, string pJoinStr, string pFieldName, DateTime pStartDate, DateTime pEndDate,
            bool pIsCancelled, string pWhereStr, string pOrderStr)
        {
            int i = 0;
            int tCount = 0;
            myNameIDItem[] tList = null;
            var tDs = new DataTable();
            var tSqlStr = "";
            var tDateSql = "";

            // Only EffectiveDate filters on IssueDate; CreatedDate and Cancelled both filter on
            // DateCreated here.
            if (mByDates == (int)ByDate.EffectiveDate)
                tDateSql = " AND SdInvoices.IssueDate  >=@StartDate AND SdInvoices.IssueDate  <=@EndDate ";
            else
                tDateSql = " AND SdInvoices.DateCreated  >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";

            // pJoinStr is appended straight after the invoice join, so it must start with a space,
            // as the entity methods' strings do.
            tSqlStr = "SELECT COUNT (DISTINCT SdTransactions." + pFieldName + " ) " +
                                " FROM SdTransactions WITH (NOLOCK)  INNER JOIN SxInvoiceTransaction WITH (NOLOCK) " +
                                "ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                                "INNER JOIN SdInvoices WITH (NOLOCK) " +
                                "ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" +
                                pJoinStr +
                                " WHERE SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(pIsCancelled) +
                                " AND SdTransactions." + pFieldName + " IS NOT NULL " + tDateSql + pWhereStr;
            var DBParamList = new System.Collections.Generic.List<DBParam>
            {
                new DBParam
                {
                    // The start date is cut to midnight. The end date is moved to the last
                    // second of its day.
                    Name = "@StartDate",
                    DBType = DbType.DateTime,
                    Value = pStartDate.Date
                },
                new DBParam
                {
                    Name = "@EndDate",
                    DBType = DbType.DateTime,
                    Value = pEndDate.Date.AddDays(1).AddSeconds(-1),
                }
            };

            tDs = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(tSqlStr, DBParamList));
            // The count is used only when the returned value is an Int32; otherwise tCount stays 0
            // and null is returned.
            if (tDs.Rows[0].ItemArray[0].GetType() == typeof(System.Int32))
            {
                tCount = Convert.ToInt32(tDs.Rows[0].ItemArray[0]);
            }

            if (tCount > 0)
            {
                // pSelectStr adds a second column with the name, read as index 1 below; index 0 is
                // the ID.
                tSqlStr = "SELECT DISTINCT SdTransactions." + pFieldName + " ," + pSelectStr +
                    " FROM SdTransactions WITH (NOLOCK)  INNER JOIN SxInvoiceTransaction WITH (NOLOCK) " +
                    "ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "INNER JOIN SdInvoices WITH (NOLOCK) " +
                    "ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" +
                    pJoinStr +
                    " WHERE SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(pIsCancelled) +
                    " AND SdTransactions." + pFieldName + " IS NOT NULL " + tDateSql + pWhereStr + pOrderStr;
                // Same date bounds as the count query.
                DBParamList = new System.Collections.Generic.List<DBParam>
                {
                    new DBParam
                    {
                        Name = "@StartDate",
                        DBType = DbType.DateTime,
                        Value = pStartDate.Date
                    },
                    new DBParam
                    {
                        Name = "@EndDate",
                        DBType = DbType.DateTime,
                        Value = pEndDate.Date.AddDays(1).AddSeconds(-1),
                    }
                };

                tDs = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(tSqlStr, DBParamList));
                // Sized from the first query's count; each returned row fills the next slot in
                // order.
                tList = new myNameIDItem[tCount];
                foreach (DataRow tListItem in tDs.Rows)
                {
                    // An ID that SQLObjectGetId reports as -1 is stored as 0.
                    tList[i].mID = DBUtils.SQLObjectGetId(tListItem[0]) == -1 ? 0 : Convert.ToInt32(tListItem[0]);
                    tList[i].mName = DBUtils.SQLObjectGetString(tListItem[1]).Trim();
                    i++;
                }
            }
            return tList;

        }

        /// <summary>
        /// Runs the main invoice query and writes one spreadsheet row per invoice, from mRow
        /// onward, then a bold totals row. pSqlString holds the amount subqueries from getInvoices
        /// and pArraySize says how many columns they produce.
        /// </summary>
        private async Task printInvoices(DateTime pStartDate, DateTime pEndDate, string pSqlString, string pWhereStr, string pJoinString, bool pIsCancelled, int pArraySize)
        {
            decimal tAmount;
            var tIsData = false;
            // Running sums, one per amount column, added into as each row is written.
            var tDecTotalsArray = new decimal[pArraySize];
            // Index of the first amount in each result row, after seven fixed columns: InvoiceID,
            // DateCreated, IssueDate, arrival date, ReservationID, account name and contact name.
            // It is also the first amount column in the spreadsheet, after its six fixed columns,
            // which is why the totals row starts here too.
            var tStartPoint = 7;
            var tDs = new DataTable();
            var tDateSql = "";
            var tAmountSql = "";

            // Cancelled filters invoices without a reservation by creation date and invoices with
            // a reservation by the reservation's arrival date.
            if (mByDates == (int)ByDate.EffectiveDate)
                tDateSql = " AND SdInvoices.IssueDate  >=@StartDate AND SdInvoices.IssueDate  <=@EndDate ";
            else if (mByDates == (int)ByDate.Cancelled)
                tDateSql = " AND ((ReservationID IS NULL AND SdInvoices.DateCreated  >=@StartDate AND SdInvoices.DateCreated  <=@EndDate) OR SdInvoices.ReservationID in (Select ReservationID From SdReservations WITH (NOLOCK) Where  SdReservations.DateArrival  >=@StartDate AND SdReservations.DateArrival  <=@EndDate)) ";
            else
                tDateSql = " AND SdInvoices.DateCreated  >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";

            // Adds the responsible user's name as one extra column after all amounts, read back as
            // the column after the last amount.
            if (mReportDisplayName == "All Invoices" && mRespEmployee)
            {
                tAmountSql = ",(SELECT ISNULL(SdUsers.Firstname, '') + ' ' + ISNULL(SdUsers.Lastname, '') FROM SdReservations WITH (NOLOCK) INNER JOIN SdUsers WITH (NOLOCK) ON SdUsers.UserID = SdReservations.Responsible_UserID where SdInvoices.ReservationID = SdReservations.ReservationID)";
            }

            // Column order here fixes the dr indexes read below. The account name is column 5 and
            // the reservation contact's name is column 6, both from correlated subqueries.
            var q = "SELECT SdInvoices.InvoiceID, SdInvoices.DateCreated , SdInvoices.IssueDate " +
                ",(SELECT SdReservations.DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID) AS Arrival" +
                ",SdInvoices.ReservationID" +
                ", (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") +
                    " WITH (NOLOCK) WHERE SdInvoices.AccountID = " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID AND SdInvoices.AccountID IS NOT NULL)" +
                ",  (SELECT ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '') From " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID =" +
                    "(Select ContactID From SdReservations WITH (NOLOCK) Where ReservationID = SdInvoices.ReservationID))" +
                ", " + pSqlString +
                tAmountSql +
                " FROM SdInvoices WITH (NOLOCK) " + pJoinString +
                " WHERE SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelled) + tDateSql + pWhereStr +
                " ORDER BY SdInvoices.InvoiceID ";
            var DBParamList = new System.Collections.Generic.List<DBParam>
            {
                new DBParam
                {
                    Name = "@StartDate",
                    DBType = DbType.DateTime,
                    Value = pStartDate.Date
                },
                new DBParam
                {
                    Name = "@EndDate",
                    DBType = DbType.DateTime,
                    Value = pEndDate.Date.AddDays(1).AddSeconds(-1),
                }
            };
            // Rows come ordered by InvoiceID, so the spreadsheet lists invoices in ascending ID
            // order.
            tDs = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(q, DBParamList));

            foreach (DataRow dr in tDs.Rows)
            {
                tIsData = true;
                mCol = 1;

                // Records the index of the last amount column read, so the employee name is read
                // from the index after it.
                var tColumn = 0;
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[0]));
                // Dates are written as text from DateTime.ToString, so they follow the current
                // culture's format.
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(dr[1])).ToString());
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(dr[2])).ToString());
                // An arrival equal to SqlDateTime.MinValue is shown blank.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[3]) == SqlDateTime.MinValue ? "" : DBUtils.SQLObjectGetDateTime(dr[3]).ToString());
                // The folio cell shows the reservation ID, blank when SQLObjectGetId gives -1.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[4]) == -1 ? "" : DBUtils.SQLObjectGetId(dr[4]).ToString());
                // Payment responsibility is the account name when there is one, otherwise the
                // contact name, and "Guest" when both are empty.
                if (DBUtils.SQLObjectGetString(dr[5]) == "")
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[6]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dr[6]).Trim());
                else
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[5]).Trim());

                // Reads result columns 7 to 7 + pArraySize - 1 in order. With pArraySize 9 that is
                // indexes 7 to 15, and the employee name, when selected, is at 16.
                for (var i = tStartPoint; i < pArraySize + tStartPoint; i++)
                {
                    tAmount = DBUtils.SQLObjectGetDecimal(dr[i]);
                    tColumn = i;
                    // Subtracting tStartPoint maps result column 7 to total slot 0.
                    tDecTotalsArray[i - tStartPoint] += tAmount;
                    mExcelView.setCellValue(mRow, mCol++, tAmount);
                }
                if (mReportDisplayName == "All Invoices" && mRespEmployee)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[tColumn + 1]).Trim());
                }

                mRow++;
            }
            // The totals row is written only when at least one invoice row was written, on the row
            // after the last one.
            if (tIsData)
            {
                mExcelView.setRowFontBold(mRow);
                // Starts at column 7, so each total lands under its amount column.
                mCol = tStartPoint;
                foreach (var tAmt in tDecTotalsArray)
                {
                    mExcelView.setCellValue(mRow, mCol++, tAmt);
                }
            }
        }

        /// <summary>
        /// Turns product IDs into the distinct product types they belong to, ordered by type name,
        /// for use as columns in place of single products.
        /// </summary>
        private async Task<myNameIDItem[]> getDistinctProdTypesArray(myNameIDItem[] pProductsArray)
        {
            var tSqlStr = "";
            var tIndex = 0;
            var tDs = new DataTable();
            var tList1 = new myNameIDItem[0];
            var tList = new myNameIDItem[0];

            // Builds a comma-separated ID list for the IN clause; for IDs 4 and 9 the loop gives
            // "4,9," and the last comma is then removed.
            foreach (var tProduct in pProductsArray)
            {
                tSqlStr = tSqlStr + tProduct.mID + ",";
            }
            tSqlStr = tSqlStr.Remove(tSqlStr.Length - 1, 1);

            tSqlStr = "SELECT DISTINCT SdlProductTypes.ProductTypeID,  SdlProductTypes.Name " +
                    " FROM SdlProductTypes WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) " +
                    "ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                    " WHERE SdlProducts.ProductID IN (" + tSqlStr + ") ORDER BY SdlProductTypes.Name ";
            tDs = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(tSqlStr, ""));


            // Sized to the product count, which is at least the number of distinct types, since
            // each product row joins to one type; unused slots are dropped below.
            tList1 = new myNameIDItem[pProductsArray.Length];
            foreach (DataRow tListItem in tDs.Rows)
            {
                // A type ID that SQLObjectGetId reports as -1 is stored as 0.
                tList1[tIndex].mID = DBUtils.SQLObjectGetId(tListItem[0]) == -1 ? 0 : Convert.ToInt32(tListItem[0]);
                tList1[tIndex].mName = DBUtils.SQLObjectGetString(tListItem[1]).Trim();
                tIndex++;
            }

            // Copies only the filled slots, so the result length equals the number of type rows
            // returned.
            tList = new myNameIDItem[tIndex];
            for (var i = 0; i < tIndex; i++)
            {
                tList[i] = tList1[i];
            }

            return tList;
        }
    }
}
