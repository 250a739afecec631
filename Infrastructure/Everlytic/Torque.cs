using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using Wrapper;

namespace Everlytic
{
    /// <summary>
    /// Uploads the survey reservations' guests to the Torque service.
    /// </summary>
    public class Torque
    {
        /// <summary>
        /// Posts the venue's reservations with their guests to the service at the setting
        /// WebServices:Torque.
        /// </summary>
        public static void UploadTorque(int pVenueID, List<SurveyInfo> pReservations)
        {
            HttpRequestMessage vRequest = new HttpRequestMessage(HttpMethod.Post, CommunicationWrapper.ServiceURL("Torque", "/reservations?venueID=" + pVenueID));
            vRequest.Content = new StringContent(JsonConvert.SerializeObject(pReservations), Encoding.UTF8, "application/json");
            CommunicationWrapper.SendAsync<object>(vRequest).GetAwaiter().GetResult();
        }
    }
}
