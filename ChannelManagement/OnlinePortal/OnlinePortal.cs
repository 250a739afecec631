/*
 * Client-side calls to the OnlinePortal service for agent accounts, agent-to-venue mappings, agent
 * rates, auto-cancel settings, authorisation emails and general settings. Each method makes its
 * service call through a new CommunicationWrapper aimed at the OnlinePortal API, putting integer
 * IDs in the query string and larger objects in a POST body. UploadAgentMapping and
 * UploadGeneralSettings do more than one call: they build RatesSetup lists from stored rate names
 * and push them through Rates.UploadVenueChannelRates for the onlineportal integrator.
 * UploadGeneralSettings also writes venue settings through SdlVenueInfo and reads the venue from
 * SdlCache.ActiveVenue, so an active venue must be set before calling it.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.OnlinePortal;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Wrapper;

namespace ChannelManagement.OnlinePortal
{
    /// <summary>
    /// All members are static, and a fresh wrapper is built for each call, so nothing is shared
    /// between calls.
    /// </summary>
    public class OnlinePortal
    {
        /// <summary>
        /// Get all online agents
        /// </summary>
        public static async Task<List<AgentAccount>> GetAllOnlineAgentAccounts()
        {
            CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
            // Exceptions from the wrapper are not caught here, so they reach the caller, as in
            // most methods below.
            return await cw.GetAsync<List<AgentAccount>>("/OnlinePortal/GetAllOnlinePortalAgentAccounts");
        }

        /// <summary>
        /// Get mapped agents
        /// </summary>
        public static async Task<List<AgentVenueMapping>> GetVenuesMappedAgentAccounts(int pVenueID)
        {
            CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
            // The integer is appended as plain digits. For pVenueID 42 the request path is
            // /OnlinePortal/GetVenuesMappedAgentAccounts?pVenueID=42.
            return await cw.GetAsync<List<AgentVenueMapping>>("/OnlinePortal/GetVenuesMappedAgentAccounts?pVenueID=" + pVenueID);
        }

        /// <summary>
        /// Search online agents
        /// </summary>
        public static async Task<List<AgentAccount>> SearchAgents(OnlinePortalSearch pSearch)
        {
            CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
            // The search criteria travel in the POST body rather than the query string.
            return await cw.PostAsync<List<AgentAccount>>("/OnlinePortal/SearchAgents",pSearch);
        }

        /// <summary>
        /// Getagent venue rates
        /// </summary>
        public static async Task<List<OnlinePortalRate>> GetAgentVenueRates(int pVenueID, int pAgentID)
        {
            CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
            // Both IDs go into the query, so for venue 42 and agent 7 the path ends
            // ?pVenueID=42&pAgentID=7. Both parameters are int, so swapping them at a call site
            // still compiles.
            return await cw.GetAsync<List<OnlinePortalRate>>("/OnlinePortal/GetAgentVenueRates?pVenueID=" + pVenueID + "&pAgentID=" + pAgentID);
        }

        /// <summary>
        /// Upload mapped agent usiong model
        /// </summary>
        public static async Task<AgentMappingUploadResponseModel> UploadAgentMapping(MappedAgentUploadModel pMappedAgent)
        {
            // The upload has two stages. The mapping is posted first, and the agent's rates are
            // pushed only if the service reports success. The object returned is the service's own
            // response, with IsSuccess and ErrorMessage overwritten when the rate stage fails.
            CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
            var response = await cw.PostAsync<AgentMappingUploadResponseModel>("/OnlinePortal/UploadAgentMapping", pMappedAgent);
            
            // if it's successfully uploaded lets upload the rates
            if (response.IsSuccess)
            {
                // The rate stage is skipped when ListIsNullOrEmpty is true for Rates, and the
                // mapping response is then returned as a success.
                if (!pMappedAgent.Rates.ListIsNullOrEmpty())
                {
                    // Rates is built for the mapping's venue with the onlineportal integrator
                    // value. The same value is passed again as pChannelID in the upload below.
                    Rates rates = new Rates(pMappedAgent.VenueID, (int)Infrastructure.Common.IntegratorPartners.onlineportal, -1);
                    List<RatesSetup> rateSetups = new List<RatesSetup>();

                    foreach (var rate in pMappedAgent.Rates)
                    {
                        // Each incoming rate contributes only its RateNameID. The name and
                        // description come from the stored rate name.
                        var rateName = SdhRateName.LoadRateName(rate.RateNameID);
                        // PublictRateID and RateNameID are both set to the loaded rate's ID, so
                        // rate name 15 gives 15 in both fields.
                        RatesSetup rs = new RatesSetup()
                        {
                            IncludedPriceText = rateName.Description,
                            RateName = rateName.Name,
                            PublictRateID = rateName.RateNameID,
                            RateNameID = rateName.RateNameID
                        };

                        rateSetups.Add(rs);
                    }

                    // The upload is tied to the agent through pOnlinePortalAgentID and uses -1 as
                    // the active user ID.
                    var rateResult = await rates.UploadVenueChannelRates(rateSetups, pActiveUserID: -1, pChannelID: (int)Infrastructure.Common.IntegratorPartners.onlineportal, pOnlinePortalAgentID: pMappedAgent.OnlineAgent.AgentID);

                    // Nothing here removes the mapping already posted above. The caller sees
                    // IsSuccess false along with a fixed message.
                    if(!rateResult.Result)
                    {
                        response.IsSuccess = false;
                        response.ErrorMessage = "There was an unexpected error uploading the rates.";
                        return response;
                    }
                }

                // Reached when the rate stage either succeeded or was skipped.
                response.IsSuccess = true;
                return response;
            }
            else
            {
                // The service's failure is passed back with any ErrorMessage it set left as it
                // was.
                response.IsSuccess = false;
                return response;
            }
        }

        /// <summary>
        /// Upload agent auto cancel settings
        /// </summary>
        public static async Task<bool> UploadAgentAutoCancelSettings(List<AgentAutoCancelUploadModel> pAgentAutoCancelSettings, int pVenueID)
        {
            CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
            // The venue goes in the query string, and the whole settings list goes in the body.
            // The bool returned is the service's answer.
            return await cw.PostAsync<bool>("/OnlinePortal/UploadAgentAutoCancelSettings?pVenueID=" + pVenueID, pAgentAutoCancelSettings);
        }

        /// <summary>
        /// Load agent auto cancel settings
        /// </summary>
        public static async Task<AgentAutoCancelReservationsStruct> LoadAgentAutoCancelSettings(int pAutoCancelID)
        {
            CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
            // Loads one auto-cancel record by its ID, passed in the query string.
            return await cw.GetAsync<AgentAutoCancelReservationsStruct>("/OnlinePortal/LoadAutoCancelSettings?pAutoCancelID=" + pAutoCancelID);
        }

        /// <summary>
        /// Sends auth email
        /// </summary>
        public static async Task<bool> SendAgentAuthEmail(OnlinePortalAgentAuthStruct pAuthStruct)
        {
            // Unlike the other calls, any exception here is caught and reported as false. A caller
            // therefore cannot tell a failed request from the service answering false.
            try
            {
                CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
                return await cw.PostAsync<bool>("/OnlinePortal/SendAgentAuthEmail", pAuthStruct);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the listed agent mappings for one venue. The ID list is sent in the POST body.
        /// </summary>
        public static async Task<bool> RemoveAgentMappings(int pVenueID, List<int> pMappedAgents)
        {
            CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
            return await cw.PostAsync<bool>("/OnlinePortal/RemoveAgentMappings?pVenueID=" + pVenueID, pMappedAgents);
        }

        /// <summary>
        /// Returns the int the service holds for this venue's OnlinePortal rate ID.
        /// </summary>
        public static async Task<int> GetOnlinePortalRateID(int pVenueID)
        {
            CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
            return await cw.GetAsync<int>("/OnlinePortal/GetOnlinePortalRateID?pVenueID=" + pVenueID);
        }

        /// <summary>
        /// The save is sent as a GET, with both IDs in the query string rather than a body.
        /// </summary>
        public static async Task<bool> SaveOnlinePortalRateID(int pVenueID, int pRateNameID)
        {
            CommunicationWrapper cw = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal);
            return await cw.GetAsync<bool>("/OnlinePortal/SaveOnlinePortalRateID?pVenueID=" + pVenueID + "&pRateNameID=" + pRateNameID);
        }

        /// <summary>
        /// function to save general settings
        /// </summary>
        /// <param name="pData">data</param>
        /// <param name="pActiveUserID">active user id</param>
        public static async Task<ResponseStruct> UploadGeneralSettings(OnlinePortalGeneralSettigns pData, int pActiveUserID)
        {
            // The response starts as a success and turns into a failure only if a later step adds
            // a message. The three save steps run in turn, and each runs even if an earlier one
            // failed, so some steps can be saved while others are not.
            ResponseStruct resp = new ResponseStruct {Result = true, MessageText = "General settings uploaded successfully !"};
            try
            {
                // Collects failure texts. The first step writes its text without a leading
                // newline, and later steps append theirs after a newline.
                var resultMessage = string.Empty;

                // Update SDA_VenueInfo Settings
                if (!await SdlVenueInfo.SetOnlinePortalSettings(pData))
                {
                    resultMessage = "Could not save general settings !";
                }

                //Update Online Rate Setting
                if (!await new CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlinePortal).PostAsync<bool>("/OnlinePortal/SaveGeneralSettings?pVenueID=" + SdlCache.ActiveVenue.VenueID, pData))
                {
                    // The settings are posted for the cached active venue, not for a venue taken
                    // from pData.
                    resultMessage += "\n Could not upload general settings !";
                }

                // Update Venue Channel Settings
                if (pData.OnlinePortalRateID > 0)
                {
                    // This step runs only for a positive OnlinePortalRateID; zero or a negative
                    // value skips it. Two Rates objects are built with identical arguments: rate
                    // reads the current channel rates, and rates uploads the list.
                    var rates = new Rates(SdlCache.ActiveVenue.VenueID,
                        (int)Infrastructure.Common.IntegratorPartners.onlineportal,
                        -1);

                    var rate = new Rates(SdlCache.ActiveVenue.VenueID,
                        (int)Infrastructure.Common.IntegratorPartners.onlineportal,
                        -1);

                    var rateSetups = rate.GetVenueChannelRates();

                    // The chosen rate is appended only if no existing setup has its RateNameID.
                    // For example, existing IDs {4, 9} with chosen ID 9 upload {4, 9} unchanged,
                    // while chosen ID 12 uploads {4, 9, 12}.
                    if (!rateSetups.Any(RS => RS.RateNameID == pData.OnlinePortalRateID))
                    {
                        var tempRate = SdhRateName.LoadRateName(pData.OnlinePortalRateID);

                        rateSetups.Add(new RatesSetup
                        {
                            IncludedPriceText = tempRate.Description,
                            RateName = tempRate.Name,
                            RateNameID = tempRate.RateNameID,
                            PublictRateID = tempRate.RateNameID,
                            PublicRateName = tempRate.Name 
                        });
                    }
                    
                    // The full list, meaning the existing entries plus any appended one, is
                    // uploaded under the real active user ID rather than -1.
                    var uploadResult = await rates.UploadVenueChannelRates(rateSetups, pActiveUserID,
                        (int)Infrastructure.Common.IntegratorPartners.onlineportal);
                    
                    if (!uploadResult.Result)
                    {
                        // This appends the same text as a failed service post, so the message
                        // alone does not say which of those two steps failed.
                        resultMessage += "\n Could not upload general settings !";
                    }
                }

                // Any collected text marks the whole call as failed. If steps one and three fail,
                // the message is "Could not save general settings !" followed by a newline and "
                // Could not upload general settings !".
                if (!string.IsNullOrWhiteSpace(resultMessage))
                {
                    resp.Result = false;
                    resp.MessageText = resultMessage;
                }

                // update activity log
                if (resp.Result) await SdlActivityLog.AddActivity("User successfully uploaded OnlinePortal general settings", Infrastructure.Common.Enums.ActivityCategory.VenueSettings, -1, pActiveUserID);
            }
            catch (Exception e)
            {
                // An exception from any step is logged against the active venue and then rethrown
                // wrapped in a new exception. The caller gets that exception instead of a
                // ResponseStruct.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "",
                    ex: e);
                throw new Exception("Could not upload OnlinePortal general settings", e);
            }

            // Reached only when no exception occurred. The activity entry above is written only
            // when Result is still true.
            return resp;
        }
    }
}
