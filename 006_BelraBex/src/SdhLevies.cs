using System;

namespace BelraBex
{
    /// <summary>
    /// The levies charged on products.
    /// </summary>
    public class SdhLevies
    {
        public static string GetLevyName(int pLevyID)
        {
            throw new NotImplementedException();
        }
    }
}
