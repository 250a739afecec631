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
    /// The stock lost on cancelled sales.
    /// </summary>
    public class StockLoss
    {
        /// <summary>
        /// Saves the stock loss pModel.
        /// </summary>
        public static async Task Save(StockLossModel pModel)
        {
            throw new NotImplementedException();
        }
    }
}
