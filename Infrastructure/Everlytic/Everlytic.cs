using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Everlytic
{
    /// <summary>
    /// Uploads the survey reservations' guests to the Everlytic mailing service.
    /// </summary>
    public class Everlytic
    {
        public static void UploadEverlytic(string pUserName, string pAPIKey, List<SurveyInfo> pReservations)
        {
            throw new NotImplementedException();
        }
    }
}
