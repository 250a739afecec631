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
    /// The custom rates of reservations.
    /// </summary>
    public class SdhCustomRate
    {
        /// <summary>
        /// Loads the custom rate pCustomRateID.
        /// </summary>
        public static async Task<SdhCustomRateModel> Load(int pCustomRateID)
        {
            throw new NotImplementedException();
        }
    }
}
