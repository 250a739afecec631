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

        /// <summary>
        /// The text of the resource key in the user's language.
        /// </summary>
        public static string Translate(this string pKey)
        {
            throw new NotImplementedException();
        }
    }
}
