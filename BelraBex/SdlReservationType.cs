/*
 * Reads and saves reservation types. GetName looks names up in the SdlCache.ResTypes list, and
 * Save rewrites the row and then clears that list.
 */
using Infrastructure.Common.Models;
using System.Threading.Tasks;
using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public class SdlReservationType
    {
        public static string GetName(int pID)
        {
            // Searches the cached list, so an unknown ID gives an empty string rather than null.
            SdlReservationTypeModel resType = SdlCache.ResTypes.Find(pResType => pResType.ReservationTypeID == pID);
            return resType == null ? "" : resType.Name;
        }

        /// <summary>
        /// The reservation types (SdlReservationTypes).
        /// </summary>
        public static System.Collections.Generic.List<SdlReservationTypeModel> LoadAll()
        {
            // Builds the models by a JSON round trip of the DataTable, so the model's property
            // names must match the six selected column names. Blocks on .Result.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<SdlReservationTypeModel>>(Newtonsoft.Json.JsonConvert.SerializeObject(
                SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT ReservationTypeID,Code,Name,Description,IsComplimentary,IsActive FROM SdlReservationTypes WITH (NOLOCK) ORDER BY Name", "", null).Result)));
        }

        /// <summary>
        /// Saves the reservation type (a new one when its ID is below 1).
        /// </summary>
        public static async Task<SdlReservationTypeModel> Save(SdlReservationTypeModel pResType)
        {
            if (pResType.ReservationTypeID < 1)
            {
                // A new type takes the next SdlReservationTypes sequence value, written back onto
                // the model.
                pResType.ReservationTypeID = await SdlSequence.GetNextValue("SdlReservationTypes");
            }
            // Deleting and then inserting under the same ID replaces every column of the row,
            // whether it existed or not.
            await SdhQuery.Execute("DELETE FROM SdlReservationTypes WHERE ReservationTypeID = @ReservationTypeID; INSERT INTO SdlReservationTypes (ReservationTypeID,Code,Name,Description,IsComplimentary,IsActive) VALUES (@ReservationTypeID,@Code,@Name,@Description,@IsComplimentary,@IsActive)",
                "@ReservationTypeID", pResType.ReservationTypeID, "@Code", pResType.Code, "@Name", pResType.Name, "@Description", pResType.Description, "@IsComplimentary", pResType.IsComplimentary, "@IsActive", pResType.IsActive);
            // The cached list is cleared only after the write has finished.
            SdlCache.ResTypes = null;
            return pResType;
        }
    }
}
