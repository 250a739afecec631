using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The group reservations.
    /// </summary>
    public class SdhGroupReservation
    {
        /// <summary>
        /// Moves the charges of the group pGroupResID to or from its master folio.
        /// </summary>
        public static async Task ChangeGroupAllocation(int pGroupResID, bool pChargeMaster)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the rooming list of the group.
        /// </summary>
        public static Task<MessagesResponseStruct> SaveRoomingListData(RoomingListSaveDataStruct pRoomingListData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the group's details to its members.
        /// </summary>
        public static Task<bool> SaveGroupDetailsToMembers(int pGroupResID, int pActiveUserID, GroupDetailsSaveData pGroupDetails)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The groups arriving on pDateArrive.
        /// </summary>
        public static Task<List<GroupInfo>> LoadGroups(DateTime pDateArrive)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Makes the group tentative or not.
        /// </summary>
        public static Task<bool> ChangeGroupTentative(int pResID, int pGroupResID, bool pIsTentative, bool pStatusChanged)
        {
            throw new NotImplementedException();
        }
    }
}
