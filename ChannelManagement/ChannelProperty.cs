/*
 * Wraps calls to the PMS2WEB API for one venue's channel properties. It pulls a hotel from the
 * channel identified by OTA.Bookingscom into a single ChannelsStruct, loads and saves property
 * info, attractions and restaurant, uploads, lists and deletes gallery and room-type images, and
 * removes a property or changes its hotel code. Every method creates its own CommunicationWrapper,
 * so no state is shared beyond the static SdlCache, whose ActiveVenue supplies the venue ID for
 * error logs and the VAT number for saved properties. Several endpoints reply with an untyped
 * object array read by position. Most methods catch exceptions, log them and return a failure
 * value instead of throwing.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Linq;
using ChannelManagement.Channels;
using Wrapper;
using System.Threading.Tasks;

namespace ChannelManagement
{
    public class ChannelProperty
    {
        /// <summary>
        /// Fills the result only when the pulled property has a name and PullHotel left no message;
        /// otherwise the struct stays empty and pMessage holds PullHotel's text, a fixed error
        /// text, or an exception message. If the pulled ChannelProperty is null and PullHotel set
        /// no message, both the struct and pMessage come back empty. The async helpers are waited
        /// on with .Result, so the whole method runs synchronously on the caller's thread.
        /// </summary>
        public static ChannelManagementStructs.ChannelsStruct PullBookingComHotel(int pVenueID, int pChannelPropertyID, string pHotelCode, out string pMessage)
        {
            pMessage = string.Empty;
            ChannelManagementStructs.ChannelsStruct result = new ChannelManagementStructs.ChannelsStruct();

            try
            {
                // pMessage is passed straight through, so a message from PullHotel is what the
                // caller sees unless it is overwritten further down.
                var bcom = BookingsCom.PullHotel(pVenueID, pChannelPropertyID, pHotelCode, out pMessage);
                if (bcom.ChannelProperty != null)
                {
                    // A non-empty message from PullHotel blocks the fill even when a property name
                    // did come back.
                    if (!String.IsNullOrEmpty(bcom.ChannelProperty.PropertyName) && String.IsNullOrEmpty(pMessage))
                    {
                        result.ChannelProperty = bcom.ChannelProperty;
                        // The authorisation flag comes from a separate call rather than from the
                        // pulled data; .Result blocks until that task completes.
                        result.ChannelProperty.CAPIAuthorised = BookingsCom.GetCAPIAuthorised(pVenueID, (int)OTA.Bookingscom, -1).Result;
                        // The ID and hotel code passed in overwrite whatever the pulled property
                        // carried, so the struct always matches the request.
                        result.ChannelProperty.ChannelPropertyID = pChannelPropertyID;
                        result.ChannelProperty.HotelCode = pHotelCode;

                        result.HotelCode = pHotelCode;
                        // Channel settings for the venue are loaded separately, and VenueInfo
                        // holds only the venue ID.
                        result.Channel = VenueChannels.GetVenueChannel(pVenueID, (int)OTA.Bookingscom).Result;
                        result.VenueInfo = new SdlVenueInfoModel();
                        result.VenueInfo.VenueID = pVenueID;

                        // RoomRateSetups entries are copied one by one into CancelPolicies; a null
                        // source leaves an empty list, never null.
                        result.CancelPolicies = new List<OnlineRoomTypeModel.PolicySetup>();
                        if (bcom.RoomRateSetups != null)
                        {
                            for (int i = 0; i < bcom.RoomRateSetups.Count; i++)
                            {
                                result.CancelPolicies.Add(bcom.RoomRateSetups[i]);
                            }
                        }

                        // The venue's own room types for this channel come from Rooms, not from
                        // the pulled hotel.
                        result.WebRoomTypes = Rooms.GetWebRoomTypes(pVenueID, (int)OTA.Bookingscom).Result;

                        // Same pattern as the cancel policies: a null Rooms list gives an empty
                        // OnlineRoomTypes list.
                        result.OnlineRoomTypes = new List<OnlineRoomTypeModel>();
                        if (bcom.Rooms != null)
                        {
                            for (int i = 0; i < bcom.Rooms.Count; i++)
                            {
                                result.OnlineRoomTypes.Add(bcom.Rooms[i]);
                            }
                        }

                        // A restaurant model is always set, a blank one when none was pulled, so
                        // callers need no null check here.
                        if (bcom.Restaurant != null)
                        {
                            result.Restaurant = bcom.Restaurant;
                        }
                        else
                        {
                            result.Restaurant = new SdlRestaurantModel();
                        }

                        // Fee policies are the ones stored for this channel property, not the
                        // pulled ones. Each stored policy is first blanked and then overwritten
                        // from the pulled policy with the same Code. Example: stored codes A and B
                        // with only B pulled gives A with Amount 0 and empty strings, and B with
                        // the pulled values. Pulled codes with no stored entry are dropped.
                        result.FeePolicies = SdlFeePolicies.LoadAll(pChannelPropertyID).Result;
                        if (!SdlCache.ListIsNullOrEmpty(result.FeePolicies))
                        {
                            for (int i = 0; i < result.FeePolicies.Count; i++)
                            {
                                result.FeePolicies[i].Amount = 0;
                                result.FeePolicies[i].ChargeFrequency = String.Empty;
                                result.FeePolicies[i].Condition = String.Empty;
                                result.FeePolicies[i].Coverage = String.Empty;
                                result.FeePolicies[i].PolicyType = String.Empty;
                                result.FeePolicies[i].Reserve = String.Empty;
                                result.FeePolicies[i].Type = String.Empty;

                                if (!SdlCache.ListIsNullOrEmpty(bcom.FeePolicies))
                                {
                                    for (int j = 0; j < bcom.FeePolicies.Count; j++)
                                    {
                                        // The first pulled policy with an equal Code wins; the
                                        // break skips any later duplicates of that code.
                                        if (result.FeePolicies[i].Code == bcom.FeePolicies[j].Code)
                                        {
                                            result.FeePolicies[i].Amount = bcom.FeePolicies[j].Amount;
                                            result.FeePolicies[i].ChargeFrequency = bcom.FeePolicies[j].ChargeFrequency;
                                            result.FeePolicies[i].Condition = bcom.FeePolicies[j].Condition;
                                            result.FeePolicies[i].Coverage = bcom.FeePolicies[j].Coverage;
                                            result.FeePolicies[i].PolicyType = bcom.FeePolicies[j].PolicyType;
                                            result.FeePolicies[i].Reserve = bcom.FeePolicies[j].Reserve;
                                            result.FeePolicies[i].Type = bcom.FeePolicies[j].Type;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (String.IsNullOrEmpty(pMessage))
                    {
                        // Reached only when the name is empty and no message was set; a null
                        // ChannelProperty skips this branch entirely.
                        pMessage = "Error pulling Booking.com hotel";
                    }
                }
            }
            catch (Exception ex)
            {
                // A caught exception still returns whatever part of the result was filled. The log
                // uses the active venue's ID, not pVenueID.
                pMessage = ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMS2WEBAdmin, "", ex, false, default(LordaliaLogCategory));
            }

            return result;
        }

        /// <summary>
        /// On any exception it logs and returns a new empty model, so a failure never surfaces as
        /// an exception to the caller.
        /// </summary>
        public static async Task<OnlineChannelPropertyModel> LoadChannelProperty(int pChannelPropertyID)
        {
            OnlineChannelPropertyModel result = new OnlineChannelPropertyModel();

            try
            {
                var _comms = new CommunicationWrapper(APIs.PMS2WEB);
                result = await _comms.GetAsync<OnlineChannelPropertyModel>("/ChannelProperty/DownloadChannelPropertyInfo1?pChannelPropertyID=" + pChannelPropertyID);
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMS2WEBAdmin, "", e, false, default(LordaliaLogCategory));
                result = new OnlineChannelPropertyModel();
            }

            return result;
        }

        /// <summary>
        /// Posts the contact names, payment types and property, and on success replaces the
        /// caller's model through ref with the property the server sends back. Exceptions from the
        /// post are not caught here.
        /// </summary>
        public static bool UploadChannelVenueInfo(ref OnlineChannelPropertyModel pChannelProperty, string pGeneralFirstname, string pGeneralLastname, List<string> pPaymentTypes, int pActiveUserID, out string pMessage)
        {
            pMessage = String.Empty;

            // A null list is replaced by the names of every cached payment type that is both
            // IsActive and DispSelection; an empty list is sent as it is.
            if (pPaymentTypes == null)
            {
                pPaymentTypes = new List<string>();
                foreach (var p in SdlCache.PaymentTypes)
                {
                    if (p.IsActive && p.DispSelection)
                    {
                        pPaymentTypes.Add(p.Name);
                    }
                }
            }

            var bdcUpload = new BDCUploadStruct
            {
                VenueID = pChannelProperty.VenueID,
                GeneralFirstname = pGeneralFirstname,
                GeneralLastname = pGeneralLastname,
                PaymentTypes = pPaymentTypes,
                ChannelProperty = pChannelProperty
            };

            var _comms = new CommunicationWrapper(APIs.PMS2WEB);
            var upload = _comms.Post<object[]>("/BookingCom/UploadBookingComVenueInfo1", bdcUpload);
            // Success means only that element 0 is non-null; it carries the whole upload struct as
            // JSON.
            bool result = (upload[0] != null);

            if(result)
            {
                // Wait() blocks until the activity entry is written, before the model is replaced.
                SdlActivityLog.AddActivity("User successfully uploaded Booking.Com details.", ActivityCategory.Connect, -1, pActiveUserID).Wait();

                // Element 0 arrives as an untyped object, so it is turned back into text and
                // deserialized to reach the ChannelProperty the server returned.
                bdcUpload = JsonConvert.DeserializeObject<BDCUploadStruct>(upload[0].ToString());
                pChannelProperty = bdcUpload.ChannelProperty;
            }

            return result;
        }

        /// <summary>
        /// The server does the upload; r[0] is the success flag and r[1] the message. After an
        /// exception pMessage stays empty and false is returned.
        /// </summary>
        public static bool UploadGalleryImagesToChannel(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                var _comms = new CommunicationWrapper(APIs.PMS2WEB);

                var r = _comms.Get<object[]>("/AirBNB/UploadGalleryImagesToChannel?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "&pChannelID=" + pChannelID);
                // The casts assume a string at [1] and a bool at [0]; a reply of another shape
                // throws into the catch below.
                pMessage = (string)r[1];
                return (bool)r[0];
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMS2WEBAdmin, "", e, false, default(LordaliaLogCategory));
            }

            return false;
        }

        /// <summary>
        /// Returns the server's flag, or false after logging any exception.
        /// </summary>
        public static async Task<bool> DeleteGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                var _comms = new CommunicationWrapper(APIs.PMS2WEB);

                var delete = await _comms.GetAsync<bool>("/SdlImage/DeleteGalleryImageInfos?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID);
                return delete;
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMS2WEBAdmin, "", e, false, default(LordaliaLogCategory));
            }

            return false;
        }

        /// <summary>
        /// ImageID is sent as TagID and BDCTagID as Tag2ID. Exceptions, including the
        /// NullReferenceException from a null pImage, reach the caller.
        /// </summary>
        public static async Task<bool> UploadGalleryImage(SdlImageModel pImage, int pVenueID, int pChannelPropertyID)
        {
            var upload = new ImageStruct
            {
                Image = pImage.Image,
                Tag2ID = pImage.BDCTagID,
                TagID = pImage.ImageID,
                VenueID = pVenueID,
                IsMain = pImage.IsMain,
                Amenity = pImage.Amenity,
                Caption = pImage.Caption
            };

            var _comms = new CommunicationWrapper(APIs.PMS2WEB);
            var result = await _comms.PostAsync<bool>("/SdlImage/UploadGalleryImageInfo1?pChannelPropertyID=" + pChannelPropertyID, upload);
            return result;
        }

        /// <summary>
        /// Sets or clears one numbered image slot of a room type. With image data, the column names
        /// are built from pNumber: pNumber 3 targets Image3, Image3TagID and IsMain3 in
        /// SxChannelRoomTypes for the row where ProductTypeID equals pProductTypeID. A null pImage
        /// or null image data instead asks the server to delete slot Image3 for that venue, channel
        /// and product type.
        /// </summary>
        public static async Task<bool> UploadRoomTypeImage(SdlImageModel pImage, int pVenueID, int pChannelID, int pProductTypeID, int pNumber)
        {
            if (pImage != null && pImage.Image != null)
            {
                var upload = new ImageStruct
                {
                    Image = pImage.Image,
                    TableName = "SxChannelRoomTypes",
                    ImageFieldName = "Image" + pNumber,
                    VenueID = pVenueID,
                    TagID = pProductTypeID,
                    TagFieldName = "ProductTypeID",
                    Tag2ID = pImage.BDCTagID,
                    Tag2FieldName = "Image" + pNumber + "TagID",
                    IsMainFieldName = "IsMain" + pNumber,
                    IsMain = pImage.IsMain,
                    ChannelID = pChannelID,
                    Amenity = "",
                    Caption = ""
                };

                var _comms = new CommunicationWrapper(APIs.PMS2WEB);
                var result = await _comms.PostAsync<bool>("/SdlImage/UploadImageInfoNew", upload);
                return result;
            }
            else
            {
                var _comms = new CommunicationWrapper(APIs.PMS2WEB);
                var result = await _comms.GetAsync<bool>("/SdlImage/DeleteChannelImageInfo?pTableName=SxChannelRoomTypes" +
                    $"&pImageFieldName=Image{pNumber}" +
                    $"&pVenueID={pVenueID}" +
                    $"&pChannelID={pChannelID}" +
                    $"&pTagID={pProductTypeID}" +
                    "&pTagFieldName=ProductTypeID");
                return result;
            }
        }

        /// <summary>
        /// Splits the batch: each image with null data triggers its own delete call straight away,
        /// and the rest are posted together in one request. Deletes already made stay in place if
        /// the later post fails, and their returned flags do not affect the response.
        /// </summary>
        public static async Task<ResponseStruct> UploadRoomTypeImages(List<IPMS2WEBImageStruct> pImages, int pVenueID, int pChannelID)
        {
            try
            {
                var imagesToUpload = new List<IPMS2WEBImageStruct>();
                for (int i = 0; i < pImages.Count; i++)
                {

                    var image = pImages[i];

                    if (image.Image == null)
                    {
                        var _comms = new CommunicationWrapper(APIs.PMS2WEB);
                        var result = await _comms.GetAsync<bool>("/SdlImage/DeleteChannelImageInfo?pTableName=SxChannelRoomTypes" +
                             $"&pImageFieldName={image.ImageFieldName}" +
                             $"&pVenueID={pVenueID}" +
                             $"&pChannelID={pChannelID}" +
                             $"&pTagID={image.TagID}" +
                             "&pTagFieldName=ProductTypeID");
                    }
                    else
                    {
                        // Every image that is uploaded is tagged with the room-type table before
                        // posting.
                        image.TableName = "SxChannelRoomTypes";
                        imagesToUpload.Add(image);
                    }
                }

                if (imagesToUpload.Count > 0)
                {
                    var _comms = new CommunicationWrapper(APIs.PMS2WEB);
                    var result = await _comms.PostAsync<string>("/SdlImage/UploadRoomTypeImages", imagesToUpload);

                    // The endpoint replies with error text: any non-empty string marks failure and
                    // becomes MessageText, while null or empty means success.
                    if (!String.IsNullOrEmpty(result))
                    {
                        return new ResponseStruct { Result = false, MessageText = result };
                    }

                    return new ResponseStruct { Result = true, MessageText = String.Empty };
                }
                else
                {
                    // Nothing left to upload, such as a batch of only deletes or an empty list,
                    // counts as success.
                    return new ResponseStruct { Result = true, MessageText = String.Empty };
                }
            }
            catch (Exception e)
            {
                // Unlike the other methods, this log accepts a null ActiveVenue and records -1 in
                // that case.
                CustomLogger.CreateLog(SdlCache.ActiveVenue?.VenueID ?? -1, LordaliaLogType.PMS2WEBAdmin, "", e, false, default(LordaliaLogCategory));
                return new ResponseStruct { Result = false, MessageText = e.Message };
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when the server sends no images; each ImageStruct is
        /// converted with SdlImage.Map. Exceptions reach the caller.
        /// </summary>
        public static async Task<List<SdlImageModel>> LoadGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            List<SdlImageModel> images = new List<SdlImageModel>();

            var _comms = new CommunicationWrapper(APIs.PMS2WEB);
            List<ImageStruct> pImages = await _comms.GetAsync<List<ImageStruct>>("/SdlImage/GetGalleryImages?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID);

            if (!SdlCache.ListIsNullOrEmpty(pImages))
            {
                for (int i = 0; i < pImages.Count; i++)
                {
                    images.Add(SdlImage.Map(pImages[i]));
                }
            }
            return images;
        }

        /// <summary>
        /// Before posting, TaxRegNo is set from the active venue's VATRegNo, replacing whatever the
        /// model held. The reply array gives [0] the success flag, [1] the message and [2] the
        /// property ID, parsed from its text form. Exceptions, including one from a non-numeric ID,
        /// reach the caller.
        /// </summary>
        public static bool SaveChannelPropertyInfo(OnlineChannelPropertyModel pChannelProperty, out string pMessage, out int pChannelPropertyID)
        {
            pChannelPropertyID = -1;
            pMessage = string.Empty;

            PropertyInfoStruct _propInfo = new PropertyInfoStruct
            {
                ChannelProperty = pChannelProperty
            };

            _propInfo.ChannelProperty.TaxRegNo = SdlCache.ActiveVenue.VATRegNo;

            var _comms = new CommunicationWrapper(APIs.PMS2WEB);
            var upload = _comms.Post<object[]>("/ChannelProperty/UploadChannelPropertyInfo", _propInfo);
            pMessage = (string)upload[1];
            pChannelPropertyID = int.Parse(upload[2].ToString());
            return (bool)upload[0];
        }

        /// <summary>
        /// A null or empty list is not sent and returns false, the same value as a failed save.
        /// </summary>
        public static async Task<bool> SaveVenueAttractions(List<SdlAttractionsModel> pAttractions)
        {
            try
            {
                if (!SdlCache.ListIsNullOrEmpty(pAttractions))
                {
                    var _comms = new CommunicationWrapper(APIs.PMS2WEB);
                    var result = await _comms.PostAsync<bool>("/SdlAttraction/SaveVenueAttractions", pAttractions);
                    return result;
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMS2WEBAdmin, "", e, false, default(LordaliaLogCategory));
            }

            return false;
        }

        /// <summary>
        /// Posts the restaurant model as it is and returns the server's flag, or false after
        /// logging an exception.
        /// </summary>
        public static async Task<bool> SaveVenueRestaurant(SdlRestaurantModel pRestaurant, int pVenueID)
        {
            try
            {
                var _comms = new CommunicationWrapper(APIs.PMS2WEB);
                var upload = await _comms.PostAsync<bool>("/SdlRestaurant/UploadVenueRestaurant", pRestaurant);
                return upload;
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMS2WEBAdmin, "", e, false, default(LordaliaLogCategory));
            }

            return false;
        }

        /// <summary>
        /// The reply array gives [0] the flag and [1] the message; after an exception pMessage
        /// holds the exception text instead.
        /// </summary>
        public static bool RemoveRoomTypeFromProperty(int pChannelPropertyID, int pProductTypeID, out string pMessage)
        {

            try
            {
                var _comms = new CommunicationWrapper(APIs.PMS2WEB);

                var r = _comms.Get<object[]>("/SdlRoomType/RemoveRoomTypeFromProperty?pChannelPropertyID=" + pChannelPropertyID + "&pProductTypeID=" + pProductTypeID);
                pMessage = (string)r[1];
                return (bool)r[0];
            }
            catch (Exception e)
            {
                pMessage = e.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMS2WEBAdmin, "", e, false, default(LordaliaLogCategory));
            }

            return false;
        }

        /// <summary>
        /// A false reply gets a fixed message, and an exception gets its own message; both return
        /// false.
        /// </summary>
        public static bool UploadRoomTypeInfo(OnlineRoomTypeModel pWebRoomType, int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                var roomType = pWebRoomType;
                var _comms = new CommunicationWrapper(APIs.PMS2WEB);
                var r = _comms.Post<bool>("/SdlRoomType/UploadRoomTypeInfo1?pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID, roomType);

                if (!r)
                {
                    pMessage = "Error uploading roomtype";
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                pMessage = e.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMS2WEBAdmin, "", e, false, default(LordaliaLogCategory));
            }

            return false;
        }

        /// <summary>
        /// An activity naming the property is logged only when the server reports removal. An
        /// exception thrown after removal, for example while logging, still returns true because
        /// removed was already set.
        /// </summary>
        public static async Task<bool> RemoveChannelProperty(int pChannelPropertyID, int pVenueID, string pPropertyName, int pActiveUserID)
        {
            bool removed = false;
            try
            {
                var _comms = new CommunicationWrapper(APIs.PMS2WEB);
                removed = await _comms.GetAsync<bool>("/ChannelProperty/RemoveChannelProperty?pChannelPropertyID=" + pChannelPropertyID + "&pVenueID=" + pVenueID);
                if (removed)
                {
                    await SdlActivityLog.AddActivity("User removed channel property: '"+ pPropertyName +"'", ActivityCategory.Connect, -1, pActiveUserID);
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMS2WEBAdmin, "", e, false, default(LordaliaLogCategory));
            }

            return removed;
        }

        /// <summary>
        /// Only pHotelCode goes to the server; pOldHotelCode and pPropertyName are used only in the
        /// activity text. As in RemoveChannelProperty, a failure during logging still returns true.
        /// </summary>
        public static async Task<bool> UpdatePropertyHotelcode(int pChannelPropertyID, int pVenueID, string pPropertyName, string pOldHotelCode, string pHotelCode, int pActiveUserID)
        {
            bool updated = false;
            try
            {
                var _comms = new CommunicationWrapper(APIs.PMS2WEB);
                updated = await _comms.GetAsync<bool>("/ChannelProperty/UpdatePropertyHotelcode?pChannelPropertyID=" + pChannelPropertyID + "&pVenueID=" + pVenueID + "&pHotelcode=" + pHotelCode);
                if (updated)
                {
                    await SdlActivityLog.AddActivity("User updated channel property hotelcode for '"+ pPropertyName +"' from '"+ pOldHotelCode +"' to '"+ pHotelCode +"'", ActivityCategory.Connect, -1, pActiveUserID);
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PMS2WEBAdmin, "", e, false, default(LordaliaLogCategory));
            }

            return updated;
        }
    }
}
