using System;

namespace BelraBex
{
    /// <summary>
    /// Products and what kind they are.
    /// </summary>
    public class SdhProduct
    {
        public static bool IsConference(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static bool IsAccommodation(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static bool IsNonAccommodation(int pProductID)
        {
            throw new NotImplementedException();
        }
    }
}
