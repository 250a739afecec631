/*
 * Builds a "Deposits Held" Excel report for the active venue. DepositsHeldReport sets a one-month
 * window from the start date, creates the sheet and calls getAllDepositsHeld. That method writes a
 * bold header row, then runs one SQL query through getDepositDetails and getDetails that writes a
 * row per transaction, and finally a bold totals row. The cursor fields mRow and mCol and the
 * running totals are shared by every method, so the calls must run in this order on one instance.
 * The finished sheet is handed to ReportConverter with a header, filter text and description.
 */
using ClosedXML.Excel;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
namespace TorteBex.Deposits
{
	public class DepositsHeld
	{
		/// <summary>
		/// Sheet being filled; it is created anew on each DepositsHeldReport call and written by
		/// every other method through mRow and mCol.
		/// </summary>
		private ClosedXML mExcelView;
		private int mCol = 0;
		private int mRow = 0;
		private DateTime mStartDate;
		private DateTime mEndDate;
		/// <summary>
		/// Receives the deposit total returned by printDepositTotals; nothing else in this class
		/// reads it.
		/// </summary>
		private decimal mTotalApplied = 0;
		private decimal mTotalDepAmount = 0;
		private decimal mTotalCanFees = 0;
		private decimal mTotalRefunds = 0;

		/// <summary>
		/// Sheet columns for the totals row, matching the header layout where Amount is the 10th
		/// column, Cancellation Fee the 13th and Refund Amount the 14th.
		/// </summary>
		private int mTotalDepAmountCol = 10;
		private int mTotalCanFeesCol = 13;
		private int mTotalRefundsCol = 14;

		public async Task<ReportModel> DepositsHeldReport(DateTime pStartDate)
		{
			mStartDate = pStartDate;
			// The end is one second before the same time next month, so a start at midnight on the
			// 1st ends at 23:59:59 on the last day of that month; it bounds DateCreated through
			// @EndDate.
			mEndDate = mStartDate.AddMonths(1).AddSeconds(-1);
			List<String> description = new List<string>();
			string header = "Deposits Held";
			description.Add("This report generates a list of all  deposits held.");
			description.Add(" This is where the deposits have already been received for current or future bookings/reservations, from and including the user specified starting date.");
			description.Add("The report includes who paid the deposit, the amount of the deposit as well as the payment type.");
			description.Add("Deposits are arranged in order of payment types & the effective dates.");

			mExcelView = new ClosedXML("Deposits Held");
			mCol = 1;
			// Resetting the cursor to the top-left cell lets the header land on row 1 and the data
			// rows follow it.
			mRow = 1;

			await getAllDepositsHeld();

			// The start is cut to its date, so the time shown in this filter text is always
			// 00:00:00.
			List<string> filtersApplied = new List<string>() { $"Deposits Held starting and including {mStartDate.Date:dd/MM/yyyy HH:mm:ss}" };

			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header,filtersApplied, description, pStartDate, pStartDate, true);
		}


		private async Task getAllDepositsHeld()
		{
			String pWhereStr = "";
			printDepositDetailsHeader();

			// Keeps rows effective on or after the start date, plus credit notes of any effective
			// date, that were created before the window's end. Rows are sorted by payment type
			// name and then by effective date.
			pWhereStr = " AND ((SdTransactions.DateEffective >= @StartDate) OR (SdTransactions.PaymentTypeID=" + (int)GarletorCache.TransactionPaymentType.CREDITNOTE + ")) AND SdTransactions.DateCreated < @EndDate ORDER BY GarletorPaymentTypes.Name, SdTransactions.DateEffective";
			await getDepositDetails(mStartDate, mStartDate, "", pWhereStr);
			// The totals row goes directly under the last data row, since mRow already points past
			// it.
			mTotalApplied = printDepositTotals();

			mRow++;
			mCol = 1;
		}

		private void printDepositDetailsHeader()
		{
			// The 10-column loop below sets font size 8 only on columns 1 through 10 of the 14
			// header columns.
			mExcelView.setPageOrientation(true);
			for (int col = 1; col <= 10; col++)
			{
				mExcelView.setColFontSize(col, 8);
			}
			mCol = 1;
			mExcelView.setRowFontBold(mRow);
			// Each block sets width, number format and alignment for a whole column, then writes
			// its caption and advances mCol. The data rows written later depend on this exact
			// column order.
			mExcelView.addRowToColumnHeadersRange(mRow);

			//Folio
			mExcelView.setColWidth(mCol, 13);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setColFormat(mCol, "@");
			mExcelView.setCellValue(mRow, mCol++, "Folio");

			//Created
			mExcelView.setColWidth(mCol, 13);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Created");

			//Bank
			mExcelView.setColWidth(mCol, 8);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Bank");

			//Effective
			mExcelView.setColWidth(mCol, 8);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Effective");

			//Company
			mExcelView.setColWidth(mCol, 15);
			mExcelView.setColFormat(mCol, "@");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Company");

			//Guest
			mExcelView.setColWidth(mCol, 15);
			mExcelView.setColFormat(mCol, "@");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Guest");

			//Arrival
			mExcelView.setColWidth(mCol, 8);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Arrival");

			//Departure
			mExcelView.setColWidth(mCol, 8);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setCellValue(mRow, mCol++, "Departure");

			//Transaction Type
			mExcelView.setColWidth(mCol, 20);
			mExcelView.setColFormat(mCol, "@");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");


			//Amount
			mExcelView.setColWidth(mCol, 16);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setCellValue(mRow, mCol++, "Amount");

			//User
			mExcelView.setColWidth(mCol, 15);
			mExcelView.setColFormat(mCol, "@");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "User");

			//Reservation Status
			mExcelView.setColWidth(mCol, 15);
			mExcelView.setColFormat(mCol, "@");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol++, "Reservation Status");

			//Cancellation Fee
			mExcelView.setColWidth(mCol, 16);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			mExcelView.setCellValue(mRow, mCol++, "Cancellation Fee");


			//Refund Amount
			mExcelView.setColWidth(mCol, 16);
			mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
			// mRow++ moves the cursor to the first data row.
			mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
		}
		private async Task getDepositDetails(DateTime pStartDate, DateTime pEndDate, String pJoinStr, String pWhereStr)
		{
			// Today's date goes in as the third date, but with the flag false no @ThirdDate
			// parameter is sent.
			await getDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pJoinStr, pWhereStr, false);
		}
		/// <summary>
		/// Builds and runs the deposit query, then writes each returned row across the 14 columns
		/// and adds to the three running totals. Result columns are read by position, so the SELECT
		/// list order is fixed: 0 reservation, 1–3 created, bank and effective dates, 4 account
		/// name, 5 comments, 6 amount, 7 user name, 8–9 arrival and departure, 10 contact, 11
		/// active flag, 12 cancelling user, 13–14 cost ratios, 15 status, 16 refunded sum and 17
		/// cancellation sum.
		/// </summary>
		private async Task getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, String pJoinStr, String pWhereStr, Boolean pHasThirdDate)
		{
			// The deposit, cancellation and refund totals are reset here for each run.
			mTotalDepAmount = 0;
			mTotalCanFees = 0;
			mTotalRefunds = 0;
			DBParam SQLParam = new DBParam();
			List<DBParam> SQLParams = new List<DBParam>();

			pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
			// Column 13 divides the reservation's entertainment-product total by the sum of its
			// negative payments whose effective day falls after their creation day;
			// DATEADD/DATEDIFF truncates each datetime to midnight for that comparison. Column 14
			// uses the same divisor with let-accommodation, positive credit-note and ShowRefund
			// payment-type amounts above it. Columns 16 and 17 are 0 unless the transaction is
			// marked refunded, otherwise the sum of positive linked refund or cancellation
			// transactions. The WHERE keeps non-cancelled credit notes or deposits for the active
			// venue, limited to reservation-linked rows of ShowRefund-false payment types or
			// unpaid credit notes with no reservation.
			String SQL = "SELECT "
				+ " SdTransactions.ReservationID, "
				+ "SdTransactions.DateCreated, "
				+ "SdTransactions.BankDate, "
				+ "SdTransactions.DateEffective, "
				+ "(SELECT "+GarletorCache.GetSharedTableName("SdAccounts") +".Name FROM "+ GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, "
				+ "SdTransactions.Comments, "
				+ "SdTransactions.Amount, "
				+ "(SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName, "
				+ "(SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), "
				+ "(SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), "
				+ "(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), "
				+ "(SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), "
				+ "(SELECT Cancel_UserID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID AND Cancel_UserID IS NOT NULL), "
				+ "((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.ProductID = " + (int)GarletorCache.TransactionProduct.ENTERTAINMENT
				+ ")/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))), "
				+ "((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND ((t.ExpenseTypeID="+(int)GarletorCache.ExpenseType.LetAccommodation+") OR ((t.PaymentTypeID="+(int)GarletorCache.TransactionPaymentType.CREDITNOTE+") AND (t.Amount > 0)) OR ((t.PaymentTypeID<>"+ (int)GarletorCache.TransactionPaymentType.CREDITNOTE + ") AND (t.PaymentTypeID IN (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))))/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))), "
				+ "(SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID),"
				+ "(CASE WHEN (SdTransactions.Refunded="+ DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT 0) ELSE "
				+ "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND (T.Cancel_TransactionID IS NULL) AND ((T.Refund_TransactionID IS NOT NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID)))"
				+ " END) ,"
				+ "(CASE WHEN (SdTransactions.Refunded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT 0) ELSE "
				+ "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND (T.Cancel_TransactionID IS NULL) AND ((T.Cancellation_TransactionID IS NOT NULL) AND (T.Cancellation_TransactionID=SdTransactions.TransactionID)))"
				+ " END) " +
				" FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID "
				+ pJoinStr + " WHERE ((SdTransactions.PaymentTypeID=" + (int)GarletorCache.TransactionPaymentType.CREDITNOTE + ") OR ("
				+ SdhTransaction.GetIsDepositString("SdTransactions") + ")) AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID
				+ " AND ((GarletorPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
				+ " AND SdTransactions.ReservationID IS NOT NULL) OR (SdTransactions.PaymentTypeID=" + (int)GarletorCache.TransactionPaymentType.CREDITNOTE
				+ " AND SdTransactions.ReservationID IS NULL AND SdTransactions.CreditNotePaid=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")) " + pWhereStr;

			SQLParams = new List<DBParam>();
			SQLParam = new DBParam();
			SQLParam.Name = "@StartDate";
			SQLParam.DBType = DbType.DateTime;
			SQLParam.Value = pStartDate.Date;
			SQLParams.Add(SQLParam);

			SQLParam = new DBParam();
			SQLParam.Name = "@EndDate";
			SQLParam.DBType = DbType.DateTime;
			SQLParam.Value = mEndDate;
			SQLParams.Add(SQLParam);
			if (pHasThirdDate)
			{
				SQLParam = new DBParam();
				SQLParam.Name = "@ThirdDate";
				SQLParam.DBType = DbType.DateTime;
				SQLParam.Value = pThirdDate;
				SQLParams.Add(SQLParam);
			}
			DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(SQL, SQLParams));

			mCol = 1;
			decimal amt = 0;
			foreach (DataRow D in dt.Rows)
			{
				// Rows without a reservation leave Folio blank but still step the cursor so later
				// columns stay aligned.
				if (DBUtils.SQLObjectGetId(D[0]) > 0)
				{
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(D[0]));
				}
				else
				{
					mCol++;
				}
				amt = DBUtils.SQLObjectGetDecimal(D[6]);
				decimal refund = DBUtils.SQLObjectGetDecimal(D[16]);
				// With no linked refund, the refund is estimated from the amount and ratio column
				// 14; for example 500 × 0.4 gives 200.
				if (refund == 0)
				{
					refund = amt * (DBUtils.SQLObjectGetDecimal(D[14]));
				}
				decimal cancellationAmount = DBUtils.SQLObjectGetDecimal(D[17]);
				// The cancellation fee falls back the same way, using ratio column 13.
				if (cancellationAmount == 0)
				{
					cancellationAmount = amt * (DBUtils.SQLObjectGetDecimal(D[13]));
				}


				mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(D[1]).ToString());
				mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(D[2]).ToString());
				mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(D[3]).ToString());
				// A blank account name is shown as "Guest"; otherwise the trimmed name is written
				// to the Company column.
				mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(D[4])== "") ? "Guest" : DBUtils.SQLObjectGetString(D[4]).Trim());

				// Without a reservation, the Guest, Arrival and Departure columns are skipped by
				// three cursor steps.
				if (DBUtils.SQLObjectGetId(D[0]) <= 0)
				{
					mCol++;
					mCol++;
					mCol++;
				}
				else
				{
					await SdhReservation.Load(DBUtils.SQLObjectGetId(D[0]));
					// The guest name is looked up from the reservation's contact ID, column 10.
					mExcelView.setCellValue(mRow, mCol++, await GarletorContact.GetTitleSurname(DBUtils.SQLObjectGetId(D[10])));
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(D[8]).Date.ToString());
					mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(D[9]).Date.ToString());
				}

				mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[5]).Trim());
				// The deposit total adds the raw amount from column 6; it is not changed by the
				// refund or cancellation estimates.
				mTotalDepAmount += DBUtils.SQLObjectGetDecimal(D[6]);
				mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(D[6]));
				mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(D[7]).Trim());
				//Is active
				if (DBUtils.SQLGetObjectBoolean(D[11]) == false)
				{
					mExcelView.setCellValue(mRow, mCol++, "Cancelled");
				}
				else
				{
					mExcelView.setCellValue(mRow, mCol++, GarletorReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(D[15])).Description);
				}

				mTotalCanFees += cancellationAmount;
				mTotalRefunds += refund;
				// Fee and refund are written as text, while their running totals stay decimal for
				// the totals row.
				mExcelView.setCellValue(mRow, mCol++, cancellationAmount.ToString());
				mExcelView.setCellValue(mRow++, mCol++, refund.ToString());
				mCol = 1;

				DBUtils.SQLObjectGetId(D[0]);
			}
		}
		/// <summary>
		/// Writes the bold "Total" row at the current cursor using the fixed total columns, then
		/// moves down one row. It returns the deposit total and clears only that total; fees and
		/// refunds are cleared at the next getDetails run.
		/// </summary>
		private decimal printDepositTotals()
		{
			decimal totalApplied = mTotalDepAmount;

			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Total");
			mExcelView.setCellValue(mRow, mTotalDepAmountCol, mTotalDepAmount);
			mExcelView.setCellValue(mRow, mTotalCanFeesCol, mTotalCanFees);
			mExcelView.setCellValue(mRow, mTotalRefundsCol, mTotalRefunds);
			mRow++;
			mTotalDepAmount = 0;
			return totalApplied;
		}
	}
}
