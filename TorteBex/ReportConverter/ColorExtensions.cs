using System;
using System.Drawing;

namespace TorteBex.ReportConverter
{
    /// <summary>
    /// Writes a colour as the client's report viewer reads it.
    /// </summary>
    public static class ColorExtensions
    {
        public static string ToHtmlColor(this Color pColor)
        {
            return ColorTranslator.ToHtml(pColor);
        }
    }
}
