/*
 * Builds SQL fragments that turn matching invoice and reservation IDs into comma-separated text
 * through FOR XML PATH, and totals debtor balances for an account and reservation.
 * GetDebtorAlloctions puts the current date into an @Date1 parameter and passes it, with the SQL
 * from allocationsSQL for the ledger debtor total, to getDebtors. getDebtors fills a list of
 * DebtorAgeing rows, and their Balance values are then summed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;

using Newtonsoft.Json;



using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Extensions;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;




namespace BelraBex {
  public partial class SdhDebtor {
    /// <summary>
    /// The arguments are SQL expressions spliced in as text, and the result starts with a comma so
    /// it can be appended to a select list. With an account, the result lists that account's
    /// non-cancelled invoices. Without one, it lists invoices that have no account, filtered by
    /// whichever of reservation and contact are present. For example, reservation 7 with no contact
    /// matches invoices with ReservationID 7 and any contact. Output looks like "12,15,", and it is
    /// NULL when nothing matches.
    /// </summary>
    private static string getDebtorInvoicesSQLString(string pAccountIDStr, string pContactIDStr, string pReservationIDStr) {
      return ",(CASE WHEN " + pAccountIDStr + " IS NULL THEN "
      + "(CASE WHEN " + pReservationIDStr + " IS NOT NULL AND " + pContactIDStr + " IS NOT NULL THEN "
      + "(SELECT CAST(Inv.InvoiceID AS NVARCHAR) + ',' as [text()]  FROM ".Tad(SdBalanceTables.Invoices) + " Inv " + WITH_DIRTY_READ_STRING
      + " WHERE Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND Inv.AccountID IS NULL AND Inv.ReservationID = " + pReservationIDStr
      + " AND Inv.ContactID = " + pContactIDStr + " FOR XML PATH('')) "
      + "ELSE (CASE WHEN " + pReservationIDStr + " IS NOT NULL AND " + pContactIDStr + " IS NULL THEN "
      + "(SELECT CAST(Inv.InvoiceID AS NVARCHAR) + ',' as [text()]  FROM ".Tad(SdBalanceTables.Invoices) + " Inv " + WITH_DIRTY_READ_STRING
      + " WHERE  Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND Inv.AccountID IS NULL AND Inv.ReservationID = " + pReservationIDStr
      + " FOR XML PATH('')) "
      + "ELSE (CASE WHEN " + pReservationIDStr + " IS NULL AND " + pContactIDStr + " IS NOT NULL THEN "
      + "(SELECT CAST(Inv.InvoiceID AS NVARCHAR) + ',' as [text()]  FROM ".Tad(SdBalanceTables.Invoices) + " Inv " + WITH_DIRTY_READ_STRING
      + " WHERE Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND Inv.AccountID IS NULL AND Inv.ReservationID IS NULL " +
      " AND Inv.ContactID = " + pContactIDStr + " FOR XML PATH('')) "
      + "ELSE "
      + "(SELECT CAST(Inv.InvoiceID AS NVARCHAR) + ',' as [text()]  FROM ".Tad(SdBalanceTables.Invoices) + " Inv " + WITH_DIRTY_READ_STRING
      + " WHERE Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND Inv.AccountID IS NULL AND Inv.ReservationID IS NULL" +
      " FOR XML PATH('')) END) END) END) "
      + "ELSE (SELECT CAST(Inv.InvoiceID AS NVARCHAR) + ',' as [text()]  FROM ".Tad(SdBalanceTables.Invoices) + " Inv " + WITH_DIRTY_READ_STRING
      + " WHERE Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND Inv.AccountID = " + pAccountIDStr + " FOR XML PATH('')) END)";
    }
    /// <summary>
    /// With no account, the result is just the reservation ID plus a comma. With an account, it
    /// lists every reservation where that account is either Agent_AccountID or Other_AccountID.
    /// </summary>
    private static string getDebtorReservationSQLString(string pAccountIDStr, string pReservationIDStr) {
      return ",(CASE WHEN " + pAccountIDStr + " IS NULL THEN (SELECT CAST(" + pReservationIDStr + " AS NVARCHAR) + ',' as [text()]) ELSE "
      + "(SELECT CAST(Res.ReservationID AS NVARCHAR) + ',' as [text()]  FROM ".Tad(SdBookingTables.Reservations) + " Res " + WITH_DIRTY_READ_STRING
      + " WHERE ((Res.Agent_AccountID = " + pAccountIDStr + ") OR (Res.Other_AccountID = " + pAccountIDStr + "))  "
      + " FOR XML PATH('')) END)";
    }

    public static decimal GetDebtorAlloctions(int pResID, IDatabase DB = null, DbTransaction pDBTran = null) {
      // Passes -1 as the account ID.
      return GetDebtorAlloctions(-1, pResID, DB, pDBTran);
    }

    public static decimal GetDebtorAlloctions(int pAccountID, int pResID, IDatabase DB = null, DbTransaction pDBTran = null) {
      decimal iReturn = 0;

      List<DebtorAgeing> lstDebtorAgeing = new List<DebtorAgeing>();

      DBParam p1 = new DBParam();
      p1.Name = "@Date1";
      p1.DBType = DbType.DateTime;
      p1.Value = Methods.GetCurrentDate();

      getDebtors(ref lstDebtorAgeing, allocationsSQL(totAgeing.LedgerDebtorTotal, pAccountID, pResID),
      p1, totAgeing.LedgerDebtorTotal, DB, pDBTran);

      // An empty list leaves the total at 0.
      foreach (DebtorAgeing dgDA in lstDebtorAgeing) {
        iReturn += dgDA.Balance;
      }

      return iReturn;
    }
  }
}
