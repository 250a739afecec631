/*
 * Holds the details needed to cancel a channel reservation and converts them one way, field for
 * field, into the shared CancelChannelRes type.
 */
namespace ChannelManagement.Classes
{
    public class CancelChannelRes
    {
        public int ChannelID;
        public int VenueID;
        public int ChannelPropertyID;
        public string WebResNumber;
        public string CancelReason;
        public string CancelSubReason;
        public string MessageToGuest;
        public string MessageToChannel;
        public int ReservationID;

        /// <summary>
        /// Copies all nine fields; a field added to this class is dropped in the shared type unless
        /// it is also listed here. Strings are passed as references, so nulls stay null.
        /// </summary>
        public static Infrastructure.Common.PMS2WEB.Structs.CancelChannelRes Map(CancelChannelRes pCancelChannelRes)
        {
            return new Infrastructure.Common.PMS2WEB.Structs.CancelChannelRes
            {
                CancelReason = pCancelChannelRes.CancelReason,
                CancelSubReason = pCancelChannelRes.CancelSubReason,
                ChannelID = pCancelChannelRes.ChannelID,
                ChannelPropertyID = pCancelChannelRes.ChannelPropertyID,
                MessageToChannel = pCancelChannelRes.MessageToChannel,
                MessageToGuest = pCancelChannelRes.MessageToGuest,
                VenueID = pCancelChannelRes.VenueID,
                WebResNumber = pCancelChannelRes.WebResNumber,
                ReservationID = pCancelChannelRes.ReservationID
            };
        }
    }
}
