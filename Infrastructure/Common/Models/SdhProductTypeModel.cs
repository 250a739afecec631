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
        public ProductTypeTypes ProductTypeType { get; set; }
        public int ProductTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public bool IsConference { get; set; }
        public bool IsConferenceRoom { get; set; }
        public bool Is24Hours { get; set; }
        public bool IsGhostRoom { get; set; }
        public bool AlwaysVisible { get; set; }
        public int MaxPax { get; set; }
    }
}
