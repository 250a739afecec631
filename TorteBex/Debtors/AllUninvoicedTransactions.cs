/*
 * Builds a report of transactions in a date range that have no matching SxInvoiceTransaction link,
 * split into up to three groups: charges, expenses and payments. AllUninvoicedTransactionsReport
 * creates the builder, reads the venue currency symbol and defines twelve columns. It then calls
 * buildSections, which runs one query per selected group through FetchUninvoicedData and appends
 * header rows, then data rows with a totals row, or a no-data row. Running tax and amount sums
 * live in fields. addDataRows adds to them and addTotalsRow prints and resets them, so each
 * group's data rows must be followed by its totals row before the next group starts.
 */
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Debtors
{
    public class AllUninvoicedTransactions
    {
        /// <summary>
        /// Running tax sum for the group being written. It starts at zero and is reset after each
        /// totals row.
        /// </summary>
        private decimal mTotalUnInvTax;
        /// <summary>
        /// Running amount sum for the group being written, kept and reset in step with
        /// mTotalUnInvTax.
        /// </summary>
        private decimal mTotalUnInvAmount;
        /// <summary>
        /// Created anew on each public report call; every row and cell helper uses it, so the
        /// helpers depend on AllUninvoicedTransactionsReport having run first.
        /// </summary>
        private ReportBuilder mBuilder;
        /// <summary>
        /// Read once per report from the active venue and used by formatAmount as a prefix on every
        /// tax and amount cell.
        /// </summary>
        private string mCurrencySymbol;

        /// <summary>
        /// The three flags choose which groups are written, always in the order charges, expenses,
        /// payments. If all three are false, the section keeps its columns but gets no rows. The
        /// section is filled before it is added to the report.
        /// </summary>
        public async Task<ReportModel> AllUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            List<string> desc = new List<string>();
            desc.Add("All Uninvoiced Transactions");
            desc.Add("This report generates a list of all uninvoiced transactions or any transactions that havent been allocated to a company yet, where the effective date of the transaction falls between a user specified time period.");
            desc.Add("User is given the option to display charges, expenses or payments, if not all. Transactions recorded on a debtor account as well as reservation transactions are listed.");
            desc.Add("All transactions are sorted in order of the transactions effective date.");

            this.mBuilder = new ReportBuilder();
            this.mCurrencySymbol = GarletorCache.ActiveVenue.CurrencySymbol;

            ReportModel report = new ReportModel("All Uninvoiced Transactions", new List<string>(), desc, pStartDate, pEndDate, false);
            ReportModel.Section section = mBuilder.NewSection();

            // The first column title names the first selected group, e.g. pCharges false and
            // pExpenses true gives "Expenses"; when no flag is set it falls through to "Payments".
            string type = pCharges ? "Charges" : pExpenses ? "Expenses" : "Payments";
            // These twelve columns line up with the twelve cells written per header, data and
            // totals row, so adding or removing a cell there needs a matching column here.
            section.Columns.Add(mBuilder.NewColumn(type, true, false, "", "", 0, 0, 135, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 162, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 72, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 135, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 225, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 225, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 135, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 108, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 108, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            section.Columns.Add(mBuilder.NewColumn("", false, false, "", "", 0, 0, 135, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));

            // The await finishes filling the section before it is attached to the report.
            await buildSections(section, pStartDate, pEndDate, pCharges, pExpenses, pPayments);

            report.AddSection(section);

            return report;
        }

        /// <summary>
        /// Each group runs the same base query and differs only by its type-name expression, its
        /// extra filter and its join. Groups are written one after another into the same section.
        /// </summary>
        private async Task buildSections(ReportModel.Section pSection, DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            // Keeps only transactions tied to a debtor account or a reservation. It starts with
            // AND because FetchUninvoicedData appends it after its own WHERE conditions.
            string whereBase = " AND (SdTransactions.AccountID IS NOT NULL OR SdTransactions.ReservationID IS NOT NULL) ";
            // TransactionID breaks ties between transactions with the same effective date, so the
            // row order repeats between runs.
            string orderStr = " ORDER BY SdTransactions.DateEffective, SdTransactions.TransactionID";

            // Charges
            if (pCharges)
            {
                addSectionHeaderRows(pSection, "Charges");
                // The type name is the product name and description joined by " - ". ISNULL turns
                // it into an empty string when no product row joins or when either part is NULL.
                var tbl = await FetchUninvoicedData(pStartDate, pEndDate,
                    "ISNULL(prod.Name + ' - ' + prod.Description, '')",
                    whereBase + " AND SdTransactions.ProductID IS NOT NULL ",
                    "LEFT JOIN GarletorProducts prod WITH (NOLOCK) ON prod.ProductID = SdTransactions.ProductID",
                    orderStr, false);
                // Totals are written only after data rows. An empty result gets just a "No Values
                // Returned" row, and the running sums stay at zero for the next group.
                if (tbl.Rows.Count > 0) { addDataRows(pSection, tbl); addTotalsRow(pSection); }
                else addNoDataRows(pSection);
            }

            // Expenses
            if (pExpenses)
            {
                addSectionHeaderRows(pSection, "Expenses");
                // Expenses are transactions with an expense type, and the type name comes from the
                // expense type row.
                var tbl = await FetchUninvoicedData(pStartDate, pEndDate,
                    "ISNULL(et.Name, '')",
                    whereBase + " AND SdTransactions.ExpenseTypeID IS NOT NULL ",
                    "LEFT JOIN GarletorExpenseTypes et WITH (NOLOCK) ON et.ExpenseTypeID = SdTransactions.ExpenseTypeID",
                    orderStr, false);
                if (tbl.Rows.Count > 0) { addDataRows(pSection, tbl); addTotalsRow(pSection); }
                else addNoDataRows(pSection);
            }

            // Payments
            if (pPayments)
            {
                addSectionHeaderRows(pSection, "Payments");
                // Payments are transactions with a payment type other than 31.
                // AllocatedRetainCredit selects exactly that payment type.
                var tbl = await FetchUninvoicedData(pStartDate, pEndDate,
                    "ISNULL(pt.Name, '')",
                    whereBase + string.Format(" AND (SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PaymentTypeID <> {0}) ", 31),
                    "LEFT JOIN GarletorPaymentTypes pt WITH (NOLOCK) ON pt.PaymentTypeID = SdTransactions.PaymentTypeID",
                    orderStr, false);
                if (tbl.Rows.Count > 0) { addDataRows(pSection, tbl); addTotalsRow(pSection); }
                else addNoDataRows(pSection);
            }
        }

        /// <summary>
        /// Adds a bold title row with the group name, then a bold row of twelve column titles. The
        /// seventh title repeats the group name because that column holds the TypeName value.
        /// </summary>
        private void addSectionHeaderRows(ReportModel.Section pSection, string pSectionName)
        {
            // Section title row
            ReportModel.Row titleRow = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
            titleRow.Cells.Add(this.mBuilder.NewCell(pSectionName, -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            pSection.Rows.Add(titleRow);

            // Column headers row
            ReportModel.Row headerRow = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
            // Only the column title row gets the sticky style; the title row above it does not.
            headerRow.Style.Sticky = true;
            headerRow.Cells.Add(this.mBuilder.NewCell("Effective", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell("Capture Date", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell("Folio", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell("Arrival", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell("Departure", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell("Guest", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell(pSectionName, -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell("Description", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell("Company", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell("Tax", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell("Amount", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General"));
            headerRow.Cells.Add(this.mBuilder.NewCell("User", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            pSection.Rows.Add(headerRow);
        }

        /// <summary>
        /// Reads each DataRow by position, 0 to 11, in the exact SELECT order of
        /// FetchUninvoicedData, so reordering that SELECT shifts every cell here.
        /// </summary>
        private void addDataRows(ReportModel.Section pSection, DataTable pData)
        {
            decimal lAmount;
            foreach (DataRow lRow in pData.Rows)
            {
                var row = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
                // The effective date is shown as a date only, while the capture date also shows
                // the time.
                row.Cells.Add(this.mBuilder.NewCell(DBUtils.SQLObjectGetDateTime(lRow[0]).ToString("dd/MM/yyyy"), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                row.Cells.Add(this.mBuilder.NewCell(DBUtils.SQLObjectGetDateTime(lRow[1]).ToString("dd/MM/yyyy  HH:mm:ss"), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                // The folio is the ReservationID; an id of 0 or less is shown as an empty cell.
                int folioId = DBUtils.SQLObjectGetId(lRow[2]);
                row.Cells.Add(this.mBuilder.NewCell(folioId > 0 ? folioId.ToString() : "", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                DateTime arrivalDate = DBUtils.SQLObjectGetDateTime(lRow[3]);
                // A date equal to SqlDateTime.MinValue is shown as empty rather than as
                // 01/01/1753.
                row.Cells.Add(this.mBuilder.NewCell(arrivalDate == System.Data.SqlTypes.SqlDateTime.MinValue ? "" : arrivalDate.ToString("dd/MM/yyyy"), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                DateTime departureDate = DBUtils.SQLObjectGetDateTime(lRow[4]);
                row.Cells.Add(this.mBuilder.NewCell(departureDate == System.Data.SqlTypes.SqlDateTime.MinValue ? "" : departureDate.ToString("dd/MM/yyyy"), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                // Positions 5 to 8 are guest, type name, comments and account name, each trimmed
                // of surrounding spaces.
                row.Cells.Add(this.mBuilder.NewCell(DBUtils.SQLObjectGetString(lRow[5]).Trim(), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                row.Cells.Add(this.mBuilder.NewCell(DBUtils.SQLObjectGetString(lRow[6]).Trim(), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                row.Cells.Add(this.mBuilder.NewCell(DBUtils.SQLObjectGetString(lRow[7]).Trim(), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                row.Cells.Add(this.mBuilder.NewCell(DBUtils.SQLObjectGetString(lRow[8]).Trim(), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                // Each tax value is added to the group total, e.g. rows with tax 15.00 and 7.50
                // leave mTotalUnInvTax at 22.50 for the totals row.
                lAmount = DBUtils.SQLObjectGetDecimal(lRow[9]);
                this.mTotalUnInvTax = this.mTotalUnInvTax + lAmount;
                row.Cells.Add(this.mBuilder.NewCell(formatAmount(lAmount), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General"));

                // The amount follows the same pattern as tax, accumulating into mTotalUnInvAmount.
                lAmount = DBUtils.SQLObjectGetDecimal(lRow[10]);
                this.mTotalUnInvAmount = this.mTotalUnInvAmount + lAmount;
                row.Cells.Add(this.mBuilder.NewCell(formatAmount(lAmount), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General"));

                row.Cells.Add(this.mBuilder.NewCell(DBUtils.SQLObjectGetString(lRow[11]).Trim(), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                pSection.Rows.Add(row);
            }
        }

        /// <summary>
        /// Writes "Totals", eight blank cells, then tax and amount, then one blank cell: twelve
        /// cells, so the two sums fall under the Tax and Amount columns. It then clears the sums
        /// and adds a spacer row.
        /// </summary>
        private void addTotalsRow(ReportModel.Section pSection)
        {
            ReportModel.Row row = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
            row.Cells.Add(this.mBuilder.NewCell("Totals", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            // Eight blanks fill columns two to nine, between the label and the Tax column.
            for (int i = 1; i <= 8; i++)
            {
                row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            }
            row.Cells.Add(this.mBuilder.NewCell(formatAmount(this.mTotalUnInvTax), -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
            row.Cells.Add(this.mBuilder.NewCell(formatAmount(this.mTotalUnInvAmount), -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
            row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
            pSection.Rows.Add(row);

            // Reset totals
            this.mTotalUnInvTax = 0.0M;
            // Without this reset, the next group's totals would also include this group's rows.
            this.mTotalUnInvAmount = 0.0M;

            // Spacer row
            pSection.Rows.Add(this.mBuilder.NewEmptyRow(0));
        }

        /// <summary>
        /// Used when a group's query returns no rows: one message row plus a spacer, and no totals
        /// row.
        /// </summary>
        private void addNoDataRows(ReportModel.Section pSection)
        {
            ReportModel.Row row = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
            row.Cells.Add(this.mBuilder.NewCell("No Values Returned", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            pSection.Rows.Add(row);
            pSection.Rows.Add(this.mBuilder.NewEmptyRow(0));
        }

        /// <summary>
        /// N2 gives two decimals with culture group separators, e.g. 1234.5 with symbol "$" in an
        /// en-US culture gives "$ 1,234.50", and without a symbol it gives "1,234.50".
        /// </summary>
        private string formatAmount(decimal pAmount)
        {
            if (string.IsNullOrEmpty(this.mCurrencySymbol))
            {
                return pAmount.ToString("N2");
            }
            return this.mCurrencySymbol + " " + pAmount.ToString("N2");
        }

        /// <summary>
        /// Returns the twelve-column table for one group. It excludes transactions linked in
        /// SxInvoiceTransaction with IsCancelled equal to pIsCancelledInv, refunds, refunded,
        /// cancelled and other-venue transactions. Passing false leaves in transactions whose only
        /// links are cancelled ones.
        /// </summary>
        internal async Task<DataTable> FetchUninvoicedData(DateTime pStartDate, DateTime pEndDate,
            string pJoinSelectColumn, string pWhereStr, string pJoinStr, string pOrderStr, bool pIsCancelledInv)
        {
            // Stretches the end to the last second of its day, e.g. 31/03 becomes 31/03 23:59:59,
            // so the whole end day is included.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            // Contacts and accounts are read from shared table names resolved by the cache, not
            // from fixed names.
            string sdContacts = GarletorCache.GetSharedTableName("SdContacts");
            string sdAccounts = GarletorCache.GetSharedTableName("SdAccounts");

            // pJoinSelectColumn becomes TypeName at position 6. pJoinStr is placed after the fixed
            // joins. pWhereStr must begin with AND, and pOrderStr comes last. The dates are passed
            // as parameters, while the venue id and booleans are written into the text.
            string query = "SELECT SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.ReservationID, "
                + "r.DateArrival, r.DateDepart, "
                + "ISNULL(c.Firstname + ' ' + c.Lastname, '') AS Guest, "
                + pJoinSelectColumn + " AS TypeName, "
                + "SdTransactions.Comments, ISNULL(a.Name, '') AS AccountName, "
                + "SdTransactions.Tax1, SdTransactions.Amount, "
                + "ISNULL(u.Firstname + ' ' + u.Lastname, '') AS UserName "
                + "FROM SdTransactions WITH (NOLOCK) "
                + "LEFT JOIN SdReservations r WITH (NOLOCK) ON r.ReservationID = SdTransactions.ReservationID "
                + "LEFT JOIN " + sdContacts + " c WITH (NOLOCK) ON c.ContactID = r.ContactID "
                + "LEFT JOIN " + sdAccounts + " a WITH (NOLOCK) ON a.AccountID = SdTransactions.AccountID "
                + "LEFT JOIN SdUsers u WITH (NOLOCK) ON u.UserID = SdTransactions.UserID "
                + pJoinStr
                + " WHERE NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelledInv) + ") "
                + "AND (SdTransactions.Refund_TransactionID IS NULL "
                + "AND SdTransactions.Refunded = " + DatabaseHandler.SQLBoolean(false) + ") "
                + "AND SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID.ToString()
                + " AND SdTransactions.Cancel_TransactionID IS NULL "
                + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate "
                + pWhereStr + pOrderStr;

            List<DBParam> lParams = new List<DBParam>();
            DBParam lParam = new DBParam();
            lParam.Name = "@StartDate";
            lParam.DBType = DbType.DateTime;
            // The start is cut to midnight, so any time of day on pStartDate is ignored.
            lParam.Value = pStartDate.Date;
            lParams.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@EndDate";
            lParam.DBType = DbType.DateTime;
            lParam.Value = pEndDate;
            lParams.Add(lParam);

            // Runs the query and returns the table taken from the resulting data set.
            var lTbl = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, lParams));

            return lTbl;
        }
    }
}
