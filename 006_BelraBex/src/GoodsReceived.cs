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

            /// <summary>
            /// The lines of the goods-received notes of the given order numbers.
            /// </summary>
            public static async Task<List<DetailsStruct>> LoadGoodsReceivedDetails(List<string> pOrderNumbers)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The lines of a goods-returned note.
        /// </summary>
        public class GoodsReturnedDetails
        {
            /// <summary>
            /// The lines of the goods-returned notes of the given order numbers.
            /// </summary>
            public static async Task<List<DetailsStruct>> LoadGoodsReturnedDetails(List<string> pOrderNumbers)
            {
                throw new NotImplementedException();
            }
        }
    }
}
