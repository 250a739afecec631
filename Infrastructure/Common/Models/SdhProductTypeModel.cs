/*
 * Carries one product type's settings as plain properties: capacity, descriptions, a display time,
 * the ProductTypeTypes value, and flags for accommodation, conference and round-the-clock use.
 */
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product type (category) of the venue, a row of SdlProductTypes.
    /// </summary>
    public class SdhProductTypeModel
    {
        public int ProductTypeID { get; set; }
        public bool IsActive { get; set; }
        public bool Is24Hours { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int MaxPax { get; set; }
        public string ChildPolicy { get; set; }
        public string VideoLink { get; set; }
        /// <summary>
        /// DisplayDateTime is a value type, so when it is not set it holds DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime DisplayDateTime { get; set; }
        public bool AlwaysVisible { get; set; }
        public string InternetDescription { get; set; }
        /// <summary>
        /// ProductTypeType and the Is* flags are separate properties, and nothing in this class
        /// keeps them consistent with each other.
        /// </summary>
        public ProductTypeTypes ProductTypeType { get; set; }
        public bool IsAccommodation { get; set; }
        public bool IsConference { get; set; }
        public bool IsConferenceRoom { get; set; }
        public bool IsGhostRoom { get; set; }
    }
}
