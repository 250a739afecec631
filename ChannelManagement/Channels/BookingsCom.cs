/*
 * Acts as the client-side link between the venue's channel management screens and a remote service
 * reached through CommunicationWrapper with APIs.MVT. It covers Booking.com and Airbnb property
 * content, room types, images, promotions, discounts, rate uploads, cancel reasons and reservation
 * card lookups. Most methods are thin request wrappers: they build a query string, call Get or
 * Post, and read a two-element reply where element 0 holds the payload or success flag and element
 * 1 a message; on an exception they log against SdlCache.ActiveVenue and return an empty or false
 * default. The heavier methods merge web room type records with the cached product types in
 * SdlCache into editable BookingComRoomTypeDetails, and UploadRoomTypes writes those back before
 * the facility and bed setup steps run. checkMinREQD runs before each Booking.com venue or room
 * type info push in this class and requires a named interface user and a property name.
 */
using Logging;
using Newtonsoft.Json;
using Infrastructure.Common.Enums;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using BelraBex;
using Wrapper;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

using ChannelManagement.Classes;
using AirbnbCancelReason = ChannelManagement.Classes.AirbnbCancelReason;
using CancelChannelRes = ChannelManagement.Classes.CancelChannelRes;
using ChannelDiscount = ChannelManagement.Classes.ChannelDiscount;
using RoomTypeDescription = ChannelManagement.Classes.RoomTypeDescription;
using RoomTypeExpectation = ChannelManagement.Classes.RoomTypeExpectation;

namespace ChannelManagement.Channels
{
	/// <summary>
	/// Holds no state of its own: every method is static, each call builds its own
	/// CommunicationWrapper, and the only shared state read or written is SdlCache (active venue,
	/// users, product types, products, payment types and rate names).
	/// </summary>
	public class BookingsCom
	{
		#region External Methods

		#region Other Methods

		// ************************************************************
		public static PropertyInfoStruct PullHotel(int pVenueID, int pChannelPropertyID, String pHotelCode, out string pMessage)
		{
			// Stays a freshly constructed struct when the request or deserialization throws, and
			// pMessage then stays empty.
			PropertyInfoStruct tBookingComHotelContentStruct = new PropertyInfoStruct();

			pMessage = string.Empty;
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				// The reply is a two-element array: element 0 is the hotel content and element 1 a
				// message.
				Object[] _ResponseArray = tCommunicationWrapper.Get<object[]>("/BookingCom/PullBookingComHotel?pVenueID=" + pVenueID + "&pHotelCode=" + pHotelCode);

				// The array elements come back as plain objects, so element 0 is turned into text
				// with ToString and parsed again as PropertyInfoStruct.
				tBookingComHotelContentStruct = JsonConvert.DeserializeObject<PropertyInfoStruct>(_ResponseArray[0].ToString());
				pMessage = (string)_ResponseArray[1];
			}
			catch (Exception ex)
			{
				// Failures are only logged here and are not passed on to the caller.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return tBookingComHotelContentStruct;
		}
		// ************************************************************
		public static async Task<List<BDCPromotionModel>> GetBDCPromotions(int pVenueID, int pChannelPropertyID)
		{
			// Returned only when the request throws; a successful call hands back the service's
			// list directly.
			List<BDCPromotionModel> bDCPromotions = new List<BDCPromotionModel>();

			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				return await tCommunicationWrapper.GetAsync<List<BDCPromotionModel>>("/BookingCom/GetBDCPromotions1?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID);
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return bDCPromotions;
		}

		/// <summary>
		/// Posts the whole promotion list in one request and relays the service's success flag from
		/// element 0 and its message from element 1.
		/// </summary>
		public static bool UploadBDCPromotions(List<BDCPromotionModel> pBDCPromotions, out string pMessage)
		{
			pMessage = string.Empty;
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Post<object[]>("/BookingCom/UploadBDCPromotions", pBDCPromotions);

				pMessage = (string)_ResponseArray[1];
				return (bool)_ResponseArray[0];
			}
			catch (Exception exc)
			{
				// On an exception the result is false and the caller sees the exception text as
				// the message.
				pMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}

		public static async Task<List<BDCOpportunityModel>> GetBDCOpportunities(int pVenueID, int pChannelPropertyID)
		{
			// Returned only when the request throws; on success the service's list is returned as
			// is.
			List<BDCOpportunityModel> bDCOpportunities = new List<BDCOpportunityModel>();

			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				return await tCommunicationWrapper.GetAsync<List<BDCOpportunityModel>>("/BookingCom/GetBDCOpportunities1?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID);
					
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return bDCOpportunities;
		}

		/// <summary>
		/// Fetches descriptions for one product type on one channel, parses them as the shared
		/// PMS2WEB struct list and converts each through RoomTypeDescription.Map into the local
		/// class.
		/// </summary>
		public static List<RoomTypeDescription> GetRoomTypeDescriptions(int pVenueID, int pChannelID, int pProductTypeID, out string pMessage)
		{
			pMessage = string.Empty;

			List<RoomTypeDescription> tListRoomTypeDescription = new List<RoomTypeDescription>();
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Get<object[]>("/AirBNB/GetRoomTypeDescriptions?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pProductTypeID=" + pProductTypeID);

				// Here the message element is parsed as a JSON string from its text form instead
				// of being cast directly.
				pMessage = JsonConvert.DeserializeObject<string>(_ResponseArray[1].ToString());
				// A null payload leaves the result empty while pMessage still carries the service
				// message.
				if (_ResponseArray[0] != null)
				{
					List<Infrastructure.Common.PMS2WEB.Structs.RoomTypeDescription> tRTDList = JsonConvert.DeserializeObject<List<Infrastructure.Common.PMS2WEB.Structs.RoomTypeDescription>>(_ResponseArray[0].ToString());

					// An empty or null parsed list also gives an empty result, so callers get a
					// list whether or not the service has data.
					if (!SdlCache.ListIsNullOrEmpty(tRTDList))
					{
						for (int i = 0; i < tRTDList.Count; i++)
						{
							tListRoomTypeDescription.Add(RoomTypeDescription.Map(tRTDList[i]));
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return tListRoomTypeDescription;
		}

		/// <summary>
		/// Follows the same flow as GetRoomTypeDescriptions, adds the channel property id to the
		/// query and maps each item through RoomTypeExpectation.Map.
		/// </summary>
		public static List<RoomTypeExpectation> GetRoomTypeExpectations(int pVenueID, int pChannelID, int pChannelPropertyID, int pProductTypeID, out string pMessage)
		{
			pMessage = string.Empty;

			List<RoomTypeExpectation> tListRoomTypeExpectation = new List<RoomTypeExpectation>();
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Get<object[]>("/AirBNB/GetRoomTypeExpectations?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID + "&pProductTypeID=" + pProductTypeID);

				pMessage = JsonConvert.DeserializeObject<string>(_ResponseArray[1].ToString());
				if (_ResponseArray[0] != null)
				{
					List<Infrastructure.Common.PMS2WEB.Structs.RoomTypeExpectation> tRTEList = JsonConvert.DeserializeObject<List<Infrastructure.Common.PMS2WEB.Structs.RoomTypeExpectation>>(_ResponseArray[0].ToString());

					if (!SdlCache.ListIsNullOrEmpty(tRTEList))
					{
						for (int i = 0; i < tRTEList.Count; i++)
						{
							tListRoomTypeExpectation.Add(RoomTypeExpectation.Map(tRTEList[i]));
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return tListRoomTypeExpectation;
		}

		/// <summary>
		/// Reads the discounts of a channel property; the message is cast straight from element 1
		/// and the list in element 0, when present, is mapped item by item into ChannelDiscount.
		/// </summary>
		public static List<ChannelDiscount> GetChannelDiscounts(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessage)
		{
			pMessage = string.Empty;

			List<ChannelDiscount> tListChannelDiscount = new List<ChannelDiscount>();
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Get<object[]>("/AirBNB/GetChannelDiscounts?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID);

				pMessage = (string)_ResponseArray[1];
				if (_ResponseArray[0] != null)
				{
					List<Infrastructure.Common.PMS2WEB.Structs.ChannelDiscount> tCDList = JsonConvert.DeserializeObject<List<Infrastructure.Common.PMS2WEB.Structs.ChannelDiscount>>(_ResponseArray[0].ToString());

					if (!SdlCache.ListIsNullOrEmpty(tCDList))
					{
						for (int i = 0; i < tCDList.Count; i++)
						{
							tListChannelDiscount.Add(ChannelDiscount.Map(tCDList[i]));
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return tListChannelDiscount;
		}

		/// <summary>
		/// Posts a single opportunity and relays the service's flag and message; pMessage is set on
		/// every path, from the reply or from the exception text.
		/// </summary>
		public static bool UploadOpportunity(BDCOpportunityModel pBDCOpportunity, out string pMessage)
		{
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Post<object[]>("/AirBNB/UploadBDCPromotions", pBDCOpportunity);

				pMessage = (string)_ResponseArray[1];
				return (bool)_ResponseArray[0];
			}
			catch (Exception exc)
			{
				pMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}

		/// <summary>
		/// Converts each local discount back to the shared struct through the ChannelDiscount.Map
		/// overload before posting. A null pDiscounts throws inside the try block, so it ends as
		/// false with the exception text in pMessage.
		/// </summary>
		public static bool UploadChannelDiscounts(List<ChannelDiscount> pDiscounts, int pChannelPropertyID, int pVenueID, int pChannelID, out string pMessage)
		{
			try
			{
				List<Infrastructure.Common.PMS2WEB.Structs.ChannelDiscount> tCDList = new List<Infrastructure.Common.PMS2WEB.Structs.ChannelDiscount>();
				for (int i = 0; i < pDiscounts.Count; i++)
				{
					tCDList.Add(ChannelDiscount.Map(pDiscounts[i]));
				}

				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Post<object[]>("/AirBNB/UploadChannelDiscounts?pChannelPropertyID=" + pChannelPropertyID + "&pVenueID=" + pVenueID + "&pChannelID=" + pChannelID, tCDList);

				pMessage = (string)_ResponseArray[1];
				return (bool)_ResponseArray[0];
			}
			catch (Exception exc)
			{
				pMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}

		/// <summary>
		/// A null or empty pDescriptions is not rejected: the request is still sent with an empty
		/// list.
		/// </summary>
		public static bool UploadRoomTypeDescriptions(List<RoomTypeDescription> pDescriptions, int pVenueID, int pProductTypeID, int pChannelID, out string pMessage)
		{
			try
			{
				List<Infrastructure.Common.PMS2WEB.Structs.RoomTypeDescription> tRTDList = new List<Infrastructure.Common.PMS2WEB.Structs.RoomTypeDescription>();

				if (!SdlCache.ListIsNullOrEmpty(pDescriptions))
				{
					for (int i = 0; i < pDescriptions.Count; i++)
					{
						tRTDList.Add(RoomTypeDescription.Map(pDescriptions[i]));
					}
				}

				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Post<object[]>("/AirBNB/UploadRoomTypeDescriptions?pVenueID=" + pVenueID + "&pProductTypeID=" + pProductTypeID + "&pChannelID=" + pChannelID, tRTDList);

				pMessage = (string)_ResponseArray[1];
				return (bool)_ResponseArray[0];
			}
			catch (Exception exc)
			{
				pMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}

		/// <summary>
		/// Same pattern as UploadRoomTypeDescriptions, with the channel property id sent as
		/// pChannelProperty. pMessage is set to empty first, so it is defined on every path.
		/// </summary>
		public static bool UploadRoomTypeExpectations(List<RoomTypeExpectation> pExpectations, int pVenueID, int pChannelProperty, int pProductTypeID, int pChannelID, out string pMessage)
		{
			pMessage = string.Empty;

			try
			{
				List<Infrastructure.Common.PMS2WEB.Structs.RoomTypeExpectation> tRTEList = new List<Infrastructure.Common.PMS2WEB.Structs.RoomTypeExpectation>();
				if (!SdlCache.ListIsNullOrEmpty(pExpectations))
				{
					for (int i = 0; i < pExpectations.Count; i++)
					{
						tRTEList.Add(RoomTypeExpectation.Map(pExpectations[i]));
					}
				}

				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Post<object[]>("/AirBNB/UploadRoomTypeExpectations?pVenueID=" + pVenueID + "&pChannelProperty=" + pChannelProperty.ToString() + "&pProductTypeID=" + pProductTypeID + "&pChannelID=" + pChannelID, tRTEList);

				pMessage = (string)_ResponseArray[1];
				return (bool)_ResponseArray[0];
			}
			catch (Exception exc)
			{
				pMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}

		// ************************************************************
		public static async Task<bool> GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
		{
			// Returns the service's CAPI authorisation flag for the venue, channel and property;
			// any exception is logged and reported as false.
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				return await tCommunicationWrapper.GetAsync<bool>("/SdlVenue/GetCAPIAuthorised?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID);
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return false;
		}

		public static async Task<String> GetHotelCode(int pChannelPropertyID)
		{
			// Returns the channel hotel code for the property, or an empty string when the request
			// throws, so an empty value means the code is unknown.
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				return await tCommunicationWrapper.GetAsync<string>("/ChannelProperty/GetHotelCode1?pChannelPropertyID=" + pChannelPropertyID);
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return "";
		}
		// ************************************************************
		public static bool UploadChannelRoomTypeInfo(OnlineChannelPropertyModel pChannelProperty, int pInterfaceUserID, out string pMessage)
		{
			// Sends the property's room type information together with the interface user's names
			// and the venue's selectable payment types. The interface user is checked only for
			// Booking.com; for other channels tInterfaceUser stays a new, empty SdlUserModel and
			// its names are sent as that empty model holds them.
			try
			{
				pMessage = string.Empty;

				SdlUserModel tInterfaceUser = new SdlUserModel();

				if (pChannelProperty.ChannelID == (int)Infrastructure.Common.Enums.Channels.BookingCom)
				{
					// A failed check returns false and passes checkMinREQD's list of missing
					// details back to the caller through pMessage.
					if (!checkMinREQD(pChannelProperty, pInterfaceUserID, out tInterfaceUser, out pMessage))
						return false;

					if (tInterfaceUser == null)
						return false;
				}

				// Collects the names of payment types that are both active and marked
				// DispSelection; for example, three types where one is inactive and one is not for
				// display give a single name.
				List<SdlPaymentTypeModel> paymentTypes = SdlCache.PaymentTypes;
				List<string> tPaymentTypesSelected = new List<string>();
				foreach (SdlPaymentTypeModel Payment in paymentTypes)
				{
					if (Payment.IsActive)
					{
						if (Payment.DispSelection)
							tPaymentTypesSelected.Add(Payment.Name);
					}
				}

				BDCUploadStruct tBDCUpload = new BDCUploadStruct { VenueID = pChannelProperty.VenueID, GeneralFirstname = tInterfaceUser.Firstname, GeneralLastname = tInterfaceUser.Lastname, PaymentTypes = tPaymentTypesSelected, ChannelProperty = pChannelProperty };

				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				 // This endpoint replies with a plain message string instead of the usual
				 // two-element array, and the method reports true once the post returns, whatever
				 // the message says.
				 pMessage = tCommunicationWrapper.Post<string>("/BookingCom/UploadBookingComRoomTypeInfoNew", tBDCUpload);
				return true;
			}
			catch (Exception exc)
			{
				pMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}

		/// <summary>
		/// Builds a newline-separated list of missing details and returns true only when none was
		/// found. For example, a user id of 0 plus an empty property name gives "Interface user not
		/// Specified", a newline, "Property name not Specified", then the closing request to update
		/// the details, and returns false.
		/// </summary>
		private static bool checkMinREQD(OnlineChannelPropertyModel pChannelProperty, int pInterfaceUserID, out SdlUserModel pInterfaceUser, out string pMessage)
		{
			pInterfaceUser = null;
			pMessage = string.Empty;
			bool tMoreThanOne = false;
			if (pInterfaceUserID <= 0)
			{
				// Only the newline is conditional on tMoreThanOne; the text is appended and the
				// flag is set each time this block runs, so later entries are separated from
				// earlier ones.
				if (tMoreThanOne) pMessage = pMessage + "\n"; pMessage = pMessage + "Interface user not Specified"; tMoreThanOne = true;
			}
			else
			{
				// A user id above zero is looked up in the cached users first.
				pInterfaceUser = SdlUser.GetUserFromUserID(pInterfaceUserID);
				if (pInterfaceUser == null)
				{
					// On a miss the whole user cache is reloaded by blocking on LoadAll, which
					// replaces SdlCache.Users, and the lookup is tried once more.
					SdlCache.Users = SdlUser.LoadAll().Result;
					pInterfaceUser = SdlUser.GetUserFromUserID(pInterfaceUserID);
					if (pInterfaceUser == null)
					{
						if (tMoreThanOne) pMessage = pMessage + "\n"; pMessage = pMessage + "Interface user not found"; tMoreThanOne = true;
					}
				}
				// The name checks run only for a found user, so a missing user reports just "not
				// found".
				if (pInterfaceUser != null)
				{
					if (string.IsNullOrEmpty(pInterfaceUser.Firstname))
					{
						if (tMoreThanOne) pMessage = pMessage + "\n"; pMessage = pMessage + "Interface user first name not Specified"; tMoreThanOne = true;
					}
					if (string.IsNullOrEmpty(pInterfaceUser.Lastname))
					{
						if (tMoreThanOne) pMessage = pMessage + "\n"; pMessage = pMessage + "Interface user last name not Specified"; tMoreThanOne = true;
					}
				}
			}
			// The property name is checked whatever happened with the user, so all problems are
			// reported together.
			if (string.IsNullOrEmpty(pChannelProperty.PropertyName))
			{
				if (tMoreThanOne) pMessage = pMessage + "\n"; pMessage = pMessage + "Property name not Specified"; tMoreThanOne = true;
			}
			// The closing instruction is appended only when at least one problem was recorded, so
			// an empty message still means success.
			if (!string.IsNullOrEmpty(pMessage))
				pMessage = pMessage + "\n\nPlease update these details and try again";

			return string.IsNullOrEmpty(pMessage);
		}

		// ************************************************************
		public static bool UploadBookingComRateInfo(int pChannelPropertyID, out string pMessage)
		{
			// Triggers the Booking.com rate upload for the property with a GET request; element 0
			// of the reply is the success flag and element 1 the message.
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Get<object[]>("/BookingCom/UploadBookingComRateInfo1?pChannelPropertyID=" + pChannelPropertyID);

				pMessage = (string)_ResponseArray[1];
				return (bool)_ResponseArray[0];
			}
			catch (Exception exc)
			{
				pMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}

		// ************************************************************
		// ************************************************************
		public static bool UploadChannelRateInfo(int pChannelID, int pChannelPropertyID, out string pMessage)
		{
			try
			{
				// Goes through the rate service endpoint for the given channel and property and
				// reads the same flag and message pair.
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Get<object[]>("/SdhRate/GetVenueRateChannel?pChannelID=" + pChannelID.ToString() + "&pChannelPropertyID=" + pChannelPropertyID.ToString());

				pMessage = (string)_ResponseArray[1];
				return (bool)_ResponseArray[0];
			}
			catch (Exception exc)
			{
				pMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}
		// ************************************************************
		public static bool CheckBookingComVenueStatus(int pChannelPropertyID, string pCheckType, out string pMessage)
		{
			try
			{
				// pCheckType is passed to the service as given; the returned flag is the check
				// outcome and the message its detail.
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Get<object[]>("/BookingCom/CheckBookingComVenueStatus2?pChannelPropertyID=" + pChannelPropertyID + "&pCheckType=" + pCheckType);

				pMessage = (string)_ResponseArray[1];
				return (bool)_ResponseArray[0];
			}
			catch (Exception exc)
			{
				pMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}

		// ************************************************************
		public static bool OpenChannelRooms(int pVenueID, int pChannelPropertyID, int pChannelID, out string pMessage)
		{
			try
			{
				// Asks the service to open the property's rooms on the channel; a failure comes
				// back as false with the service or exception message.
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Get<object[]>("/AirBNB/OpenChannelRooms?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "&pChannelID=" + pChannelID);

				pMessage = (string)_ResponseArray[1];
				return (bool)_ResponseArray[0];
			}
			catch (Exception exc)
			{
				pMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}

		// ************************************************************
		public static async Task<ResponseStruct> UploadChannelRoomTypeFacilities(List<BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
		{
			// Room types are stored first: UploadRoomTypes runs before the facility request, and
			// its failure response is returned unchanged, so the facility step never runs after a
			// failed save.
			string tMessage = string.Empty;
			try
			{
				ResponseStruct tResult = await UploadRoomTypes(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
				if (!tResult.Result)
				{
					return tResult;
				}

				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				// This request carries only ids; the facilities themselves travel on the room
				// types posted by UploadRoomTypes in the step before.
				Object[] _ResponseArray = await tCommunicationWrapper.GetAsync<object[]>("/AirBNB/UploadChannelRoomTypeFacilities?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "&pChannelID=" + pChannelID);
				tMessage = (string)_ResponseArray[1];
				bool tSuccess = (bool)_ResponseArray[0];
				return new ResponseStruct { Result = tSuccess, MessageText = tMessage };
			}
			catch (Exception exc)
			{
				tMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}

			// Reached only after an exception, including one thrown inside UploadRoomTypes. For
			// example, the message "timeout" gives "Could not upload room type facilities,", then
			// "timeout,", then " please try again !", joined by CR LF, with ID -1.
			return new ResponseStruct { ID = -1, Result = false, MessageText = "Could not upload room type facilities,\r\n"
				+ (string.IsNullOrEmpty(tMessage) ? "" : (tMessage + ",\r\n")) + " please try again !", CaptionText = "" };
		}


		// ************************************************************
		public static async Task<ResponseStruct> UploadChannelBedSetups(List<BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
		{
			// Same two-step order as UploadChannelRoomTypeFacilities: the bed setups travel on the
			// room types saved by UploadRoomTypes, a failed save returns early, and only then does
			// the follow-up request run.
			string tMessage = string.Empty;
			try
			{
				ResponseStruct tResult = await UploadRoomTypes(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
				if (!tResult.Result)
				{
					return tResult;
				}

				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = await tCommunicationWrapper.GetAsync<object[]>("/AirBNB/UploadChannelRoomTypeFacilities?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID + "&pChannelID=" + pChannelID);
				tMessage = (string)_ResponseArray[1];
				bool tSuccess = (bool)_ResponseArray[0];
				return new ResponseStruct { Result = tSuccess, MessageText = tMessage };
			}
			catch (Exception exc)
			{
				tMessage = exc.Message;
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}

			// Exception path only; the text mirrors the facilities method but names bed setups.
			return new ResponseStruct { ID = -1, Result = false, MessageText = "Could not upload room type bed setups,\r\n"
				+ (string.IsNullOrEmpty(tMessage) ? "" : (tMessage + ",\r\n")) + " please try again !", CaptionText = "" };
		}

		// ************************************************************

		public static async Task<List<OnlineChannelPropertyModel>> GetChannelProperties(int pVenueID, int pChannelID)
		{
			// Copies the downloaded array into a list; a null or empty download, or any exception,
			// gives an empty list.
			List<OnlineChannelPropertyModel> channelProperties = new List<OnlineChannelPropertyModel>();
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				OnlineChannelPropertyModel[] tChannelProperties = await tCommunicationWrapper.GetAsync<OnlineChannelPropertyModel[]>("/ChannelProperty/DownloadChannelPropertyInfo?pVenueID=" + pVenueID.ToString() + "&pChannelID=" + pChannelID.ToString());
				if (tChannelProperties != null && tChannelProperties.Length > 0)
				{
					for (int x = 0; x < tChannelProperties.Length; x++)
					{
						channelProperties.Add(tChannelProperties[x]);
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}

			return channelProperties;
		}
		// ************************************************************

		public static async Task<List<OnlineRoomTypeModel.PolicySetup>> GetPolicySetups(int pVenueID, int pChannelPropertyID)
		{
			// Fills in missing rate and product type names for the policy setups returned by the
			// service and keeps one entry per rate and product type pair. Each id that resolves is
			// stored in a per-call list and is not looked up in the shared cache again.
			List<OnlineRoomTypeModel.PolicySetup> policySetups = new List<OnlineRoomTypeModel.PolicySetup>();
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				List<OnlineRoomTypeModel.PolicySetup> roomRateInfos = await tCommunicationWrapper.GetAsync<List<OnlineRoomTypeModel.PolicySetup>>("/SdlRoomType/GetPolicySetups1?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID);

				if (!SdlCache.ListIsNullOrEmpty(roomRateInfos))
				{
					List<SdhRateNameModel> tRateNames = new List<SdhRateNameModel>();
					List<SdhProductTypeModel> tProductTypes = new List<SdhProductTypeModel>();
					// Deduplication applies only when both ids are above zero. For example, rows
					// (rate 3, type 7), (rate 3, type 7), (rate 0, type 7) keep the first and the
					// third, because a row with a zero id never counts as already added.
					for (int i = 0; i < roomRateInfos.Count; i++)
					{
						// skip rate and room type combinations already added
						if (roomRateInfos[i].RateNameID > 0 && roomRateInfos[i].ProductTypeID > 0
							&& policySetups.Any(P => P.RateNameID == roomRateInfos[i].RateNameID && P.ProductTypeID == roomRateInfos[i].ProductTypeID))
							continue;

						OnlineRoomTypeModel.PolicySetup tPolicySetup = roomRateInfos[i];
						// A name is looked up only when the id is set and the service left the
						// name empty; a name sent by the service is kept.
						if (roomRateInfos[i].RateNameID > 0 && string.IsNullOrEmpty(roomRateInfos[i].RateName))
						{
							// The per-call list is searched first; a hit with an id above zero
							// skips the cache lookup.
							SdhRateNameModel tRateName = tRateNames.Find(delegate(SdhRateNameModel R) { return R.RateNameID == roomRateInfos[i].RateNameID; });
							if (tRateName == null || tRateName.RateNameID <= 0)
							{
								// Only a cache hit with a positive id is remembered and applied;
								// on a miss RateName stays empty.
								tRateName = SdlCache.RateNames.Find(delegate(SdhRateNameModel R) { return R.RateNameID == roomRateInfos[i].RateNameID; });
								if (tRateName != null && tRateName.RateNameID > 0)
								{
									tRateNames.Add(tRateName);
									tPolicySetup.RateName = tRateName.Name;
								}
							}
							else
							{
								tPolicySetup.RateName = tRateName.Name;
							}
						}
						if (roomRateInfos[i].ProductTypeID > 0 && string.IsNullOrEmpty(roomRateInfos[i].ProductTypeName))
						{
							SdhProductTypeModel tProductType = tProductTypes.Find(delegate(SdhProductTypeModel P) { return P.ProductTypeID == roomRateInfos[i].ProductTypeID; });
							if (tProductType == null || tProductType.ProductTypeID <= 0)
							{
								// Product types are resolved through
								// SdhProductType.GetProductType; again, only a result with a
								// positive id is stored and used.
								tProductType = SdhProductType.GetProductType(roomRateInfos[i].ProductTypeID);
								if (tProductType != null && tProductType.ProductTypeID > 0)
								{
									tProductTypes.Add(tProductType);
									tPolicySetup.ProductTypeName = tProductType.Name;
								}
							}
							else
							{
								tPolicySetup.ProductTypeName = tProductType.Name;
							}
						}
						policySetups.Add(tPolicySetup);
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return policySetups;
		}
		// ************************************************************

		public static async Task<List<BookingComRoomTypeDetails>> GetRoomTypes(int pVenueID, int pChannelID, int pChannelPropertyID)
		{
			// Builds one editable details entry for each active room-type product type in
			// SdlCache.ProductTypes, leaving out those bound to another channel property. On
			// failure it logs and throws a wrapped exception instead of returning a partial list.
			List<BookingComRoomTypeDetails> roomTypesList = new List<BookingComRoomTypeDetails>();
			try
			{
				// The web room type records for the venue and channel hold the saved channel
				// settings of each product type.
				List<OnlineRoomTypeModel> webRoomTypes = await Rooms.GetRoomTypesFromWeb(pVenueID, pChannelID);
				BookingComRoomTypeDetails room;
				// With no cached product types the result is an empty list.
				if (SdlCache.ProductTypes != null)
				{
					foreach (SdhProductTypeModel PT in SdlCache.ProductTypes)
					{
						if (PT.IsActive && PT.ProductTypeType == ProductTypeTypes.RoomType)
						{
							OnlineRoomTypeModel tWebProds = webRoomTypes.Find(delegate(OnlineRoomTypeModel R) { return R.ProductTypeID == PT.ProductTypeID; });
							// With no web record the entry gets defaults: the product type's own
							// name, description and MaxPax, the hotel room type, and zeroed or
							// empty settings.
							if (tWebProds == null)
							{	//	Booking.com automatically open all room types available at lordalia at venue
								// RoomCount starts at 0 in both branches, and UploadRoomTypes
								// treats 0 as a request to remove the room type from the property,
								// so it must be raised before upload for the room type to be kept.
								room = new BookingComRoomTypeDetails
								{
									ProductTypeID = PT.ProductTypeID,
									Name = PT.Name,
									Description = PT.Description,
									RoomType = (int)WebRoomTypes.HotelRoom,
									RoomCount = 0,	//	room count is auto calculated, hence no need to set to room, Room Count,
									ChannelTypeName = string.Empty,
									MaxGuests = PT.MaxPax,
									ChildPolicy = string.Empty,
									FloorSize = 0,
									Smoking = false,
									AllowEvents = false,
									Facilities = new List<OnlineRoomTypeModel.OnlineRoomTypeFacility>(),
									BedSetups = new List<OnlineRoomTypeModel.RoomTypeBedSetup>(),
									Descriptions = new List<RoomTypeDescription>(),
									Expectations = new List<RoomTypeExpectation>(),
									CheckInOption = string.Empty,
									CheckInInstruction = string.Empty,
									DayOfWeekMinNights = string.Empty,
									AllowRTBLeadTime = false,
									AllowRTBMaxNights = false,
									BookingLeadTime = 0,
									DefaultPrice = 0M,
									WeekendPrice = 0M,
									PricePerExtraPerson = 0M,
									MaxDaysNotice = 0,
									MaxNights = 0,
									MinNights = 0,
									TurnoverDays = 0,
									ChannelFullSync = false,
									OnlineRoomType = ""
								};
							}
							else if (tWebProds.ChannelPropertyID <= 0 || tWebProds.ChannelPropertyID == pChannelPropertyID)
							{
								// A web record with no channel property (zero or less) or with
								// this property is copied in; a record bound to another property
								// falls to the else branch and is left out.
								room = new BookingComRoomTypeDetails
								{
									ProductTypeID = PT.ProductTypeID,
									Name = PT.Name,
									Description = tWebProds.ProductTypeDescription,
									RoomCount = 0,	//	room count is auto calculated, hence no need to set to room, Room Count,
									MaxGuests = tWebProds.MaxPax,
									MaxPaxChild1 = tWebProds.MaxPaxChild1,
									MaxPaxChild2 = tWebProds.MaxPaxChild2,
									MaxPaxChild3 = tWebProds.MaxPaxChild3,
									ChildPolicy = tWebProds.ChildPolicy,
									FloorSize = tWebProds.FloorSize,
									Smoking = tWebProds.Smoking,
									AllowEvents = tWebProds.AllowEvents,
									Facilities = new List<OnlineRoomTypeModel.OnlineRoomTypeFacility>(),
									BedSetups = new List<OnlineRoomTypeModel.RoomTypeBedSetup>(),
									Descriptions = new List<RoomTypeDescription>(),
									Expectations = new List<RoomTypeExpectation>(),
									CheckInOption = tWebProds.CheckInOption,
									CheckInInstruction = tWebProds.CheckInInstruction,
									DayOfWeekMinNights = tWebProds.DayOfWeekMinNights,
									AllowRTBLeadTime = tWebProds.AllowRTBLeadTime,
									AllowRTBMaxNights = tWebProds.AllowRTBMaxNights,
									BookingLeadTime = tWebProds.BookingLeadTime,
									DefaultPrice = tWebProds.DefaultPrice,
									WeekendPrice = tWebProds.WeekendPrice,
									PricePerExtraPerson = tWebProds.PricePerExtraPerson,
									MaxDaysNotice = tWebProds.MaxDaysNotice,
									MaxNights = tWebProds.MaxNights,
									MinNights = tWebProds.MinNights,
									TurnoverDays = tWebProds.TurnoverDays,
									OnlineRoomType = tWebProds.OnlineRoomType,
									ChannelTypeName = tWebProds.ChannelName,
									CheckInDays = tWebProds.CheckInDays
								};
								// Channel-specific fields: Booking.com takes its room type id and
								// name, Airbnb its category, name, property group and property
								// category. For both, the channel name falls back to the product
								// type name when empty, and for other channels RoomType stays at
								// 0.
								switch (pChannelID)
								{
									case (int)Infrastructure.Common.Enums.Channels.BookingCom:
										room.RoomType = tWebProds.BookingComRoomTypeID;
										room.ChannelTypeName = !string.IsNullOrEmpty(tWebProds.BookingComName) ? tWebProds.BookingComName : tWebProds.ProductTypeName;
										break;
									case (int)Infrastructure.Common.Enums.Channels.AirBNB:
										room.ChannelTypeDescription = tWebProds.AirBNBCategory;
										room.ChannelTypeName = !string.IsNullOrEmpty(tWebProds.AirBNBName) ? tWebProds.AirBNBName : tWebProds.ProductTypeName;
										room.PropertyTypeDescription = tWebProds.AirBNBPropertyGroup;
										room.PropertyTypeCategory = tWebProds.AirBNBPropertyCategory;
										break;
								}
								// Facilities and bed setups are copied entry by entry into new
								// lists, so adding or removing entries in the details lists leaves
								// the web record's lists unchanged.
								tWebProds.Facilities.ForEach(delegate(OnlineRoomTypeModel.OnlineRoomTypeFacility R) { room.Facilities.Add(R); });

								tWebProds.BedSetups.ForEach(delegate(OnlineRoomTypeModel.RoomTypeBedSetup R) { room.BedSetups.Add(R); });
							}
							else
							{
								// Skips both the image slots and the add for a room type bound to
								// another channel property.
								continue;
							}
							//----------------------------------------
							//	Images, placeholders only
							//----------------------------------------
							room.Images = new List<ChannelManagementStructs.ImageStruct> 
							{
								new ChannelManagementStructs.ImageStruct { BDCTagID = -1, Base64Image = null },
								new ChannelManagementStructs.ImageStruct { BDCTagID = -1, Base64Image = null },
								new ChannelManagementStructs.ImageStruct { BDCTagID = -1, Base64Image = null },
								new ChannelManagementStructs.ImageStruct { BDCTagID = -1, Base64Image = null }
							};
							// Every entry gets four empty image slots, tag -1 and no data, the
							// same four slots that GetRoomTypeImages fills.
							roomTypesList.Add(room);
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
				// The wrapped exception is rethrown after logging, so callers must handle it.
				throw new Exception("Could not get Room types for BookingCom channel", ex);
			}
			return roomTypesList;
		}


		// ************************************************************

		public static async Task<List<BookingComRoomTypeDetails>> GetRoomTypeImages(int pVenueID, int pChannelID, int pChannelPropertyID, List<int> pRoomTypes)
		{
			// Returns one entry per requested product type id that resolves and has an image
			// record, each with exactly four image slots; requested ids without images are left
			// out.
			List<BookingComRoomTypeDetails> roomTypesList = new List<BookingComRoomTypeDetails>();
			try
			{
				if (!SdlCache.ListIsNullOrEmpty(pRoomTypes))
				{
					List<RoomTypeImageStruct> roomTypeImages = await Rooms.GetRoomTypeImages(pVenueID, pChannelID, pChannelPropertyID, pRoomTypes);
					if (!SdlCache.ListIsNullOrEmpty(roomTypeImages))
					{
						foreach (int RT in pRoomTypes)
						{
							RoomTypeImageStruct roomTypePictures = roomTypeImages.Find(delegate(RoomTypeImageStruct RTI) { return RTI.ProductTypeID == RT; });
							// An entry is built only when the product type resolves through
							// SdhProductType.GetProductType and the found image record carries the
							// same product type id.
							if (SdhProductType.GetProductType(RT) != null && roomTypePictures.ProductTypeID == RT)
							{
								BookingComRoomTypeDetails room;
								// Each of Image1 to Image4 becomes a slot: a missing image gives
								// tag -1 and a null Base64 value, otherwise its tag and its bytes
								// encoded as Base64.
								room = new BookingComRoomTypeDetails
								{
									ProductTypeID = RT,
									Images = new List<ChannelManagementStructs.ImageStruct> 
									{
										new ChannelManagementStructs.ImageStruct { BDCTagID = roomTypePictures.Image1 == null ? -1 : roomTypePictures.Image1.BDCTagID, Base64Image = roomTypePictures.Image1 == null ? null : Convert.ToBase64String(roomTypePictures.Image1.Image) },
										new ChannelManagementStructs.ImageStruct { BDCTagID = roomTypePictures.Image2 == null ? -1 : roomTypePictures.Image2.BDCTagID, Base64Image = roomTypePictures.Image2 == null ? null : Convert.ToBase64String(roomTypePictures.Image2.Image) },
										new ChannelManagementStructs.ImageStruct { BDCTagID = roomTypePictures.Image3 == null ? -1 : roomTypePictures.Image3.BDCTagID, Base64Image = roomTypePictures.Image3 == null ? null : Convert.ToBase64String(roomTypePictures.Image3.Image) },
										new ChannelManagementStructs.ImageStruct { BDCTagID = roomTypePictures.Image4 == null ? -1 : roomTypePictures.Image4.BDCTagID, Base64Image = roomTypePictures.Image4 == null ? null : Convert.ToBase64String(roomTypePictures.Image4.Image) }
									}
								};
								roomTypesList.Add(room);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
				// Like GetRoomTypes, the error is logged and rethrown wrapped.
				throw new Exception("Could not get Room types for BookingCom channel", ex);
			}
			return roomTypesList;
		}


		// ************************************************************

		public static async Task<List<ChannelManagementStructs.ImageStruct>> GetGalleryImages(int pVenueID, int pChannelPropertyID)
		{
			List<ChannelManagementStructs.ImageStruct> galleryImages = new List<ChannelManagementStructs.ImageStruct>();

			try
			{
				List<SdlImageModel> images = await ChannelProperty.LoadGalleryImages(pVenueID, pChannelPropertyID);

				foreach (SdlImageModel image in images)
				{
					// ImageID is filled from the image's BDCTagID, and the image bytes are encoded
					// as Base64 for the editor.
					galleryImages.Add(new ChannelManagementStructs.ImageStruct { ImageID = image.BDCTagID, BDCTagID = image.BDCTagID, 
						Base64Image = Convert.ToBase64String(image.Image), Amenity = image.Amenity, Caption = image.Caption, IsMain = image.IsMain });
				}

				// Pads the gallery to 16 slots with placeholders that have ids of -1 and empty
				// strings. For example, 5 stored images gain 11 placeholders, while 16 or more are
				// left as they are.
				if (galleryImages.Count <= 16)
				{
					int tCount = 16 - galleryImages.Count;
					for (int x = 0; x < tCount; x++)
					{
						galleryImages.Add(new ChannelManagementStructs.ImageStruct { ImageID = -1, BDCTagID = -1, Base64Image = string.Empty, 
							Amenity = string.Empty, Caption = string.Empty, IsMain = false });
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
				// Exceptions are logged and rethrown wrapped.
				throw new Exception("Could not get gallery images for booking com channel", ex);
			}

			return galleryImages;
		}
		// ************************************************************

		public static async Task<BookingComRoomTypeMapping> GetRoomTypeMatch(List<OnlineRoomTypeModel> pChannelRoomTypes, int pVenueID, int pChannelID, int pChannelPropertyID)
		{
			// Both lists start empty so the mapping can be used even when no product type
			// qualifies.
			BookingComRoomTypeMapping mapping = new BookingComRoomTypeMapping();
			mapping.LordaliaWebRoomTypes = new List<OnlineRoomTypeModel>();
			mapping.ChannelRoomTypes = new List<OnlineRoomTypeModel>();

			// Pairs channel room types with active 24-hour room-type product types through the
			// BookingComRoomCode on the web room type record and writes the product type id into
			// each matched channel entry. Product types with no match and at least one active
			// product are returned in LordaliaWebRoomTypes as new, unmapped entries.
			try
			{
				// get mapping info
				List<OnlineRoomTypeModel> webRoomTypes = await Rooms.GetWebRoomTypes(pVenueID, pChannelID);

				// set up booking.com room types, core room types
				foreach (SdhProductTypeModel T in SdlCache.ProductTypes)
				{
					// initialize
					bool foundHotelRoom = false;

					// find product types already mapped, core berth room types cannot be changed in booking.com
					if (T.IsActive && T.ProductTypeType == ProductTypeTypes.RoomType && T.Is24Hours)
					{
						// When either list is empty no matching is tried, so every qualifying
						// product type with an active product ends up unmapped.
						if (!SdlCache.ListIsNullOrEmpty(pChannelRoomTypes) && !SdlCache.ListIsNullOrEmpty(webRoomTypes))
						{
							// match found in the list
							foreach (OnlineRoomTypeModel r in webRoomTypes)
							{
								// Only the first web record for the product type is examined; the
								// break at the end of this block stops the search whether or not a
								// code matched.
								if (r.ProductTypeID == T.ProductTypeID)
								{
									// ignore product types with valid, but different channel property
									if (pChannelID == (int)Infrastructure.Common.Enums.Channels.BookingCom && r.ChannelPropertyID > 0 && r.ChannelPropertyID != pChannelPropertyID)
									{
										// For Booking.com, a record bound to another positive
										// channel property counts as found, so that product type
										// is neither matched nor offered as unmapped.
										foundHotelRoom = true;
										break;
									}
									if (!string.IsNullOrEmpty(r.BookingComRoomCode))
									{
										// find booking.com room type
										for (int y = 0; y < pChannelRoomTypes.Count; y++)
										{
											// The channel room types are class instances in the
											// caller's list, so this assignment updates the
											// caller's objects directly.
											if (pChannelRoomTypes[y].BookingComRoomCode == r.BookingComRoomCode)
											{
												// was a match
												pChannelRoomTypes[y].ProductTypeID = r.ProductTypeID;
												foundHotelRoom = true;
												break;
											}
										}
									}
									break;
								}
							}
						}

						//	add any room types that are in Lordalia but not in booking.com
						if (!foundHotelRoom)
						{
							// check if product type needs to be created
							if (SdlCache.Products.Any(Prod => Prod.ProductTypeID == T.ProductTypeID && Prod.IsActive))
							{
								// product available for mapping
								if (T.IsActive && T.ProductTypeType == ProductTypeTypes.RoomType && T.Is24Hours)
								{
									// The new entry carries only the product type name and id.
									OnlineRoomTypeModel newRoom = new OnlineRoomTypeModel();
									newRoom.ProductTypeName = T.Name;
									newRoom.ProductTypeID = T.ProductTypeID;
									mapping.LordaliaWebRoomTypes.Add(newRoom);
								}
							}
						}
					}
				}
				// The caller's own list object is returned, now carrying the matched product type
				// ids.
				mapping.ChannelRoomTypes = pChannelRoomTypes;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
				throw new Exception("Could not get gallery images for booking com channel", ex);
			}
			return mapping;
		}
		// ************************************************************
		public static bool UploadGalleryImages(List<ChannelManagementStructs.ImageStruct> pImages, int pVenueID, int pChannelPropertyID, int pActiveUserID, bool pUploadToBookingCom, out string pMessage)
		{
			// Replaces the property's stored gallery with the given images, then, when
			// pUploadToBookingCom is set, pushes the venue info to Booking.com.
			pMessage = string.Empty;
			try
			{
				// All stored gallery images are deleted first, blocking until done. If a later
				// upload fails, the method returns false with the earlier uploads kept and the old
				// images already gone.
				Task<bool> deleteGalleryImages = ChannelProperty.DeleteGalleryImages(pVenueID, pChannelPropertyID);
				deleteGalleryImages.Wait();
				for (int x = 0; x < pImages.Count; x++)
				{
					// Slots with no Base64 data, such as the placeholders from GetGalleryImages,
					// are skipped.
					if (!string.IsNullOrEmpty(pImages[x].Base64Image))
					{
						SdlImageModel image = new SdlImageModel
						{
							Image = Convert.FromBase64String(pImages[x].Base64Image),
							ImageID = pImages[x].ImageID,
							BDCTagID = pImages[x].BDCTagID,
							IsGalleryImage = true,
							IsMain = pImages[x].IsMain,
							Amenity = pImages[x].Amenity,
							Caption = pImages[x].Caption
						};

						// Each upload is waited on through Result; the first failure ends the
						// method with false and pMessage still empty.
						Task<bool> uploadGalleryImage = ChannelProperty.UploadGalleryImage(image, pVenueID, pChannelPropertyID);
		                if (!uploadGalleryImage.Result)
		                    return false;
					}
				}

				// The push reloads the property and checks the active venue's interface user with
				// checkMinREQD; a failed check returns false with its message.
				if (pUploadToBookingCom)
				{
					OnlineChannelPropertyModel tChannelProperty = ChannelProperty.LoadChannelProperty(pChannelPropertyID).Result;
					SdlUserModel tInterfaceUser;
					if (!checkMinREQD(tChannelProperty, SdlCache.ActiveVenue.InterfaceUserID, out tInterfaceUser, out pMessage))
						return false;
					if (tInterfaceUser == null)
						return false;

					List<SdlPaymentTypeModel> paymentTypes = SdlCache.PaymentTypes;
					List<string> tPaymentTypesSelected = new List<string>();
					foreach (SdlPaymentTypeModel Payment in paymentTypes)
					{
						if (Payment.IsActive)
						{
							if (Payment.DispSelection)
								tPaymentTypesSelected.Add(Payment.Name);
						}
					}
					// The interface user's names go with the venue info, and the outcome of this
					// call becomes the method's result.
					return ChannelProperty.UploadChannelVenueInfo(ref tChannelProperty, tInterfaceUser.Firstname, tInterfaceUser.Lastname, null, pActiveUserID, out pMessage);
				}

				return true;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
				// Exceptions are logged and rethrown wrapped.
				throw new Exception("Could not upload gallery images for booking com channel", ex);
			}
		}
		// ************************************************************
		public static bool UploadGalleryImages(int pVenueID, int pChannelPropertyID, int pActiveUserID, out string pMessage)
		{
			// Pushes the gallery already stored for the property to its own channel without
			// changing the stored images.
			pMessage = string.Empty;
			try
			{
				OnlineChannelPropertyModel tChannelProperty = ChannelProperty.LoadChannelProperty(pChannelPropertyID).Result;
				// Booking.com gets the images as part of the venue info after the interface user
				// check, Airbnb through its own gallery upload, and any other channel returns true
				// with nothing sent.
				switch (tChannelProperty.ChannelID)
				{
					case (int)Infrastructure.Common.Enums.Channels.BookingCom:
						SdlUserModel tInterfaceUser;
						if (!checkMinREQD(tChannelProperty, SdlCache.ActiveVenue.InterfaceUserID, out tInterfaceUser, out pMessage))
							return false;
						if (tInterfaceUser == null)
							return false;

						List<SdlPaymentTypeModel> paymentTypes = SdlCache.PaymentTypes;
						List<string> tPaymentTypesSelected = new List<string>();
						foreach (SdlPaymentTypeModel Payment in paymentTypes)
						{
							if (Payment.IsActive)
							{
								if (Payment.DispSelection)
									tPaymentTypesSelected.Add(Payment.Name);
							}
						}
						return ChannelProperty.UploadChannelVenueInfo(ref tChannelProperty, tInterfaceUser.Firstname, tInterfaceUser.Lastname, null, pActiveUserID, out pMessage);

					case (int)Infrastructure.Common.Enums.Channels.AirBNB:
						return ChannelProperty.UploadGalleryImagesToChannel(pVenueID, tChannelProperty.ChannelID, pChannelPropertyID, out pMessage);
				}

				return true;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
				throw new Exception("Could not upload gallery images for booking com channel", ex);
			}
		}
		// ************************************************************
		public static bool UploadGalleryImage(ChannelManagementStructs.ImageStruct pImage, int pVenueID, int pChannelPropertyID, out string pMessage)
		{
			pMessage = string.Empty;
			try
			{
				// An empty slot counts as success without a request, so placeholder slots can be
				// passed in unchanged.
				if (string.IsNullOrEmpty(pImage.Base64Image))
					return true;

				SdlImageModel image = new SdlImageModel
				{
					Image = Convert.FromBase64String(pImage.Base64Image),
					ImageID = pImage.ImageID,
					BDCTagID = pImage.BDCTagID,
					IsGalleryImage = true,
					IsMain = pImage.IsMain,
					Amenity = pImage.Amenity,
					Caption = pImage.Caption
				};
				// Blocks on the upload task and returns its flag; pMessage stays empty either way.
				Task<bool> uploadGalleryImage = ChannelProperty.UploadGalleryImage(image, pVenueID, pChannelPropertyID);
		        return uploadGalleryImage.Result;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
				throw new Exception("Could not upload gallery images for booking com channel", ex);
			}
		}

		//	------------------------------------------------------------------------------------
		//	UploadRoomTypes

		public static async Task<ResponseStruct> UploadRoomTypes(List<BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
		{
			// Writes each details entry back as a web room type record, or removes it, and stops
			// at the first failure; entries already handled stay saved. There is no try block, so
			// exceptions reach the caller, and a null or empty list returns success with nothing
			// sent.
			if (!SdlCache.ListIsNullOrEmpty(pRoomTypes))
			{
				List<OnlineRoomTypeModel> webRoomTypes = await Rooms.GetWebRoomTypes(pVenueID, pChannelID);

				foreach (BookingComRoomTypeDetails R in pRoomTypes)
				{
					// RoomCount above zero keeps the room type on the property and zero or less
					// removes it. For example, entries with counts 2 and 0 save the first and
					// remove the second.
					if (R.RoomCount > 0)
					{
						// An existing record for the product type is updated; otherwise a new one
						// with just the id is built and the fields below fill it.
						OnlineRoomTypeModel webRoom = webRoomTypes.FirstOrDefault(P => P.ProductTypeID == R.ProductTypeID);
						if (webRoom == null)
						{
							webRoom = new OnlineRoomTypeModel();
							webRoom.ProductTypeID = R.ProductTypeID;
						}

						// The display order is reset to 0, and the name is taken from the product
						// type, not from the details.
						webRoom.DisplaySequence = 0;
						webRoom.ProductTypeName = SdhProductType.GetProductType(R.ProductTypeID).Name;
						webRoom.VenueID = pVenueID;
						webRoom.MaxPax = R.MaxGuests;
						webRoom.MaxPaxChild1 = R.MaxPaxChild1;
						webRoom.MaxPaxChild2 = R.MaxPaxChild2;
						webRoom.MaxPaxChild3 = R.MaxPaxChild3;
						webRoom.OnlineRoomType = R.OnlineRoomType;
						webRoom.ChannelName = R.ChannelTypeName;// Hotel Room, Apartment, Resort, Villa, Campground, Home, Guest House etc.
						// Only the chosen channel's own fields are written; the other channel's
						// fields on an existing record keep their loaded values.
						switch (pChannelID)
						{
							case (int)Infrastructure.Common.Enums.Channels.BookingCom:
								webRoom.BookingComName = R.ChannelTypeName;
								webRoom.BookingComRoomTypeID = R.RoomType;//RoomCoreFunctionalityType
								break;

							case (int)Infrastructure.Common.Enums.Channels.AirBNB:
								webRoom.AirBNBName = R.ChannelTypeName;
								webRoom.AirBNBCategory = R.ChannelTypeDescription;
								webRoom.AirBNBPropertyGroup = R.PropertyTypeDescription;//Sharing or Not
								webRoom.AirBNBPropertyCategory = R.PropertyTypeCategory;//Geust House etc.
								webRoom.CheckInDays = R.CheckInDays;
								break;
						}
						// The details' facility and bed setup lists are assigned as they are, so
						// the record shares those list objects.
						webRoom.Facilities = R.Facilities;
						webRoom.ChildPolicy = R.ChildPolicy;
						webRoom.FloorSize = R.FloorSize;
						webRoom.Smoking = R.Smoking;
						webRoom.AllowEvents = R.AllowEvents;
						webRoom.BedSetups = R.BedSetups;
						webRoom.CheckInOption = R.CheckInOption;
						webRoom.CheckInInstruction = R.CheckInInstruction;
						webRoom.AllowRTBLeadTime = R.AllowRTBLeadTime;
						webRoom.AllowRTBMaxNights = R.AllowRTBMaxNights;
						webRoom.BookingLeadTime = R.BookingLeadTime;//MaxBookingAdvanceNights, , Booking.com TRG
						webRoom.DefaultPrice = R.DefaultPrice;
						webRoom.WeekendPrice = R.WeekendPrice;
						webRoom.DayOfWeekMinNights = R.DayOfWeekMinNights;
						webRoom.PricePerExtraPerson = R.PricePerExtraPerson;
						webRoom.MaxDaysNotice = R.MaxDaysNotice;
						webRoom.MaxNights = R.MaxNights;
						webRoom.MinNights = R.MinNights;
						webRoom.TurnoverDays = R.TurnoverDays;
						
						// This is the same field that GetRoomTypes and GetRoomTypeMatch compare
						// against pChannelPropertyID when they include or skip a record.
						webRoom.ChannelPropertyID = pChannelPropertyID;
						string tMessage;
						if (!ChannelProperty.UploadRoomTypeInfo(webRoom, pChannelID, pChannelPropertyID, out tMessage))
							return new ResponseStruct { ID = -1, Result = false, 
								MessageText = "Could not upload room types, Failed while Uploading Room Type Info,\r\n" + tMessage + ",\r\n please try again !", CaptionText = "" };
					}
					else
					{
						string tMessage;
						// Removal needs only the property and product type ids, and its failure
						// gives the same error text as a failed upload.
						if (!ChannelProperty.RemoveRoomTypeFromProperty(pChannelPropertyID, R.ProductTypeID, out tMessage))
							return new ResponseStruct { ID = -1, Result = false, 
								MessageText = "Could not upload room types, Failed while Uploading Room Type Info,\r\n" + tMessage + ",\r\n please try again !", CaptionText = "" };
					}
				}
			}
			// Success is reported with ID -1 and empty texts, the same ID the failure responses
			// use, so callers must test Result.
			return new ResponseStruct { ID = -1, Result = true, MessageText = string.Empty, CaptionText = string.Empty };
		}

		//	------------------------------------------------------------------------------------
		//	UploadRoomTypeImages

		public static async Task<ResponseStruct> UploadRoomTypeImages(List<ChannelManagementStructs.ImageStruct> pImages, int pVenueID, int pProductTypeID, int pChannelID)
		{
			// Saves the images in list order as slots 1, 2, 3 and so on for the product type. The
			// first failed save returns an error naming the product's measurement type and the
			// 1-based slot, so the third image gives "image3". With no try block, a bad Base64
			// string throws to the caller.
			if (!SdlCache.ListIsNullOrEmpty(pImages))
			{
				for (int i = 0; i < pImages.Count; i++)
				{
					SdlImageModel image = new SdlImageModel
					{
						Image = Convert.FromBase64String(pImages[i].Base64Image),
						BDCTagID = pImages[i].BDCTagID,
						IsMain = pImages[i].IsMain
					};
					if (!await ChannelProperty.UploadRoomTypeImage(image, pVenueID, pChannelID, pProductTypeID, i + 1))
						return new ResponseStruct { ID = -1, Result = false, 
							MessageText = "Could not save Room Type Images, Failed while saving Room Type (" + SdhProduct.GetProductMeasurementType(pProductTypeID).ToString() + ") image" + (i + 1).ToString() + ",\r\n,\r\n please try again !", CaptionText = "" };
				}
			}
			return new ResponseStruct { ID = -1, Result = true, MessageText = string.Empty, CaptionText = string.Empty };
		}


		//	------------------------------------------------------------------------------------
		//	GetAirbnbCancelReasons
		#region GetAirbnbCancelReasons
		public static async Task<List<AirbnbCancelReason>> GetAirbnbCancelReasons(int pVenueID, int pChannelPropertyID, string pWebResNumber)
		{
			// Fetches the cancel reasons for a web reservation number and maps each into the local
			// class; a failure and an empty reply both give an empty list.
			List<AirbnbCancelReason> airbnbReasons = new List<AirbnbCancelReason>();
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				List<Infrastructure.Common.PMS2WEB.Structs.AirbnbCancelReason> tCancelReasons = await tCommunicationWrapper.GetAsync<List<Infrastructure.Common.PMS2WEB.Structs.AirbnbCancelReason>>("/AirBNB/GetAirBNBCancelReasons?pVenueID=" + pVenueID + "&pWebResNumber=" + pWebResNumber);

				if (!SdlCache.ListIsNullOrEmpty(tCancelReasons))
				{
					foreach (Infrastructure.Common.PMS2WEB.Structs.AirbnbCancelReason R in tCancelReasons)
					{
						airbnbReasons.Add(AirbnbCancelReason.Map(R));
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return airbnbReasons;
		}

		#endregion
		//	------------------------------------------------------------------------------------
		//	CancelChannelReservation
		#region CancelChannelReservation
		public static bool CancelChannelReservation(CancelChannelRes pCancelChannelRes, out string pMessage)
		{
			// Maps the request to the shared struct and posts it. Unlike the upload methods, an
			// exception leaves pMessage empty instead of holding the exception text.
			pMessage = string.Empty;
			try
			{
				Infrastructure.Common.PMS2WEB.Structs.CancelChannelRes tCancelChannelRes = ChannelManagement.Classes.CancelChannelRes.Map(pCancelChannelRes);
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				Object[] _ResponseArray = tCommunicationWrapper.Post<object[]>("/AirBNB/CancelChannelReservation", tCancelChannelRes);

				pMessage = (string)_ResponseArray[1];
				return (bool)_ResponseArray[0];
			}
			catch (Exception exc)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", exc);
			}
			return false;
		}
		#endregion
		#endregion
		#region VCC

		#region GetChannelReservation
		public static async Task<VirtualCard> GetChannelReservation(int pVenueID, string pWebRef, int pResID, int pChannelID)
		{
			// Returns the virtual card details the service holds for the reservation, or this new,
			// empty VirtualCard when the request throws.
			VirtualCard resVCC = new VirtualCard();
			try
			{
				CommunicationWrapper tCommunicationWrapper = new CommunicationWrapper(APIs.MVT);
				return await tCommunicationWrapper.GetAsync<VirtualCard>("/BookingCom/GetChannelReservation?pVenueID=" + pVenueID + "&pWebRef=" + pWebRef + "&pResID=" + pResID + "&pChannelID=" + pChannelID);
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
			}
			return resVCC;
		}
		#endregion
		#endregion
		#endregion
		#region Structs


		/// <summary>
		/// Result of GetRoomTypeMatch: product types still needing a channel counterpart, and the
		/// caller's channel room types with matched product type ids filled in.
		/// </summary>
		public struct BookingComRoomTypeMapping
		{
			/// <summary>
			/// Entries here carry only ProductTypeName and ProductTypeID.
			/// </summary>
			public List<OnlineRoomTypeModel> LordaliaWebRoomTypes;
			public List<OnlineRoomTypeModel> ChannelRoomTypes;
		}
		/// <summary>
		/// Editable per-room-type settings shared by GetRoomTypes, GetRoomTypeImages and
		/// UploadRoomTypes. As a struct it is copied field by field on assignment, but its list
		/// fields still point to the same lists.
		/// </summary>
		public struct BookingComRoomTypeDetails
		{
			/// <summary>
			/// Key used to find the matching product type and web room type record.
			/// </summary>
			public int ProductTypeID;
			public string Name;
			public string Description;
			/// <summary>
			/// Channel display name; GetRoomTypes falls back to the product type name when the
			/// channel-specific name is empty.
			/// </summary>
			public string ChannelTypeName;
			/// <summary>
			/// These three are filled and written back only for Airbnb.
			/// </summary>
			public string ChannelTypeDescription;
			public string PropertyTypeDescription;
			public string PropertyTypeCategory;
			public int RoomType;	//	Room Functionality, , e.g., 'Hotel Room', 'Apartment', 'Dorm'
			/// <summary>
			/// Above zero saves the room type in UploadRoomTypes; zero or less removes it from the
			/// property.
			/// </summary>
			public int RoomCount;
			public int MaxGuests;
			/// <summary>
			/// Child limits, copied to and from MaxPaxChild1 to MaxPaxChild3 on the web room type
			/// record.
			/// </summary>
			public int MaxPaxChild1;
			public int MaxPaxChild2;
			public int MaxPaxChild3;
			/// <summary>
			/// Set to false for entries without a web record and not copied to or from the record
			/// here.
			/// </summary>
			public bool ChannelFullSync;
			public string OnlineRoomType;
			//	utilities
			public List<ChannelManagementStructs.ImageStruct> Images;
			public string ChildPolicy;
			public double FloorSize;
			public bool Smoking;
			public bool AllowEvents;
			public List<OnlineRoomTypeModel.OnlineRoomTypeFacility> Facilities;
			//	Bed Configuration
			public List<OnlineRoomTypeModel.RoomTypeBedSetup> BedSetups;
			//	Agreements
			public List<RoomTypeDescription> Descriptions;
			/// <summary>
			/// Descriptions and expectations start empty in GetRoomTypes and are not written by
			/// UploadRoomTypes; the description and expectation methods carry them separately.
			/// </summary>
			public List<RoomTypeExpectation> Expectations;

			public string CheckInOption;
			public string CheckInInstruction;
			public string DayOfWeekMinNights;
			public int MinNights;
			public int MaxNights;
			public int BookingLeadTime;
			public int MaxDaysNotice;
			public int TurnoverDays;
			/// <summary>
			/// Prices are copied to and from the web room type record; entries without a record
			/// start at zero.
			/// </summary>
			public Decimal DefaultPrice;
			public Decimal WeekendPrice;
			public Decimal PricePerExtraPerson;
			public bool AllowRTBMaxNights;	//	Request To Book when Max Nights is reached
			public bool AllowRTBLeadTime;	//	Request To Book when lead time is reached
			/// <summary>
			/// Read from every web room type record, but written back only for Airbnb.
			/// </summary>
			public string CheckInDays;
		}
		#endregion
	}
}
