/*
 * Holds one venue's settings on one channel as plain auto-properties with no logic. These are up
 * to four rate slots, each spread across numbered properties, plus commission, deposit, currency
 * and notification settings and a list of rate structs.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Structs;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A venue's settings on one channel.
    /// </summary>
    public class OnlineVenueChannelModel
    {
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        /// <summary>
        /// The rate slots run in parallel. RateNameID, RateName, IncludedPriceText, SpecialsApply,
        /// MinimumStay, CloseOnArrival and CloseOnDeparture with no suffix make up slot one, and
        /// the 2, 3 and 4 suffixes make up the others. Changing a slot means setting each of its
        /// seven properties, because nothing groups them.
        /// </summary>
        public int RateNameID { get; set; }
        public int RateNameID2 { get; set; }
        public int RateNameID3 { get; set; }
        public int RateNameID4 { get; set; }
        public string RateName { get; set; }
        public string RateName2 { get; set; }
        public string RateName3 { get; set; }
        public string RateName4 { get; set; }
        public string IncludedPriceText { get; set; }
        public string IncludedPriceText2 { get; set; }
        public string IncludedPriceText3 { get; set; }
        public string IncludedPriceText4 { get; set; }
        public int IntegratorID { get; set; }
        /// <summary>
        /// CommissionPerc is a float while CommAmount and DepositPerc are decimals, so converting
        /// between them needs an explicit cast.
        /// </summary>
        public float CommissionPerc { get; set; }
        public decimal CommAmount { get; set; }
        public bool CommMonthly { get; set; }
        public decimal DepositPerc { get; set; }
        public string CurrencySymbol { get; set; }
        public int CurrencyNumber { get; set; }
        public int FacebookPageID { get; set; }
        public bool SpecialsApply { get; set; }
        public bool SpecialsApply2 { get; set; }
        public bool SpecialsApply3 { get; set; }
        public bool SpecialsApply4 { get; set; }
        public bool SaveComms { get; set; }
        public bool AcceptedContract { get; set; }
        /// <summary>
        /// Rates stays null unless it is assigned.
        /// </summary>
        public List<VenueChannelRatesStruct> Rates { get; set; }
        public bool SMSVenue { get; set; }
        public bool SMSGuest { get; set; }
        public bool EmailVenue { get; set; }
        public bool EmailGuest { get; set; }
        public string MobileNo { get; set; }
        /// <summary>
        /// Emails and MobileNo are single strings, and their format is not checked.
        /// </summary>
        public string Emails { get; set; }
        public int MinimumStay { get; set; }
        public int MinimumStay2 { get; set; }
        public int MinimumStay3 { get; set; }
        public int MinimumStay4 { get; set; }
        public bool CloseOnArrival { get; set; }
        public bool CloseOnArrival2 { get; set; }
        public bool CloseOnArrival3 { get; set; }
        public bool CloseOnArrival4 { get; set; }
        public bool CloseOnDeparture { get; set; }
        public bool CloseOnDeparture2 { get; set; }
        public bool CloseOnDeparture3 { get; set; }
        public bool CloseOnDeparture4 { get; set; }
    }
}
