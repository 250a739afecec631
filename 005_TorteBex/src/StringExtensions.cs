using System;

namespace TorteBex
{
    /// <summary>
    /// Text helpers of the reports.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The text cut to at most pMaxLength characters.
        /// </summary>
        public static string Truncate(this string pText, int pMaxLength)
        {
            throw new NotImplementedException();
        }
    }
}
