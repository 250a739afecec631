using System;

namespace BelraBex
{
    /// <summary>
    /// The product types of the venue.
    /// </summary>
    public class SdhProductType
    {
        /// <summary>
        /// Whether the product type holds no accommodation.
        /// </summary>
        public static bool IsTypeNonAccommodation(int pProductTypeID)
        {
            throw new NotImplementedException();
        }
    }
}
