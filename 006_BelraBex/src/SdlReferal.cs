using Infrastructure.Common.Models;
using System.Threading.Tasks;
using System;

namespace BelraBex
{
    public class SdlReferal
    {
        public static string GetName(int pID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the referal.
        /// </summary>
        public static Task<SdlReferalModel> Save(SdlReferalModel pReferal)
        {
            throw new NotImplementedException();
        }
    }
}
