/*
 * Reads and saves referals. GetName looks names up in the SdlCache.Referals list, and Save
 * rewrites the row and then clears that list.
 */
using Infrastructure.Common.Models;
using System.Threading.Tasks;
using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public class SdlReferal
    {
        public static string GetName(int pID)
        {
            // Searches the cached list, so an unknown ID gives an empty string rather than null.
            SdlReferalModel referal = SdlCache.Referals.Find(pReferal => pReferal.ReferalID == pID);
            return referal == null ? "" : referal.Name;
        }

        /// <summary>
        /// The referals (SdlReferals).
        /// </summary>
        public static System.Collections.Generic.List<SdlReferalModel> LoadAll()
        {
            // Turns the DataTable into models by a JSON round trip, so model property names must
            // match the column names ReferalID and Name. Blocks on .Result.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<SdlReferalModel>>(Newtonsoft.Json.JsonConvert.SerializeObject(
                SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT ReferalID,Name FROM SdlReferals WITH (NOLOCK) ORDER BY Name", "", null).Result)));
        }

        /// <summary>
        /// Saves the referal (a new one when its ID is below 1).
        /// </summary>
        public static async Task<SdlReferalModel> Save(SdlReferalModel pReferal)
        {
            if (pReferal.ReferalID < 1)
            {
                // A new referal takes the next SdlReferals sequence value, written back onto the
                // model.
                pReferal.ReferalID = await SdlSequence.GetNextValue("SdlReferals");
            }
            // Deleting and then inserting under the same ID replaces the row, whether it existed
            // or not.
            await SdhQuery.Execute("DELETE FROM SdlReferals WHERE ReferalID = @ReferalID; INSERT INTO SdlReferals (ReferalID,Name) VALUES (@ReferalID,@Name)", "@ReferalID", pReferal.ReferalID, "@Name", pReferal.Name);
            // The cached list is cleared only after the write has finished.
            SdlCache.Referals = null;
            return pReferal;
        }
    }
}
