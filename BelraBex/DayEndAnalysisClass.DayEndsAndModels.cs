/*
 * Loads day-end records from SdSalesRecon for display and declares structs used for ledger
 * reports. LoadDayEnds builds one query that returns either a 30-row page or every row, newest
 * first. It reads the 17 columns by position into DayEndDataTableModel objects and formats the
 * amounts through formatStringForDayEnd.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using DatabaseInterface = DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;

namespace BelraBex
{
	public partial class DayEndAnalysisClass
	{
		/// <summary>
		/// pFrom is the first 1-based row number of a page ordered by SalesReconID descending. For
		/// example, pFrom 1 returns rows 1 to 30 and pFrom 31 returns rows 31 to 60, while any
		/// negative pFrom returns all rows. pSpecialText replaces the closing-stock marker.
		/// </summary>
		public static async Task<List<DayEndDataTableModel>> LoadDayEnds(int pFrom,
		string pSpecialText)
		{
			try
			{
				List<DayEndDataTableModel> mDayEnds = new List<DayEndDataTableModel>();

				using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					// The column order fixes the reader indices used below: index 8 is the
					// creating user's full name, index 10 is X when closing stock rows exist for
					// that day end, and index 16 is DateExported.
					string cmdStr = @"SELECT SalesReconID," +
					"SalesReconDate," +
					"OpeningBalance," +
					"ClosingBalance," +
					"TotalExpenses," +
					"TotalSales," +
					"TotalPayments," +
					"DayEndTotal," +
					"(SELECT (SdUsers.Username + ' ' +  SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=DayEnds.CreatedUserID)," +
					"CreatedDate," +
					"(SELECT CASE WHEN EXISTS (SELECT SalesReconID FROM SdClosingStockList WITH (NOLOCK) WHERE SalesReconID = DayEnds.SalesReconID) THEN 'X' END)," +
					"TB_Opening,"+
					"TB_Revenue,"+
					"TB_NonRevenue,"+
					"TB_Deposit,"+
					"TB_Closing,"+
					"DateExported";
					if (pFrom >= 0)
					{
						cmdStr += @" FROM" +
						"(SELECT ROW_NUMBER() OVER (ORDER BY SalesReconID DESC) AS RowNum, * " +
						"FROM SdSalesRecon) AS DayEnds WHERE RowNum >= " + pFrom.ToString() + " AND RowNum < " + (pFrom + 30) + " ORDER BY RowNum";
					}
					else
					{
						cmdStr += " FROM SdSalesRecon AS DayEnds WITH (NOLOCK) ORDER BY SalesReconID DESC";
					}

					//Desc order. We want the latest 30 day ends
					DB.CreateCommand(cmdStr, null);
					using (DbDataReader reader = await DB.ExecuteReader())
					{
						while (await reader.ReadAsync())
						{
							DayEndDataTableModel dayEnd = new DayEndDataTableModel();

							int saleReconId = await DB.SQLGetId(reader, 0);
							// A row whose ID reads as -2 is kept with ID 0, and a row with any
							// other negative ID is skipped.
							if ((saleReconId >= 0) || (saleReconId == -2))
							{
								String StockClosed = await DB.SQLGetString(reader, 10);
								// The marker is matched case-insensitively after trimming, so " x
								// " also becomes pSpecialText. An empty or null value is kept as
								// read.
								if (!string.IsNullOrEmpty(StockClosed) && StockClosed.ToLower().Trim() == "x")
								{
									StockClosed = pSpecialText;
								}

								DateTime dateCreated = await DB.SQLGetDateTime(reader, 9);
								DateTime dateExported = await DB.SQLGetDateTime(reader, 16);
								dayEnd.ID = (saleReconId == -2 ? 0 : saleReconId);
								dayEnd.DateClosed = (await DB.SQLGetDateTime(reader, 1)).ToString("dd MMM yyyy HH:mm:ss"); //SalesReconDate
								dayEnd.OpeningBalance = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 2));
								dayEnd.totalsales = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 5));
								dayEnd.totalexpenses = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 4));
								dayEnd.totalpayments = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 6));
								dayEnd.dayendtotal = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 7));
								dayEnd.closingbalance = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 3));
								dayEnd.CreatedUser = await DB.SQLGetString(reader, 8);
								// A date equal to SqlDateTime.MinValue is shown as an empty
								// string.
								dayEnd.dateCreated = dateCreated != SqlDateTime.MinValue ? dateCreated.ToString() : "";
								dayEnd.dateExported = dateExported != SqlDateTime.MinValue ? dateExported.ToString() : "";
								dayEnd.StockClosed = StockClosed;

								dayEnd.TBOpeningBalance = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 11));
								dayEnd.Revenue = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 12));
								dayEnd.NonRevenue = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 13));
								dayEnd.DepositActivity = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 14));
								dayEnd.TBClosingBalance = formatStringForDayEnd(await DB.SQLGetDecimal(reader, 15));
								mDayEnds.Add(dayEnd);
							}
						}

						return mDayEnds;
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including one in the query, is rethrown wrapped in this message,
				// with the original as the inner exception.
				throw new Exception("Could not load Day-ends", ex);
			}
		}

		public struct DebtorLedgerPrintReportSubItemsModel
		{
			public DebtorLedgerRow Item;
			public List<DebtorLedgerRow> Items;
		}

		/// <summary>
		/// Holds seven paired movement amounts, plus the overall movement, the tax movement and the
		/// closing balance.
		/// </summary>
		public struct LedgerMovements
		{
			public KeyValuePair<decimal, decimal> DepositsApplied;
			public KeyValuePair<decimal, decimal> DepositsReceived;
			public KeyValuePair<decimal, decimal> TransfToDebtors;
			public KeyValuePair<decimal, decimal> Sales;
			public KeyValuePair<decimal, decimal> Expenses;
			public KeyValuePair<decimal, decimal> Payments;
			public KeyValuePair<decimal, decimal> Refunds;
			public decimal Movement;
			public decimal TaxMovement;
			public decimal ClosingBal;
		}
	}
}
