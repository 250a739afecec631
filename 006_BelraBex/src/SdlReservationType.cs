using Infrastructure.Common.Models;
using System.Threading.Tasks;
using System;

namespace BelraBex
{
    public class SdlReservationType
    {
        public static string GetName(int pID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the reservation type.
        /// </summary>
        public static Task<SdlReservationTypeModel> Save(SdlReservationTypeModel pResType)
        {
            throw new NotImplementedException();
        }
    }
}
