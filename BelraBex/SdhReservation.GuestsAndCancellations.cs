/*
 * Builds point-of-sale guest data and cancellation reports for reservations, and bulk checks out
 * past reservations. The two guest methods pick active in-house reservations, plus active-out ones
 * when the venue's ActiveOutsInPOS is set, and attach unprocessed products from
 * SdhPosTab.GetResUnProcessedProducts. One returns a tagged comma-delimited string, building
 * product blocks through getGuestProducts; the other returns objects. The two cancellation reports
 * share the transaction filter from getSQLFilter. CheckOutPastReservations loads candidate
 * reservations first, then runs every status update and activity log inside one database
 * transaction and commits it only at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Linq;
using Infrastructure.Common.Structs;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;

using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Returns a string opened by "&lt;GST&gt;" and closed by "&lt;EOF&gt;". Without products,
        /// each reservation adds six comma-terminated fields: room or group name, reservation ID,
        /// group reservation ID, full guest name, a literal 0.00 and the status description. With
        /// pInclProducts, each record is wrapped in "&lt;G&gt;"…"&lt;GEOF&gt;" and also carries the
        /// arrival date, the departure date and a product block from getGuestProducts. For example,
        /// a room "Room 4" on reservation 12 with no group gives "Room 4,12,0,A Guest,0.00,In
        /// House,".
        /// </summary>
        public static async Task<string> GetReservationsGuestString(bool pInclProducts = false)
        {
            StringBuilder StringB = new StringBuilder();
            // The opening tag is five characters long, so a length above 5 later means at least
            // one guest row was appended.
            StringB.Append("<GST>");

            try
            {
                string Query;
                // The two queries differ only in the status filter. Both must keep the column
                // order read below: 0 product name, 1 reservation ID, 2 group reservation ID, 3
                // full name, 4 status description, 5 group name, 6 arrival, 7 departure.
                if (SdlCache.ActiveVenue.ActiveOutsInPOS)
                    Query = "SELECT SdlProducts.[Name],SdReservations.ReservationID,Group_ReservationID,(SELECT (ISNULL(Firstname,'') + ' ' + Lastname)),SdlReservationStatuses.Description,GroupName,DateArrival, DateDepart FROM SdReservations WITH (NOLOCK) INNER JOIN " 
                        + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID FULL OUTER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdReservations.ProductID INNER JOIN " +
                                "SdlReservationStatuses WITH (NOLOCK) ON SdlReservationStatuses.ReservationStatusID=SdReservations.ReservationStatusID WHERE " +
                                "(SdReservations.ReservationStatusID=" +((int)ResStatus.InHouse).ToString()+ " OR SdReservations.ReservationStatusID=" +((int)ResStatus.ActiveOut).ToString()+ ") AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                                " AND SdReservations.POSBlock=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " ORDER BY Lastname";
                else Query = "SELECT SdlProducts.[Name],SdReservations.ReservationID,Group_ReservationID,(SELECT (ISNULL(Firstname,'') + ' ' + Lastname)),SdlReservationStatuses.Description,GroupName,DateArrival, DateDepart FROM SdReservations WITH (NOLOCK) INNER JOIN " 
                        + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID FULL OUTER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdReservations.ProductID INNER JOIN " +
                                "SdlReservationStatuses WITH (NOLOCK) ON SdlReservationStatuses.ReservationStatusID=SdReservations.ReservationStatusID WHERE " +
                                "SdReservations.ReservationStatusID=" +((int)ResStatus.InHouse).ToString()+ " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                                " AND SdReservations.POSBlock=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " ORDER BY Lastname";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(Query);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Holds the room label for the current row, not a first name.
                        string getFirstName = "";
                        while (await SQLdta.ReadAsync())
                        {
                            if (pInclProducts) StringB.Append("<G>");
                            // The FULL OUTER JOIN on SdlProducts can leave the product name null,
                            // and the group name in column 5 is used instead.
                            if (await SQLdta.IsDBNullAsync(0))
                                getFirstName = (getNoCommaString(SQLdta.GetString(5))).Trim();
                            else
                                getFirstName = (getNoCommaString(SQLdta.GetString(0))).Trim();
                            
                            // IDs that SQLGetId reports as negative are written as 0. Each ID is
                            // read twice, once for the test and once for the value. Text fields go
                            // through getNoCommaString before being joined with commas.
                            StringB.Append(getFirstName + "," + (await DB.SQLGetId(SQLdta, 1) < 0? 0 :  await DB.SQLGetId(SQLdta, 1)).ToString() + "," + (await DB.SQLGetId(SQLdta, 2) < 0 ? 0 : await DB.SQLGetId(SQLdta, 2)).ToString() + "," + (getNoCommaString(SQLdta.GetString(3))).Trim() + ",0.00," + (getNoCommaString(SQLdta.GetString(4))).Trim()+",");
                            if (pInclProducts)
                            {
                                // The '/' in this custom format is the current culture's date
                                // separator, unlike the escaped slash used in
                                // CheckOutPastReservations.
                                StringB.Append((await DB.SQLGetDateTime(SQLdta, 6)).ToString("dd/MM/yyyy") + "," + (await DB.SQLGetDateTime(SQLdta, 7)).ToString("dd/MM/yyyy") + ",");
                                // Only the reservation ID is passed, so the account and contact
                                // arguments keep their -1 defaults. A reservation ID of 0 or less
                                // yields an empty string and no product tags.
                                string ProductString = await getGuestProducts(await DB.SQLGetId(SQLdta, 1));
                                StringB.Append(ProductString).Append("<GEOF>");
                            }
                        }
                        // Only the plain format ends on a bare comma, which is dropped when any
                        // row was written. The product format ends each record with "<GEOF>"
                        // instead.
                        if (!pInclProducts && StringB.Length > 5) StringB.Length--;
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner exception's full text is folded into the message rather than attached
                // as InnerException.
                throw new Exception("Error getting Venue Reservation Guest String: " + ex);
            }
            // This line runs only when the try block succeeded, because the catch always throws.
            StringB.Append("<EOF>");
            return StringB.ToString();
        }
        
        /// <summary>
        /// Returns one item for each reservation contact flagged HaveAccount. It also returns one
        /// item for each agent account, inserted just ahead of that reservation's contact items.
        /// Contact items carry AccountID 0 and account items carry ContactID 0.
        /// </summary>
        public static async Task<List<POSRemoteResInHouseGuests>> GetRemotePOSGuestsAndAccounts()
        {
            List<POSRemoteResInHouseGuests> data = new List<POSRemoteResInHouseGuests>();
            try
            {
                string whereStr = string.Empty;
                // Both queries below use this filter, so the account rows come from the same set
                // of reservations as the contact rows.
                whereStr = " WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND R.POSBlock=" + DatabaseHandler.SQLBoolean(false) +
                           " AND R.NoShow=" + DatabaseHandler.SQLBoolean(false);

                if (SdlCache.ActiveVenue.ActiveOutsInPOS)
                    whereStr += " AND (R.ReservationStatusID=" + ((int)ResStatus.InHouse) + " OR R.ReservationStatusID=" + ((int)ResStatus.ActiveOut) + ")";
                else whereStr += " AND R.ReservationStatusID=" + ((int)ResStatus.InHouse);

                // Column indices read below: 0 product name, 1 reservation ID, 2 group ID, 3
                // contact ID, 5 status description, 7 arrival, 8 departure, 9 last name. Ordering
                // by ReservationID keeps each reservation's contacts next to each other, which the
                // FindIndex insertion later depends on.
                string Query = "SELECT P.Name, R.ReservationID, R.Group_ReservationID, RC.ContactID, (SELECT (ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, ''))), " +
                                "RS.Description, R.GroupName, R.DateArrival, R.DateDepart, (SELECT (ISNULL(C.Lastname, ''))) FROM SdReservations R WITH (NOLOCK) INNER JOIN SxReservationContacts RC WITH (NOLOCK) ON RC.ReservationID=R.ReservationID" +
                                " INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID=RC.ContactID " +
                                " FULL OUTER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID " +
                                " INNER JOIN SdlReservationStatuses RS WITH (NOLOCK) ON RS.ReservationStatusID=R.ReservationStatusID " + whereStr + " AND RC.HaveAccount=" + DatabaseHandler.SQLBoolean(true) +
                                " ORDER BY R.ReservationID ASC, C.Lastname ASC";
                
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(Query);
                    using(DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            POSRemoteResInHouseGuests Item = new POSRemoteResInHouseGuests();
                            Item.ReservationID = await DB.SQLGetId(SQLdta, 1) < 0 ? 0 : await DB.SQLGetId(SQLdta, 1);
                            Item.GroupReservationID = await DB.SQLGetId(SQLdta, 2) < 0 ? 0 : await DB.SQLGetId(SQLdta, 2);
                            Item.ReservationStatus = String.IsNullOrEmpty(SQLdta.GetString(5))  ? "" : SQLdta.GetString(5);

                            if (await SQLdta.IsDBNullAsync(0))
                                Item.RoomName = (getNoCommaString(SQLdta.GetString(5))).Trim();
                            else
                                Item.RoomName = (getNoCommaString(SQLdta.GetString(0))).Trim();

                            Item.LastName = String.IsNullOrEmpty(SQLdta.GetString(9))? "" : SQLdta.GetString(9);
                            Item.ContactID = await DB.SQLGetId(SQLdta, 3) < 0 ? 0 : await DB.SQLGetId(SQLdta, 3);
                            // AccountID 0 marks this item as a contact row. The same 0 is passed
                            // to the product lookup together with the contact ID.
                            Item.AccountID = 0;
                            Item.DateArrival = await DB.SQLGetDateTime(SQLdta, 7);
                            Item.DateDepart = await DB.SQLGetDateTime(SQLdta, 8);

                            // Products are fetched with a separate call for every row, so the cost
                            // grows with the number of account-holding contacts.
                            List<ReservationProductDetails> Products = await SdhPosTab.GetResUnProcessedProducts(Item.ReservationID, Item.AccountID, Item.ContactID);
                            Item.Products = Products.ToList();

                            data.Add(Item);
                            Item = new POSRemoteResInHouseGuests();
                        }
                    }
                    //Adding the Reservation which have the main accounts.
                    Query = "SELECT R.ReservationID, A.AccountID, A.Name FROM SdReservations R WITH (NOLOCK) INNER JOIN SdAccounts A WITH (NOLOCK) ON A.AccountID=R.Agent_AccountID " + whereStr + 
                        " AND R.Agent_AccountID IS NOT NULL ORDER BY R.ReservationID, A.Name";

                    // The same handler is reused after the first reader has been disposed by its
                    // using block.
                    DB.CreateCommand(Query);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            POSRemoteResInHouseGuests Item = new POSRemoteResInHouseGuests();
                            int resID = await DB.SQLGetId(SQLdta, 0) < 0 ? 0 : await DB.SQLGetId(SQLdta, 0);
                            // FindIndex returns the first item for the reservation. Because the
                            // rows are grouped by reservation, inserting at that index places the
                            // account ahead of its contacts. With two accounts named Alpha and
                            // Beta, Alpha is inserted first and Beta then lands in front of it,
                            // giving Beta, Alpha, contacts.
                            int lastIndexForRes = data.FindIndex(i => { return i.ReservationID == resID; });
                            // An account whose reservation produced no contact rows is skipped,
                            // because the room, group, status and dates are copied from a contact
                            // item.
                            if (lastIndexForRes > -1)
                            {
                                var contactItem = data[lastIndexForRes];
                                Item.RoomName = contactItem.RoomName;
                                Item.ReservationID = resID;
                                Item.GroupReservationID = contactItem.GroupReservationID;
                                Item.ContactID = 0;
                                Item.AccountID = await DB.SQLGetId(SQLdta, 1) < 0 ? 0 : await DB.SQLGetId(SQLdta, 1);
                                Item.ReservationStatus = contactItem.ReservationStatus;
                                Item.DateArrival = contactItem.DateArrival;
                                Item.DateDepart = contactItem.DateDepart;

                                List<ReservationProductDetails> Products = await SdhPosTab.GetResUnProcessedProducts(Item.ReservationID, Item.AccountID, Item.ContactID);
                                Item.Products = Products.ToList();

                                data.Insert(lastIndexForRes, Item);
                                Item = new POSRemoteResInHouseGuests();
                            }
                           
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The error is logged before it is wrapped and rethrown, so callers still receive
                // the failure.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RevenueCenterPos, "Error getting remote pos guests and accounts: ", ex);
                throw new Exception("Error getting remote pos guests and accounts: " + ex);
            }
            return data;
        }

        /// <summary>
        /// Returns an empty string when pResID is 0 or less. Otherwise it returns "&lt;GSTP&gt;",
        /// then twelve comma-separated fields per product, then "&lt;GSTPEOF&gt;". Products are not
        /// delimited from one another, so a reader must split on commas and count twelve fields per
        /// product. An empty product list gives "&lt;GSTP&gt;&lt;GSTPEOF&gt;".
        /// </summary>
        private static async Task<String> getGuestProducts(int pResID, int pAccID = -1, int pContID = -1)
        {
            StringBuilder productString = new StringBuilder();
            List<ReservationProductDetails> Products = new List<ReservationProductDetails>();
            if (pResID <= 0) return String.Empty;

            Products = await SdhPosTab.GetResUnProcessedProducts(pResID, pAccID, pContID);
            productString.Append("<GSTP>");
            foreach (ReservationProductDetails rpd in Products)
            {
                productString.Append(rpd.TransactionID).Append(",");
                // ToShortDateString follows the current culture, so the date layout here can
                // differ from the dd/MM/yyyy dates in the guest record.
                productString.Append(rpd.EffectiveDate.ToShortDateString()).Append(",");
                productString.Append(rpd.ProductID).Append(",");
                productString.Append(getNoCommaString(rpd.ProductName)).Append(",");
                productString.Append(getNoCommaString(rpd.ProductTypeName)).Append(",");
                productString.Append(rpd.Quantity).Append(",");
                productString.Append(rpd.UnitPrice).Append(",");
                productString.Append(rpd.TotalPrice).Append(",");
                productString.Append(rpd.ReservationID).Append(",");
                productString.Append(getNoCommaString(rpd.RoomName)).Append(",");
                productString.Append(rpd.AccountID).Append(",");
                productString.Append(rpd.ContactID).Append(",");
            }
            // Removes the comma after the last product's ContactID. It is skipped when nothing was
            // appended, so the opening tag stays intact.
            if (Products.Count > 0) productString.Length--;
            productString.Append("<GSTPEOF>");
            return productString.ToString();
        }

        /// <summary>
        /// Returns a WHERE fragment with no leading AND, which callers join with " AND ". It keeps
        /// transactions that are not cancelled, have no payment type and belong to a reservation,
        /// and that either carry a product other than ReservationInvoiced or an expense type other
        /// than Tax_Rem.
        /// </summary>
        private static string getSQLFilter()
        {
            return " SdTransactions.Cancel_TransactionID IS NULL AND ((SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID<>" + ((int)ProductLookup.ReservationInvoiced).ToString() +
                                    ") OR (SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID<>" + ((int)ExpenseType.Tax_Rem).ToString() + ")) AND SdTransactions.PaymentTypeID IS NULL AND SdTransactions.ReservationID IS NOT NULL";
        }

        /// <summary>
        /// Lists inactive reservations that still have at least one transaction matching
        /// getSQLFilter. Every selected column depends only on the reservation, so DISTINCT
        /// collapses the transaction join to one row per reservation. The child column is unnamed
        /// and sums Child1, Child2 and Child3. In SQL that sum is null if any one of the three is
        /// null.
        /// </summary>
        public static async Task<DataTable> GetCancelledReservationsData()
        {
            DataSet dataSet = new DataSet();
            try
            {
                string Query = "SELECT DISTINCT SdTransactions.ReservationID,(SELECT (SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdReservations.ProductID = SdlProducts.ProductID AND SdReservations.ProductID IS NOT NULL ) AS Product," +
                    "(SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".Contactid=SdReservations.ContactID) AS Guest ," +
                    "SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Adults,(SdReservations.Child1 +  SdReservations.Child2 +  SdReservations.Child3 ),(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) WHERE SdlRateNames.RateNameID = SdReservations.RateNameID AND SdReservations.RateNameID IS NOT NULL)AS Ratename, (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) " +
                    "\t\tAS\t\t\tBookedBy ,(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Agent_AccountID) " +
                    "\t\tAS\t\t\tPayResp ,(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) AS UserName,SdReservations.CancelDate,SdReservations.CancelReason " +
                    "FROM SdReservations WITH (NOLOCK) INNER JOIN SdTransactions WITH (NOLOCK) ON SdReservations.ReservationID=SdTransactions.ReservationID WHERE SdReservations.IsActive="+DatabaseHandler.SQLBoolean(false)+" AND "+getSQLFilter()+" ORDER BY SdTransactions.ReservationID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(Query);
                    using (DbDataAdapter dataAdapter = await DB.CreateAdapter())
                    {
                        // Fill runs synchronously even though the adapter was obtained
                        // asynchronously. The single SELECT produces one table, which is returned
                        // as Tables[0].
                        dataAdapter.Fill(dataSet);
                    }
                }
                return dataSet.Tables[0];
            }
            catch(Exception ex)
            {
                throw new Exception("Error getting Cancelled Reservations Data: " + ex);
            }
        }

        /// <summary>
        /// Returns one row per transaction matching getSQLFilter on an inactive reservation,
        /// ordered by reservation. Its detail rows sit alongside the per-reservation summary from
        /// GetCancelledReservationsData.
        /// </summary>
        public static async Task<DataTable> GetCancelledResersWithActiveTrans()
        {
            DataSet dataSet = new DataSet();
            try
            {
                string Query = "SELECT  SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.ProductID, SdTransactions.Comments, SdTransactions.AccountID, SdTransactions.IsCashSale, (SdTransactions.Tax1), "+
                                " SdTransactions.Amount, SdTransactions.UserID FROM SdReservations WITH (NOLOCK) INNER JOIN SdTransactions WITH (NOLOCK) ON SdReservations.ReservationID=SdTransactions.ReservationID WHERE SdReservations.IsActive="+DatabaseHandler.SQLBoolean(false)+
                                " AND "+getSQLFilter()+" ORDER BY SdTransactions.ReservationID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(Query);
                    using (DbDataAdapter dataAdapter = await DB.CreateAdapter())
                    {
                        dataAdapter.Fill(dataSet);
                    }
                }
                return dataSet.Tables[0];
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting Cancelled Reservations With Active Transactions Data: " + ex);
            }
        }
 
        /// <summary>
        /// Returns true when any reservation uses rate name pRemoveID and also has pOtherAccID as
        /// its Other_AccountID.
        /// </summary>
        public static async Task<Boolean> CheckIfRateLinkedToReser(int pRemoveID, int pOtherAccID)
        {
            return await DBUtils.Exists("SdReservations", "WHERE RateNameID =" + pRemoveID.ToString() +
                " AND Other_AccountID =" + pOtherAccID.ToString());
        }
        /// <summary>
        /// Sets the KeyCardCreated flag on one reservation. The number of affected rows is not
        /// checked, so an unknown ID completes without error.
        /// </summary>
        public static async Task SetReservationKeyCardCreatedTrue(int pReservationID)
        {
            try
            {
                string Query = "UPDATE SdReservations SET KeyCardCreated=" + DatabaseHandler.SQLBoolean(true) + " WHERE ReservationID = " + pReservationID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(Query);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { throw new Exception("Could not update the reservations KeyCardCreated: ", ex); }
        }

        /**
         * Checks out all active provisional, confirmed, in-house and active-out reservations whose DateDepart is older than the selected date.
         * Reservations that still have uninvoiced transactions are set to active out, all others to checked out.
         * 
         * @params pDateDepart departure date selected to checkout all reservations older than this date.
         * 
         * @params pActiveUserID is the userID for the user that ran the check-out.
         * 
         * @returns checkedOutReservations object with checkout statistics.
         */
        public static async Task<CheckedOutPastReservationsModel> CheckOutPastReservations(DateTime pDateDepart, int pActiveUserID)
        {
            DataTable dt = new DataTable();
            CheckedOutPastReservationsModel checkedOutReservations = new CheckedOutPastReservationsModel();
            // Keys are StringBuilder instances, which compare by reference, so every log entry is
            // distinct even when two texts match. The value is the reservation ID the log refers
            // to. Logs are written only after all status updates have run.
            Dictionary<StringBuilder, int> activityLogs = new Dictionary<StringBuilder, int>();

            // Not wrapped in using, because the same handler must serve both the read and the
            // transaction. It is disposed in the finally block.
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = null;

            try
            {
                // Returns one row per active reservation, with at least one HaveAccount contact,
                // that is provisional, confirmed, in house or active out and departs before the
                // cut-off. An uninvoiced transaction here is one that is not cancelled, has no
                // payment type, has no account, is not a deposit or cash float expense, and has no
                // live link to a live invoice. The count is joined once per contact row, so the
                // SUM multiplies it by the number of contacts; only whether it is above zero is
                // used.
                DB.CreateCommand("SELECT R.ReservationID, R.ReservationStatusID, COALESCE(SUM(Uninvoiced), 0) AS TotalUninvoiced FROM SxReservationContacts C WITH (NOLOCK) " +
                    "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = C.ReservationID  LEFT JOIN " +
                    "(SELECT T.ReservationID, COUNT(*) AS Uninvoiced FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SxInvoiceTransaction X WITH (NOLOCK) ON T.TransactionID = X.TransactionID " +
                    "LEFT JOIN SdInvoices I WITH (NOLOCK) ON X.InvoiceID = I.InvoiceID WHERE T.Cancel_TransactionID IS NULL AND (T.ExpenseTypeID IS NULL OR (T.ExpenseTypeID <> " + ((int)ExpenseType.Deposit) +
                    " AND T.ExpenseTypeID <> " + ((int)ExpenseType.CashFloat) + ")) AND T.PaymentTypeID IS NULL AND T.AccountID IS NULL " +
                    "AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " AND X.InvoiceID IN (SELECT I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE i.IsCancelled = " +
                        DatabaseHandler.SQLBoolean(false) + ")) GROUP BY T.ReservationID) AS UninvoicedCount ON R.ReservationID = UninvoicedCount.ReservationID " +
                    "WHERE C.HaveAccount = " + DatabaseHandler.SQLBoolean(true) + " " +
                    "AND C.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE (Group_ReservationID IS NOT NULL AND Group_ReservationID = R.ReservationID) " +
                    "OR ReservationID = R.ReservationID AND IsActive = " + DatabaseHandler.SQLBoolean(true) + ") AND (ReservationStatusID IN (" +
                        ((int)ResStatus.Provisional) + ", " + ((int)ResStatus.Confirmed) + ", " + ((int)ResStatus.InHouse) + ", " + ((int)ResStatus.ActiveOut) + ")) " +
                    "AND DateDepart < @DateDepart AND IsActive = " + DatabaseHandler.SQLBoolean(true) + " GROUP BY R.ReservationID, R.ReservationStatusID;");
                // A timeout of 0 removes the command time limit, so a large backlog cannot time
                // out this query.
                DB.SetCommandTimeout(0);
                // Only the date part is used. A cut-off of the 15th at 14:30 selects departures
                // before midnight at the start of the 15th.
                DB.AddParameter("@DateDepart", DbType.DateTime, pDateDepart.Date, ParameterDirection.Input);
                
                using (DbDataReader sqlRead = await DB.ExecuteReader(true))
                {
                    // The rows are fully loaded and the reader is closed before the transaction
                    // starts on the same handler.
                    dt.Load(sqlRead);
                }
                
                String Query = string.Empty;
                if (dt.Rows != null)
                {
                    // The transaction starts even when no rows were found. In that case the
                    // summary log is still written, committed, and Saved is returned as true.
                    dbTran = await DB.BeginTransaction();
                    foreach (DataRow row in dt.Rows)
                    {
                        int reservationID = System.Convert.ToInt32(row[0]);
                        int prevReservationStatusID = System.Convert.ToInt32(row[1]);
                        int totalUninvoicedTrans = System.Convert.ToInt32(row[2]);
                        // Any uninvoiced transaction keeps the reservation active out. For
                        // example, a total of 3 gives ActiveOut and a total of 0 gives CheckedOut.
                        int reservationStatus = totalUninvoicedTrans > 0 ? (int)ResStatus.ActiveOut : (int)ResStatus.CheckedOut;

                        Query = "UPDATE SdReservations SET ReservationStatusID=" + reservationStatus + " WHERE ReservationID=" + reservationID;
                        DB.CreateCommand(Query, dbTran);
                        // Counts and logs are produced only when the update actually changed a
                        // row.
                        if (await DB.ExecuteNonQuery() > 0)
                        {
                            // Calculating how many actve outs and checked outs in total
                            if (reservationStatus == (int)ResStatus.ActiveOut && prevReservationStatusID != (int)ResStatus.ActiveOut)
                                checkedOutReservations.ActiveOut++;
                            // A reservation that was already active out and still has uninvoiced
                            // items is updated and logged again but not counted. Checked-out
                            // results are always counted.
                            if (reservationStatus == (int)ResStatus.CheckedOut)
                                checkedOutReservations.CheckedOut++;

                            // Preparing activity log.
                            StringBuilder activity = new StringBuilder();
                            activity.Append("Reservation status changed from ");
                            // The query restricts statuses to these four cases, so the "from" name
                            // is always filled in.
                            switch (prevReservationStatusID)
                            {
                                case (int)ResStatus.Provisional:
                                    activity.Append("Provisional");
                                    break;
                                case (int)ResStatus.Confirmed:
                                    activity.Append("Confirmed");
                                    break;
                                case (int)ResStatus.InHouse:
                                    activity.Append("In House");
                                    break;
                                case (int)ResStatus.ActiveOut:
                                    activity.Append("Active Out");
                                    break;
                            }
                            activity.Append(" to " + (reservationStatus == (int)ResStatus.CheckedOut ? "Checked Out" : "Active Out")
                                + " using the Check-out Reservations function.");
                            activityLogs.Add(activity, reservationID);
                        }
                    }
                    // All DB operations are done.
                    checkedOutReservations.Saved = true;

                    // Saving Activity logs.
                    foreach (var log in activityLogs)
                    {
                        // The logs use the same handler and transaction, so a failure rolls them
                        // back together with the status changes.
                        await SdlActivityLog.AddActivity(log.Key.ToString(), ActivityCategory.Reservation, log.Value, pActiveUserID, DB, dbTran);
                    }
                    // The escaped slash prints a literal '/' whatever the culture. This summary
                    // entry uses category Other and -1 instead of a reservation ID.
                    await SdlActivityLog.AddActivity("All reservations older than " + String.Format("{0:dd\\/MM\\/yyyy}", pDateDepart) + " were checked out " +
                        "using the Check-out Reservations function.", ActivityCategory.Other, -1, pActiveUserID, DB, dbTran);
                    // Saved is set before this commit, but if the commit throws, the catch
                    // rethrows and the model is never returned.
                    dbTran.Commit();
                }
            }
            catch (Exception err)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RevenueCenterPos, "", err);
                // dbTran is null when the failure happened before the transaction began. The
                // Connection check skips Rollback on a transaction that is no longer attached to a
                // connection.
                if (dbTran?.Connection != null) dbTran.Rollback();
                throw new System.Exception("Could not check out reservations", err);
            }
            finally
            {
                // The transaction is disposed before the handler that owns its connection.
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return checkedOutReservations;

        }
    }
}
