using System;
using System.Globalization;
using System.Resources;

namespace TorteBex
{
    /// <summary>
    /// Text helpers of the reports.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The report texts (Strings.resx beside this file), by key.
        /// </summary>
        private static readonly ResourceManager mResources = new ResourceManager("TorteBex.Strings", typeof(StringExtensions).Assembly);

        /// <summary>
        /// The text cut to at most pMaxLength characters.
        /// </summary>
        public static string Truncate(this string pText, int pMaxLength)
        {
            if (string.IsNullOrEmpty(pText) || pText.Length <= pMaxLength)
            {
                return pText;
            }
            return pText.Substring(0, pMaxLength);
        }

        /// <summary>
        /// The text of the resource key in the user's language.
        /// </summary>
        public static string Translate(this string pKey)
        {
            // A key without a text in the user's language is shown as it is.
            return mResources.GetString(pKey, CultureInfo.CurrentUICulture) ?? pKey;
        }
    }
}
