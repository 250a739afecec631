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
    /// The goods received into stock.
    /// </summary>
    public class GoodsReceived
    {
        /// <summary>
        /// The lines of a goods-received note.
        /// </summary>
        public class GoodsReceivedDetails
        {
            /// <summary>
            /// Saves the lines pDetails.
            /// </summary>
            public static async Task Save(List<DetailsStruct> pDetails)
            {
                throw new NotImplementedException();
            }
        }
    }
}
