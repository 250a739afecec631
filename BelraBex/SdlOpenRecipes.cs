using System;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// The recipes that the server keeps open in memory.
    /// </summary>
    public class SdlOpenRecipes
    {
        /// <summary>
        /// Forgets them all.
        /// </summary>
        public static Task RemoveAllRecipes()
        {
            return SdhQuery.Execute("DELETE FROM SdlOpenRecipes");
        }
    }
}
