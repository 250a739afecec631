using System;
using System.Threading.Tasks;

namespace SHD
{
    /// <summary>
    /// Hands the venue's settings on to the survey interface.
    /// </summary>
    public class PMS2SHD
    {
        /// <summary>
        /// Updates the venue's settings of the survey and Majestic interfaces.
        /// </summary>
        public static Task UpdateVenueInfo(bool pActivateSurveyInterface, bool pActivateMajesticInterface)
        {
            throw new NotImplementedException();
        }
    }
}
