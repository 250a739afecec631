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
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT DateArrival,DateDepart,IsWaitlist FROM SdQuotes WITH (NOLOCK) WHERE QuoteID=@QuoteID");
                DB.AddParameter("@QuoteID", System.Data.DbType.Int32, pQuoteID);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (!await SQLdta.ReadAsync()) throw new Exception("Quote " + pQuoteID + " was not found");
                    return new SdhQuoteModel { DateArrival = await DB.SQLGetDateTime(SQLdta, 0), DateDeparture = await DB.SQLGetDateTime(SQLdta, 1), IsWaitlist = await DB.SQLGetBoolean(SQLdta, 2) };
                }
            }
        }
    }
}
