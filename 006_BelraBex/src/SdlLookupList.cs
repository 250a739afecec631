using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// A lookup list (titles, revenue centres, ...) and its search.
    /// </summary>
    public class SdlLookupList
    {
        public List<SdlLookupElement> List { get; set; }

        /// <summary>
        /// The name of the element with the ID in the list.
        /// </summary>
        public static string Search(int pID, List<SdlLookupElement> pList)
        {
            throw new NotImplementedException();
        }
    }
}
