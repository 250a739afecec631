using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The quotes.
    /// </summary>
    public class SdhQuote
    {
        /// <summary>
        /// Loads the quote pQuoteID for the application pAppType.
        /// </summary>
        public static async Task<SdhQuoteModel> Load(int pQuoteID, ShAppTypes pAppType)
        {
            throw new NotImplementedException();
        }
    }
}
