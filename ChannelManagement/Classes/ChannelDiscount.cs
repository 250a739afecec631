/*
 * Mirrors the shared ChannelDiscount type and converts between the two in both directions. The two
 * Map overloads differ only by parameter type, so the compiler picks the direction from the
 * argument; each copies all twelve properties by name, leaving dates and Amount unchanged.
 */
using Infrastructure.Common.Enums;
using System;

namespace ChannelManagement.Classes
{
    public class ChannelDiscount
    {
        public int ChannelPropertyID { get; set; }
        public int DiscountID { get; set; }
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public bool Seasonal { get; set; }
        public bool IsActive { get; set; }
        public decimal Amount { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Threshold { get; set; }

        /// <summary>
        /// Shared-to-local conversion; Category and Threshold are copied like the rest, so a round
        /// trip through both overloads returns equal values.
        /// </summary>
        public static ChannelDiscount Map(Infrastructure.Common.PMS2WEB.Structs.ChannelDiscount pChannelDiscount)
        {
            return new ChannelDiscount
            {
                Amount = pChannelDiscount.Amount,
                ChannelPropertyID = pChannelDiscount.ChannelPropertyID,
                DiscountID = pChannelDiscount.DiscountID,
                EndDate = pChannelDiscount.EndDate,
                IsActive = pChannelDiscount.IsActive,
                Name = pChannelDiscount.Name,
                Seasonal = pChannelDiscount.Seasonal,
                StartDate = pChannelDiscount.StartDate,
                Type = pChannelDiscount.Type,
                Category = pChannelDiscount.Category,
                VenueID = pChannelDiscount.VenueID,
                Threshold = pChannelDiscount.Threshold
            };
        }

        /// <summary>
        /// Local-to-shared conversion; keep its property list in step with the overload above,
        /// because a property missing from one is reset to its default on a round trip, for example
        /// Threshold 5 coming back as 0.
        /// </summary>
        public static Infrastructure.Common.PMS2WEB.Structs.ChannelDiscount Map(ChannelDiscount pChannelDiscount)
        {
            return new Infrastructure.Common.PMS2WEB.Structs.ChannelDiscount
            {
                Amount = pChannelDiscount.Amount,
                ChannelPropertyID = pChannelDiscount.ChannelPropertyID,
                DiscountID = pChannelDiscount.DiscountID,
                EndDate = pChannelDiscount.EndDate,
                IsActive = pChannelDiscount.IsActive,
                Name = pChannelDiscount.Name,
                Seasonal = pChannelDiscount.Seasonal,
                StartDate = pChannelDiscount.StartDate,
                Type = pChannelDiscount.Type,
                Category = pChannelDiscount.Category,
                VenueID = pChannelDiscount.VenueID,
                Threshold = pChannelDiscount.Threshold
            };
        }
    }
}
