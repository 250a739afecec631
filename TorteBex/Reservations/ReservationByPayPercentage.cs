/*
 * Builds a landscape-style Excel sheet of reservations in a date range with their accommodation
 * charges, optional conference charges, payments and a payment percentage, then converts it to a
 * ReportModel. ReservationByPayPercentageReport first writes the column headings and records where
 * the charge and payment columns land. It then runs a hand-built SQL query with the two dates as
 * parameters and writes one row per record, each with an Excel formula for the percentage. It
 * finishes with a totals row whose SUM ranges come from getTotalFormula. The mInclConfRes flag
 * changes both the query and the column layout, so both must stay in step.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
    public class ReservationByPayPercentage
    {
        private ClosedXML mExcelView;
        private int mCol;
        /// <summary>
        /// mRow has no initial value, so on a new instance it starts at 0 and the first increment
        /// below puts the column headings on row 1.
        /// </summary>
        private int mRow;

        /// <summary>
        /// mInclConfRes adds a Conference Charge column and lets conference reservations into the
        /// query; when false they are filtered out.
        /// </summary>
        public async Task<ReportModel> ReservationByPayPercentageReport(DateTime pStartDate, DateTime pEndDate, bool mInclConfRes)
        {
            List<string> description = new List<string>();
            string  header = $"Payment Percentage";
            description.Add("Payment Percentage");
            description.Add("This report lists all reservations with payment percentage dates specified by the user.");

            mExcelView = new ClosedXML("Payment Percentage");
            // mDataRow and mLastRow bound the data rows for the totals formulas; accCol, confCol
            // and payCol remember where the charge and payment columns fall, since those positions
            // shift when the conference column is included.
            int mDataRow = 0;
            int mLastRow = 0;
            int accCol = 0;
            int confCol = 0;
            int payCol = 0;
            string mPaymentCell = "";
            string mTotalChargeCell = "";
            try
            {
                #region Setup Spreadsheet
                mExcelView.setPageOrientation(false);
                mCol = 1;
                mRow++;
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                // Each heading block sets the width, writes the heading and aligns the column,
                // with mCol++ in the alignment call moving on to the next column.
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol, "Folio");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol, "Room");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellValue(mRow, mCol, "Room Type");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol, "Booked By");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Pay Responsebility");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol, "Guest");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Group");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setCellValue(mRow, mCol, "Number of rooms");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Created");
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellValue(mRow, mCol, "Arrival");
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellValue(mRow, mCol, "Departure");
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol, "Pax");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);
                // Pax is column 12, so Accom Charge is column 13; with the conference column on,
                // Conference Charge is 14 and Payment 15, otherwise Payment is 14.
                accCol = mCol;
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, "Accom Charge");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);
                if (mInclConfRes)
                {
                    confCol = mCol;
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, "Conference Charge");
                    mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);
                }
                payCol = mCol;
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellValue(mRow, mCol, "Payment");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol, 10);
                // A percentage format, so a stored 0.5 shows as 50.00%.
                mExcelView.setColFormat(mCol, "0.00%");
                mExcelView.setCellValue(mRow, mCol, "Payment %");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol, 30);
                mExcelView.setCellValue(mRow, mCol, "Remarks");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
                #endregion

                #region Create the sql and then fill the excel sheet
                // Resets to column 1 and moves to the first data row, directly under the headings.
                mCol = 1;
                mRow++;
                // The query returns 16 columns by position and the loop below reads them by index
                // 0 to 15, so any column added or moved here must be matched there.
                StringBuilder mSQL = new StringBuilder();
                mSQL.Append(" SELECT SdReservations.ReservationID");
                mSQL.Append(",SdlProducts.Name");
                // The third value is the group name for conference reservations and the product
                // type description otherwise.
                mSQL.Append(",case when SdReservations.IsConference = 1 then SdReservations.GroupName else SdlProductTypes.Description end");
                // Names for Other_AccountID and Agent_AccountID fall back to '< Guest >' when no
                // account matches; they fill the Booked By and Pay Responsebility columns in that
                // order.
                mSQL.Append(",ISNULL((SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Other_AccountID), '< Guest >')");
                mSQL.Append(",ISNULL((SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Agent_AccountID),  '< Guest >')");
                mSQL.Append(",C1.FirstName + ' ' + C1.LastName");
                mSQL.Append(",SdReservations.GroupName");
                // A group's own row with ChargeMaster set reports how many reservations point to
                // it as their group; every other row counts as one room.
                mSQL.Append(",case when (SdReservations.Group_ReservationID = SdReservations.ReservationID AND SdReservations.ChargeMaster = " + DatabaseHandler.SQLBoolean(true) + ") then (SELECT COUNT (*) FROM SdReservations R WITH (NOLOCK) WHERE R.Group_ReservationID = SdReservations.ReservationID) else 1 end ");
                mSQL.Append(",SdReservations.DateCreated");
                mSQL.Append(",SdReservations.DateArrival");
                mSQL.Append(",SdReservations.DateDepart");
                // For ChargeMaster rows in a group, pax is the sum of adults and all three child
                // counts across every reservation in that group; otherwise it is the row's own
                // four counts.
                mSQL.Append(",(CASE WHEN SdReservations.ChargeMaster = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(X.Adults + X.Child1 + X.Child2 + X.Child3) FROM " + SdlCache.GetSharedTableName("SdReservations") + " X WITH (NOLOCK) WHERE X.Group_ReservationID = SdReservations.Group_ReservationID ) ELSE   (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) END)");
                // Accommodation charge: the sum of non-cancelled transactions that are neither
                // payments nor expenses and whose product type has ProductTypeType 0, plus levy
                // transactions; no match gives 0.
                mSQL.Append(",isnull((SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = SdReservations.ReservationID AND SdTransactions.PaymentTypeID IS NULL AND SdTransactions.ExpenseTypeID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND (((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID) IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType = 0)) OR SdTransactions.LevyID IS NOT NULL)),0)");
                // Conference charge uses the same filters but ProductTypeType 2 and no levies.
                mSQL.Append(",isnull((SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = SdReservations.ReservationID AND SdTransactions.PaymentTypeID IS NULL AND SdTransactions.ExpenseTypeID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND((SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID) IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType = 2))),0)");
                // Payments are all non-cancelled transactions that carry a payment type.
                mSQL.Append(", isnull((SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = SdReservations.ReservationID AND SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL),0)");
                mSQL.Append(",SdReservations.Remarks");
                mSQL.Append(" FROM SdReservations WITH (NOLOCK)");
                mSQL.Append(" INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C1 WITH (NOLOCK) ON C1.ContactID = SdReservations.ContactID");
                mSQL.Append(" LEFT JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID");
                mSQL.Append(" LEFT JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID");
                // A reservation must arrive on or after @StartDate and depart on or before
                // @EndDate, so stays crossing either boundary are left out; inactive rows,
                // conference-room rows and contacts with the last name 'Out of Service' are
                // excluded too.
                mSQL.Append(" WHERE SdReservations.DateArrival >= @StartDate AND SdReservations.DateDepart <= @EndDate AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom = " + DatabaseHandler.SQLBoolean(false) + " AND C1.Lastname != 'Out of Service' ");
                mSQL.Append(" AND ((SdReservations.Group_ReservationID IS NULL OR (SdReservations.ReservationID = SdReservations.Group_ReservationID AND SdReservations.ChargeMaster = " + DatabaseHandler.SQLBoolean(true) + ")) OR (SdReservations.Group_ReservationID IS NULL OR (SdReservations.Group_ReservationID IS NOT NULL AND SdReservations.ChargeMaster = " + DatabaseHandler.SQLBoolean(false) + ")))");
                // Rows with a conference link are kept only when they have no group or are their
                // group's own row.
                mSQL.Append(" AND (SdReservations.Conf_ReservationID IS NULL OR SdReservations.Group_ReservationID IS NULL OR SdReservations.ReservationID = SdReservations.Group_ReservationID)");
                if (!mInclConfRes)
                {
                    mSQL.Append(" AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false));
                }
                // Sorting by reservation ID fixes the order of the sheet's data rows.
                mSQL.Append(" ORDER BY SdReservations.ReservationID");

                // Both dates go in as DateTime parameters, matching the @StartDate and @EndDate
                // names used in the WHERE clause.
                List<DBParam> mParams = new List<DBParam>();
                DBParam mParam;
                mParam = new DBParam();
                mParam.Name = "@StartDate";
                mParam.DBType = DbType.DateTime;
                mParam.Value = pStartDate;
                mParams.Add(mParam);

                mParam = new DBParam();
                mParam.Name = "@EndDate";
                mParam.DBType = DbType.DateTime;
                mParam.Value = pEndDate;
                mParams.Add(mParam);

                // A null table skips both the data rows and the totals row, leaving only the
                // headings.
                var mData = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(mSQL.ToString(), mParams));
                if (mData != null)
                {
                    // Remembers the first data row as the start of the totals ranges.
                    mDataRow = mRow;
                    foreach (DataRow mRecord in mData.Rows)
                    {
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(mRecord[0]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[1]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[3]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[4]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[5]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[6]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[7]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[8]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[9]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[10]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[11]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[12]));
                        // Record 13 is only written when its column exists, so without it the
                        // payment moves one column left, which is where payCol points.
                        if (mInclConfRes)
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[13]));
                        // A zero payment is written as the text "0.00", any other as the decimal's
                        // string form.
                        decimal mPayment = DBUtils.SQLObjectGetDecimal(mRecord[14]);
                        mExcelView.setCellValue(mRow, mCol++, (mPayment == 0 ? "0.00" : mPayment.ToString()));
                        // Cell addresses come from the saved column positions, not from mCol, so
                        // the formula points at the right cells in both layouts.
                        mPaymentCell = mExcelView.getCellName(mRow, payCol);
                        mTotalChargeCell = mExcelView.getCellName(mRow, accCol);
                        if (mInclConfRes)
                            mTotalChargeCell = "(" + mExcelView.getCellName(mRow, confCol) + "+" + mExcelView.getCellName(mRow, accCol) + ")";
                        // Gives 0 when the payment or the charge is zero, otherwise the payment
                        // divided by the charge, negated: a payment of -500 against charges of
                        // 1000 yields 0.5, shown as 50.00%.
                        var mFormula = "=IF(SUM(" + mPaymentCell + " = 0),0, IF(SUM(" + mTotalChargeCell + " = 0),0,SUM((" + mPaymentCell + " / " + mTotalChargeCell + ") * -1)))";
                        mExcelView.setCellSumFormula1(mRow, mCol++, mFormula);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(mRecord[15]));
                        //Leave the last two columns empty
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mRow++;
                    }
                    // The row counter has already moved past the last record, so the last data row
                    // is one above it.
                    mLastRow = mRow - 1;
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setRowFontBold(mRow);
                    // Column 12 is Pax, so the "Total" label sits just left of the Accom Charge
                    // total in column 13.
                    mCol = 12;
                    mExcelView.setCellValue(mRow, mCol++, "Total");
                    // The ranges run from the first data row to the last. If the query returned no
                    // rows, mLastRow is one less than mDataRow, so the totals are written as zero.
                    mExcelView.setCellSumFormula1(mRow, mCol, getTotalFormula(mDataRow, mLastRow, mCol));
                    mCol++;
                    if (mInclConfRes)
                    {
                        mExcelView.setCellSumFormula1(mRow, mCol, getTotalFormula(mDataRow, mLastRow, mCol));
                        mCol++;
                    }
                    mExcelView.setCellSumFormula1(mRow, mCol, getTotalFormula(mDataRow, mLastRow, mCol));
                    mCol++;
                    mPaymentCell = mExcelView.getCellName(mRow, payCol);
                    mTotalChargeCell = mExcelView.getCellName(mRow, accCol);
                    if (mInclConfRes)
                        mTotalChargeCell = "(" + mExcelView.getCellName(mRow, confCol) + "+" + mExcelView.getCellName(mRow, accCol) + ")";
                    // Unlike the per-row formula this only checks the charge for zero; with total
                    // payments of -2000 and total charges of 8000 it shows 25.00%.
                    var mForm = "=IF(" + mTotalChargeCell + "=0, 0, SUM(" + mPaymentCell + "/" + mTotalChargeCell + ") * -1)";
                    mExcelView.setCellSumFormula1(mRow, mCol, mForm);
                }
                #endregion

            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception with the same message and the
                // original kept as the inner exception.
                throw new Exception(e.Message, e);
            }
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Builds a SUM over one column from pFirstRow to pLastRow using the sheet's cell names,
        /// for example rows 2 through 5 of the Payment column.
        /// </summary>
        private string getTotalFormula(int pFirstRow, int pLastRow, int pCol)
        {
            // An empty range, where the last row is above the first, gives a literal zero instead
            // of a reversed range.
            if (pLastRow < pFirstRow)
                return "=0";
            return "=SUM(" + mExcelView.getCellName(pFirstRow, pCol) + ":" + mExcelView.getCellName(pLastRow, pCol) + ")";
        }
    }
}
