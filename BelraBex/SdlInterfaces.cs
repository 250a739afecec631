using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The venue's interfaces to other systems and their state.
    /// </summary>
    public class SdlInterfaces
    {
        /// <summary>
        /// Marks the day end's balance reset as busy or done, so that interfaces wait for it.
        /// </summary>
        public static async Task<bool> SetDayEndResetBalBusy(bool pBusy, int pActiveUserID)
        {
            return await SdhQuery.Execute("IF NOT EXISTS (SELECT 1 FROM SdlInterfaces) BEGIN INSERT INTO SdlInterfaces (DayEndResetBalBusy) VALUES (0) END; UPDATE SdlInterfaces SET DayEndResetBalBusy = @Busy, DayEndResetBalUserID = @UserID",
                "@Busy", pBusy, "@UserID", pActiveUserID) > 0;
        }

        /// <summary>
        /// The venue's interfaces (the row of SdlInterfaces); none active when there is no row.
        /// </summary>
        public static SdlInterfacesModel Load()
        {
            System.Data.DataTable rows = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT TOP 1 * FROM SdlInterfaces WITH (NOLOCK)", "", null).Result);
            return rows.Rows.Count == 0 ? new SdlInterfacesModel() : Newtonsoft.Json.JsonConvert.DeserializeObject<List<SdlInterfacesModel>>(Newtonsoft.Json.JsonConvert.SerializeObject(rows))[0];
        }

        /// <summary>
        /// Saves the categories of the ESD interface.
        /// </summary>
        public static async Task<bool> SaveCategories(List<ESDCategory> pCategories)
        {
            await SdhQuery.Execute("DELETE FROM SdlESDCategories");
            foreach (ESDCategory category in pCategories ?? new List<ESDCategory>())
            {
                await SdhQuery.Execute("INSERT INTO SdlESDCategories (Category) VALUES (@Category)", "@Category", Newtonsoft.Json.JsonConvert.SerializeObject(category));
            }
            return true;
        }

        /// <summary>
        /// The settings of the telephone interface.
        /// </summary>
        /// <remarks>
        /// TelSetupFormInfo holds no setting yet, so the answer carries none.
        /// </remarks>
        public static Task<TelSetupFormInfo> GetTelSetupFormInfo(int pVenueID)
        {
            return Task.FromResult(new TelSetupFormInfo());
        }
    }
}
