/*
 * Holds one discount of a channel property: its amount, name, type, category, threshold and active
 * flag, and a start and end date with a seasonal flag.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A discount on a channel.
    /// </summary>
    public struct ChannelDiscount
    {
        public decimal Amount;
        public int ChannelPropertyID;
        public int DiscountID;
        public DateTime EndDate;
        public bool IsActive;
        public string Name;
        public bool Seasonal;
        public DateTime StartDate;
        public string Type;
        public string Category;
        public int VenueID;
        public int Threshold;
    }
}
