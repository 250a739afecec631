/*
 * Builds and runs one SQL query that lists reservations with uninvoiced transactions, optionally
 * limited to departures before a given date and filtered by which reservation statuses the caller
 * asks for. The status filter is built from three flags and the active venue's
 * AllowCheckOutWithoutInvoice setting, then placed before a GROUP BY. Each result row becomes an
 * UnInvoicedCheckedOutReservations object. Repeated reservation IDs are skipped, and zero-amount
 * rows are dropped when the venue allows checkout without invoice. The caller gets either the list
 * or its count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using System.Data.SqlClient;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Models;

namespace BelraBex
{
 public partial class SdhReservation
{
        /// <summary>
        /// The return type is object because it is either an int count or a List of
        /// UnInvoicedCheckedOutReservations, depending on pDoCount.
        /// </summary>
        public static async Task<object> GetUnInvoicedCheckedOutReservations(DateTime pStartDate, bool pInclInHouse, bool pInclActiveOut, bool pInclCheckedOut, bool pDoCount)
        { string _strSQL;
           string _strAnd = String.Empty;
            var _oUnReservations = new List<UnInvoicedCheckedOutReservations>();
            var _alstResIds = new List<int>();
            System.Data.SqlTypes.SqlBoolean _Value = pStartDate != DateTime.MinValue;
            // A start date equal to DateTime.MinValue or to the SQL minimum date is set to
            // DateTime.MinValue. That value later means no departure-date condition is added and
            // no @Date parameter is bound.
            if (_Value == false || (_Value && (System.Data.SqlTypes.SqlDateTime)pStartDate == System.Data.SqlTypes.SqlDateTime.MinValue)) { pStartDate = DateTime.MinValue; }

            // If all three status flags are false, no query runs, and the result is an empty list
            // or a count of 0.
            if (pInclInHouse || pInclActiveOut || pInclCheckedOut)
            {
                // Rows come from transactions that are not cancelled, are not expenses or
                // payments, and are not linked to a non-cancelled invoice. Column 2 shows the
                // agent account name with the contact name when Agent_AccountID is above 0, and
                // only the contact name otherwise. Column 7 sums the same kind of uninvoiced
                // amounts for statuses 4, 2 or 3.
                _strSQL = "SELECT SdReservations.ReservationID," +
                                "(SELECT P.Name + ' - ' + P.Description FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SdReservations.ProductID)," +
                                "CASE WHEN (SdReservations.Agent_AccountID IS NOT NULL AND SdReservations.Agent_AccountID > 0) THEN A.Name + ' (' + C.Firstname + ' ' + C.Lastname + ')'  ELSE  (C.Firstname + ' ' + C.Lastname) END," +
                                "SdReservations.GroupName,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.ReservationStatusID," +
                                 "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.Cancel_TransactionID IS NULL AND T.ReservationID IS NOT NULL AND T.ReservationID=SdReservations.ReservationID AND T.TransactionID NOT IN (SELECT SX.TransactionID FROM SxInvoiceTransaction SX WITH (NOLOCK) WHERE SX.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (ReservationstatusID=4 OR ReservationStatusID=2 OR ReservationStatusID=3)) AS TotalUninvoicedBalance," +
                                "SdReservations.Agent_AccountID" +
                                " FROM SdTransactions WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON SdReservations.ContactID=C.ContactID LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON SdReservations.Agent_AccountID=A.AccountID OR SdReservations.Other_AccountID=A.AccountID OR SdReservations.Agent2_AccountID=A.AccountID WHERE SdTransactions.Cancel_TransactionID IS NULL AND ExpenseTypeID IS NULL AND PaymentTypeID IS NULL AND SdTransactions.ReservationID IS NOT NULL AND NOT EXISTS (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.TransactionID=SxInvoiceTransaction.TransactionID)";
                // The departure must be strictly before the date, and the time part is removed
                // when the parameter is bound.
                if (pStartDate != DateTime.MinValue)
                {
                    _strSQL += " AND SdReservations.DateDepart < @Date";
                }

                // pInclActiveOut adds status 4, pInclInHouse adds 2 and pInclCheckedOut adds 3.
                // When AllowCheckOutWithoutInvoice is true, status 3 is only added if it is the
                // sole flag. For example, with all three flags set and the setting false, the
                // result is " AND (ReservationstatusID=4 OR ReservationStatusID=2 OR
                // ReservationStatusID=3)". With the setting true, it is only 4 or 2.
                if (pInclActiveOut)
                {
                    if (pInclInHouse)
                    {
                        if (SdlCache.ActiveVenue.AllowCheckOutWithoutInvoice)
                            _strAnd += " AND (ReservationstatusID=4 OR ReservationStatusID=2)";
                        else
                        {
                            _strAnd += " AND (ReservationstatusID=4 OR ReservationStatusID=2";

                            if (pInclCheckedOut)
                                _strAnd += " OR ReservationStatusID=3)";
                            else
                                _strAnd += ")";
                        }
                    }
                    else
                    {
                        if (SdlCache.ActiveVenue.AllowCheckOutWithoutInvoice)
                            _strAnd += " AND ReservationstatusID=4";
                        else
                        {
                            _strAnd += " AND (ReservationstatusID=4";

                            if (pInclCheckedOut)
                                _strAnd += " OR ReservationStatusID=3)";
                            else
                                _strAnd += ")";
                        }

                    }
                }
                else
                {
                    if (pInclInHouse)
                    {
                        if (SdlCache.ActiveVenue.AllowCheckOutWithoutInvoice)
                            _strAnd += " AND ReservationstatusID=2";
                        else
                        {
                            _strAnd += " AND (ReservationstatusID=2";

                            if (pInclCheckedOut)
                                _strAnd += " OR ReservationStatusID=3)";
                            else
                                _strAnd += ")";
                        }

                    }
                    else if (pInclCheckedOut)
                        _strAnd += " AND ReservationstatusID=3";

                }

                _strSQL += _strAnd;

                // The account join can match any of three account IDs, and A.Name is grouped on.
                // So one reservation can yield several rows, which the ordering by ReservationID
                // places next to each other.
                _strSQL += " GROUP BY SdReservations.ReservationID, SdReservations.ProductID, A.Name, C.Firstname, C.Lastname, SdReservations.GroupName, SdReservations.DateArrival, SdReservations.DateDepart, SdReservations.ReservationStatusID, SdReservations.Agent_AccountID ORDER BY SdReservations.ReservationID";

                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(_strSQL, null);
                       DB.SetCommandTimeout(0);
                        if (pStartDate != DateTime.MinValue)
                        {
                            // The @Date parameter is bound only under the same condition that
                            // added it to the SQL text.
                            DB.AddParameter("@Date", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                        }
                        using (DbDataReader Reader = await DB.ExecuteReader(true))
                        {
                            while (await Reader.ReadAsync())
                            {
                            UnInvoicedCheckedOutReservations _oUninvoiced = new UnInvoicedCheckedOutReservations();
                              // Columns are read by position, so these indexes must follow the
                              // SELECT list order.
                              _oUninvoiced.Folio = await DB.SQLGetId(Reader, 0);
                                _oUninvoiced.Room = await DB.SQLGetString(Reader, 1);
                                _oUninvoiced.GuestName = await DB.SQLGetString(Reader, 2);
                                _oUninvoiced.GroupName = await DB.SQLGetString(Reader, 3);
                                _oUninvoiced.ArrivalDate = await DB.SQLGetDateTime(Reader, 4);
                                _oUninvoiced.DepartureDate = await DB.SQLGetDateTime(Reader, 5);
                            _oUninvoiced.ReservationStatusID = await DB.SQLGetId(Reader, 6);
                                _oUninvoiced.Amount = await DB.SQLGetDecimal(Reader, 7);
                            _oUninvoiced.AgentAccountID = await DB.SQLGetId(Reader, 8);
                            // The status description is looked up from the same status ID in
                            // column 6.
                            _oUninvoiced.ReservationStatus = SdlReservationStatus.GetReservationStatus(await DB.SQLGetId(Reader, 6)).Description;
                            // Only the first row for each reservation ID is kept, which removes
                            // the extra rows caused by multiple account matches.
                            if (!_alstResIds.Contains(_oUninvoiced.Folio))
                                {
                                // When the venue allows checkout without invoice, reservations
                                // whose uninvoiced amount is 0 are left out; otherwise every row
                                // is kept.
                                if (!SdlCache.ActiveVenue.AllowCheckOutWithoutInvoice || _oUninvoiced.Amount != 0)
                                {
                                    _alstResIds.Add(_oUninvoiced.Folio);
                                    _oUnReservations.Add(_oUninvoiced);
                                    _oUninvoiced = new UnInvoicedCheckedOutReservations();
                                    }
                            }
                        }
                    }
                    }
                   
                }
                catch (Exception Ex)
                {
                    // Any failure in connecting, building the command or reading rows is rethrown
                    // with this message, and the original error is kept as the inner exception.
                    throw new Exception("Could not Get UnInvoicedCheckedOut Reservations", Ex);
                }
            }

            if (pDoCount)
                return _oUnReservations.Count();
            else
                return _oUnReservations;
        }
}
}
