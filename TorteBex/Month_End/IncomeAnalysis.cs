/*
 * Builds a month-end income analysis sheet and turns it into a report model. IncomeAnalysisReport
 * looks up the month-end date. It calls getIncomeAnalysis for charges, levies and expenses into
 * one shared list, so each folio lands on a single sheet row. It then calls it again for
 * reversals, which are listed one transaction per row. The fields mExcelView and mRow carry the
 * sheet and a row cursor across the sections, so the sections must be written in order for the
 * closing total formulas to span the right rows.
 */
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System.Data;
using Infrastructure.Common.Models;
using BelraBex;
using TorteBex.ReportConverter;

namespace TorteBex.Month_End
{
  public class IncomeAnalysis
  {
    /// <summary>
    /// Replaced at the start of every IncomeAnalysisReport call, so concurrent calls on one
    /// instance would share it.
    /// </summary>
    private ClosedXML mExcelView;
    private int mCol;
    /// <summary>
    /// Row cursor. Row 1 is the header, and each data row advances the cursor before writing, so
    /// after any section it points at the last row written.
    /// </summary>
    private int mRow;

    public async Task<ReportModel> IncomeAnalysisReport(int pMonthEndID)
    {
      List<string> description = new List<string>();
      string title;
      DateTime monthEndDate;
      // If no month-end row is found, this returns the current date instead.
      monthEndDate = await getMonthEndDate(pMonthEndID);

      // The date part shows the full month name and year of the month-end.
      title = "Income Analysis for Month-end (" + pMonthEndID.ToString() + " - " + monthEndDate.ToString("MMMM yyyy") + ")";
      description.Add("This report performs an analysis on all the income received from a user specific Month-end according to each folio number.");
      description.Add("Cancelled reservations are included in the report as well as adjustments of transactions that were recorded on the previous Month-end as well as a total Gross Profit income calculation for the month.");

      //Create new excel file and setup header columns
      mExcelView = new ClosedXML("Income Analysis");
      mCol = 1;
      mRow = 1;

      // Supplies the WHERE fragments that select charges, levies, expenses and reversals; this one
      // instance is shared by all four queries.
      SdlPastelExport pastel = new SdlPastelExport(pMonthEndID, monthEndDate, false);

      //setup columns widths
      mExcelView.setColWidth(1, 8);
      mExcelView.setColWidth(2, 10);
      mExcelView.setColWidth(3, 10);
      mExcelView.setColWidth(4, 22);
      mExcelView.setColWidth(5, 22);
      mExcelView.setColWidth(6, 22);
      mExcelView.setColWidth(7, 12);
      mExcelView.setColWidth(8, 12);
      mExcelView.setColWidth(9, 12);
      mExcelView.setColWidth(10, 12);
      mExcelView.setColWidth(11, 12);

      //add the Header
      mExcelView.addRowToColumnHeadersRange(mRow);
      mExcelView.setRowFontBold(mRow);
      mExcelView.setRowHeight(mRow, 25);
      mExcelView.setRowWrapText(mRow);
      mExcelView.setRowAlignment(mRow, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
      mExcelView.setCellValue(mRow, 1, "Folio");
      mExcelView.setCellValue(mRow, 2, "Arrival Date");
      mExcelView.setCellValue(mRow, 3, "Departure Date");
      mExcelView.setCellValue(mRow, 4, "Name");
      mExcelView.setCellValue(mRow, 5, "Company");
      mExcelView.setCellValue(mRow, 6, "Description");
      mExcelView.setCellValue(mRow, 7, "Sales (charges)");
      mExcelView.setCellValue(mRow, 8, "Cancellation Fee");
      mExcelView.setCellValue(mRow, 9, "Expenses Applied against revenue");
      mExcelView.setCellValue(mRow, 10, "Levies");
      mExcelView.setCellValue(mRow, 11, "GP");

      // Money columns 7 to 11 are right-aligned as whole columns.
      mExcelView.setColAlignment(7, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
      mExcelView.setColAlignment(8, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
      mExcelView.setColAlignment(9, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
      mExcelView.setColAlignment(10, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
      mExcelView.setColAlignment(11, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

      // The block only scopes arr, row and i, so the reversal block below can declare the same
      // names.
      if (true)
      {
        List<reportRow> arr = new List<reportRow>();
        reportRow row;
        int i;

        // All three calls append into the same list, so a folio's charges, levies and expenses
        // merge onto one row. Rows appear in order of first appearance: charge folios first, then
        // any folio seen only in levies, then only in expenses.
        getIncomeAnalysis(monthEndDate, false, incomeTypes.Charges, pastel, ref arr);
        getIncomeAnalysis(monthEndDate, false, incomeTypes.Levies, pastel, ref arr);
        getIncomeAnalysis(monthEndDate, false, incomeTypes.Expenses, pastel, ref arr);
        //go through the rows
        for (i = 0; i < arr.Count; i++)
        {
          row = arr[i];

          mRow++;
          // Reservation IDs of zero or less (casual sales and debtor rows) show an empty folio.
          mExcelView.setCellValue(mRow, 1, row.reservationID > 0 ? row.reservationID.ToString() : "");
          // Defaults are left as empty cells rather than written: SqlDateTime.MinValue dates,
          // empty strings and zero amounts.
          if (row.arrive != SqlDateTime.MinValue.Value) mExcelView.setCellValue(mRow, 2, row.arrive);
          if (row.depart != SqlDateTime.MinValue.Value) mExcelView.setCellValue(mRow, 3, row.depart);
          if (row.guest != string.Empty) mExcelView.setCellValue(mRow, 4, row.guest);
          if (row.account != string.Empty) mExcelView.setCellValue(mRow, 5, row.account);
          if (row.description != string.Empty) mExcelView.setCellValue(mRow, 6, row.description);
          if (row.sales != decimal.Zero) mExcelView.setCellValue(mRow, 7, row.sales);
          if (row.canFee != decimal.Zero) mExcelView.setCellValue(mRow, 8, row.canFee);
          if (row.expenses != decimal.Zero) mExcelView.setCellValue(mRow, 9, row.expenses);
          if (row.levies != decimal.Zero) mExcelView.setCellValue(mRow, 10, row.levies);
          // GP is a live formula over columns 7 to 10 of the same row, and blank cells add
          // nothing. For example, sales 1000 and levies 50 show 1050, because the formula adds the
          // four columns as stored.
          mExcelView.setCellSumFormula1(mRow, 11, "=Sum(" + mExcelView.getCellName(mRow, 7) + ":" + mExcelView.getCellName(mRow, 10) + ")");

          // Formats are applied on every row, whether or not the cell received a value.
          mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy");
          mExcelView.setCellFormat(mRow, 3, "dd/MM/yyyy");
          mExcelView.setCellFormat(mRow, 7, mExcelView.getCurrencyFormat());
          mExcelView.setCellFormat(mRow, 8, mExcelView.getCurrencyFormat());
          mExcelView.setCellFormat(mRow, 9, mExcelView.getCurrencyFormat());
          mExcelView.setCellFormat(mRow, 10, mExcelView.getCurrencyFormat());
          mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
        }
      }

      // The two increments leave one empty row before the section heading.
      mRow++;
      mRow++;
      mExcelView.setRowFontBold(mRow);
      mExcelView.setCellValue(mRow, 1, "Adjustments of transactions recorded on previous Month-end plus reversals recorded after this Month-end");

      if (true)
      {
        List<reportRow> arr = new List<reportRow>();
        reportRow row;
        int i;

        // Reversal rows are never merged, so each qualifying transaction gets its own row, with
        // its negated amount only in GP.
        getIncomeAnalysis(monthEndDate, false, incomeTypes.Reversals, pastel, ref arr);
        //go through the rows
        for (i = 0; i < arr.Count; i++)
        {
          row = arr[i];

          mRow++;
          mExcelView.setCellValue(mRow, 1, row.reservationID > 0 ? row.reservationID.ToString() : "");
          if (row.arrive != SqlDateTime.MinValue.Value) mExcelView.setCellValue(mRow, 2, row.arrive);
          if (row.depart != SqlDateTime.MinValue.Value) mExcelView.setCellValue(mRow, 3, row.depart);
          if (row.guest != string.Empty) mExcelView.setCellValue(mRow, 4, row.guest);
          if (row.account != string.Empty) mExcelView.setCellValue(mRow, 5, row.account);
          if (row.description != string.Empty) mExcelView.setCellValue(mRow, 6, row.description);
          // Only GP is filled here, so reversals change the GP total but none of the column 7 to
          // 10 totals.
          if (row.GP != decimal.Zero) mExcelView.setCellValue(mRow, 11, row.GP);

          mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy");
          mExcelView.setCellFormat(mRow, 3, "dd/MM/yyyy");
          mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
        }
      }

      mRow++;
      mRow++;
      mExcelView.setRowFontBold(mRow);
      mExcelView.setCellValue(mRow, 1, "GP Income for the month");
      // Totals run from row 2 to the row above, covering both sections plus the blank and heading
      // rows, which hold no numbers in these columns. Example: three folio rows (2 to 4), a
      // heading at 6 and two reversals (7 and 8) give totals on row 10 summing rows 2 to 9. With
      // no data at all, the heading is row 3 and the totals on row 5 sum rows 2 to 4.
      mExcelView.setCellSumFormula1(mRow, 7, "=Sum(" + mExcelView.getCellName(2, 7) + ":" + mExcelView.getCellName(mRow - 1, 7) + ")");
      mExcelView.setCellSumFormula1(mRow, 8, "=Sum(" + mExcelView.getCellName(2, 8) + ":" + mExcelView.getCellName(mRow - 1, 8) + ")");
      mExcelView.setCellSumFormula1(mRow, 9, "=Sum(" + mExcelView.getCellName(2, 9) + ":" + mExcelView.getCellName(mRow - 1, 9) + ")");
      mExcelView.setCellSumFormula1(mRow, 10, "=Sum(" + mExcelView.getCellName(2, 10) + ":" + mExcelView.getCellName(mRow - 1, 10) + ")");
      mExcelView.setCellSumFormula1(mRow, 11, "=Sum(" + mExcelView.getCellName(2, 11) + ":" + mExcelView.getCellName(mRow - 1, 11) + ")");

      mExcelView.setCellFormat(mRow, 7, mExcelView.getCurrencyFormat());
      mExcelView.setCellFormat(mRow, 8, mExcelView.getCurrencyFormat());
      mExcelView.setCellFormat(mRow, 9, mExcelView.getCurrencyFormat());
      mExcelView.setCellFormat(mRow, 10, mExcelView.getCurrencyFormat());
      mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());

      mExcelView.setPageOrientation(true);

      // The month-end date is passed as both the start and the end date of the converted report.
      return Converter.ConvertFromExcel(mExcelView, title, description, monthEndDate, monthEndDate);
    }

    /// <summary>
    /// Reads the month-end's date from SdlMonthEnds. If no row comes back, the current date from
    /// Methods.GetCurrentDate is returned; if several come back, the last one wins.
    /// </summary>
    private async Task<DateTime> getMonthEndDate(int pMonthEndID)
    {
      DateTime monthEndDate = Methods.GetCurrentDate();

      //get the monthenddate
      try
      {
        foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), "")).Rows)
        {
          monthEndDate = DBUtils.SQLObjectGetDateTime(dr[0]);
        }
      }
      catch (Exception e)
      {
        // Any failure, including reading or converting the value, is rethrown with the original as
        // the inner exception.
        throw new Exception("Could not get Month-end Date", e);
      }

      return monthEndDate;
    }

    /// <summary>
    /// Runs one query for pType and folds its rows into pRows. Charges, levies and expenses are
    /// summed in SQL per reservation and account (and per product for charges), then merged into
    /// existing folio entries. Reversals add one row per transaction. A null pRows is replaced with
    /// a new list.
    /// </summary>
    private void getIncomeAnalysis(DateTime monthEndDate, bool canFees, incomeTypes pType, SdlPastelExport pExport, ref List<reportRow> pRows)
    {
      int productID = -1;
      string description = "";
      bool found = false;
      reportRow row = new reportRow();

      //get all the income
      string sql = "";
      if (pType == incomeTypes.Reversals)
      {
        // Reversal amounts are negated and not grouped, so each transaction comes back as its own
        // row.
        sql = "SELECT (Amount * - 1)";
      }
      else
      {
        sql = "SELECT SUM(Amount)";
      }
      // Column positions matter because the reader below indexes by them: 0 amount, 1
      // ReservationID, 2 AccountID, 3 arrival, 4 departure, 5 guest last name, 6 account name.
      // Column 7 is ProductID for charges or Comments for reversals. Contacts and accounts come
      // from shared tables named by SdlCache.
      sql += ",ReservationID,AccountID,(SELECT TOP 1 DateArrival FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID),(SELECT TOP 1 DateDepart FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID),(SELECT TOP 1 Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE Contactid=(SELECT Contactid FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID)),(SELECT TOP 1 Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=SdTransactions.AccountID)";

      if (pType == incomeTypes.Charges)
      {
        sql += ",ProductID";
      }

      if (pType == incomeTypes.Reversals)
      {
        sql += ",Comments";
      }

      if (pType == incomeTypes.Charges)
      {
        sql += " FROM SdTransactions WITH (NOLOCK)" + pExport.GetChargesSQLWhere();
      }
      else if (pType == incomeTypes.Levies)
      {
        sql += " FROM SdTransactions WITH (NOLOCK)" + pExport.GetLeviesSQLWhere();
      }
      else if (pType == incomeTypes.Expenses)
      {
        // Expenses of the income-adjustment type are left out of this analysis.
        sql += " FROM SdTransactions WITH (NOLOCK)" + pExport.GetExpensesSQLWhere() + " AND ExpenseTypeID<>" + ((int)expenseType.IncomeAdjustment).ToString();
      }
      else if (pType == incomeTypes.Reversals)
      {
        // Reversals are limited to transactions with neither a payment nor an expense type, or
        // with an expense type other than discount.
        sql += " FROM SdTransactions WITH (NOLOCK)" + pExport.GetReversalsSQLWhere() + " AND ((PaymentTypeID IS NULL AND ExpenseTypeID IS NULL) OR (ExpenseTypeID IS NOT NULL AND ExpenseTypeID<>" + ((int)expenseType.Discount).ToString() + "))";
      }

      if (pType != incomeTypes.Reversals)
      {
        // Grouping matches the summed amount. Charges are also split by product so cancellation
        // fees can be told apart from other sales.
        sql += " GROUP BY ReservationID,AccountID";
        if (pType == incomeTypes.Charges)
        {
          sql += ", ProductID";
        }
      }

      sql += " ORDER BY ReservationID";


      //try to get the data
      try
      {
        if (pRows == null) pRows = new List<reportRow>();

        DBParam param;
        var param1 = new List<DBParam>();
        param = new DBParam();
        // @DateChanged carries the month-end date into the query text.
        param.Name = "@DateChanged";
        param.DBType = System.Data.DbType.DateTime;
        param.Value = monthEndDate;
        param1.Add(param);


        foreach (DataRow dr in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, param1).Result).Rows)
        {
          decimal amount = DBUtils.SQLObjectGetDecimal(dr[0]);
          if (pType != incomeTypes.Reversals)
          {
            // Zero totals are dropped for grouped types, but a zero reversal is still listed.
            if (amount == decimal.Zero) continue;
          }

          int reservationID = DBUtils.SQLObjectGetId(dr[1]);
          int accountID = DBUtils.SQLObjectGetId(dr[2]);
          DateTime arrive = DBUtils.SQLObjectGetDateTime(dr[3]);
          DateTime depart = DBUtils.SQLObjectGetDateTime(dr[4]);
          string guest = DBUtils.SQLObjectGetString(dr[5]);
          string account = DBUtils.SQLObjectGetString(dr[6]);
          // With no reservation, the row is labelled Casual Sales when there is also no account.
          // When an account is set, the guest shows Debtor and the account name is kept.
          if (reservationID <= 0 && accountID <= 0)
          {
            guest = "Casual Sales";
            account = "Casual Sales";
          }
          else if (reservationID <= 0 && accountID > 0)
          {
            guest = "Debtor";
          }

          if (pType == incomeTypes.Charges)
          {
            productID = DBUtils.SQLObjectGetId(dr[7]);
          }

          if (pType == incomeTypes.Reversals)
          {
            // For reversals the transaction comment becomes the row's description; other types
            // leave description empty.
            description = DBUtils.SQLObjectGetString(dr[7]);
          }

          found = false;
          if (pType != incomeTypes.Reversals)
          {
            for (int i = 0; i < pRows.Count; i++)
            {
              row = pRows[i];

              // && binds tighter than ||, so a match is either the same positive reservation ID,
              // whatever the account, or the same reservation ID and account. Example: two groups
              // with reservation 0 and account 12 merge, while account 12 and account 15 under
              // reservation 0 stay separate.
              if ((reservationID > 0) && (row.reservationID == reservationID) || ((row.reservationID == reservationID) && (row.accountID == accountID)))
              {
                found = true;
                if (pType == incomeTypes.Charges)
                {
                  // Charges for the cancellation-fee product go to canFee and all other products
                  // to sales, both on the same folio row.
                  if (productID == ((int)productTypes.ChargeCancellationFee))
                  {
                    row.canFee += amount;
                    // Writing row back to pRows[i] stores the updated totals in the list before
                    // the search stops.
                    pRows[i] = row;
                    break;
                  }
                  else
                  {
                    row.sales += amount;
                    pRows[i] = row;
                    break;
                  }
                }
                else if (pType == incomeTypes.Levies)
                {
                  row.levies += amount;
                  pRows[i] = row;
                  break;
                }
                else if (pType == incomeTypes.Expenses)
                {
                  row.expenses += amount;
                  pRows[i] = row;
                  break;
                }
                break;
              }
            }
          }
          if (!found)
          {
            // Every field is set here, since row may still hold the values of the last list entry
            // examined in the search above.
            row.reservationID = reservationID;
            row.accountID = accountID;
            row.arrive = arrive;
            row.depart = depart;
            row.guest = guest;
            row.account = account;
            row.description = description;
            row.sales = decimal.Zero;
            row.levies = decimal.Zero;
            row.canFee = decimal.Zero;
            row.expenses = decimal.Zero;
            row.GP = decimal.Zero;
            // Each new entry carries its amount only in the column for pType, so later calls of
            // other types add to their own columns of the same entry.
            if (pType == incomeTypes.Reversals)
            {
              row.GP = amount;
              pRows.Add(row);
            }
            else if (pType == incomeTypes.Charges)
            {
              if (productID == ((int)productTypes.ChargeCancellationFee))
              {
                row.canFee = amount;
                pRows.Add(row);
              }
              else
              {
                row.sales = amount;
                pRows.Add(row);
              }
            }
            else if (pType == incomeTypes.Levies)
            {
              row.levies = amount;
              pRows.Add(row);
            }
            else if (pType == incomeTypes.Expenses)
            {
              row.expenses = amount;
              pRows.Add(row);
            }
          }
        }
      }
      catch (Exception e)
      {
        throw new Exception("Could not load the data", e);
      }

    }
  }
}
