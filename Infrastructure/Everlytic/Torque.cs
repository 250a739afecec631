using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Everlytic
{
    /// <summary>
    /// Uploads the survey reservations' guests to the Torque service.
    /// </summary>
    public class Torque
    {
        public static void UploadTorque(int pVenueID, List<SurveyInfo> pReservations)
        {
            throw new NotImplementedException();
        }
    }
}
