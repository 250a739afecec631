/*
 * Builds a spreadsheet report of commission transactions for the active venue over a date range,
 * filtered either by capture date or by effective date, and converts it into a ReportModel.
 * CommissionTransactionsReport stores the range and the filter mode in fields, creates the sheet
 * and calls printCommDetails. That method builds the date filter, writes the column headers, fills
 * one row per transaction through getCommDetails and, only when rows came back, appends a totals
 * row. The methods share a row and column cursor and four running totals held in fields, so they
 * must run in that order on one instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Companies {
	public class CommissionTransactions {
		/// <summary>
		/// Worksheet builder created anew by each CommissionTransactionsReport call; every other
		/// method writes into it.
		/// </summary>
		private ClosedXML mExcelView;

		private DateTime mStartDate;
		private DateTime mEndDate;
		private bool mByEffective;

		/// <summary>
		/// One-based cursor shared by all methods: mRow is the next sheet row to write and mCol the
		/// next column in it; each method sets mCol back to 1 when it moves to a new row.
		/// </summary>
		private int mCol = 1, mRow = 1;

		/// <summary>
		/// Running sums filled row by row in getCommDetails, then written and zeroed by
		/// printCommTotals; Tax and Amount take every row, while Written Off and Paid take only
		/// rows whose linked transaction has that expense type.
		/// </summary>
		private decimal mTotalUnInvAmount, mTotalUnInvTax, mTotalWrittenOff, mTotalPaid;

		public async Task<ReportModel> CommissionTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective) {
			mStartDate = pStartDate;
			// Moves a midnight end date to the last second of that day, e.g. day D 00:00:00
			// becomes D 23:59:59, so transactions from the final day are included.
			mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
			mByEffective = pByEffective;
			// These lines and the header are handed to the converter together with the unadjusted
			// start and end dates.
			List<string> description = new List<string>();
			string header = "Commission Transactions";
			description.Add("Displays all commission transactions between a date range specified.");
			description.Add("Effective date or capture date may be specified.");
			description.Add("If effective date is selected all commission transactions will be displayed if the effective date (The effective date is normally the departure date of a reservation unless manually entered or changed) falls within the date range selected.");
			description.Add("If capture date is selected all commission transactions ENTERED into the system between the date range selected will be displayed.");
			description.Add("The company that makes the booking is the entity displayed on the report.");

			mExcelView = new ClosedXML("Commission Transactions");
			// The cursor is reset here so a second report on the same instance starts again at the
			// top of the new sheet.
			mCol = 1;
			mRow = 1;
			await printCommDetails();
			return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		private async Task printCommDetails() {
			// Appended after the fixed conditions in getCommDetails, so each piece starts with
			// AND; @StartDate and @EndDate are bound as parameters there.
			string whereStr = "";
			whereStr += " AND SdTransactions.ExpenseTypeID = " + (int)eExpenseType.Comm;

			// Capture mode filters on DateCreated, the moment the transaction was entered;
			// effective mode filters on DateEffective instead.
			if (!mByEffective) {
				whereStr += " AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";
			}
			else if (mByEffective) {
				whereStr += " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
			}
			// Leaves row 1 empty, so the column headers land on row 2.
			mRow++;

			printCommHeader();
			// Passing false limits the query to transactions without a cancelling transaction; the
			// result is true only when at least one data row was written.
			if (await getCommDetails(mStartDate, mEndDate, whereStr, false)) {
				//getCommDetails MUST be run before printCommTotals
				printCommTotals();
			}
			else {
				// With no rows the cursor sits just below the headers; stepping once more leaves a
				// blank row before the message.
				mRow++;
				mExcelView.setCellValue(mRow, 1, "No Values Returned");
			}
		}

		private void printCommHeader() {
			mCol = 1;
			mExcelView.setPageOrientation(true);
			// Columns 1 to 11 get font size 8 and left alignment; the currency columns are then
			// set right-aligned one by one below, and columns 12 to 14 are outside this loop.
			for (int i = 1; i <= 11; i++) {
				mExcelView.setColFontSize(i, 8);
				mExcelView.setColAlignment(i, XLDrawingHorizontalAlignment.Left);
			}

			mExcelView.setRowFontBold(mRow);
			mExcelView.addRowToColumnHeadersRange(mRow);

			mExcelView.setColWidth(mCol, 20);
			mExcelView.setCellValue(mRow, mCol++, "Company");

			mExcelView.setColWidth(mCol, 10);
			mExcelView.setCellValue(mRow, mCol++, "Inv. Number");

			mExcelView.setColWidth(mCol, 10);
			mExcelView.setCellValue(mRow, mCol++, "Folio");

			mExcelView.setColWidth(mCol, 10);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setCellValue(mRow, mCol++, "Inv. Date");

			mExcelView.setColWidth(mCol, 12); mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setCellValue(mRow, mCol++, "Effective Date");

			mExcelView.setColWidth(mCol, 17);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
			mExcelView.setCellValue(mRow, mCol++, "Capture Date");

			mExcelView.setColWidth(mCol, 10);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setCellValue(mRow, mCol++, "Arrival");

			mExcelView.setColWidth(mCol, 10);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setCellValue(mRow, mCol++, "Departure");

			mExcelView.setColWidth(mCol, 20);
			mExcelView.setCellValue(mRow, mCol++, "Guest");

			mExcelView.setColWidth(mCol, 15);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			// Tax and Amount are columns 10 and 11, which printCommTotals addresses by fixed
			// number; inserting or reordering columns here means changing those numbers too.
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, mCol++, "Tax");

			mExcelView.setColWidth(mCol, 15);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, mCol++, "Amount");

			mExcelView.setColWidth(mCol, 20);
			mExcelView.setCellValue(mRow, mCol++, "User");

			//For the Returned Summed Report -'the same script builder that returns uninvoiced transactions that have been written off' to Summed Written Off and 'same script builder that returns the uninvoiced transactions that have been paid' to Summed Paid
			mExcelView.setColWidth(mCol, 10);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, mCol++, "Written Off");

			mExcelView.setColWidth(mCol, 15);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			// Paid is column 14, the last; getCommDetails writes 14 cells per row in this same
			// order.
			mExcelView.setCellValue(mRow, mCol++, "Paid");

			// Moves the cursor to the first data row.
			mRow++;
			mCol = 1;
		}

		private async Task<bool> getCommDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pIsCancelled) {
			decimal amount;

			amount = 0;

			// Snapshot of the starting row; if no row is written mRow stays equal to it and the
			// method returns false.
			int rowCount = mRow;

			// Applied to an end already set to 23:59:59, .Date drops back to midnight of that same
			// day, so the result stays D 23:59:59 rather than moving a day further.
			pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

			// The loop reads columns by position: 0 account name, 1 invoice ID and 3 issue date
			// from the first non-cancelled invoice link, 2 reservation ID, 4 effective date, 5
			// capture date, 6 arrival, 7 departure, 8 guest name from the reservation's contact, 9
			// Tax1, 10 Amount, 11 user name, and 12 the expense type of an uncancelled transaction
			// pointing at this one through Comm_TransactionID. Adding or moving a column shifts
			// every index below.
			string mySelectQuery = "SELECT (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) " +
				", (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")" +
				", SdTransactions.ReservationID" +
				", (SELECT TOP 1 SdInvoices.IssueDate FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")" +
				", SdTransactions.DateEffective, SdTransactions.DateCreated" +
				", (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL)" +
				", (SELECT DateDepart  FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL)" +
				", (SELECT (" + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = (SELECT SdReservations.ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID))" +
				", (SdTransactions.Tax1), SdTransactions.Amount" +
				", (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID ) AS UserName" +
				", (SELECT T.ExpenseTypeID from SdTransactions T WITH (NOLOCK) WHERE T.Comm_TransactionID=SdTransactions.TransactionID AND T.Cancel_TransactionID is null) AS ExpenseTypeID" +
				" FROM SdTransactions WITH (NOLOCK)" +
				" LEFT OUTER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID = SdReservations.ReservationID" +
				" WHERE " +
				" SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID +
				" AND SdReservations.Conf_ReservationID IS NULL";

			// pIsCancelled selects transactions that have a cancelling transaction or those that
			// do not.
			if (pIsCancelled) {
				mySelectQuery += " AND SdTransactions.Cancel_TransactionID IS NOT NULL";
			}
			else {
				mySelectQuery += " AND SdTransactions.Cancel_TransactionID IS NULL";
			}

			// Ordering by account and then capture time keeps each company's rows together in
			// entry order.
			mySelectQuery += " " + pWhereStr + " ORDER BY SdTransactions.AccountID,SdTransactions.DateCreated";

			List<DBParam> myParList = new List<DBParam>();
			DBParam myPar;
			myPar = new DBParam();
			myPar.Name = "@StartDate"; myPar.DBType = DbType.DateTime;
			// The start bound is truncated to midnight, so the whole first day is included.
			myPar.Value = pStartDate.Date;
			myParList.Add(myPar);

			myPar = new DBParam();
			myPar.Name = "@EndDate"; myPar.DBType = DbType.DateTime;
			myPar.Value = pEndDate;
			myParList.Add(myPar);

			DataSet myDS = await HelperClass.GetDataSet2(mySelectQuery, myParList);
			DataTable myDT = HelperClass.GetDataSetTable(myDS);
			foreach (DataRow myDR in myDT.Rows) {
				// A null account name shows as "n/a".
				mExcelView.setCellValue(mRow, mCol++, (string)(BelraBex.DBUtils.SQLObjectGetString(myDR[0]) == null ? "n/a" : BelraBex.DBUtils.SQLObjectGetString(myDR[0]).Trim()));
				// An invoice ID of 0 or less, meaning no uncancelled invoice link, leaves the cell
				// blank.
				mExcelView.setCellValue(mRow, mCol++, (string)(BelraBex.DBUtils.SQLObjectGetId(myDR[1]) <= 0 ? "" : Convert.ToString(BelraBex.DBUtils.SQLObjectGetId(myDR[1]))));
				mExcelView.setCellValue(mRow, mCol++, (long)BelraBex.DBUtils.SQLObjectGetId(myDR[2]));
				// Date columns are written as text; a value equal to SqlDateTime.MinValue shows
				// "n/a" instead.
				mExcelView.setCellValue(mRow, mCol++, (string)(DBUtils.SQLObjectGetDateTime(myDR[3]) != System.Data.SqlTypes.SqlDateTime.MinValue.Value ? DBUtils.SQLObjectGetDateTime(myDR[3]).ToString() : "n/a"));
				mExcelView.setCellValue(mRow, mCol++, (string)(DBUtils.SQLObjectGetDateTime(myDR[4]) != System.Data.SqlTypes.SqlDateTime.MinValue.Value ? DBUtils.SQLObjectGetDateTime(myDR[4]).ToString() : "n/a"));
				mExcelView.setCellValue(mRow, mCol++, (string)(DBUtils.SQLObjectGetDateTime(myDR[5]) != System.Data.SqlTypes.SqlDateTime.MinValue.Value ? DBUtils.SQLObjectGetDateTime(myDR[5]).ToString() : "n/a"));
				mExcelView.setCellValue(mRow, mCol++, (string)(DBUtils.SQLObjectGetDateTime(myDR[6]) != System.Data.SqlTypes.SqlDateTime.MinValue.Value ? DBUtils.SQLObjectGetDateTime(myDR[6]).ToString() : "n/a"));
				mExcelView.setCellValue(mRow, mCol++, (string)(DBUtils.SQLObjectGetDateTime(myDR[7]) != System.Data.SqlTypes.SqlDateTime.MinValue.Value ? DBUtils.SQLObjectGetDateTime(myDR[7]).ToString() : "n/a"));
				// A reservation with no contact name shows "Guest".
				mExcelView.setCellValue(mRow, mCol++, (string)(BelraBex.DBUtils.SQLObjectGetString(myDR[8]) == null ? "Guest" : BelraBex.DBUtils.SQLObjectGetString(myDR[8]).Trim()));

				// Tax1 and Amount are added to the running totals before being written.
				amount = DBUtils.SQLObjectGetDecimal(myDR[9]);
				mTotalUnInvTax = mTotalUnInvTax + amount;
				mExcelView.setCellValue(mRow, mCol++, amount);

				amount = DBUtils.SQLObjectGetDecimal(myDR[10]);
				mTotalUnInvAmount = mTotalUnInvAmount + amount;
				mExcelView.setCellValue(mRow, mCol++, amount);

				mExcelView.setCellValue(mRow, mCol++, (string)(BelraBex.DBUtils.SQLObjectGetString(myDR[11]) == null ? "n/a" : BelraBex.DBUtils.SQLObjectGetString(myDR[11]).Trim()));

				//For the Returned Summed Report -'the same script builder that returns uninvoiced transactions that have been written off' to Summed Written Off
				if (BelraBex.DBUtils.SQLObjectGetId(myDR[12]) == (long)eExpenseType.Writeoff) {
					// Written Off repeats the row's Amount (column 10) when the linked type is
					// Writeoff; e.g. rows of 100 and 50 where only the second links to a write-off
					// give an Amount total of 150 and a Written Off total of 50.
					amount = DBUtils.SQLObjectGetDecimal(myDR[10]);
					mTotalWrittenOff = mTotalWrittenOff + amount;
					mExcelView.setCellValue(mRow, mCol++, amount);
				}
				else {
					// Writing 0 still advances mCol, so the Paid value lands in column 14 either
					// way.
					mExcelView.setCellValue(mRow, mCol++, 0);
				}

				//and 'same script builder that returns the uninvoiced transactions that have been paid'    to Summed Paid
				if (BelraBex.DBUtils.SQLObjectGetId(myDR[12]) == (long)eExpenseType.Pay) {
					// Paid follows the same rule, using the Pay expense type.
					amount = DBUtils.SQLObjectGetDecimal(myDR[10]);
					mTotalPaid = mTotalPaid + amount;
					mExcelView.setCellValue(mRow, mCol++, amount);
				}
				else {
					mExcelView.setCellValue(mRow, mCol++, 0);
				}

				// Moves to the next sheet row and back to column 1 for the next transaction.
				mRow++;
				mCol = 1;
			}

			if (rowCount == mRow) {
				return false;
			}

			return true;
		}

		private void printCommTotals() {
			mCol = 1;
			mExcelView.setRowFontBold(mRow);
			// The label goes in column 1; the sums go under their matching header columns by fixed
			// number.
			mExcelView.setCellValue(mRow, mCol, "Totals");

			// Column 10 receives the Tax total and column 11 the Amount total; column 12 (User)
			// stays empty.
			mCol = 10;
			mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);
			mExcelView.setCellValue(mRow, mCol, mTotalUnInvAmount);

			//For the Returned Summed Report -'the same script builder that returns the uninvoiced transactions that have been written off'      Summed Written Off
			mCol = 13;
			// Column 13 receives the Written Off total, then column 14 the Paid total.
			mExcelView.setCellValue(mRow, mCol++, mTotalWrittenOff);

			//and 'same script builder that returns the uninvoiced transactions that have
			// been paid'   Summed Paid
			mExcelView.setCellValue(mRow, mCol, mTotalPaid);

			// Zeroing the sums lets the same instance run another report without carrying totals
			// over.
			mTotalUnInvAmount = 0;
			mTotalUnInvTax = 0;
			//For the Returned Summed Report -'the same script builder that returns the uninvoiced transactions that have
			// been written off'      Summed Written Off
			mTotalWrittenOff = 0;

			//and 'same script builder that returns the uninvoiced transactions that have
			// been paid'   Summed Paid
			mTotalPaid = 0;
			mCol = 1;
			// Leaves the cursor on the row below the totals.
			mRow++;
		}
	}
}
