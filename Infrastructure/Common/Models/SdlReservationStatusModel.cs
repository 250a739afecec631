/*
 * Holds a reservation status with its description, active flag, and font and fill colours.
 */
using System.Drawing;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A row of SdlReservationStatuses.
    /// </summary>
    public class SdlReservationStatusModel
    {
        public int ReservationStatusID { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// System.Drawing.Color is a struct, so a colour that is not set equals Color.Empty.
        /// </summary>
        public Color FontColor { get; set; }
        public Color FillColor { get; set; }
    }
}
