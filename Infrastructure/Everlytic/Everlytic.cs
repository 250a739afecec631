using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using Wrapper;

namespace Everlytic
{
    /// <summary>
    /// Uploads the survey reservations' guests to the Everlytic mailing service.
    /// </summary>
    public class Everlytic
    {
        /// <summary>
        /// Posts each guest with an e-mail address as a contact to the service at the setting
        /// WebServices:Everlytic, signed in with the user name and API key.
        /// </summary>
        public static void UploadEverlytic(string pUserName, string pAPIKey, List<SurveyInfo> pReservations)
        {
            foreach (SurveyInfo vInfo in pReservations)
            {
                if (string.IsNullOrEmpty(vInfo.Email))
                {
                    continue;
                }
                HttpRequestMessage vRequest = new HttpRequestMessage(HttpMethod.Post, CommunicationWrapper.ServiceURL("Everlytic", "/contacts"));
                vRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(pUserName + ":" + pAPIKey)));
                vRequest.Content = new StringContent(JsonConvert.SerializeObject(new
                {
                    email = vInfo.Email,
                    name = vInfo.FirstName,
                    lastname = vInfo.LastName,
                    mobile = vInfo.Mobile,
                    country = vInfo.HomeCountry
                }), Encoding.UTF8, "application/json");
                CommunicationWrapper.SendAsync<object>(vRequest).GetAwaiter().GetResult();
            }
        }
    }
}
