using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex.Point_Of_Sale.Controllers.Sync_Controllers.SyncDown
{
    /// <summary>
    /// What a standalone POS downloads from a hosted server.
    /// </summary>
    public class SyncDownHosted
    {
        /// <summary>
        /// The data for a standalone POS.
        /// </summary>
        public static Task<SyncDownModel> FetchStandaloneData()
        {
            return Task.FromResult(new SyncDownModel
            {
                Users = UsersController.LoadAll(false),
                Terminals = Terminals.GetAllTerminals(new SQLCommandList()),
                Countries = CountriesController.GetPOSCountries(),
                Titles = TitlesController.GetPOSLookupTitles(),
                StorageAreas = StorageAreasController.GetPOSStorageAreas()
            });
        }
    }
}
