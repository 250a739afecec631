/*
 * Holds an image's raw bytes together with its ID, caption, amenity and flags for main and gallery
 * use.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An image kept by the venue.
    /// </summary>
    public class SdlImageModel
    {
        /// <summary>
        /// Image is null until assigned. The setter stores the array reference, so later changes to
        /// that array show through this property.
        /// </summary>
        public byte[] Image { get; set; }
        public int BDCTagID { get; set; }
        public int ImageID { get; set; }
        public bool IsMain { get; set; }
        public string Amenity { get; set; }
        public string Caption { get; set; }
        public bool IsGalleryImage { get; set; }
    }
}
