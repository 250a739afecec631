/*
 * Reads one quote's arrival date, departure date and waitlist flag from SdQuotes by its ID into an
 * SdhQuoteModel, and raises an exception rather than returning null when no row matches.
 */
using DatabaseHandlers;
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
            // SdhQuery.First gives null when no row is read, so the ?? throw turns a missing quote
            // into an exception that names its ID.
            return await SdhQuery.First("SELECT DateArrival,DateDepart,IsWaitlist FROM SdQuotes WITH (NOLOCK) WHERE QuoteID=@QuoteID",
                async (DB, SQLdta) => new SdhQuoteModel { DateArrival = await DB.SQLGetDateTime(SQLdta, 0), DateDeparture = await DB.SQLGetDateTime(SQLdta, 1), IsWaitlist = await DB.SQLGetBoolean(SQLdta, 2) },
                null, "@QuoteID", pQuoteID) ?? throw new Exception("Quote " + pQuoteID + " was not found");
        }
    }
}
