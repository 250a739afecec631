using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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
            throw new NotImplementedException();
        }
    }
}
