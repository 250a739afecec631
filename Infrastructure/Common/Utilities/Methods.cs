using System;

namespace Infrastructure.Common.Utilities
{
    /// <summary>
    /// Helpers that every part uses.
    /// </summary>
    public static class Methods
    {
        /// <summary>
        /// The current date and time of the venue.
        /// </summary>
        public static DateTime GetCurrentDate()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether this machine is one of the company's own.
        /// </summary>
        public static bool IsLordaliaPC()
        {
            throw new NotImplementedException();
        }
    }
}
