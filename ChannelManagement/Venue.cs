/*
 * Runs channel-management actions for one venue: reading which channels each rate is sent to,
 * pushing channel settings, re-sending reservations, listing accommodation products and removing
 * the venue from the web. The venue and channel IDs are fixed at construction, and instance
 * methods call the remote API through CommunicationWrapper with the venue ID in the query or body.
 * Failures are logged against the cached active venue, then either rethrown wrapped in a new
 * exception or turned into a failed ResponseStruct, depending on the method.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Structs.ChannelManagement;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Linq;
using Wrapper;
using RoomsSetup = ChannelManagement.ChannelManagementStructs.RoomsSetup;
using VenueChannelInfo = Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo;

namespace ChannelManagement
{
    public class Venue
    {
        private int mVenueID;
        private int mChannelID;

        public Venue(int pVenueID, int pChannelID)
        {
            this.mVenueID = pVenueID;
            this.mChannelID = pChannelID;
        }
        /// <summary>
        /// Loads the raw rate-channel entries for this venue, parses each into a RateStruct, then
        /// fills in the name details from all rate name records.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ChannelManagementStructs.RateStruct>> GetVenueChannelsRates()
        {
            try
            {
                string[] strArray = await new CommunicationWrapper(APIs.Default).GetAsync<string[]>("/SdhRate/GetVenueRateChannels?pVenueID=" + mVenueID.ToString());
                // A null or empty reply gives an empty list without loading any rate names.
                if (strArray == null || strArray.Length == 0)
                {
                    return new List<ChannelManagementStructs.RateStruct>();
                }

                List<ChannelManagementStructs.RateStruct> rateChannels = new List<ChannelManagementStructs.RateStruct>();
                for (int index = 0; index < strArray.Length; ++index)
                {
                    // Each entry is expected as an ID, a dash, then the channel text: "12- abc "
                    // gives RateNameID 12 and Channels "abc". Text after a second dash is dropped,
                    // and entries with no dash or whose first part is not a positive integer are
                    // skipped.
                    string[] strArray1 = strArray[index].Split('-');
                    int result;
                    if (strArray1 != null && strArray1.Length > 1 && (int.TryParse(strArray1[0], out result) && result > 0) && strArray1[1] != null)
                    {
                        ChannelManagementStructs.RateStruct rateStruct = new ChannelManagementStructs.RateStruct();
                        rateStruct.RateNameID = result;
                        rateStruct.Channels = strArray1[1].Trim();
                        rateChannels.Add(rateStruct);
                    }
                }

                List<SdhRateNameModel> rates = await SdhRateName.LoadAll(false);
                for (int i = 0; i < rateChannels.Count; i++)
                {
                    // RateStruct is a struct, so this is a copy; the rate fields are set on the
                    // copy and written back by index, without which the list would keep the
                    // unfilled values.
                    ChannelManagementStructs.RateStruct Ratestruct = rateChannels[i];
                    // The loop does not stop at a match, so if two rate records share an ID the
                    // last one wins; a rate ID with no record keeps a null name and
                    // DateTime.MinValue.
                    for (int index = 0; index < rates.Count; index++)
                    {
                        if (rateChannels[i].RateNameID == rates[index].RateNameID)
                        {
                            Ratestruct.RateName = rates[index].Name;
                            Ratestruct.RateDescription = rates[index].Description;
                            Ratestruct.LastDate = rates[index].LastDate;
                            Ratestruct.IsPackage = rates[index].IsPackage;
                            rateChannels[i] = Ratestruct;
                        }
                    }
                }
                return rateChannels;

            }
            catch (Exception ex)
            {
                // Logs and rethrows wrapped, so callers get an exception, not an empty list.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error_Log, "", ex);
                throw new Exception("Could not Get Venue Channels Rates", ex);
            }
        }


        /// <summary>
        /// Loads the venue's current channels, applies the settings from each upload entry to the
        /// channel with the same ChannelID, then posts the whole channel list back in one call.
        /// </summary>
        public async System.Threading.Tasks.Task<ResponseStruct> UploadVenueChannels(List<UploadVenueChannelModel> pData, int pActiveUserID)
        {
            ResponseStruct resp = new ResponseStruct { Result = true, MessageText = " Venue Channels Uploaded successfully." };
            try
            {
                List<VenueChannelInfo> channels = await VenueChannels.GetVenueChannels(mVenueID);
                foreach (UploadVenueChannelModel data in pData)
                {
                    foreach (VenueChannelInfo channel in channels)
                    {
                        // Only the first matching channel is changed; entries with no matching
                        // channel are ignored, and channels with no entry are posted as they were
                        // loaded. The currency symbol is looked up from the currency number rather
                        // than taken from the entry.
                        if (channel.mChannel.ChannelID == data.ChannelID)
                        {
                            channel.mChannel.CommissionDeducted = data.CommDeducted;
                            channel.mVenueChannel.SaveComms = data.SaveComms;
                            channel.mVenueChannel.CommissionPerc = ((float)data.CommPerc);
                            channel.mVenueChannel.CurrencyNumber = (data.CurrencyNumber);
                            channel.mVenueChannel.CurrencySymbol = (SdlCache.CurrencyCodes.GetSymbol(data.CurrencyNumber));
                            channel.mVenueChannel.SMSGuest = data.SMSGuest;
                            channel.mVenueChannel.SMSVenue = data.SMSVenue;
                            channel.mVenueChannel.EmailVenue = data.EmailVenue;
                            channel.mVenueChannel.EmailGuest = data.EmailGuest;
                            channel.mVenueChannel.Emails = data.Emails;
                            channel.mVenueChannel.MobileNo = data.MobileNo;
                            break;
                        }
                    }
                }

                string result = await new CommunicationWrapper(APIs.Default).PostAsync<string>("/SdlVenueChannel/UploadVenueChannels", channels);
                // Any non-empty reply is treated as an error and turns the response into a
                // failure; an empty or null reply keeps the success response.
                if (!string.IsNullOrEmpty(result))
                {
                    resp.Result = false;
                    resp.MessageText = "Could not upload Venue Channels";
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error_Log, "", ex);
                throw new Exception("Could not upload Venue Channels", ex);
            }
            return resp;
        }

        public async System.Threading.Tasks.Task<ResponseStruct> UploadReservations(int pActiveUserID)
        {
            ResponseStruct result = new ResponseStruct { Result = true, MessageText = "Reservations Uploaded successfully." };
            try
            {
                // The steps run in order and each is awaited: the web copies are deleted first,
                // and a false reply throws so that the CRS IDs are not reset and nothing is
                // re-sent.
                bool deleted = await new CommunicationWrapper(APIs.Default).GetAsync<bool>("/SdlReservation/DeleteAllReservations?venueID=" + mVenueID.ToString());
                if (!deleted)
                {
                    throw new Exception("Could not delete web reservations");
                }
                await SdhReservation.ResetCRSIDs();
                await SRSInterface.ResendSRSReservations();
                await SdlActivityLog.AddActivity("User successfully uploaded reservations", ActivityCategory.Channel_Manager, -1, pActiveUserID);
                result = new ResponseStruct { Result = true, CaptionText = "Result", MessageText = "Reservations updated for next upload successfully" };
            }
            catch (Exception ex)
            {
                // Every failure, including the failed delete, is logged and reported as a failed
                // response instead of being thrown.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error_Log, "", ex);
                result = new ResponseStruct { Result = false, MessageText = "Could not upload reservations, please try again !" };
            }
            return result;
        }

        /// <summary>
        /// Lists every active accommodation product from the cache with its type name, marked not
        /// uploaded and not a dorm. It returns an empty list when none match, and null if building
        /// the list throws, so callers must check for null.
        /// </summary>
        public static List<RoomsSetup> GetUploadRoomRoomTypes()
        {
            try
            {
                List<RoomsSetup> rooms = new List<RoomsSetup>();
                List<SdhProductModel> products = SdlCache.Products.Where(P => P.IsActive && SdhProduct.IsTypeAccommodation(P.ProductTypeID)).ToList();

                foreach (SdhProductModel product in products)
                {
                    rooms.Add(new RoomsSetup
                    {
                        ProductID = product.ProductID,
                        ProductTypeID = product.ProductTypeID,
                        ProductName = product.Name,
                        ProductTypeName = SdhProductType.GetProductTypeNameFromProductTypeID(product.ProductTypeID),
                        Uploaded = false,
                        IsDorm = false
                    });
                }
                return rooms;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error_Log, "", ex);
            }
            return null;
        }

        public async System.Threading.Tasks.Task<ResponseStruct> DeleteVenueInfoFromInternet(int pActiveUserID)
        {
            // Starts from a failure response, which is returned unchanged when the remote delete
            // replies false or the call throws.
            ResponseStruct resp = new ResponseStruct
            {
                Result = false,
                CaptionText = "Result",
                MessageText = "Could not remove venue info"
            };

            try
            {
                bool result = await new CommunicationWrapper(APIs.Default).GetAsync<bool>("/SdlVenue/DeleteVenueInfo?venueID=" + mVenueID.ToString());
                if (result)
                {
                    // The venue is marked CRS-inactive only after the remote delete succeeds.
                    await BelraBex.SdlVenueInfo.UpdateCRSActive(mVenueID, false);
                    resp = new ResponseStruct
                    {
                        Result = true,
                        CaptionText = "Result",
                        MessageText = "Venue info removed successfully.\n\nPlease restart the service."
                    };
                    // If logging the activity throws, the success response already set is still
                    // returned, since the catch only logs.
                    await BelraBex.SdlActivityLog.AddActivity("User successfully removed venue from internet", ActivityCategory.Channel_Manager, -1, pActiveUserID);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error_Log, "", ex);
            }
            return resp;
        }
    }
   

}
