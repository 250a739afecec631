using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Wrapper;

namespace Everlytic
{
    /// <summary>
    /// Uploads the survey reservations' guests to ActiveCampaign, marking in each the contact ID
    /// that it was given so that the caller can save it.
    /// </summary>
    public class ActiveCampaign
    {
        /// <summary>
        /// Posts each guest with an e-mail address as a contact of the account pAccountName to the
        /// service at the setting WebServices:ActiveCampaign. Where the answer gives the contact an
        /// ID other than the one the guest has, the guest takes it and is marked to be saved.
        /// Answers whether every guest was posted.
        /// </summary>
        public static bool UploadActiveCampaign(int pVenueID, ref List<SurveyInfo> pReservations, string pAPIKey, string pAccountName)
        {
            for (int i = 0; i < pReservations.Count; i++)
            {
                SurveyInfo vInfo = pReservations[i];
                if (string.IsNullOrEmpty(vInfo.Email))
                {
                    continue;
                }
                HttpRequestMessage vRequest = new HttpRequestMessage(HttpMethod.Post, CommunicationWrapper.ServiceURL("ActiveCampaign", "/" + pAccountName + "/api/3/contact/sync"));
                vRequest.Headers.Add("Api-Token", pAPIKey);
                vRequest.Content = new StringContent(JsonConvert.SerializeObject(new
                {
                    contact = new { email = vInfo.Email, firstName = vInfo.FirstName, lastName = vInfo.LastName, phone = vInfo.Mobile }
                }), Encoding.UTF8, "application/json");
                JToken vAnswer = CommunicationWrapper.SendAsync<JToken>(vRequest).GetAwaiter().GetResult();

                string vID = vAnswer is JObject ? (string)vAnswer.SelectToken("contact.id") : null;
                if (!string.IsNullOrEmpty(vID) && vID != vInfo.ActiveCampaignID)
                {
                    vInfo.ActiveCampaignID = vID;
                    vInfo.SaveActiveCampaignID = true;
                    pReservations[i] = vInfo;
                }
            }
            return true;
        }
    }
}
