using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The invoice layout of the venue.
    /// </summary>
    public class SdhInvoiceLayout
    {
        /// <summary>
        /// Saves the layout.
        /// </summary>
        public static Task<SdhInvoiceLayoutModel> Save(SdhInvoiceLayoutModel pLayout)
        {
            if (pLayout == null) throw new ArgumentNullException(nameof(pLayout), "No invoice layout is loaded to save");
            return save(pLayout);
        }

        private static async Task<SdhInvoiceLayoutModel> save(SdhInvoiceLayoutModel pLayout)
        {
            // One layout a venue: replaced as a whole.
            if (pLayout.VenueID <= 0 && SdlCache.ActiveVenue != null) pLayout.VenueID = SdlCache.ActiveVenue.VenueID;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("DELETE FROM SdInvoiceLayout WHERE VenueID=@VenueID");
                DB.AddParameter("@VenueID", System.Data.DbType.Int32, pLayout.VenueID);
                await DB.ExecuteNonQuery();
                DB.CreateCommand("INSERT INTO SdInvoiceLayout (VenueID,TransView,HeaderText,FooterText) VALUES (@VenueID,@TransView,@Header,@Footer)");
                DB.AddParameter("@VenueID", System.Data.DbType.Int32, pLayout.VenueID);
                DB.AddParameter("@TransView", System.Data.DbType.Int32, pLayout.TransView);
                DB.AddParameter("@Header", System.Data.DbType.String, (object)pLayout.HeaderText ?? DBNull.Value);
                DB.AddParameter("@Footer", System.Data.DbType.String, (object)pLayout.FooterText ?? DBNull.Value);
                pLayout.Saved = await DB.ExecuteNonQuery() > 0;
            }
            return pLayout;
        }
    }
}
