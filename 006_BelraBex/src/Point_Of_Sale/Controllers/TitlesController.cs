using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// The titles as the POS reads them.
    /// </summary>
    public class TitlesController
    {
        /// <summary>
        /// The titles of the lookup list.
        /// </summary>
        public static List<SdlLookupElement> GetPOSLookupTitles()
        {
            throw new NotImplementedException();
        }
    }
}
