/*
 * Builds the iCalendar view of the active venue's rooms and manages their imported calendar feeds
 * through the PMS2WEB API. Room listings join three sources: products and product types from
 * SdlCache, online rooms from Rooms, and feed and channel-room records fetched over HTTP. Feed
 * fetch, add, update and delete calls convert between the ICalendarFeed wire model and
 * ICalendarFeedDtoStruct. Rooms can also be uploaded to the channel or have their export flag
 * switched. A reservation held in the storage box can be moved into its room once the room is
 * confirmed free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Structs.ChannelManagement;
using BelraBex;
using Wrapper;
using RoomsSetup = ChannelManagement.ChannelManagementStructs.RoomsSetup;

namespace ChannelManagement.Channels
{
    public class ICalendar
    {
        /// <summary>
        /// Channel identifier sent with the linked channel-room lookup and passed to the Rooms
        /// constructor in UploadRooms.
        /// </summary>
        private const int ChannelID = 580;

        /// <summary>
        /// Makes one DTO per active product of an active bookable type. The three remote fetches
        /// run one after another before any mapping. The final ToList runs the lambda at once, so a
        /// missing online room throws inside this call.
        /// </summary>
        public static async Task<List<ICalenderRoomDtoStruct>> GetICalendarRooms()
        {
            var venueID = SdlCache.ActiveVenue.VenueID;

            var venueFeeds = await GetICalendarFeeds(venueID);
            var onlineRooms = await Rooms.GetRoomsFromWeb(venueID);
            // Only active bookable types count, so an active product whose type is inactive is
            // left out.
            var venueRoomTypeIDs = SdlCache.ProductTypes.Where(pt => pt.IsActive && pt.ProductTypeType == ProductTypeTypes.Bookable).Select(pt => pt.ProductTypeID).ToList();
            var venueRooms = SdlCache.Products.Where(product => product.IsActive && venueRoomTypeIDs.Contains(product.ProductTypeID)).ToList();

            var api = new CommunicationWrapper(APIs.PMS2WEB);
            var channelRooms =
                await api.GetAsync<List<OnlineRoomModel.ChannelRooms>>(String.Format("/SdlRoom/GetChannelRoomsLinkedToChannel?pVenueID={0}&pChannelID={1}", venueID, ChannelID));


            return venueRooms.Select(venueRoom =>
            {
                var onlineRoom = onlineRooms.FirstOrDefault(room => room.ProductID == venueRoom.ProductID);

                // Every listed product must have an online counterpart, and a single unmatched
                // product aborts the whole list.
                if (onlineRoom == null)
                {
                    throw new Exception("Could not find online room for product id: " + venueRoom.ProductID);
                }

                // Feeds come from the venue-wide list fetched once above and are filtered per room
                // here, so no request is made per room.
                var feeds = venueFeeds
                    .Where(feed => feed.ProductID == onlineRoom.ProductID)
                    .Select(feed => new ICalendarFeedDtoStruct
                    {
                        ICalendarFeedID = feed.ICalendarFeedID,
                        ProductID = onlineRoom.ProductID,
                        URL = feed.URL,
                        Name = feed.Name,
                        HasEvents = feed.HasEvents,
                        IsActive = feed.IsActive
                    }).ToList();

                var productType = SdlCache.ProductTypes.FirstOrDefault(type => type.ProductTypeID == venueRoom.ProductTypeID);
                // The type name is an empty string when the product's type is not in the cache.
                var productTypeName = productType != null ? productType.Name : "";

                // ExportToICalendarFile is true only when a linked channel room exists and its
                // export flag is set; rooms with no link report false.
                var channelRoom = channelRooms.FirstOrDefault(r => r.ProductID == venueRoom.ProductID);

                return new ICalenderRoomDtoStruct
                {
                    ProductID = venueRoom.ProductID,
                    ProductName = venueRoom.Name,
                    ProductTypeID = venueRoom.ProductTypeID,
                    ProductTypeName = productTypeName,
                    ExportToICalendarFile = channelRoom != null && channelRoom.ExportToCalendarFile,
                    Feeds = feeds
                };
            }).ToList();
        }

        /// <summary>
        /// Finds the product in the cache whatever its type or active state, and throws if it is
        /// absent. Feeds are requested with the product filter, so only this room's feeds are
        /// returned. ExportToICalendarFile is not assigned, so it keeps the struct's default value.
        /// </summary>
        public static async Task<ICalenderRoomDtoStruct> GetICalendarRoomByProductID(int pProductID)
        {
            var venueID = SdlCache.ActiveVenue.VenueID;
            var venueRoom = SdlCache.Products.FirstOrDefault(product => product.ProductID == pProductID);

            if (venueRoom == null)
            {
                throw new Exception(String.Format("Could not find venue room for product with id: {0}", pProductID));
            }

            var onlineRoom = await Rooms.GetRoomFromWeb(venueID, pProductID);

            // Each feed DTO takes its ProductID from the online room rather than from the feed
            // record.
            var feeds = (await GetICalendarFeeds(venueID ,  pProductID)).Select(feed => new ICalendarFeedDtoStruct
            {
                ICalendarFeedID = feed.ICalendarFeedID,
                ProductID = onlineRoom.ProductID,
                URL = feed.URL,
                Name = feed.Name,
                HasEvents = feed.HasEvents,
                IsActive = feed.IsActive
            }).ToList();

            var productType = SdlCache.ProductTypes.FirstOrDefault(type => type.ProductTypeID == venueRoom.ProductTypeID);
            var productTypeName = productType != null ? productType.Name : "";

            return new ICalenderRoomDtoStruct
            {
                ProductID = venueRoom.ProductID,
                ProductName = venueRoom.Name,
                ProductTypeID = venueRoom.ProductTypeID,
                ProductTypeName = productTypeName,
                Feeds = feeds
            };
        }

        /// <summary>
        /// Fetches a single feed by its ID and copies its fields into the DTO as they are.
        /// </summary>
        public static async Task<ICalendarFeedDtoStruct> GetFeedByID(int pICalendarFeedID)
        {
            var api = new CommunicationWrapper(APIs.PMS2WEB);
            var feed = await api.GetAsync<ICalendarFeed>(
                   "/SdICalendarFeed/GetICalendarFeedByID?pICalendarFeedID=" + pICalendarFeedID);

            return new ICalendarFeedDtoStruct
            {
                ICalendarFeedID = feed.ICalendarFeedID,
                ProductID = feed.ProductID,
                URL = feed.URL,
                Name = feed.Name,
                HasEvents = feed.HasEvents,
                IsActive = feed.IsActive
            };
        }

        /// <summary>
        /// The DTO supplies URL, Name and ProductID. The venue ID is taken from the active venue's
        /// online room that has the same product ID.
        /// </summary>
        public static async Task<ICalendarFeedDtoStruct> AddFeed(ICalendarFeedDtoStruct pDto)
        {
            var onlineRooms = await Rooms.GetRoomsFromWeb(SdlCache.ActiveVenue.VenueID);
            var onlineRoom = onlineRooms.FirstOrDefault(room => room.ProductID == pDto.ProductID);

            var feedToAdd = new ICalendarFeed
            {
                ICalendarFeedID = -1,
                VenueID = onlineRoom.VenueID,
                ProductID = onlineRoom.ProductID,
                URL = pDto.URL,
                Name = pDto.Name,
                IsActive = true,
                DateCreated = DateTime.Now
            };

            var api = new CommunicationWrapper(APIs.PMS2WEB);
            var feed = await api.PostAsync<ICalendarFeed>("/SdICalendarFeed/AddICalendarFeed",feedToAdd);

            // ProductID is echoed from the input, while the other fields show what the server
            // returned.
            return new ICalendarFeedDtoStruct
            {
                ICalendarFeedID = feed.ICalendarFeedID,
                ProductID = pDto.ProductID,
                URL = feed.URL,
                Name = feed.Name,
                HasEvents = feed.HasEvents,
                IsActive = feed.IsActive
            };
        }

        /// <summary>
        /// Sends the whole feed record back with IsActive set to true and DateCreated set to the
        /// current time. HasEvents is taken from the DTO.
        /// </summary>
        public static async Task<ICalendarFeedDtoStruct> UpdateFeed(ICalendarFeedDtoStruct pDto)
        {
            var onlineRooms = await Rooms.GetRoomsFromWeb(SdlCache.ActiveVenue.VenueID);
            var onlineRoom = onlineRooms.FirstOrDefault(room => room.ProductID == pDto.ProductID);

            var feedToAdd = new ICalendarFeed
            {
                ICalendarFeedID = pDto.ICalendarFeedID,
                VenueID = onlineRoom.VenueID,
                ProductID = pDto.ProductID,
                URL = pDto.URL,
                Name = pDto.Name,
                IsActive = true,
                DateCreated = DateTime.Now,
                HasEvents = pDto.HasEvents
            };

            var api = new CommunicationWrapper(APIs.PMS2WEB);
            var feed = await api.PostAsync<ICalendarFeed>("/SdICalendarFeed/UpdateICalendarFeed", feedToAdd);

            return new ICalendarFeedDtoStruct
            {
                ICalendarFeedID = feed.ICalendarFeedID,
                ProductID = pDto.ProductID,
                URL = feed.URL,
                Name = feed.Name,
                HasEvents = feed.HasEvents,
                IsActive = feed.IsActive
            };
        }

        /// <summary>
        /// Returns the server's boolean result for deleting the feed.
        /// </summary>
        public static async Task<bool> DeleteFeed(int pICalendarFeedID)
        {
            var api = new CommunicationWrapper(APIs.PMS2WEB);
            return await api.GetAsync<bool>(
                "/SdICalendarFeed/DeleteICalendarFeedByID?pICalendarFeedID=" + pICalendarFeedID);
        }

        /// <summary>
        /// Example: venue 12 with product 7 builds "?pVenueID=12&amp;pProductID=7". With no
        /// product, only the venue parameter is sent and all of the venue's feeds come back. A null
        /// response throws, so callers can rely on a non-null list.
        /// </summary>
        public static async Task<List<ICalendarFeed>> GetICalendarFeeds(int pVenueID, int? pProductID = null)
        {
            var filter = new List<string>()
            {
                string.Format("pVenueID={0}", pVenueID)
            };
            if (pProductID != null)
            {
                filter.Add(string.Format("pProductID={0}", pProductID));
            }

            var api = new CommunicationWrapper(APIs.PMS2WEB);
            var response = await api.GetAsync<List<ICalendarFeed>>("/SdICalendarFeed/GetICalendarFeeds?" + String.Join("&", filter));

            if (response == null)
            {
                throw new Exception("Could not retrieve iCalendar venueFeeds.");
            }

            return response;
        }

        /// <summary>
        /// A null list throws ArgumentException. An empty list returns an empty result without
        /// calling the API. The IDs go in the POST body and the venue ID in the query string.
        /// </summary>
        public static async Task<List<ICalendarFeedToReservationMapping>> GetICalendarFeedsByReservationIDs(List<int> pReservationIDs)
        {
            if (pReservationIDs == null)
            {
                throw new ArgumentException();
            }

            if (pReservationIDs.Count == 0)
            {
                return new List<ICalendarFeedToReservationMapping>();
            }

            var activeVenueID = SdlCache.ActiveVenue.VenueID;
            var api = new CommunicationWrapper(APIs.PMS2WEB);
            var feeds = await api.PostAsync<List<ICalendarFeedToReservationMapping>>(
                "/SdICalendarFeed/GetICalendarFeedsByReservationIDs?pVenueID=" + activeVenueID,  pReservationIDs);

            return feeds;
        }

        /// <summary>
        /// Runs synchronously and blocks on the upload with Wait, so an upload failure surfaces
        /// here as an AggregateException. Unlike GetICalendarRooms, the type filter does not check
        /// whether the product type is active.
        /// </summary>
        public static ResponseStruct UploadRooms(int pActiveUserID)
        {
            int venueID = SdlCache.ActiveVenue.VenueID;

            var roomTypeIDs = SdlCache.ProductTypes.Where(productType => productType.ProductTypeType == ProductTypeTypes.Bookable).Select(productType => productType.ProductTypeID).ToList();

            var venueRooms = SdlCache.Products.Where(room => room.IsActive && roomTypeIDs.Contains(room.ProductTypeID)).ToList();

            var roomsToUpload = venueRooms.Select(room =>
            {
                // Every room here has a matching type, because roomTypeIDs was built from this
                // same cached type list.
                var productType = SdlCache.ProductTypes.FirstOrDefault(type => type.ProductTypeID == room.ProductTypeID);
                return new RoomsSetup
                {
                    ProductID = room.ProductID,
                    ProductTypeID = productType.ProductTypeID,
                    ProductName = room.Name,
                    ProductTypeName = productType.Name,
                    Uploaded = true,
                    IsDorm = false
                };
            }).ToList();

            var api = new Rooms(venueID, ChannelID, -1, true);
            // The third argument true is passed through to UploadRoomsToChannel unchanged. Once
            // the upload returns, the method always reports success. Errors propagate as
            // exceptions rather than as a failed ResponseStruct.
            api.UploadRoomsToChannel(roomsToUpload, pActiveUserID, true).Wait();


            return new ResponseStruct
            {
                ID = -1,
                Result = true,
                MessageText = "Successfully uploaded rooms"
            };
        }

        /// <summary>
        /// Posts the new export flag first and then rebuilds the room DTO. ExportToICalendarFile
        /// echoes the requested value rather than reading it back from the server. Both First calls
        /// throw if the product or its type is missing from the cache.
        /// </summary>
        public static async Task<ICalenderRoomDtoStruct> UpdateRoomICalendarExportFeature(int pProductID, bool pIsActive)
        {
            int venueID = SdlCache.ActiveVenue.VenueID;

            var toSend = new ICalendarRoomExportICalendarDto
            {
                VenueID = venueID,
                ProductID = pProductID,
                IsActive = pIsActive
            };

            var api = new CommunicationWrapper(APIs.PMS2WEB);
            await api.PostAsync<bool>("/SdICalendarFeed/UpdateRoomICalendarExportFeature", toSend);

            var product = SdlCache.Products.First(p => p.ProductID == pProductID);
            var productType = SdlCache.ProductTypes.First(t => t.ProductTypeID == product.ProductTypeID);

            // Fetches all of the venue's feeds, and the DTO below keeps only those for this
            // product.
            var feeds = await GetICalendarFeeds(venueID);

            return new ICalenderRoomDtoStruct
            {
                ProductID = product.ProductID,
                ProductName = product.Name,
                ProductTypeID = productType.ProductTypeID,
                ProductTypeName = productType.Name,
                ExportToICalendarFile = pIsActive,
                Feeds = feeds
                    .Where(f => f.ProductID == pProductID)
                    .Select(f => new ICalendarFeedDtoStruct
                    {
                        ICalendarFeedID = f.ICalendarFeedID,
                        URL = f.URL,
                        Name = f.Name,
                        ProductID = f.ProductID,
                        HasEvents = f.HasEvents,
                        IsActive = f.IsActive
                    })
                    .ToList()
            };
        }

        /// <summary>
        /// The checks run in a fixed order: valid ID, reservation exists, reservation is in
        /// storage, product is cached, room is free. Each failed check returns Result false with
        /// the reservation ID and a message, so only the first failure is reported.
        /// </summary>
        public static async Task<ResponseStruct> MoveICalendarReservationFromStorageBox(int pReservationID, int pActiveUserID)
        {
            if (pReservationID <= 0)
            {
                return new ResponseStruct
                {
                    ID = pReservationID,
                    Result = false,
                    MessageText = "Reservation ID provided is not valid"
                };
            }

            var reservation = await SdhReservation.Load(pReservationID);
            if (reservation == null)
            {
                return new ResponseStruct
                {
                    ID = pReservationID,
                    Result = false,
                    MessageText = "Reservation does not exist"
                };
            }
            if (!reservation.IsTempStorage)
            {
                return new ResponseStruct
                {
                    ID = pReservationID,
                    Result = false,
                    MessageText = "Reservation is not in the storage box"
                };
            }

            var product = SdlCache.Products.FirstOrDefault(p => p.ProductID == reservation.ProductID);
            if (product == null)
            {
                return new ResponseStruct
                {
                    ID = pReservationID,
                    Result = false,
                    MessageText = "Reservation product could not be found"
                };
            }
            // Availability is checked for the reservation's own arrival and departure dates and
            // its own room before anything is changed.
            var isRoomAvailable = await SdhReservation.IsAvailable(reservation.DateArrival, reservation.DateDeparture, product.ProductID);
            if (!isRoomAvailable)
            {
                return new ResponseStruct
                {
                    ID = pReservationID,
                    Result = false,
                    MessageText = "Room is already occupied"
                };
            }

            // Clearing IsTempStorage and saving is what takes the reservation out of the storage
            // box. Any earlier failure returns before this point, so nothing is saved in that
            // case.
            reservation.IsTempStorage = false;
            await SdhReservation.Save(reservation, pActiveUserID);

            return new ResponseStruct
            {
                ID = pReservationID,
                Result = true,
                MessageText = "Reservation was successfully moved"
            };
        }
    }
}
