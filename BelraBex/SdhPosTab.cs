/*
 * Loads and saves point-of-sale tabs in SdPosTabs, each call on its own connection, and lists open
 * tabs and a reservation's uninvoiced product charges. Load fills a model with defaults and marks
 * it Saved only when the row exists; only then does it gather the reservations charged to the tab
 * from SdTransactions. GetName and GetUserIDForPosTab both run the full Load, rooms query
 * included. Save takes a new ID from SdlSequence when the tab has none, then inserts or updates,
 * storing non-positive IDs as database nulls through idOrNull.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The point-of-sale tables (tabs).
    /// </summary>
    public class SdhPosTab
    {
        /// <summary>
        /// The table pPosTabID with the reservations charged on it (Rooms); Saved tells whether it
        /// was found.
        /// </summary>
        public static async Task<SdhPosTabModel> Load(int pPosTabID)
        {
            // Name starts empty and Rooms as an empty list, so a missing tab still gives usable
            // values; Saved stays false until a row is read.
            var lTab = new SdhPosTabModel { PosTabID = pPosTabID, Name = "", Rooms = new List<int>() };
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT Name,Closed,IsDeleted,ExternalReservationID,Open_POSTerminalID,UserID,ExternalAccountID,ContactID,Closed_UserID,Closed_Date FROM SdPosTabs WITH (NOLOCK) WHERE POSTabID = @PosTabID");
                DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID);
                // Columns are read by position, in the order of the SELECT above.
                using (DbDataReader lReader = await DB.ExecuteReader())
                {
                    if (await lReader.ReadAsync())
                    {
                        lTab.Name = await DB.SQLGetString(lReader, 0);
                        lTab.Closed = await DB.SQLGetBoolean(lReader, 1);
                        lTab.IsDeleted = await DB.SQLGetBoolean(lReader, 2);
                        lTab.ExternalReservationID = await DB.SQLGetId(lReader, 3);
                        lTab.OpenTerminalID = await DB.SQLGetId(lReader, 4);
                        lTab.HeldByUserID = await DB.SQLGetId(lReader, 5);
                        lTab.AccountID = await DB.SQLGetId(lReader, 6);
                        lTab.ContactID = await DB.SQLGetId(lReader, 7);
                        lTab.Closed_UserID = await DB.SQLGetId(lReader, 8);
                        lTab.Closed_Date = await DB.SQLGetDateTime(lReader, 9);
                        lTab.Saved = true;
                    }
                }
                // The rooms query runs only for a tab that exists.
                if (lTab.Saved)
                {
                    // DISTINCT lists each reservation once, however many charges it has on the
                    // tab; cancelled charges and those without a reservation are left out.
                    DB.CreateCommand("SELECT DISTINCT ReservationID FROM SdTransactions WITH (NOLOCK) WHERE PosTabID = @PosTabID AND ReservationID IS NOT NULL AND Cancel_TransactionID IS NULL");
                    DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID);
                    using (DbDataReader lReader = await DB.ExecuteReader())
                    {
                        while (await lReader.ReadAsync())
                        {
                            lTab.Rooms.Add(await DB.SQLGetId(lReader, 0));
                        }
                    }
                }
            }
            return lTab;
        }

        /// <summary>
        /// The name of the table pPosTabID.
        /// </summary>
        public static async Task<string> GetName(int pPosTabID)
        {
            // Runs both Load queries just to get the name; an unknown ID gives an empty string.
            return (await Load(pPosTabID)).Name;
        }

        /// <summary>
        /// Adds the table (a new ID when it has none) or changes it; Saved tells whether a row was
        /// written.
        /// </summary>
        public static async Task<SdhPosTabModel> Save(SdhPosTabModel pPosTab)
        {
            // A tab whose PosTabID is 0 or less is new.
            bool lNew = pPosTab.PosTabID <= 0;
            if (lNew)
            {
                // The ID is set on the model before the insert, so it stays there even if the
                // insert fails.
                pPosTab.PosTabID = await SdlSequence.GetNextValue("SdPosTabs");
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // The parameter list below serves both statements; only the INSERT writes
                // DateCreated, so an update leaves the stored creation date as it is.
                DB.CreateCommand(lNew
                    ? "INSERT INTO SdPosTabs (POSTabID,Name,Closed,IsDeleted,ExternalReservationID,Open_POSTerminalID,UserID,ExternalAccountID,ContactID,Closed_UserID,Closed_Date,DateCreated)" +
                      " VALUES (@PosTabID,@Name,@Closed,@IsDeleted,@ExternalReservationID,@OpenTerminalID,@UserID,@AccountID,@ContactID,@ClosedUserID,@ClosedDate,@DateCreated)"
                    : "UPDATE SdPosTabs SET Name=@Name,Closed=@Closed,IsDeleted=@IsDeleted,ExternalReservationID=@ExternalReservationID,Open_POSTerminalID=@OpenTerminalID,UserID=@UserID," +
                      "ExternalAccountID=@AccountID,ContactID=@ContactID,Closed_UserID=@ClosedUserID,Closed_Date=@ClosedDate WHERE POSTabID=@PosTabID");
                DB.AddParameter("@PosTabID", DbType.Int32, pPosTab.PosTabID);
                // A null name is stored as an empty string.
                DB.AddParameter("@Name", DbType.String, pPosTab.Name ?? "");
                DB.AddParameter("@Closed", DbType.Boolean, pPosTab.Closed);
                DB.AddParameter("@IsDeleted", DbType.Boolean, pPosTab.IsDeleted);
                // idOrNull stores IDs of 0 or less as null, so saving a model whose AccountID is 0
                // clears the tab's account.
                DB.AddParameter("@ExternalReservationID", DbType.Int32, idOrNull(pPosTab.ExternalReservationID));
                DB.AddParameter("@OpenTerminalID", DbType.Int32, idOrNull(pPosTab.OpenTerminalID));
                DB.AddParameter("@UserID", DbType.Int32, idOrNull(pPosTab.HeldByUserID));
                DB.AddParameter("@AccountID", DbType.Int32, idOrNull(pPosTab.AccountID));
                DB.AddParameter("@ContactID", DbType.Int32, idOrNull(pPosTab.ContactID));
                DB.AddParameter("@ClosedUserID", DbType.Int32, idOrNull(pPosTab.Closed_UserID));
                // A table closed without a date is closed now.
                DB.AddParameter("@ClosedDate", DbType.DateTime, !pPosTab.Closed ? DBNull.Value : pPosTab.Closed_Date > System.Data.SqlTypes.SqlDateTime.MinValue.Value ? pPosTab.Closed_Date : (object)Methods.GetCurrentDate());
                DB.AddParameter("@DateCreated", DbType.DateTime, Methods.GetCurrentDate());
                // For an update, an ID with no matching row changes 0 rows, so Saved is false.
                pPosTab.Saved = await DB.ExecuteNonQuery() > 0;
            }
            return pPosTab;
        }

        /// <summary>
        /// The user who holds the table pPosTabID.
        /// </summary>
        public static async Task<int> GetUserIDForPosTab(int pPosTabID)
        {
            // For an unknown ID this returns whatever a fresh model holds in HeldByUserID.
            return (await Load(pPosTabID)).HeldByUserID;
        }

        /// <summary>
        /// The IDs of the tables that are open.
        /// </summary>
        public static Task<List<int>> GetOpenPostabIDs()
        {
            // A null Closed or IsDeleted counts as false, so a tab with both unset is listed as
            // open.
            return SdhQuery.Items("SELECT POSTabID FROM SdPosTabs WITH (NOLOCK) WHERE ISNULL(Closed," + DatabaseHandler.SQLBoolean(false) + ") = " + DatabaseHandler.SQLBoolean(false) +
                " AND ISNULL(IsDeleted," + DatabaseHandler.SQLBoolean(false) + ") = " + DatabaseHandler.SQLBoolean(false) + " ORDER BY POSTabID",
                (DB, lReader) => DB.SQLGetId(lReader, 0));
        }

        /// <summary>
        /// The unprocessed products of the reservation pResID, for the account or contact when given:
        /// its product charges that are neither cancelled nor invoiced yet.
        /// </summary>
        public static Task<List<ReservationProductDetails>> GetResUnProcessedProducts(int pResID, int pAccountID, int pContactID)
        {
            // A charge counts as unprocessed when it is not cancelled and has no InvoiceID. The
            // account and contact filters are added only for positive IDs, so pAccountID 0 returns
            // charges of every account. RoomName is the name of the reservation's own product, and
            // the decimal Quantity is cast to int, which drops any fraction (2.5 becomes 2).
            return SdhQuery.Items("SELECT T.TransactionID,T.DateEffective,T.ProductID,P.Name,PT.Name,T.Quantity,T.UnitPrice,T.Amount," +
                "(SELECT RP.Name FROM SdlProducts RP WITH (NOLOCK) WHERE RP.ProductID = R.ProductID),T.AccountID,T.ContactID" +
                " FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID" +
                " LEFT OUTER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID" +
                " LEFT OUTER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID" +
                " WHERE T.ReservationID = @ReservationID AND T.Cancel_TransactionID IS NULL AND T.InvoiceID IS NULL" +
                (pAccountID > 0 ? " AND T.AccountID = @AccountID" : "") + (pContactID > 0 ? " AND T.ContactID = @ContactID" : "") +
                " ORDER BY T.DateEffective,T.TransactionID",
                async (DB, lReader) => new ReservationProductDetails
                {
                    TransactionID = await DB.SQLGetId(lReader, 0),
                    EffectiveDate = await DB.SQLGetDateTime(lReader, 1),
                    ProductID = await DB.SQLGetId(lReader, 2),
                    ProductName = await DB.SQLGetString(lReader, 3),
                    ProductTypeName = await DB.SQLGetString(lReader, 4),
                    Quantity = (int)await DB.SQLGetDecimal(lReader, 5),
                    UnitPrice = await DB.SQLGetDecimal(lReader, 6),
                    TotalPrice = await DB.SQLGetDecimal(lReader, 7),
                    ReservationID = pResID,
                    RoomName = await DB.SQLGetString(lReader, 8),
                    AccountID = await DB.SQLGetId(lReader, 9),
                    ContactID = await DB.SQLGetId(lReader, 10)
                }, "@ReservationID", pResID, "@AccountID", pAccountID, "@ContactID", pContactID);
        }

        private static object idOrNull(int pID)
        {
            // Keeps the boxed ID only when it is positive.
            return pID > 0 ? (object)pID : DBNull.Value;
        }
    }
}
