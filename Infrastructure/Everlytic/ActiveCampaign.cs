using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Everlytic
{
    /// <summary>
    /// Uploads the survey reservations' guests to ActiveCampaign, marking in each the contact ID
    /// that it was given so that the caller can save it.
    /// </summary>
    public class ActiveCampaign
    {
        public static bool UploadActiveCampaign(int pVenueID, ref List<SurveyInfo> pReservations, string pAPIKey, string pAccountName)
        {
            throw new NotImplementedException();
        }
    }
}
