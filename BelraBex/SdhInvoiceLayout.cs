/*
 * Keeps one invoice layout row per venue. Load reads the active venue's row into a model, or
 * returns a blank model carrying that venue's ID when there is no row, and Save replaces the row
 * by deleting and then inserting. Both directions take the venue from SdlCache, so with no active
 * venue a loaded layout carries VenueID 0.
 */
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
            // Checked before any async work starts, so a null throws at the call itself rather
            // than inside the returned task.
            if (pLayout == null) throw new ArgumentNullException(nameof(pLayout), "No invoice layout is loaded to save");
            return save(pLayout);
        }

        /// <summary>
        /// The layout of the active venue as it is saved, a blank one for the venue before any is.
        /// </summary>
        public static SdhInvoiceLayoutModel Load()
        {
            // VenueID is 0 when no venue is active.
            SdhInvoiceLayoutModel lLayout = new SdhInvoiceLayoutModel { VenueID = SdlCache.ActiveVenue != null ? SdlCache.ActiveVenue.VenueID : 0 };
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT TOP 1 TransView,HeaderText,FooterText FROM SdInvoiceLayout WITH (NOLOCK) WHERE VenueID=@VenueID");
                DB.AddParameter("@VenueID", System.Data.DbType.Int32, lLayout.VenueID);
                using (System.Data.Common.DbDataReader SQLdta = DB.ExecuteReader(true).GetAwaiter().GetResult())
                {
                    // With no row, TransView and both texts keep the model's defaults.
                    if (SQLdta.Read())
                    {
                        lLayout.TransView = DB.SQLGetInt(SQLdta, 0).GetAwaiter().GetResult();
                        lLayout.HeaderText = DB.SQLGetString(SQLdta, 1).GetAwaiter().GetResult();
                        lLayout.FooterText = DB.SQLGetString(SQLdta, 2).GetAwaiter().GetResult();
                    }
                }
            }
            return lLayout;
        }

        private static async Task<SdhInvoiceLayoutModel> save(SdhInvoiceLayoutModel pLayout)
        {
            // One layout a venue: replaced as a whole.
            if (pLayout.VenueID <= 0 && SdlCache.ActiveVenue != null) pLayout.VenueID = SdlCache.ActiveVenue.VenueID;
            // Deleting first means the insert below never meets an existing row for the venue,
            // whatever that row held.
            await SdhQuery.Execute("DELETE FROM SdInvoiceLayout WHERE VenueID=@VenueID", "@VenueID", pLayout.VenueID);
            // Saved is true only when the insert wrote a row; a null header or footer is stored as
            // a database null.
            pLayout.Saved = await SdhQuery.Execute("INSERT INTO SdInvoiceLayout (VenueID,TransView,HeaderText,FooterText) VALUES (@VenueID,@TransView,@Header,@Footer)",
                "@VenueID", pLayout.VenueID, "@TransView", pLayout.TransView, "@Header", (object)pLayout.HeaderText ?? DBNull.Value, "@Footer", (object)pLayout.FooterText ?? DBNull.Value) > 0;
            return pLayout;
        }
    }
}
