/*
 * Builds a spreadsheet report of reversed transactions for one venue and a date range, then
 * converts it into a report model. GetReversedTransactionsReport writes four sections in a fixed
 * order: Products, Levies, Payments and Expenses. Each section gets a bold title row, the
 * ten-column heading row from printReversedTransactionsHeader, and then the rows that
 * getDateChangedReversedTransDetails queries and writes. All methods share the mRow and mCol
 * cursors and the mExcelView sheet, so each writer starts where the previous one stopped and
 * leaves mRow on the next free row.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System. Collections. Generic;
using System.Data;
using System. Threading. Tasks;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Transactions
{
	/// <summary>
	/// Class for generating the reversed transactions report.
	/// </summary>
	public class ReversedTransactions
	{
		/// <summary>
		/// Next sheet row to write, shared by every method; each writer advances it past what it
		/// wrote.
		/// </summary>
		private int mRow = 1;
		/// <summary>
		/// Column cursor; it is reset to 1 at the start of each data row and each heading row.
		/// </summary>
		private int mCol = 1;
		/// <summary>
		/// Running sum of the Amount column for the section being written; it is reset for each
		/// section.
		/// </summary>
		private decimal mTotalAmount;
		/// <summary>
		/// Sheet that every method writes into; it is replaced by a new one on each report request.
		/// </summary>
		private ClosedXML mExcelView;

		/// <summary>
		/// Returns a report model containing the reversed transactions for the specified dates.
		/// </summary>
		///
		/// <param name="pStartDate">The start date.</param>
		/// <param name="pEndDate">The end date.</param>
		///
		/// <exception cref="Exception">Thrown when an exception error condition occurs.</exception>
		///
		/// <returns>The reversed transactions report model.</returns>
		public async Task<ReportModel> GetReversedTransactionsReport( DateTime pStartDate, DateTime pEndDate )
		{
			mExcelView = new ClosedXML( "Reversed Transactions" );
			var description = new List<string>( new[] { "This report generates a list of all reversed transactions, displayed with the user who was responsible for reversing the transaction, as well as the amount that was reversed and the reasons for reversing the transaction.",
				"Transactions are divided into the different categories: Products, Levies, Payments and Expenses for easier navigation."} );
			// The time of day is dropped from the start date so the >= filter takes in the whole
			// first day; the end date goes through ToEndOfDay before the <= filter.
			pStartDate = pStartDate.Date;
			pEndDate = pEndDate.Date.ToEndOfDay();

			string whereClause = "";
			string selectStr = "";

			// Holds the row where a section's data would begin; comparing it with mRow afterwards
			// shows whether any row was written.
			int currentRow = mRow;

			//Products :
			selectStr = ",SdTransactions.ProductID";
			// The ORDER BY sits at the end of this fragment because the fragment is appended last
			// to the query.
			whereClause = " AND SdTransactions.ProductID IS NOT NULL ORDER BY ProductID ";

			mExcelView.setRowFontBold( mRow );
			// The section title is merged across columns 1 to 3 and centred.
			mExcelView.mergeAndAlign( mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center );
			mExcelView.setCellValue( mRow++, 1, "Products :" );
			printReversedTransactionsHeader();

			currentRow = mRow;

			await getDateChangedReversedTransDetails( pStartDate, pEndDate, selectStr, whereClause, TypeSelectionConsts.Products );

			// mRow moves only if a data row or a total was written. An empty section therefore
			// gets one placeholder line instead.
			if ( currentRow == mRow )
			{
				mExcelView.setCellValue( mRow++, 1, "No reversed transactions found." );
			}

			// Leaves one blank row between sections.
			mRow++;

			//Levies :
			selectStr = ",SdTransactions.LevyID";
			whereClause = " AND SdTransactions.LevyID IS NOT NULL ORDER BY LevyID ";

			mExcelView.setRowFontBold( mRow );
			mExcelView.mergeAndAlign( mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center );
			mExcelView.setCellValue( mRow++, 1, "Levies :" );
			printReversedTransactionsHeader();

			currentRow = mRow;

			await getDateChangedReversedTransDetails( pStartDate, pEndDate, selectStr, whereClause, TypeSelectionConsts.Levies );

			if ( currentRow == mRow )
			{
				mExcelView.setCellValue( mRow++, 1, "No reversed transactions found." );
			}

			mRow++;

			//Payments :
			selectStr = ",SdTransactions.PaymentTypeID";
			whereClause = " AND SdTransactions.PaymentTypeID IS NOT NULL ORDER BY PaymentTypeID ";

			mExcelView.setRowFontBold( mRow );
			mExcelView.mergeAndAlign( mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center );
			mExcelView.setCellValue( mRow++, 1, "Payments :" );
			printReversedTransactionsHeader();

			currentRow = mRow;

			await getDateChangedReversedTransDetails( pStartDate, pEndDate, selectStr, whereClause, TypeSelectionConsts.Payments );

			if ( currentRow == mRow )
			{
				mExcelView.setCellValue( mRow++, 1, "No reversed transactions found." );
			}

			mRow++;

			//Expenses :
			selectStr = ",SdTransactions.ExpenseTypeID";
			whereClause = " AND SdTransactions.ExpenseTypeID IS NOT NULL ORDER BY ExpenseTypeID ";

			mExcelView.setRowFontBold( mRow );
			mExcelView.mergeAndAlign( mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center );
			mExcelView.setCellValue( mRow++, 1, "Expenses :" );
			printReversedTransactionsHeader();

			currentRow = mRow;

			await getDateChangedReversedTransDetails( pStartDate, pEndDate, selectStr, whereClause, TypeSelectionConsts.Expenses );

			if ( currentRow == mRow )
			{
				mExcelView.setCellValue( mRow++, 1, "No reversed transactions found." );
			}

			// Receives the end date after ToEndOfDay has moved it, not the value the caller passed
			// in.
			return Converter.ConvertFromExcel( mExcelView, "Reversed Transactions", description, pStartDate, pEndDate );
		}

		/// <param name="pStartDate">The start date.</param>
		/// <param name="pEndDate">The end date.</param>
		/// <param name="pSelectStr">The select string.</param>
		/// <param name="pWhereStr">The where string.</param>
		/// <param name="pTypeSelection">Type of the selection.</param>
		/// <exception cref="Exception">Thrown when an exception error condition occurs.</exception>
		private async Task getDateChangedReversedTransDetails( DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr, TypeSelectionConsts pTypeSelection )
		{
			// Counts the rows written in this section, so the total row appears only when there is
			// at least one.
			int counter = 0;
			// Any failure is rethrown as a new Exception with the same message and the original as
			// its inner exception.
			try
			{

				//execute query

				var spCommand = "SELECT  SdTransactions.ReservationID,SdTransactions.AccountID,SdTransactions.DateEffective,SdTransactions.DateCreated,SdTransactions.DateChanged"
						   + pSelectStr + ",SdTransactions.Comments,SdTransactions.Amount,SdTransactions.Change_UserID,SdTransactions.ChangeReason"
						   + " FROM SdTransactions WITH (NOLOCK)"
						   + " WHERE     SdTransactions.DateChanged >= @StartDate"
						   + " AND SdTransactions.DateChanged <= @EndDate"
						   + " AND SdTransactions.Cancel_TransactionID IS NOT NULL"
						   + " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " "
						   + pWhereStr;

				var parameters = new List<DBParam> ();
				var dbParam = new DBParam () {
					Name = "@StartDate",
					DBType = System.Data.DbType.DateTime,
					Value = pStartDate
				};
				parameters.Add (dbParam);

				dbParam = new DBParam () {
					Name = "@EndDate",
					DBType = System.Data.DbType.DateTime,
					Value = pEndDate
				};
				parameters.Add (dbParam);

				var dataSet = await HelperClass.GetDataSet2(spCommand, parameters );

				// Only the table that GetDataSetTable returns is walked; each DataRow becomes one
				// sheet row.
				var dataRows = HelperClass.GetDataSetTable( dataSet );

				// Totals and cursors are reset so one section's amounts never carry into the next.
				mTotalAmount = 0;
				counter = 0;
				mCol = 1;
				decimal amount = 0;

				foreach ( DataRow myReader in dataRows.Rows )
				{
					//Reservation ID
					if ( DBUtils.SQLObjectGetId( myReader[0] ) > 0 )
					{
						mExcelView.setCellValue( mRow, mCol, DBUtils.SQLObjectGetId( myReader[0] ) );
						mCol++;
					}
					else
					{
						mCol++;
					}
					//Account Name
					if ( DBUtils.SQLObjectGetId( myReader[1] ) > 0 )
					{
						mExcelView.setCellValue( mRow, mCol, await SdlAccount.GetName( DBUtils.SQLObjectGetId( myReader[1] ) ) );
						mCol++;
					}
					else
					{
						mCol++;
					}

					mExcelView.setCellValue( mRow, mCol, DBUtils.SQLObjectGetDateTime( myReader[2] ).ToString());
					mCol++;

					mExcelView.setCellValue( mRow, mCol, DBUtils.SQLObjectGetDateTime( myReader[3] ).ToString());
					mCol++;

					mExcelView.setCellValue( mRow, mCol, DBUtils.SQLObjectGetDateTime( myReader[4] ).ToString());
					mCol++;

					// Only one of the four type branches runs, and it fills column 6 (Name) from
					// the cached list that matches the section.
					if ( pTypeSelection == TypeSelectionConsts.Products )
					{ //Product
						// Find returns null when the id is not in the cache, and the name cell is
						// then left blank.
						mExcelView.setCellValue( mRow, mCol, SdlCache.Products.Find( P => P.ProductID == DBUtils.SQLObjectGetId( myReader[5] ) )?.Name ?? string.Empty );
						mCol++;
					}

					if ( pTypeSelection == TypeSelectionConsts.Levies )
					{ //Levy
						mExcelView.setCellValue( mRow, mCol, SdlCache.Levies.Find( L => L.mLevyID == DBUtils.SQLObjectGetId( myReader[5] ) ).mName );
						mCol++;
					}
					else if ( pTypeSelection == TypeSelectionConsts.Payments )
					{ //Payment
						mExcelView.setCellValue( mRow, mCol, SdlCache.PaymentTypes.Find( PT => PT.PaymentTypeID == DBUtils.SQLObjectGetId( myReader[5] ) )?.Description ?? string.Empty );
						mCol++;
					}
					else if ( pTypeSelection == TypeSelectionConsts.Expenses )
					{ //Expense
						mExcelView.setCellValue( mRow, mCol, SdlCache.ExpenseTypes.Find( E => E.ExpenseTypeID == DBUtils.SQLObjectGetId( myReader[5] ) )?.Description ?? string.Empty );
						mCol++;
					}

					mExcelView.setCellValue( mRow, mCol, DBUtils.SQLObjectGetString( myReader[6] ).Trim() );
					mCol++;

					// The amount is read once and both written and added to the total. For
					// example, rows of 50 and -20 give a Total of 30.
					amount = DBUtils.SQLObjectGetDecimal( myReader[7] );
					mExcelView.setCellValue( mRow, mCol, DBUtils.SQLObjectGetDecimal( myReader[7] ) );
					mCol++;
					mTotalAmount = mTotalAmount + amount;

					// The change user id is turned into a display name, which goes in column 9
					// (User).
					mExcelView.setCellValue( mRow, mCol, SdlUser.UserDisplayName( DBUtils.SQLObjectGetId( myReader[8] ) ) );
					mCol++;

					mExcelView.setCellValue( mRow, mCol, DBUtils.SQLObjectGetString( myReader[9] ).Trim() );
					mCol++;

					// Moves to the next row and back to column 1 for the next record.
					mRow++;
					mCol = 1;
					counter = counter + 1;
				}

				// print out total transactions Amount
				if ( counter > 0 )
				{
					// Column 7 is the Transaction Desc column, so the "Total" label sits just left
					// of the sum in column 8, the Amount column.
					mCol = 7;
					mExcelView.setCellValue( mRow, mCol, "Total" );
					mCol++;
					mExcelView.setCellValue( mRow, mCol, mTotalAmount );
					mCol++;
					mExcelView.setRowFontBold( mRow );
					mRow++;
				}

			}
			catch ( Exception exp )
			{
				throw new Exception( exp.Message, exp );
			}
		}

		/// <param name="pReportString">The report string.</param>
		private void printReportName( string pReportString )
		{
			// Writes a bold title row and a bold generation-time row, then skips one row, so mRow
			// advances by three.
			mCol = 1;
			mExcelView.setRowFontBold( mRow );
			mExcelView.setCellValue( mRow++, mCol, pReportString );
			mExcelView.setRowFontBold( mRow );
			mExcelView.setCellValue( mRow++, mCol, "Generated on " + Methods.GetCurrentDate().ToString( "dd/MM/yyyy  HH:mm:ss" ) );
			mRow++;
		}

		private void printReversedTransactionsHeader()
		{
			// Columns 1 to 10 match the ten headings written below.
			for ( int i = 1; i <= 10; i++ )
			{
				mExcelView.setColFontSize( i, 8 );

			}
			mCol = 1;
			mExcelView.setPageOrientation( true );
			// The heading row is registered with the view before the headings are written into it.
			mExcelView.addRowToColumnHeadersRange( mRow );
			mExcelView.setRowFontBold( mRow );
			//Folio
			mExcelView.setColWidth( mCol, 13 );
			// For each heading, width, number format and alignment are set for the whole column,
			// then the heading is written and mCol++ moves to the next column.
			mExcelView.setColFormat( mCol, "0" );
			mExcelView.setColAlignment( mCol, XLDrawingHorizontalAlignment.Left );
			mExcelView.setCellValue( mRow, mCol++, "Folio" );

			//Account
			mExcelView.setColWidth( mCol, 20 );
			mExcelView.setColFormat( mCol, "@" );
			mExcelView.setColAlignment( mCol, XLDrawingHorizontalAlignment.Left );
			mExcelView.setCellValue( mRow, mCol++, "Account" );

			//Effective
			mExcelView.setColWidth( mCol, 8 );
			mExcelView.setColFormat( mCol, "dd/MM/yyyy" );
			mExcelView.setColAlignment( mCol, XLDrawingHorizontalAlignment.Left );
			mExcelView.setCellValue( mRow, mCol++, "Effective" );

			//Created
			mExcelView.setColWidth( mCol, 13 );
			mExcelView.setColFormat( mCol, "dd/MM/yyyy HH:mm" );
			mExcelView.setColAlignment( mCol, XLDrawingHorizontalAlignment.Left );
			mExcelView.setCellValue( mRow, mCol++, "Created" );

			//Reversed
			mExcelView.setColWidth( mCol, 13 );
			mExcelView.setColFormat( mCol, "dd/MM/yyyy HH:mm" );
			mExcelView.setColAlignment( mCol, XLDrawingHorizontalAlignment.Left );
			mExcelView.setCellValue( mRow, mCol++, "Reversed" );

			//Name
			mExcelView.setColWidth( mCol, 15 );
			mExcelView.setColFormat( mCol, "@" );
			mExcelView.setColAlignment( mCol, XLDrawingHorizontalAlignment.Left );
			mExcelView.setCellValue( mRow, mCol++, "Name" );

			//Transaction Desc.
			mExcelView.setColWidth( mCol, 17 );
			mExcelView.setColFormat( mCol, "@" );
			mExcelView.setColAlignment( mCol, XLDrawingHorizontalAlignment.Left );
			mExcelView.setCellValue( mRow, mCol++, "Transaction Desc" );

			//Amount
			mExcelView.setColWidth( mCol, 16 );
			// The Amount column takes its currency format from the view, not from a fixed format
			// string.
			mExcelView.setColFormat( mCol, mExcelView.getCurrencyFormat() );
			mExcelView.setColAlignment( mCol, XLDrawingHorizontalAlignment.Right );
			mExcelView.setCellValue( mRow, mCol++, "Amount" );
			//User

			mExcelView.setColWidth( mCol, 15 );
			mExcelView.setColFormat( mCol, "@" );
			mExcelView.setColAlignment( mCol, XLDrawingHorizontalAlignment.Left );
			mExcelView.setCellValue( mRow, mCol++, "User" );

			//Reason
			mExcelView.setColWidth( mCol, 50 );
			mExcelView.setColFormat( mCol, "@" );
			mExcelView.setColAlignment( mCol, XLDrawingHorizontalAlignment.Left );
			mExcelView.setCellValue( mRow, mCol++, "Reason" );

			// Leaves mRow on the row after the headings, where data starts.
			mRow++;
		}

	}
}
