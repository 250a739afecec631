using System;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public class SdlContact
    {
        /// <summary>
        /// Stores a guest's survey result.
        /// </summary>
        public static async Task AddSurvey(Survey pSurvey)
        {
            throw new NotImplementedException();
        }
    }
}
