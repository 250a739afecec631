/*
 * Reads and updates group reservations in SdReservations, where a group is a master reservation
 * plus the members whose Group_ReservationID points to it. Changes to the whole group (billing
 * target, shared details, tentative state) all go through runGroupUpdate, which selects the group
 * by one ID. The rooming-list save loads the master first. For each row it then loads or clones a
 * reservation, checks that the room is free, resolves a guest contact and saves through
 * SdhReservation.Save, collecting messages instead of stopping at the first failure. LoadGroups
 * lists the groups arriving on a day with their member room and adult counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    /// <summary>
    /// The group reservations: a master folio (Group_ReservationID its own ReservationID) and the
    /// member reservations whose Group_ReservationID is the master's.
    /// </summary>
    public class SdhGroupReservation
    {
        private const string mGroupWhere = " WHERE (Group_ReservationID=@GroupID OR ReservationID=@GroupID)";

        /// <summary>
        /// Joins pSet, the group filter and pAndWhere into one UPDATE and returns the number of
        /// rows affected. pSet and pAndWhere go into the SQL text as they are, so they carry column
        /// and parameter names only, with the values bound through pParams.
        /// </summary>
        private static async Task<int> runGroupUpdate(string pSet, int pGroupResID, string pAndWhere = "", Action<IDatabase> pParams = null)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("UPDATE SdReservations SET " + pSet + mGroupWhere + pAndWhere);
                DB.AddParameter("@GroupID", DbType.Int32, pGroupResID);
                // pParams is optional; without it only @GroupID is bound, so pSet and pAndWhere
                // must then name no other parameter.
                pParams?.Invoke(DB);
                return await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves the charges of the group pGroupResID to or from its master folio.
        /// </summary>
        public static async Task ChangeGroupAllocation(int pGroupResID, bool pChargeMaster)
        {
            // The group's billing setting, on the master and every member; the charges follow it
            // in SdhTransaction.ChangeGroupAllocation.
            await runGroupUpdate("ChargeMaster=@ChargeMaster", pGroupResID, "", DB => DB.AddParameter("@ChargeMaster", DbType.Boolean, pChargeMaster));
        }

        /// <summary>
        /// Saves the rooming list of the group.
        /// </summary>
        public static async Task<MessagesResponseStruct> SaveRoomingListData(RoomingListSaveDataStruct pRoomingListData)
        {
            List<string> lMessages = new List<string>();
            // Load takes a one-element list; Find(R => true) yields its first model, or null when
            // nothing loaded, which gives the not-found response below instead of an exception.
            SdhReservationModel lMaster = (await SdhReservation.Load(new List<int> { pRoomingListData.GroupReservationID })).Find(R => true);
            if (lMaster == null)
            {
                return new MessagesResponseStruct { Result = false, Messages = new List<string> { "Group reservation " + pRoomingListData.GroupReservationID + " was not found." } };
            }
            // A null Rows list counts as empty, so the method then returns Result true with no
            // messages.
            foreach (RoomingListRow lRow in pRoomingListData.Rows ?? new List<RoomingListRow>())
            {
                SdhReservationModel lRes;
                // An existing reservation is accepted only if it is the master itself or a member
                // whose GroupReservationFolio is the master's ID; anything else, including a load
                // that returns Saved false, is reported and skipped.
                if (lRow.ReservationID > 0)
                {
                    lRes = await SdhReservation.Load(lRow.ReservationID);
                    if (!lRes.Saved || (lRes.GroupReservationFolio != lMaster.ReservationID && lRes.ReservationID != lMaster.ReservationID))
                    {
                        lMessages.Add("Reservation " + lRow.ReservationID + " is not of this group.");
                        continue;
                    }
                }
                else
                {
                    // A new room of the group: the group's stay, rate, accounts and status.
                    lRes = lMaster.Clone();
                    // The clone keeps the master's dates, rate, accounts and status. These resets
                    // make Save create a new reservation with no room, no guest and no totals,
                    // tied to the master through GroupReservationFolio.
                    lRes.ReservationID = 0;
                    lRes.ContactID = 0;
                    lRes.ProductID = 0;
                    lRes.Contacts = null;
                    lRes.Saved = false;
                    lRes.DateCreated = Methods.GetCurrentDate();
                    lRes.GroupReservationFolio = lMaster.ReservationID;
                    lRes.AccommodationTotal = 0;
                    lRes.DepositAmount = 0;
                }
                // The room changes only when the row names a different product, checked over the
                // reservation's own dates. An unavailable room skips the whole row, so its adults
                // and guest are not saved either. A new row with ProductID 0 is saved without a
                // room.
                if (lRow.ProductID > 0 && lRow.ProductID != lRes.ProductID)
                {
                    if (!await SdhReservation.IsAvailable(lRes.DateArrival, lRes.DateDeparture, lRow.ProductID))
                    {
                        lMessages.Add(SdhProduct.GetProductName(lRow.ProductID) + " is not available for " + guestName(lRow) + ".");
                        continue;
                    }
                    lRes.ProductID = lRow.ProductID;
                }
                // Adults is kept when the row gives 0 or less, but Child1 is always overwritten,
                // even with 0.
                if (lRow.Adults > 0) lRes.Adults = lRow.Adults;
                lRes.Child1 = lRow.Child1;
                // The contact is resolved only when the row has a name; otherwise the reservation
                // keeps its contact, which is 0 for a new room.
                if (!string.IsNullOrWhiteSpace(lRow.FirstName) || !string.IsNullOrWhiteSpace(lRow.LastName))
                {
                    lRes.ContactID = await guestContact(lRes.ContactID, lRow, lRes.VenueID);
                }
                // The model returned by Save replaces lRes. A failed save adds a message and the
                // loop goes on, so rows saved before it stay saved.
                lRes = await SdhReservation.Save(lRes, pRoomingListData.ActiveUserID);
                if (!lRes.Saved) lMessages.Add("The room of " + guestName(lRow) + " was not saved.");
            }
            // Result is true only when no row produced a message.
            return new MessagesResponseStruct { Result = lMessages.Count == 0, Messages = lMessages };
        }

        private static string guestName(RoomingListRow pRow)
        {
            // Missing names count as empty, and Trim drops the extra space: FirstName "Ann" with a
            // null LastName gives "Ann".
            return ((pRow.FirstName ?? "") + " " + (pRow.LastName ?? "")).Trim();
        }

        /// <summary>
        /// The contact pContactID when it bears the row's name, else a new contact of that name.
        /// </summary>
        private static async Task<int> guestContact(int pContactID, RoomingListRow pRow, int pVenueID)
        {
            string lTable = SdlCache.GetSharedTableName("SdContacts");
            // The current contact is reused only when both names match exactly, with null compared
            // as empty on both sides. Any other name inserts a new contact, so renaming a row's
            // guest never edits the old contact.
            if (pContactID > 0)
            {
                if (Convert.ToInt32(await SdhQuery.Scalar("SELECT COUNT(*) FROM " + lTable + " WITH (NOLOCK) WHERE ContactID=@ContactID AND ISNULL(FirstName,'')=@FirstName AND ISNULL(LastName,'')=@LastName",
                    "@ContactID", pContactID, "@FirstName", pRow.FirstName ?? "", "@LastName", pRow.LastName ?? "")) > 0) return pContactID;
            }
            // The new ID is taken from the sequence before the insert; the contact is stored
            // active with the row's names and email, with nulls stored as NULL.
            int lContactID = await SdlSequence.GetNextValue(lTable);
            await SdhQuery.Execute("INSERT INTO " + lTable + " (ContactID,VenueID,FirstName,LastName,EmailAddress,DateCreated,IsActive) VALUES (@ContactID,@VenueID,@FirstName,@LastName,@Email,@Now," + DatabaseHandler.SQLBoolean(true) + ")",
                "@ContactID", lContactID, "@VenueID", SdhTransaction.dbID(pVenueID), "@FirstName", (object)pRow.FirstName ?? DBNull.Value, "@LastName", (object)pRow.LastName ?? DBNull.Value, "@Email", (object)pRow.EmailAddress ?? DBNull.Value, "@Now", Methods.GetCurrentDate());
            return lContactID;
        }

        /// <summary>
        /// Copies the group's details to its members.
        /// </summary>
        public static async Task<bool> SaveGroupDetailsToMembers(int pGroupResID, int pActiveUserID, GroupDetailsSaveData pGroupDetails)
        {
            // UserID is always set; every other column is added only when its value is given, so a
            // null field leaves the members' value unchanged. Remarks is set whenever it is
            // non-null, so an empty string clears it.
            List<string> lSet = new List<string> { "UserID=@UserID" };
            if (pGroupDetails.DateArrival.HasValue) lSet.Add("DateArrival=@DateArrival");
            if (pGroupDetails.DateDeparture.HasValue) lSet.Add("DateDepart=@DateDepart");
            if (pGroupDetails.RateNameID.HasValue) lSet.Add("RateNameID=@RateNameID");
            if (pGroupDetails.AgentID.HasValue) lSet.Add("Agent_AccountID=@AgentID");
            if (pGroupDetails.OtherAccID.HasValue) lSet.Add("Other_AccountID=@OtherAccID");
            if (pGroupDetails.MarketCatID.HasValue) lSet.Add("MarketCategoryID=@MarketCatID");
            if (pGroupDetails.Remarks != null) lSet.Add("Remarks=@Remarks");
            // The members that are still to come or in house; the master has its own save.
            int lRows = await runGroupUpdate(string.Join(",", lSet), pGroupResID,
                " AND ReservationID<>@GroupID AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND ISNULL(ReservationStatusID,0)<>" + (int)ReservationStatus.CheckedOut, DB =>
            {
                DB.AddParameter("@UserID", DbType.Int32, SdhTransaction.dbID(pActiveUserID));
                // Every parameter is bound whether or not its column was added to the SET list;
                // the ones that were not added go unused.
                DB.AddParameter("@DateArrival", DbType.DateTime, (object)pGroupDetails.DateArrival ?? DBNull.Value);
                DB.AddParameter("@DateDepart", DbType.DateTime, (object)pGroupDetails.DateDeparture ?? DBNull.Value);
                DB.AddParameter("@RateNameID", DbType.Int32, SdhTransaction.dbID(pGroupDetails.RateNameID ?? 0));
                DB.AddParameter("@AgentID", DbType.Int32, SdhTransaction.dbID(pGroupDetails.AgentID ?? 0));
                DB.AddParameter("@OtherAccID", DbType.Int32, SdhTransaction.dbID(pGroupDetails.OtherAccID ?? 0));
                DB.AddParameter("@MarketCatID", DbType.Int32, SdhTransaction.dbID(pGroupDetails.MarketCatID ?? 0));
                DB.AddParameter("@Remarks", DbType.String, (object)pGroupDetails.Remarks ?? DBNull.Value);
            });
            return lRows > 0;
        }

        /// <summary>
        /// The groups arriving on pDateArrive.
        /// </summary>
        public static Task<List<GroupInfo>> LoadGroups(DateTime pDateArrive)
        {
            // A group row is one that is its own Group_ReservationID, or one that other rows point
            // to. Rooms counts its active members without the master, and Adults sums their adults
            // (0 when there are none). The [@Day, @Next) window covers the whole calendar day of
            // pDateArrive, whatever its time.
            return SdhQuery.Items("SELECT G.ReservationID,G.GroupName,G.DateArrival,G.DateDepart,(SELECT COUNT(*) FROM SdReservations M WITH (NOLOCK) WHERE M.Group_ReservationID=G.ReservationID AND M.ReservationID<>G.ReservationID AND M.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")," +
                "(SELECT ISNULL(SUM(M.Adults),0) FROM SdReservations M WITH (NOLOCK) WHERE M.Group_ReservationID=G.ReservationID AND M.ReservationID<>G.ReservationID AND M.IsActive=" + DatabaseHandler.SQLBoolean(true) + "),G.IsTentative " +
                "FROM SdReservations G WITH (NOLOCK) WHERE G.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND G.DateArrival>=@Day AND G.DateArrival<@Next AND (G.Group_ReservationID=G.ReservationID OR EXISTS (SELECT 1 FROM SdReservations M WITH (NOLOCK) WHERE M.Group_ReservationID=G.ReservationID AND M.ReservationID<>G.ReservationID)) ORDER BY G.GroupName,G.ReservationID",
                async (DB, SQLdta) => new GroupInfo
                {
                    GroupReservationID = await DB.SQLGetId(SQLdta, 0), GroupName = await DB.SQLGetString(SQLdta, 1), DateArrival = await DB.SQLGetDateTime(SQLdta, 2), DateDeparture = await DB.SQLGetDateTime(SQLdta, 3),
                    Rooms = await DB.SQLGetInt(SQLdta, 4), Adults = await DB.SQLGetInt(SQLdta, 5), IsTentative = await DB.SQLGetBoolean(SQLdta, 6)
                }, "@Day", pDateArrive.Date, "@Next", pDateArrive.Date.AddDays(1));
        }

        /// <summary>
        /// Makes the group tentative or not.
        /// </summary>
        public static async Task<bool> ChangeGroupTentative(int pResID, int pGroupResID, bool pIsTentative, bool pStatusChanged)
        {
            // The whole group (or the one reservation when it has none); with pStatusChanged a
            // tentative group goes back to reserved and a firm one to confirmed.
            string lSet = "IsTentative=@Tentative" + (pStatusChanged ? ",ReservationStatusID=@Status" : "");
            // With pGroupResID 0 or less the filter falls back to pResID, which matches that
            // reservation and any rows pointing to it. Only active rows change, the master
            // included, and the result is true when at least one row changed.
            return await runGroupUpdate(lSet, pGroupResID > 0 ? pGroupResID : pResID, " AND IsActive=" + DatabaseHandler.SQLBoolean(true), DB =>
            {
                DB.AddParameter("@Tentative", DbType.Boolean, pIsTentative);
                // @Status is bound even when pStatusChanged leaves it out of the SET list.
                DB.AddParameter("@Status", DbType.Int32, pIsTentative ? (int)ReservationStatus.reserved : (int)ReservationStatus.Confirmed);
            }) > 0;
        }
    }
}
