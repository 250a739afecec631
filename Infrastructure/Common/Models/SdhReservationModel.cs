/*
 * Holds one reservation's data: dates, guest counts, deposit terms, rate, status, linked contacts
 * and flags. A reservation is built either empty or for a venue, and Clone copies it field by
 * field. OriginalClass can hold a second instance of the same type, and nothing in this class
 * assigns it.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhReservationModel
    {
        public SdhReservationModel()
        {
        }

        /// <summary>
        /// A new reservation of the venue pVenueID.
        /// </summary>
        public SdhReservationModel(int pVenueID)
        {
            VenueID = pVenueID;
        }

        /// <summary>
        /// A shallow copy of this reservation.
        /// </summary>
        public SdhReservationModel Clone()
        {
            // MemberwiseClone copies each field as it stands, so the clone shares the same
            // Contacts list and OriginalClass object with the source. Adding a contact through
            // either copy therefore shows up in both.
            return (SdhReservationModel)MemberwiseClone();
        }

        public decimal AccommodationTotal { get; set; }
        /// <summary>
        /// Guest counts are shorts, so each one is limited to 32767.
        /// </summary>
        public short Adults { get; set; }
        public int AgentID { get; set; }
        /// <summary>
        /// DateTime fields that are not set hold DateTime.MinValue rather than null, so an unset
        /// date is found by comparing it with that value.
        /// </summary>
        public DateTime AutoCancelDate { get; set; }
        public DateTime CancelDate { get; set; }
        public bool ChargeMaster { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public bool CommissionRecalc { get; set; }
        public int ConfResID { get; set; }
        public int ContactID { get; set; }
        public bool CustomDeposit { get; set; }
        public int CustomRateID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateDeparture { get; set; }
        public decimal DepositAmount { get; set; }
        public DateTime DepositDate { get; set; }
        public int DepositDateType { get; set; }
        public int DepositNoDays { get; set; }
        /// <summary>
        /// DepositPercentage is a float, while the deposit and accommodation amounts are decimals,
        /// so any arithmetic that mixes them needs an explicit cast.
        /// </summary>
        public float DepositPercentage { get; set; }
        public bool ForceLongStayRule { get; set; }
        public int GroupReservationFolio { get; set; }
        public bool Is24Hours { get; set; }
        public bool IsActive { get; set; }
        public bool IsAutoCancel { get; set; }
        public bool IsConfRoom { get; set; }
        public bool IsConference { get; set; }
        public SdhReservationModel OriginalClass { get; set; }
        public int OtherAccID { get; set; }
        public int ProductID { get; set; }
        public int RateNameID { get; set; }
        public int ReservationID { get; set; }
        public int ReservationStatusID { get; set; }
        public bool Saved { get; set; }
        public int VenueID { get; set; }
        public int BookedByContactID { get; set; }
        public bool IsTempStorage { get; set; }
        public string Remarks { get; set; }
        public int PaymentContactID { get; set; }
        public int ReferalID { get; set; }
        public int MarketCatID { get; set; }
        public int ReservationText3ID { get; set; }
        public string UserText1 { get; set; }
        public string UserText3 { get; set; }
        public List<SdlContactModel> Contacts { get; set; }
    }
}
