/*
 * Carries one cancellation of a channel reservation: the reason and sub-reason, the messages for
 * the channel and the guest, and the venue, channel, property, web and reservation IDs.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A request to cancel a channel reservation.
    /// </summary>
    public struct CancelChannelRes
    {
        public string CancelReason;
        public string CancelSubReason;
        public int ChannelID;
        public int ChannelPropertyID;
        public string MessageToChannel;
        public string MessageToGuest;
        public int VenueID;
        public string WebResNumber;
        public int ReservationID;
    }
}
