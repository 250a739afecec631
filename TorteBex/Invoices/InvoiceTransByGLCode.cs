/*
 * Builds a spreadsheet report of invoiced transaction totals per GL account, in up to four
 * sections: products, levies, expenses and payments. GetInvoiceTransByGLCodeReport sets up four
 * columns and stores the date range and date mode in fields. It then calls getInvByGLCode, which
 * asks getDistinctGLArray for the GL accounts mapped to each ID column and calls getString once
 * per account to sum and write one row. printGLHeader opens each section and printGLTotals closes
 * it. Every writer shares mRow, mCol and the running totals, so the sheet fills strictly top to
 * bottom in this call order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using ClosedXML.Excel;

namespace TorteBex.Invoices
{
    public class InvoiceTransByGLCode
    {
        /// <summary>
        /// Sheet being built. Each report call creates a new one and hands it to the converter at
        /// the end.
        /// </summary>
        private ClosedXML mExcelView;
        private DateTime mStartDate;
        /// <summary>
        /// Inclusive end of the range, set by the report method to the last second of the chosen
        /// end day.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// getString tests only for 0, which filters on the invoice issue date. Any other value
        /// filters on the creation date.
        /// </summary>
        private int mByDate;
        private int mCol = 1;
        /// <summary>
        /// Next row to write. Only the writers advance it, and it is never reset, so each section
        /// follows the one before.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Running section totals. getString adds to them for every account it queries, and
        /// printGLTotals prints them and then zeroes the amount and tax.
        /// </summary>
        decimal mTotalAmount = decimal.Zero;
        decimal mTotalTax = decimal.Zero;
        decimal mTotalExclTax = decimal.Zero;


        /// <summary>
        /// Values compared with mByDate. This class tests only EffectiveDate, so CreatedDate and
        /// Cancelled both select the creation date.
        /// </summary>
        private enum ByDate
        {
            EffectiveDate = 0,
            CreatedDate = 1,
            Cancelled = 2
        }

        /// <summary>
        /// Entry point. It records the range and date mode, and sets up a text name column followed
        /// by three currency columns for excluding tax, tax and amount. It then fills the sheet and
        /// converts it into the returned model along with the description lines.
        /// </summary>
        public async Task<ReportModel> GetInvoiceTransByGLCodeReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            List<String> description = new List<string>(); ;
            mExcelView = new ClosedXML("Invoiced Transactions by GL Codes");
            mStartDate = pStartDate;
            // Moves the end to 23:59:59 of its day so the inclusive <= filter covers the whole
            // last day. For example, an end of 31 March 14:00 becomes 31 March 23:59:59.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            mByDate = pByDate;

            description.Add("This report lists all invoiced transactions for the period selected.");
            description.Add("The effective or creation date can be used as the selection criteria.");
            description.Add("The effective date is the date that appears on the invoice. It is set as the creation date unless altered.");
            description.Add("Transactions are summarised as specified in the table “Map GL codes”  table with totals for Sales (Charges), Expenses (COS) and Receipts (payments) at the end of each section.");

            //Column 0
            //------------
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The post-increment moves mCol on only after the last setting, so each block
            // configures exactly one column, starting from mCol's initial value of 1.
            mExcelView.setColWidth(mCol++, 30);

            //Column 1
            //----------
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 17);

            //Column 2
            //-------------
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 17);

            //Column 3
            //-------------
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 17);

            //------------
            //Get Inv By GL Codes data
            //-----
            await getInvByGLCode();

            // The converter receives the caller's original pStartDate and pEndDate, not the
            // widened end.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Invoiced Transactions by GL Codes", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Sums tax and amount of invoiced transactions in the range whose pFieldName ID maps to GL
        /// account pGLName. When pIsSpecified is false, it sums those whose ID maps to no account
        /// instead. It writes one row when the amount is non-zero and always adds to the section
        /// totals. pGLName serves as both the query parameter and the row label.
        /// </summary>
        private async Task getString(string pFieldName, string pGLName, bool pIsSpecified)
        {
            decimal TotalAmount = decimal.Zero;
            decimal TotalTax = decimal.Zero;
            decimal TotalExclTax = decimal.Zero;
            String sSql = "";
            String sFilterStr = "";
            String sDateStr = "";

            // Mode 0 filters on the invoice issue date; every other mode filters on the creation
            // date.
            if (mByDate == (int)ByDate.EffectiveDate)
            {
                sDateStr = " AND SdInvoices.IssueDate>=@StartDate AND SdInvoices.IssueDate<=@EndDate ";
            }
            else
            {
                sDateStr = " AND SdInvoices.DateCreated>=@StartDate AND SdInvoices.DateCreated<=@EndDate ";
            }

            if (pIsSpecified == true)
            {
                // Keeps transactions whose ID in this column appears among the mapping rows for
                // the named account. pFieldName is spliced into the SQL as a column name, so it
                // must name an ID column present in both tables.
                sFilterStr = " " + " SdTransactions." + pFieldName + " IN " +
                                   " (SELECT SdlGLCodes." + pFieldName + " FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.GLAccount = @GLName ) ";
            }
            else
            {
                // Covers transactions whose ID is absent from every non-null mapping for this
                // column. A transaction with a null ID here makes NOT IN unknown, so it is left
                // out; a product transaction with no LevyID never reaches the Levies Unspecified
                // row. The subquery excludes nulls because one null there would make NOT IN match
                // nothing.
                sFilterStr = " " + " SdTransactions." + pFieldName + " NOT IN " +
                                   " (SELECT SdlGLCodes." + pFieldName + " FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes." + pFieldName + " is not null) ";
            }

            try
            {
                // The inner query groups by TransactionID with its Amount and Tax1. A transaction
                // that the joins return more than once is therefore counted only once before the
                // outer SUM.
                sSql = sSql + "SELECT SUM(Amounts.Tax1), SUM(Amounts.Amount) " +
                              " FROM ( SELECT SdTransactions.Tax1, " +
                                               " SdTransactions.Amount " +
                                               " FROM SdTransactions WITH (NOLOCK) " +
                                       " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                                       " INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID ";

                // The venue ID comes from the cached active venue when the query is built, and
                // both the invoice and the transaction must belong to it.
                sSql = sSql +   " WHERE " +
                                sFilterStr +
                                sDateStr +
                                " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                                " AND SdInvoices.InvoiceID IS NOT NULL " +
                                " AND SdInvoices.VenueID=" + SdlCache.ActiveVenue.VenueID +
                                " AND SdTransactions.Cancel_TransactionID IS NULL" +
                                " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID;

                sSql = sSql +    " GROUP BY SdTransactions.TransactionID, SdTransactions.Amount, SdTransactions.Tax1 ) AS Amounts";


                List<DBParam> Params = new List<DBParam>();
                DBParam Param = new DBParam();

                // The start is truncated to midnight, while the end keeps the 23:59:59 set by the
                // report call, so the range covers whole days.
                Param.Name = "@StartDate";
                Param.DBType = System.Data.DbType.DateTime;
                Param.Value = mStartDate.Date;
                Params.Add(Param);

                Param.Name = "@EndDate";
                Param.DBType = System.Data.DbType.DateTime;
                Param.Value = mEndDate;
                Params.Add(Param);

                // @GLName appears only in the specified filter, so it is bound only in that case.
                if (pIsSpecified == true)
                {
                    Param.Name = "@GLName";
                    Param.DBType = System.Data.DbType.String;
                    Param.Value = pGLName;
                    Params.Add(Param);
                }

                System.Data.DataSet DataSet = await HelperClass.GetDataSet2(sSql, Params);
                System.Data.DataTable Table = HelperClass.GetDataSetTable(DataSet);

                // An aggregate without GROUP BY returns exactly one row, so this loop runs once.
                // Both SUMs are NULL when nothing matches and are read through
                // SQLObjectGetDecimal.
                foreach (System.Data.DataRow Row in Table.Rows)
                {
                    mCol = 1;
                    TotalTax = DBUtils.SQLObjectGetDecimal(Row[0]);
                    TotalAmount = DBUtils.SQLObjectGetDecimal(Row[1]);
                    // Amount includes tax: an amount of 115 with tax of 15 gives 100 excluding
                    // tax.
                    TotalExclTax = TotalAmount - TotalTax;

                    mTotalExclTax += TotalExclTax;
                    mTotalTax += TotalTax;
                    mTotalAmount += TotalAmount;

                    // A zero-amount account takes no row, although its figures have already gone
                    // into the section totals above.
                    if (TotalAmount != decimal.Zero)
                    {
                        mExcelView.setCellValue(mRow, mCol++, pGLName);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, TotalExclTax);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, TotalTax);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow++, mCol++, TotalAmount);
                    }
                }
                return;
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message, Ex);
            }
        }


        /// <summary>
        /// Writes the bold Totals row from the running totals and leaves a blank row after it. It
        /// then zeroes the amount and tax so the next section starts fresh. Excluding tax is
        /// recomputed as amount minus tax rather than read from mTotalExclTax.
        /// </summary>
        private void printGLTotals()
        {
            decimal TotalExclTax = mTotalAmount - mTotalTax;
            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Totals");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, TotalExclTax);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, mTotalTax);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol++, mTotalAmount);
            // The second increment leaves an empty row before the next section header.
            mRow++;

            mTotalAmount = mTotalTax = decimal.Zero;
        }

        /// <summary>
        /// Fetches all four GL account lists first, then writes sections in a fixed order:
        /// products, levies, expenses, payments. A section is omitted when its list is null,
        /// meaning no mapping row has both that ID and a GL account. Each section has a header, one
        /// row per account in GLAccount order, an Unspecified row, then totals. The totals must
        /// come last because getString adds to what printGLTotals prints and clears.
        /// </summary>
        private async Task getInvByGLCode()
        {
            String[] DistinctGLProductArray = await getDistinctGLArray("ProductID");
            String[] DistinctGLLevyArray = await getDistinctGLArray("LevyID");
            String[] DistinctGLExpensesArray = await getDistinctGLArray("ExpenseTypeID");
            String[] DistinctGLPaymentsArray = await getDistinctGLArray("PaymentTypeID");

            //------------
            //Products
            //---------
            if (DistinctGLProductArray != null)
            {
                printGLHeader("Products");
                for (int i = 0; i < DistinctGLProductArray.Length; i++)
                {
                    await getString("ProductID", DistinctGLProductArray[i], true);
                }
                // "Unspecified" is only a label here; with pIsSpecified false, no @GLName
                // parameter is bound.
                await getString("ProductID", "Unspecified", false);
                printGLTotals();
            }

            //-------------
            //Levies
            //-------
            if (DistinctGLLevyArray != null)
            {
                printGLHeader("Levies");
                for (int i = 0; i < DistinctGLLevyArray.Length; i++)
                {
                    await getString("LevyID", DistinctGLLevyArray[i], true);
                }
                await getString("LevyID", "Unspecified", false);
                printGLTotals();
            }

            //--------------
            //Expenses
            //--------
            if (DistinctGLExpensesArray != null)
            {
                printGLHeader("Expenses");
                for (int i = 0; i < DistinctGLExpensesArray.Length; i++)
                {
                    await getString("ExpenseTypeID", DistinctGLExpensesArray[i], true);
                }
                await getString("ExpenseTypeID", "Unspecified", false);
                printGLTotals();
            }

            //--------------
            //Payment
            //----------
            if (DistinctGLPaymentsArray != null)
            {
                printGLHeader("Payments");
                for (int i = 0; i < DistinctGLPaymentsArray.Length; i++)
                {
                    await getString("PaymentTypeID", DistinctGLPaymentsArray[i], true);
                }
                await getString("PaymentTypeID", "Unspecified", false);
                printGLTotals();
            }
        }

        /// <summary>
        /// Writes the bold section title and then the bold column-heading row, leaving mRow on the
        /// first data row. The heading row is registered with addRowToColumnHeadersRange after mRow
        /// has moved past the title, so only the heading row is registered.
        /// </summary>
        private void printGLHeader(string pName)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pName);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Name");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Excluding Tax");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol++, "Amount");
        }

        /// <summary>
        /// Returns the distinct non-null GL accounts mapped through pFieldName, sorted and trimmed,
        /// or null when the count is zero. A first query counts them to size the array, and a
        /// second query reads them.
        /// </summary>
        private async Task<String[]> getDistinctGLArray(string pFieldName)
        {
            string[] oNameArray = null;
            int iX = 0;
            int iRows = 0;

            try
            {
                System.Data.DataTable Table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(" SELECT COUNT (DISTINCT "  + " GLAccount) FROM SdlGLCodes WITH (NOLOCK) " + " WHERE " + pFieldName +
                                                                            " IS NOT NULL AND GLAccount IS NOT NULL "));

                // The count is used only when it arrives as Int32, the type SQL Server's COUNT
                // returns. Otherwise iRows stays 0 and the method returns null.
                if (Table.Rows[0].ItemArray[0].GetType() == typeof(Int32))
                {
                    iRows = Convert.ToInt32(Table.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message, Ex);
            }

            if (iRows > 0)
            {
                try
                {
                    String sSql = " SELECT DISTINCT GLAccount" +
                                    " FROM SdlGLCodes WITH (NOLOCK) " +
                                    " WHERE " + pFieldName + " IS NOT NULL AND GLAccount IS NOT NULL " +
                                    " ORDER BY GLAccount ";

                    // The array length comes from the earlier count, and iX fills it in the order
                    // the rows are read.
                    oNameArray = new String[iRows];


                    System.Data.DataSet oDataSet = await HelperClass.GetDataSet1(sSql);
                    System.Data.DataTable oTable = HelperClass.GetDataSetTable(oDataSet);

                    foreach (System.Data.DataRow oRow in oTable.Rows)
                    {
                        oNameArray[iX] = DBUtils.SQLObjectGetString(oRow[0]).Trim();
                        iX++;
                    }
                }
                catch (Exception Ex)
                {
                    throw new Exception(Ex.Message, Ex);
                }
            }

            return oNameArray;
        }
    }


}
