/*
 * Moves a venue's online channel setup between the local records and the GDS admin web API. The
 * upload methods push specials, extra products, room types, logo and gallery images, theme,
 * general and guest field settings, the Google tag and agents; the getters pull room types, extra
 * products, images, specials, agents and languages back for editing. Apart from UploadAgents,
 * which reads the venue and channel IDs stored by the constructor, every method is static and
 * takes its IDs as arguments. Many methods read or save the cached active venue record and the
 * cached product and product type lists, so those caches must be loaded before a call. Upload
 * methods mostly change local records first and then the web, and return a ResponseStruct whose
 * Result follows the web calls. Most methods log exceptions and rethrow them wrapped, while
 * GetLanguages returns an empty list and a few thin wrappers have no catch at all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Structs.ChannelManagement;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex;
using Wrapper;
using static ChannelManagement.ChannelManagementStructs;
using Structs = Infrastructure.Common.Structs;
using ImageStruct = Infrastructure.Common.PMS2WEB.Structs.ImageStruct;
using VenueChannelInfo = Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo;

namespace ChannelManagement.Channels
{
    /// <summary>
    /// Holds a venue ID and channel ID only for UploadAgents; each other member is static, so a
    /// caller needs an instance only to upload agents.
    /// </summary>
    public class Lordalia
    {
        /// <summary>
        /// Set once by the constructor from the venue's channel list, and not changed afterwards by
        /// any method shown here.
        /// </summary>
        private VenueChannelInfo mVenueChannelInfo;
        /// <summary>
        /// Venue and channel IDs used by UploadAgents for its agent post and for the Rates helper
        /// it builds.
        /// </summary>
        private int mVenueID;
        private int mChannelID;

        /// <summary>
        /// One row of the extra product editor. GetExtraProducts fills it from a local product plus
        /// its matching web entry, and UploadExtraProducts sends it back; ProductID is the local
        /// product ID and decides whether a row is uploaded at all.
        /// </summary>
        public struct ExtraProductDetails
        {
            public int ProductID;
            /// <summary>
            /// Web product ID; GetExtraProducts loads it as -1, and UploadExtraProducts sets it
            /// from the upload response before using it as the tag for the image calls.
            /// </summary>
            public int CRS_ProductID;
            public string Name;
            public string Description;
            public decimal UnitPrice;
            public int MaxQuantity;
            /// <summary>
            /// Base64 image text for each of the four slots; null or empty makes
            /// UploadExtraProducts delete that slot's web image and its local image record, and any
            /// other value must be valid base64.
            /// </summary>
            public string Image1;
            public string Image2;
            public string Image3;
            public string Image4;
            public int SalesCategoryID;
            public string SalesCategoryName;
            public int SalesSubCategoryID;
            public string SalesSubCategoryName;
            public bool Selected;
        }

        /// <summary>
        /// Show and enforce flags for each guest field, plus booking and SMS confirmation options,
        /// stored both locally and on the web venue.
        /// </summary>
        public struct LordaliaGuestFieldSettings
        {
            public bool EnforceModeOfTravel;
            public bool ShowModeOfTravel;
            public bool EnforceBusinessSource;
            public bool ShowBusinessSource;
            public bool EnforceTelNo;
            public bool ShowTelNo;
            public bool EnforceMobileNo;
            public bool ShowMobileNo;
            public bool EnforceAddress;
            public bool ShowAddress;
            public bool EnforceNationality;
            public bool ShowNationality;
            public bool EnforceIDPassport;
            public bool ShowIDPassport;
            public bool ShowAvailability;
            public bool AllowPayLater;
            public bool DisplayUnitsLeft;
            public bool SendGuestConfirmationSMS;
            public bool SendVenueConfirmationSMS;
            public string SMSConfNumbers;
        }

        /// <summary>
        /// Logo plus gallery images passed between GetImages and UploadImages. A null logo
        /// Base64Image means UploadImages leaves the logo alone, and gallery entries with empty
        /// text are the padding slots that UploadImages skips.
        /// </summary>
        public struct LordaliaChannelImages
        {
            /// <summary>
            /// Logo image: ImageID names the local image record to overwrite, and Base64Image holds
            /// the picture bytes as text.
            /// </summary>
            public ChannelManagementStructs.ImageStruct LogoImage;
            public List<ChannelManagementStructs.ImageStruct> GalleryImages;
        }

        /// <summary>
        /// Both IDs are stored for UploadAgents; the venue channel lookup runs synchronously here,
        /// so constructing an instance waits on that request.
        /// </summary>
        public Lordalia(int pVenueID, int pChannelID)
        {
            // Blocks on the venue channel lookup; if no channel has the given ID the info field is
            // left null.
            mVenueChannelInfo = VenueChannels.GetVenueChannels(pVenueID).Result.FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
            mVenueID = pVenueID;
            mChannelID = pChannelID;
        }

        /// <summary>
        /// Fetches the channel's agents from the admin API with no local lookup; there is no try
        /// block, so a request failure reaches the caller unwrapped rather than logged.
        /// </summary>
        public static async Task<List<OnlineAgentModel>> GetAgents(int pVenueID, int pChannelID)
        {
            return await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<List<OnlineAgentModel>>("/SdlAgent/GetLordaliaChannelAgents" + "?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID);
        }

        /// <summary>
        /// Prepares each requested special, uploading any product or rate it depends on, then
        /// replaces the channel's web specials with the ones that passed. The response starts as
        /// success; a collected per-special message or a failed final post turns it into failure,
        /// and only full success writes the activity log entry. Exceptions are logged against the
        /// cached active venue and rethrown wrapped.
        /// </summary>
        public static async Task<Structs.ResponseStruct> UploadSpecials(List<LordaliaActiveSpecial> pSpecials, int pVenueID, int pChannelID, int pActiveUserID)
        {
            // Default success response, kept only when no special records a message and the final
            // post returns true.
            var resp = new Structs.ResponseStruct
            {
                Result = true,
                MessageText = "Specials uploaded successfully !"
            };
            try
            {
                // Collects one line per special dropped for a rate problem, each ending in a
                // newline; a non-empty value becomes the failure message.
                var specialsMessage = string.Empty;
                var specials = new List<OnlineChannelVenueSpecialModel>();
                // The Rates and Products helpers are built once for this venue and channel and
                // reused for every special in the loop.
                Rates ratesSetup = new Rates(pVenueID, pChannelID);
                Products productsSetup = new Products(pVenueID, pChannelID);
                // Web products are loaded once up front; UploadProducts receives the list by ref,
                // so the call may hand back a different list for later specials.
                var webProducts = await Products.LoadProductsFromWeb(pVenueID);
                foreach (LordaliaActiveSpecial r in pSpecials)
                {
                    // Every special is posted with ChannelVenueSpecialID -1, and its venue and
                    // channel come from the arguments rather than from the incoming row.
                    var special = new OnlineChannelVenueSpecialModel
                    {
                        VenueID = pVenueID,
                        ChannelID = pChannelID,
                        ChannelVenueSpecialID = -1,
                        SpecialID = r.SpecialID,
                        Description = r.Description,
                        StartDate = r.StartDate,
                        EndDate = r.EndDate,
                        Value1 = r.Value1,
                        Value2 = r.Value2,
                        Value3 = r.Value3,
                        Value4 = r.Value4,
                        Value5 = r.Value5,
                        ProductID = r.ProductID,
                        PMSProductID = r.PMSProductID,
                        RoomTypeIDs = r.RoomTypeIDs,
                        Voucher = r.Voucher,
                        RateNameID = r.RateNameID
                    };
                    // When the special points at a local product, that product is uploaded first
                    // and the special then carries the web ProductID it was given; if that upload
                    // fails or returns no ID, the special is dropped from the list without any
                    // message.
                    if (special.PMSProductID > 0)
                    {
                        string typename = BelraBex.SdhProductType.GetProductTypeNameFromProductID(special.PMSProductID);
                        // The product is uploaded as a one-item list; uploadedProducts returns the
                        // web IDs created for it.
                        var products2Upload = new List<int> { special.PMSProductID };
                        var uploadedProducts = new List<int>();
                        // The result and the returned ID list are both checked just below, so
                        // either a false result or an empty list skips this special.
                        var uploadResult = productsSetup.UploadProducts(products2Upload, ref webProducts, special.ChannelID, pChannelID, out uploadedProducts);
                        if (!uploadResult.Result || uploadedProducts.Count <= 0)
                        {
                            continue;
                        }
                        // Only the first returned ID is used, since exactly one product was sent;
                        // it replaces any web ProductID the row arrived with.
                        special.ProductID = uploadedProducts[0];
                        // The cached web product list is reloaded when the new ID is missing from
                        // it, so later specials can look up products uploaded by earlier ones.
                        if (webProducts == null || !webProducts.Any(W => W.ProductID == special.ProductID))
                        {
                            webProducts = await Products.LoadProductsFromWeb(pVenueID);
                        }
                    }
                    else if (special.ProductID > 0)
                    {
                        // With no local product ID, a web product ID is mapped back to its local
                        // one from the cached list. For example, a special with ProductID 12 whose
                        // web product has PMSProductID 40 leaves here with PMSProductID 40; a null
                        // list, no match or a non-positive PMSProductID leaves the value as it
                        // came.
                        var product = webProducts == null ? null : webProducts.FirstOrDefault(W => W.ProductID == special.ProductID);
                        if (product != null)
                        {
                            if (product.PMSProductID > 0)
                            {
                                special.PMSProductID = product.PMSProductID;
                            }
                        }
                    }
                    // A special tied to a rate is only kept after its rate uploads; for a package
                    // rate its package products must be uploaded first, and a package with no
                    // products drops the special without a message.
                    if (special.RateNameID > 0)
                    {
                        // GetRateIsPackage decides the branch; both branches end in UploadRate and
                        // add the special only when that call returns true.
                        if (SdhRateName.GetRateIsPackage(special.RateNameID))
                        {
                            string errorCode = string.Empty;
                            // An error code or a null list records a message naming the code, and
                            // the special is not added.
                            var packageProducts = ratesSetup.GetPackageProducts(special.RateNameID, out errorCode);
                            if (packageProducts == null || !string.IsNullOrEmpty(errorCode))
                                specialsMessage += "'" + special.Description + "' could not be uploaded as '" + errorCode + "'" + "\n";
                            else if (packageProducts.Count > 0)
                            {
                                // Package products go up before the rate itself; a false result
                                // skips the rate upload and records its own message.
                                var packageResult = await ratesSetup.UploadPackageProducts(packageProducts, special.ChannelID, pChannelID, special.RateNameID);
                                if (packageResult.Result)
                                {
                                    // The same rate is uploaded again for every special that names
                                    // it, since nothing here remembers earlier uploads.
                                    bool res = await ratesSetup.UploadRate(special.RateNameID);
                                    if (res)
                                        specials.Add(special);
                                    else
                                        specialsMessage += "'" + special.Description + "' could not be uploaded as its rate could not be uploaded" + "\n";
                                }
                                else
                                    specialsMessage += "'" + special.Description + "' could not be uploaded as its package products could not be uploaded" + "\n";
                            }
                        }
                        else
                        {
                            // A rate that is not a package needs only its own upload before the
                            // special is kept.
                            bool res = await ratesSetup.UploadRate(special.RateNameID);
                            if (res)
                                specials.Add(special);
                            else
                                specialsMessage += "'" + special.Description + "' could not be uploaded as its rate could not be uploaded" + "\n";
                        }
                    }
                    else
                        specials.Add(special);
                }
                // Errors above make the result false, but the specials that passed
                // are still posted below.
                if (!string.IsNullOrEmpty(specialsMessage))
                {
                    resp = new Structs.ResponseStruct
                    {
                        Result = false,
                        MessageText = specialsMessage
                    };
                }
                // The posted list replaces the channel's specials in one call, so specials skipped
                // above are absent from the result.
                bool result = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>("/SdlChannelVenueSpecial/UploadChannelVenueSpecials" + "?pChannelID=" + pChannelID + "&pVenueID=" + pVenueID, specials);
                // A failed post replaces any per-special message with the generic one, so the
                // detailed lines do not reach the caller in that case.
                if (!result)
                {
                    resp = new Structs.ResponseStruct
                    {
                        Result = false,
                        MessageText = "Could not upload specials !"
                    };
                }
                // The activity entry is written only when no special was dropped with a message
                // and the post succeeded.
                if (resp.Result)
                {
                    await BelraBex.SdlActivityLog.AddActivity("User successfully uploaded specials", ActivityCategory.General, -1, pActiveUserID);
                }
            }
            catch (Exception ex)
            {
                // The log is written against the cached active venue, not pVenueID, and the
                // original exception is kept as the inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
                throw new Exception("Could not upload Specials for lordalia channel", ex);
            }
            // Reached only without an exception; the result may be a failure that still posted
            // some specials.
            return resp;
        }

        /// <summary>
        /// Replaces the venue's web extra products with the given list. After one bulk delete, each
        /// row with a positive ProductID is posted, then its four image slots are synced to both
        /// the web and the local image records and the local product is saved. The first failure
        /// stops the loop, leaving earlier products uploaded; success writes an activity log entry,
        /// and exceptions are logged and rethrown wrapped.
        /// </summary>
        public static async Task<Structs.ResponseStruct> UploadExtraProducts(List<ExtraProductDetails> pExtraProducts, int pVenueID, int pActiveUserID)
        {
            var resp = new Structs.ResponseStruct
            {
                Result = true,
                MessageText = "Extra Products details uploaded successfully !"
            };
            try
            {
                // All web products for the venue are deleted first, and every selected product is
                // then re-created; if the delete returns false nothing is uploaded and the method
                // reports failure.
                var products = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<bool>("/SdlProduct/DeleteVenueProducts?venueID=" + pVenueID);
                // products holds the bulk delete result; false skips the whole loop and reports
                // the generic failure below.
                if (products)
                {
                    for (int i = 0; i < pExtraProducts.Count; i++)
                    {
                        // Rows are handled in list order, so a failure partway leaves every
                        // earlier row on the web and every later row absent after the bulk delete.
                        var P = pExtraProducts[i];
                        // Only rows with a positive ProductID are uploaded; the rest are skipped
                        // without affecting the result.
                        if (P.ProductID > 0)
                        {
                            // Code and Type come from the local product by ProductID, not from the
                            // row's Name; GetExtraProducts later matches web entries back by this
                            // Code.
                            var product = new OnlineProductModel
                            {
                                VenueID = pVenueID,
                                Code = BelraBex.SdhProduct.GetProductName(P.ProductID),
                                Type = BelraBex.SdhProduct.GetProductTypeName(P.ProductID)
                            };
                            // A null or empty description leaves the model's Description unset;
                            // otherwise surrounding whitespace is trimmed before upload.
                            if (!string.IsNullOrEmpty(P.Description))
                            {
                                product.Description = P.Description.Trim();
                            }
                            // Price, quantity limit and sales categories are taken from the row as
                            // given, and PMSProductID links the web product back to the local one.
                            product.Price = P.UnitPrice;
                            product.MaxQuantity = P.MaxQuantity;
                            product.PMSProductID = P.ProductID;
                            product.SalesCategoryID = P.SalesCategoryID;
                            product.SalesSubCategoryID = P.SalesSubCategoryID;

                            // One post per product; every image call below depends on the ID this
                            // response returns.
                            object[] response = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<object[]>("/SdlProduct/UploadProductInfo", product);
                            // The response is read positionally: index 0 holds the success flag
                            // and index 1 the new web product ID, which becomes the tag for the
                            // image calls below.
                            int id = int.Parse(response[1].ToString());
                            // The ID is parsed before the flag is checked, so a response whose
                            // second element is not an integer throws and is rewrapped by the
                            // outer catch.
                            bool res = (bool)response[0];
                            // A false flag sets a failure message naming the product code, and the
                            // break just below ends the loop before any image call.
                            if (!res)
                            {
                                resp = new Structs.ResponseStruct
                                {
                                    Result = false,
                                    MessageText = "Could not upload extra products, " + "Failed while Uploading Extra" + product.Code + ", please try again !"
                                };
                            }
                            else
                            {
                                // P is a copy of the struct, so CRS_ProductID is set on that copy
                                // only and the caller's list keeps its old value.
                                P.CRS_ProductID = id;
                            }
                            // The first failed product upload stops the loop; products uploaded
                            // earlier remain on the web.
                            if (!resp.Result)
                            {
                                break;
                            }
                            /*-----------------------------------------------------Insert Product Images Here ----------------------------------------------------------*/
                            if (resp.Result)
                            {
                                // The local product record is loaded so its four image ID fields
                                // can be updated in memory and saved once after the slots are
                                // processed.
                                var localProduct = BelraBex.SdhProduct.GetProduct(P.ProductID);
                                // An empty image slot deletes the web image and also removes the
                                // local image record, setting its ID to -1 so the saved product no
                                // longer points at it.
                                if (string.IsNullOrEmpty(P.Image1))
                                {
                                    // The web delete is keyed by the web product ID in pTagID and
                                    // the slot's field name; its result is not checked, so it
                                    // cannot change resp.
                                    await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<bool>("/SdlImage/DeleteImageInfo?pTableName=SdProducts&pImageFieldName=Image1&pVenueID=" + pVenueID + "&pTagID=" + P.CRS_ProductID + "&pTagFieldName=ProductID");
                                    // Only a positive local image ID has a record to remove; other
                                    // values mean the slot holds no local image.
                                    if (localProduct.Image1ID > 0)
                                    {
                                        var di = await SdlImage.Load(localProduct.Image1ID);
                                        await SdlImage.Delete(di.ImageID);
                                        localProduct.Image1ID = -1;
                                    }
                                }
                                else
                                {
                                    // The base64 text is decoded for the web upload here and again
                                    // for the local save; invalid base64 throws a FormatException
                                    // that the outer catch rewraps.
                                    var img = new ImageStruct
                                    {
                                        Image = Convert.FromBase64String(P.Image1)
                                    };
                                    // The upload names the table, image field and tag field in the
                                    // query, with the web product ID as the tag value.
                                    bool res1 = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>("/SdlImage/UploadImageInfo?pTableName=SdProducts&pImageFieldName=Image1&pVenueID=" + pVenueID + "&pTagID=" + P.CRS_ProductID + "&pTagFieldName=ProductID", img);
                                    if (!res1)
                                    {
                                        resp = new Structs.ResponseStruct
                                        {
                                            Result = false,
                                            MessageText = "Could not upload extra product, " + P.Name + " image 1, please try again !"
                                        };
                                    }
                                    // The local image is saved even if the web upload just failed;
                                    // the failure only shows in resp and stops the loop after all
                                    // four slots are processed.
                                    var ri = await SdlImage.Load(localProduct.Image1ID);
                                    // The ImageID of the record returned by Save is written back,
                                    // so the local product points at the stored image.
                                    ri.Image = Convert.FromBase64String(P.Image1);
                                    ri = await SdlImage.Save(ri);
                                    localProduct.Image1ID = ri.ImageID;
                                }
                                // Slots 2 to 4 repeat the slot 1 steps with their own field names,
                                // strings and local image ID fields.
                                if (string.IsNullOrEmpty(P.Image2))
                                {
                                    await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<bool>("/SdlImage/DeleteImageInfo?pTableName=SdProducts&pImageFieldName=Image2&pVenueID=" + pVenueID + "&pTagID=" + P.CRS_ProductID + "&pTagFieldName=ProductID");
                                    if (localProduct.Image2ID > 0)
                                    {
                                        var di = await SdlImage.Load(localProduct.Image2ID);
                                        await SdlImage.Delete(di.ImageID);
                                        localProduct.Image2ID = -1;
                                    }
                                }
                                else
                                {
                                    var img = new ImageStruct
                                    {
                                        Image = Convert.FromBase64String(P.Image2)
                                    };
                                    bool res2 = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>("/SdlImage/UploadImageInfo?pTableName=SdProducts&pImageFieldName=Image2&pVenueID=" + pVenueID + "&pTagID=" + P.CRS_ProductID + "&pTagFieldName=ProductID", img);
                                    if (!res2)
                                    {
                                        resp = new Structs.ResponseStruct
                                        {
                                            Result = false,
                                            MessageText = "Could not upload extra product, " + P.Name + " image 2, please try again !"
                                        };
                                    }
                                    var ri = await SdlImage.Load(localProduct.Image2ID);
                                    ri.Image = Convert.FromBase64String(P.Image2);
                                    ri = await SdlImage.Save(ri);
                                    localProduct.Image2ID = ri.ImageID;
                                }
                                if (string.IsNullOrEmpty(P.Image3))
                                {
                                    await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<bool>("/SdlImage/DeleteImageInfo?pTableName=SdProducts&pImageFieldName=Image3&pVenueID=" + pVenueID + "&pTagID=" + P.CRS_ProductID + "&pTagFieldName=ProductID");
                                    if (localProduct.Image3ID > 0)
                                    {
                                        var di = await SdlImage.Load(localProduct.Image3ID);
                                        await SdlImage.Delete(di.ImageID);
                                        localProduct.Image3ID = -1;
                                    }
                                }
                                else
                                {
                                    var img = new ImageStruct
                                    {
                                        Image = Convert.FromBase64String(P.Image3)
                                    };
                                    bool res3 = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>("/SdlImage/UploadImageInfo?pTableName=SdProducts&pImageFieldName=Image3&pVenueID=" + pVenueID + "&pTagID=" + P.CRS_ProductID + "&pTagFieldName=ProductID", img);
                                    if (!res3)
                                    {
                                        resp = new Structs.ResponseStruct
                                        {
                                            Result = false,
                                            MessageText = "Could not upload extra product, " + P.Name + " image 3, please try again !"
                                        };
                                    }
                                    var ri = await SdlImage.Load(localProduct.Image3ID);
                                    ri.Image = Convert.FromBase64String(P.Image3);
                                    ri = await SdlImage.Save(ri);
                                    localProduct.Image3ID = ri.ImageID;
                                }
                                if (string.IsNullOrEmpty(P.Image4))
                                {
                                    await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<bool>("/SdlImage/DeleteImageInfo?pTableName=SdProducts&pImageFieldName=Image4&pVenueID=" + pVenueID + "&pTagID=" + P.CRS_ProductID + "&pTagFieldName=ProductID");
                                    if (localProduct.Image4ID > 0)
                                    {
                                        var di = await SdlImage.Load(localProduct.Image4ID);
                                        await SdlImage.Delete(di.ImageID);
                                        localProduct.Image4ID = -1;
                                    }
                                }
                                else
                                {
                                    var img = new ImageStruct
                                    {
                                        Image = Convert.FromBase64String(P.Image4)
                                    };
                                    bool res4 = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>("/SdlImage/UploadImageInfo?pTableName=SdProducts&pImageFieldName=Image4&pVenueID=" + pVenueID + "&pTagID=" + P.CRS_ProductID + "&pTagFieldName=ProductID", img);
                                    if (!res4)
                                    {
                                        resp = new Structs.ResponseStruct
                                        {
                                            Result = false,
                                            MessageText = "Could not upload extra product, " + P.Name + " image 4, please try again !"
                                        };
                                    }
                                    var ri = await SdlImage.Load(localProduct.Image4ID);
                                    ri.Image = Convert.FromBase64String(P.Image4);
                                    ri = await SdlImage.Save(ri);
                                    localProduct.Image4ID = ri.ImageID;
                                }
                                // The local product is saved once, after all four image slots, so
                                // it records the image IDs from every slot.
                                localProduct = await BelraBex.SdhProduct.Save(localProduct);
                            }
                            // A failed image upload ends the loop here, after the product and all
                            // four slots have been processed and the local product saved.
                            if (!resp.Result)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when the bulk delete returns false, before any product is
                    // posted.
                    resp = new Structs.ResponseStruct
                    {
                        Result = false,
                        MessageText = "Could not upload extra products, please try again !"
                    };
                }
                // The activity entry is written only when no product post and no image upload
                // failed.
                if (resp.Result)
                {
                    await BelraBex.SdlActivityLog.AddActivity("User successfully uploaded extra products details (Internet)", ActivityCategory.General, -1, pActiveUserID);
                }
            }
            catch (Exception ex)
            {
                // The log uses the cached active venue, not pVenueID, and the original exception
                // is kept inside the rethrown one.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
                throw new Exception("Could not upload Extra Products for lordalia channel", ex);
            }
            return resp;
        }

		/*------------------------------------------------------------------------------------------------
		 * Create, Update and Upload roomtypes to web if they are active
		 *------------------------------------------------------------------------------------------------*/
		public static async Task<Structs.ResponseStruct> UploadRoomTypes(List<Structs.ChannelManagement.RoomTypeDetails> pRoomTypes, int pVenueID, int pChannelID)
		{
			// Works in two passes: first each room type with rooms is posted to the web as an
			// online room type, then each type's changed images are uploaded and its local product
			// type record saved. The response begins as success and is replaced by the most recent
			// failure.
			var resp = new Structs.ResponseStruct
			{
				Result = true,
				MessageText = "All room details uploaded successfully !"
			};
			try
			{
				/*-------------------------------------- Upload online properties to web -----------------------------------*/
				var properties = await Rooms.GetRoomTypesFromWeb(pVenueID, -1);
				// The web room types are copied to a list so Find can pick the existing entry for
				// a product type; a type not found on the web gets a new model.
				var agents = properties.ToList();
				foreach (var R in pRoomTypes)
				{
					// Only room types with a positive product type and at least one room are sent
					// to the web; the image and local save pass below runs for every positive
					// product type regardless of room count.
					if (R.ProductTypeID > 0 && R.RoomCount > 0)
					{
						// The cached products are scanned only to confirm that some product has
						// this type; the uploaded fields themselves come from the room type row.
						foreach (var P in SdlCache.Products)
						{
							if (R.ProductTypeID == P.ProductTypeID)
							{
								if (R.RoomCount > 0)
								{
									// Reusing the found web model keeps any fields this method
									// does not set, such as web IDs already on it.
									var onlineProperty = agents.Find(RT => RT.ProductTypeID == P.ProductTypeID);
									if (onlineProperty == null)
									{
										onlineProperty = new OnlineRoomTypeModel();
									}
									// Display order, guest limits, text, video, smoking, floor
									// size, facilities and brochure link are copied from the row,
									// overwriting the web values.
									onlineProperty.DisplaySequence = R.DisplaySequence;
									onlineProperty.ProductTypeID = R.ProductTypeID;
									// The name comes from the local product type, not from the
									// row's Name.
									onlineProperty.ProductTypeName = BelraBex.SdhProductType.GetName(R.ProductTypeID);
									onlineProperty.ChildPolicy = R.ChildPolicy;
									onlineProperty.MaxPax = R.MaxGuests;
									onlineProperty.MaxPaxAdults = R.MaxAdults;
									onlineProperty.MaxPaxChildren = R.MaxChildren;
									onlineProperty.MaxPaxChild1 = R.MaxChild1;
									onlineProperty.MaxPaxChild2 = R.MaxChild2;
									onlineProperty.MaxPaxChild3 = R.MaxChild3;
									// DisplayTime keeps only hours and minutes in 24-hour form;
									// for example, a DisplayDateTime at 14:30 is sent as 14:30
									// with its date dropped.
									onlineProperty.DisplayTime = R.DisplayDateTime.ToString("HH:mm");
									onlineProperty.AlwaysVisible = R.AlwaysVisible;
									onlineProperty.ProductTypeDescription = R.Description;
									onlineProperty.VideoLink = R.VideoLink;
									// VenueID is set from the argument so a new model posts for
									// the right venue.
									onlineProperty.VenueID = pVenueID;
									onlineProperty.Smoking = R.Smoking;
									onlineProperty.FloorSize = R.FloorSize;
									onlineProperty.Facilities = R.Facilities;
                                    onlineProperty.BrochureLink = R.BrochureLink;
                                    // The post uses channel property ID -1 and the given channel;
                                    // a false result marks failure and the break below still ends
                                    // the product scan.
                                    bool upload = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>("/SdlRoomType/UploadRoomTypeInfo1" + "?pChannelID=" + pChannelID + "&pChannelPropertyID=" + -1, onlineProperty);
									if (!upload)
									{
										resp = new Structs.ResponseStruct
										{
											Result = false,
											MessageText = "Could not upload room types, please try again !"
										};
									}
								}
								// After the first product whose type matches, the room type is
								// handled and the search over cached products stops.
								break;
							}
							else if (!resp.Result)
							{
								// Once an earlier upload has failed, the first non-matching
								// product also ends the scan.
								break;
							}
						}
					}
					// The first failed room type upload ends the web upload pass, but the image
					// pass below still runs.
					if (!resp.Result)
					{
						break;
					}
				}
				/*---------------------------------- Upload online images to web -------------------------------------------------*/
				foreach (var R in pRoomTypes)
				{
					if (R.ProductTypeID > 0)
					{
						// The local product type record is loaded and changed in memory; nothing
						// is written until the save after the image uploads.
						var pt = BelraBex.SdhProductType.GetProductType(R.ProductTypeID);
						// Guest limit, description, display time, visibility, child policy and
						// video link are copied from the row; images are stored through the
						// channel call below, not on this record.
						pt.MaxPax = R.MaxGuests;
						pt.InternetDescription = R.Description;
						pt.DisplayDateTime = R.DisplayDateTime;
						pt.AlwaysVisible = R.AlwaysVisible;
						pt.ChildPolicy = R.ChildPolicy;
						pt.VideoLink = R.VideoLink;
						// Images are sent only when marked changed; an empty string sends an image
						// with no bytes.
						if (R.Image1Changed)
						{
							// Each image goes through ChannelProperty.UploadRoomTypeImage with its
							// slot number 1 to 4 as the last argument, for this venue, channel and
							// product type.
							var image = new SdlImageModel();
							if (!string.IsNullOrEmpty(R.Image1))
								image.Image = Convert.FromBase64String(R.Image1);
							var savedImage = await ChannelProperty.UploadRoomTypeImage(image, pVenueID, pChannelID, R.ProductTypeID, 1);
							// A false result sets a message naming the room type and slot.
							if (!savedImage)
							{
								resp = new Structs.ResponseStruct
								{
									Result = false,
									MessageText = "Could not upload room type, " + R.Name + " image 1, please try again !"
								};
								// This break leaves the whole room type loop, so this type's local
								// save and all later types are skipped.
								break;
							}
						}
						// Slots 2 to 4 repeat slot 1 with their own changed flags, strings and
						// slot numbers.
						if (R.Image2Changed)
						{
							var image = new SdlImageModel();
							if (!string.IsNullOrEmpty(R.Image2))
								image.Image = Convert.FromBase64String(R.Image2);
							var savedImage = await ChannelProperty.UploadRoomTypeImage(image, pVenueID, pChannelID, R.ProductTypeID, 2);
							if (!savedImage)
							{
								resp = new Structs.ResponseStruct
								{
									Result = false,
									MessageText = "Could not upload room type, " + R.Name + " image 2, please try again !"
								};
								break;
							}
						}
						if (R.Image3Changed)
						{
							var image = new SdlImageModel();
							if (!string.IsNullOrEmpty(R.Image3))
								image.Image = Convert.FromBase64String(R.Image3);
							var savedImage = await ChannelProperty.UploadRoomTypeImage(image, pVenueID, pChannelID, R.ProductTypeID, 3);
							if (!savedImage)
							{
								resp = new Structs.ResponseStruct
								{
									Result = false,
									MessageText = "Could not upload room type, " + R.Name + " image 3, please try again !"
								};
								break;
							}
						}
						if (R.Image4Changed)
						{
							var image = new SdlImageModel();
							if (!string.IsNullOrEmpty(R.Image4))
								image.Image = Convert.FromBase64String(R.Image4);
							var savedImage = await ChannelProperty.UploadRoomTypeImage(image, pVenueID, pChannelID, R.ProductTypeID, 4);
							if (!savedImage)
							{
								resp = new Structs.ResponseStruct
								{
									Result = false,
									MessageText = "Could not upload room type, " + R.Name + " image 4, please try again !"
								};
								break;
							}
						}
						/*--------------------- Save Info to PMS Database ---------------------------------------------------*/
						pt = await BelraBex.SdhProductType.Save(pt);
						// The saved record is dropped here; the next room type loads its own
						// product type record.
						pt = null;
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not upload Room Types lordalia channel", ex);
			}
			return resp;
		}

		/// <summary>
		/// Saves the logo locally, uploads it to the given channel, saves the venue, then replaces
		/// the gallery for both the given channel and the alternate channel. Any image failure
		/// returns at once with a failure response, leaving the work already done in place;
		/// exceptions are logged and rethrown wrapped.
		/// </summary>
		public static async Task<Structs.ResponseStruct> UploadImages(LordaliaChannelImages pImages, int pVenueID, int pChannelID)
		{
			// The gallery is also pushed to a second channel: for the CRS channel that is 6 when
			// Methods.IsLordaliaPC() is true, otherwise the web channel; for any other channel it
			// is the CRS channel.
			int altChannelID = (pChannelID == (int)Infrastructure.Common.Enums.Channels.eCRS)
					? Methods.IsLordaliaPC() ? 6 : (int)Infrastructure.Common.Enums.Channels.eWeb
					: (int)Infrastructure.Common.Enums.Channels.eCRS;
			var resp = new Structs.ResponseStruct
			{
				Result = true,
				MessageText = "Images Uploaded Successfully!"
			};
			try
			{
				/*------------------------------------ Save logo and gallery images ---------------------------------------------*/
				var venue = SdlCache.ActiveVenueFromDB;
				// Reused for the logo bytes and then for each gallery image's decoded bytes.
				byte[] mainImageBytes;

				// A null Base64Image leaves the logo alone; an empty string decodes to zero bytes
				// and is still saved and uploaded.
				if (pImages.LogoImage.Base64Image != null)
				{
					mainImageBytes = Convert.FromBase64String(pImages.LogoImage.Base64Image);
					// The logo's local image record is loaded by its ID, overwritten and saved,
					// and the venue then points at the saved ID.
					var image = await SdlImage.Load(pImages.LogoImage.ImageID);
					image.Image = mainImageBytes;
					image = await SdlImage.Save(image);
					venue.MainImageID = image.ImageID;

					// The logo goes through the generic endpoint, with no tag ID, on the given
					// channel only; a failure returns before the venue save below, so the new
					// MainImageID is not persisted.
					if (!await UploadImage(pVenueID, pChannelID, "MainImage", mainImageBytes, "SdVenueChannels"))
					{
						return new Structs.ResponseStruct
						{
							Result = false,
							MessageText = "Could not upload main image, please try again!"
						};
					}
				}
				// The venue is saved even when no logo was supplied, so any earlier change to the
				// cached venue record is persisted here as well.
				venue = await SdlVenueInfo.Save(venue);
				if (resp.Result)
				{
					// A null or empty gallery list skips the deletes too, so the existing gallery
					// images stay on both the web and locally.
					if (pImages.GalleryImages != null && pImages.GalleryImages.Any())
					{
						/*==============================================Upload gallery images========================================*/
						//Delete existing gallery images before receiving new images
						var destroyed = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<bool>(
							String.Format("/SdlImage/DeleteChannelGalleryImages?pVenueID={0}&pChannelID={1}", pVenueID, pChannelID));
						// Only the given channel's web gallery and every local gallery image are
						// removed before the new set is saved; the web delete result is not
						// checked.
						await SdlImage.DeleteGalleryImages();
						foreach (var img in pImages.GalleryImages)
						{
							// Empty entries, such as the padding slots GetImages adds, are skipped
							// and take no upload.
							if (!String.IsNullOrEmpty(img.Base64Image))
							{
								mainImageBytes = Convert.FromBase64String(img.Base64Image);
								// Each gallery image is saved as a local gallery record, and its
								// ImageID becomes the tag that selects the gallery endpoint in
								// UploadImage.
								var image = await SdlImage.Load(img.ImageID);
								image.Image = mainImageBytes;
								image.IsGalleryImage = true;
								image = await SdlImage.Save(image);
								// Always need to upload gallery image to both lordalia and lordalia pc
								var uploaded = await UploadImage(pVenueID, pChannelID, "GalleryImage", mainImageBytes, "SdVenueChannels", image.ImageID);
								// The alternate channel is tried only after the main channel
								// upload succeeds, and either failure returns the same message.
								if (uploaded)
									uploaded = await UploadImage(pVenueID, altChannelID, "GalleryImage", mainImageBytes, "SdVenueChannels", image.ImageID);
								if (!uploaded)
								{
									return new Structs.ResponseStruct
									{
										Result = false,
										MessageText = "Could not upload gallery images, please try again!"
									};
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not upload main and gallery images for Lordalia channel", ex);
			}
			return resp;
		}

        /// <summary>
        /// A tag ID selects the gallery endpoint, which takes venue, channel and tag in the query;
        /// without one the generic endpoint reads them from the posted struct.
        /// </summary>
        private static async Task<bool> UploadImage(int venueID, int channelID, string fieldName, byte[] imageBytes, string tableName, int? tagID = null)
        {
            // The struct always carries venue, channel, field and table; with a tag ID the venue,
            // channel and tag also go in the query string.
            var image = new ImageStruct
            {
                Image = imageBytes,
                ImageFieldName = fieldName,
                VenueID = venueID,
                ChannelID = channelID,
                TableName = tableName,
            };
            // For example, a gallery image saved as 57 posts to UploadChannelGalleryImageInfo with
            // pTagID=57, while a logo upload with no tag posts to UploadImageInfoNew.
            string apiPath = tagID.HasValue
                ? $"/SdlImage/UploadChannelGalleryImageInfo?pVenueID={venueID}&pChannelID={channelID}&pTagID={tagID}"
                : "/SdlImage/UploadImageInfoNew";
            return await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>(apiPath, image);
        }

		public static async Task<Structs.ResponseStruct> UploadGoogleTagID(int pVenueID, int pChannelID, string pGoogleTagID)
		{
			var resp = new Structs.ResponseStruct
			{
				Result = false,
				MessageText = "Could not upload Google Tag ID, please try again !"
			};
			try
			{
				/*-------------------------------------------------Save Google Tag ID -----------------------------------------*/
				var localVenue = SdlCache.ActiveVenueFromDB;
				// The tag is saved on the cached venue record first, so a later web failure still
				// leaves the local change in place.
				localVenue.GoogleTagID = pGoogleTagID;
				await SdlVenueInfo.Save(localVenue);
				/*-------------------------------------------------Upload Google Tag ID to web---------------------------------*/
				var webResult = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<bool>("/SdlVenue/SaveVenueGoogleTagID?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pGoogleTagID=" + pGoogleTagID);
				// Result follows the web call alone; the local save above has no effect on it.
				resp.Result = webResult;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not upload Venue Google Tag ID", ex);
			}
			return resp;
		}

		/*------------------------------------------------------------------------------------------------
		 * Upload global web theme colors to web
		 *------------------------------------------------------------------------------------------------*/
		public static async Task<Structs.ResponseStruct> UploadTheme(VenueTheme pTheme, int pChannelID)
		{
			// Posts the theme for the cached active venue, not for a passed-in venue ID; there is
			// no try block, so request exceptions reach the caller unwrapped.
			var resp = new Structs.ResponseStruct
			{
				Result = false,
				MessageText = "Could not upload theme, please try again !"
			};
			bool webResult = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>("/SdlVenueChannel/UploadTheme" + "?pVenueID=" + SdlCache.ActiveVenue.VenueID + "&pChannelID=" + pChannelID, pTheme);
			// Success returns an empty message, and failure keeps the default failure text.
			if (webResult)
			{
				resp = new Structs.ResponseStruct
				{
					Result = true,
					MessageText = ""
				};
			}
			return resp;
		}

		public static async Task<VenueTheme> LoadTheme(int pChannelID)
		{
			// Returns whatever the API deserialises for the cached active venue and channel, with
			// no local fallback or catch.
			var webResult = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<VenueTheme>("/SdlVenueChannel/LoadTheme" + "?pVenueID=" + SdlCache.ActiveVenue.VenueID + "&pChannelID=" + pChannelID);
			return webResult;
		}

		/// <summary>
		/// Uploads general setting of channel
		/// </summary>
		/// <param name="pVenue"> VenueInfo to be uploaded </param>
		/// <returns> Response Struct containg success/failure result and error message </returns>
		public static async Task<Structs.ResponseStruct> UploadGeneralSettings(
			SdlVenueInfoModel pVenue, int pChannelID)
		{
			// Saves four display fields and the Google tag on the local venue, uploads three of
			// those fields on the web venue, marks the venue CRS active after that upload
			// succeeds, then sends the Google tag through its own endpoint. Exceptions are logged
			// and rethrown wrapped.
			var resp = new Structs.ResponseStruct
			{
				Result = false,
				MessageText = "Could not upload general settings, please try again !"
			};
			try
			{
				/*------------------------------------- Save Venue Info to Database -----------------------------------*/
				var localVenueInfo = SdlCache.ActiveVenueFromDB;
				localVenueInfo.ViewBrochureText = pVenue.ViewBrochureText;
				localVenueInfo.GoogleTagID = pVenue.GoogleTagID;
				localVenueInfo.ShowReviewSidebar = pVenue.ShowReviewSidebar;
				localVenueInfo.ShowVenueContactLocation = pVenue.ShowVenueContactLocation;
				localVenueInfo = await SdlVenueInfo.Save(localVenueInfo);
				/*------------------------------------ Upload Venue Info to web ------------------------------------*/
				var webVenue = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<OnlineVenueModel>("/SdlVenue/LoadVenue?pVenueID=" + pVenue.VenueID);
				// The web venue is loaded fresh and only three fields are changed, so every other
				// web field is posted back as it came; the Google tag is not one of them.
				webVenue.ViewBrochureText = pVenue.ViewBrochureText;
				webVenue.ShowReviewSidebar = pVenue.ShowReviewSidebar;
				webVenue.ShowVenueContactLocation = pVenue.ShowVenueContactLocation;
				bool webResult = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>("/SdlVenue/UploadVenueInfoNew", webVenue);
				// The venue is marked CRS active only after the venue info upload succeeds.
				if (webResult)
				{
					await SdlVenueInfo.UpdateCRSActive(localVenueInfo.VenueID, true);
					resp = new Structs.ResponseStruct
					{
						Result = true,
						MessageText = ""
					};
				}
				// The Google tag upload runs regardless of the first result, but its success alone
				// does not turn a failed venue upload into success.
				webResult = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<bool>("/SdlVenue/SaveVenueGoogleTagID?pVenueID=" + pVenue.VenueID + "&pChannelID=" + pChannelID + "&pGoogleTagID=" + pVenue.GoogleTagID);
				// A failed tag upload leaves resp as set above, so the returned result follows the
				// venue upload alone.
				if (webResult && resp.Result)
				{
					resp = new Structs.ResponseStruct
					{
						Result = true,
						MessageText = ""
					};
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not upload Venue Info New for lordalia channel", ex);
			}
			return resp;
		}

        /// <summary>
        /// Method to upload enforced fields & confirmation settings of online venue.
        /// </summary>
        /// <param name="pData">Data to be uploaded.</param>
        /// <param name="pVenueID">Venue's unique identifier.</param>
        /// <returns>Returns a response structure parameter.</returns>
        public static async Task<Structs.ResponseStruct> UploadEnforcedFieldSettings(LordaliaGuestFieldSettings pData, int pVenueID)
        {
            // Copies the guest field flags and SMS settings onto the cached venue record and saves
            // it, then applies the same values to the freshly loaded web venue and posts it; web
            // success also marks the venue CRS active.
            var resp = new Structs.ResponseStruct
            {
                Result = false,
                MessageText = "Could not upload Enforced field settings, please try again !"
            };
            try
            {
                /*------------------------------------- Save Venue Info to Database -----------------------------------*/
                var mActiveVenue = SdlCache.ActiveVenueFromDB;
                // Local show and enforce fields carry an Online infix; the fields from
                // ShowAvailability onward share the struct's names.
                mActiveVenue.EnforceOnlineModeOfTravel = pData.EnforceModeOfTravel;
                mActiveVenue.EnforceOnlineBusinessSource = pData.EnforceBusinessSource;
                mActiveVenue.EnforceOnlineTelNo = pData.EnforceTelNo;
                mActiveVenue.EnforceOnlineMobileNo = pData.EnforceMobileNo;
                mActiveVenue.EnforceOnlineAddress = pData.EnforceAddress;
                mActiveVenue.EnforceOnlineNationality = pData.EnforceNationality;
                mActiveVenue.EnforceOnlineIDPassport = pData.EnforceIDPassport;
                mActiveVenue.ShowOnlineModeOfTravel = pData.ShowModeOfTravel;
                mActiveVenue.ShowOnlineBusinessSource = pData.ShowBusinessSource;
                mActiveVenue.ShowOnlineTelNo = pData.ShowTelNo;
                mActiveVenue.ShowOnlineMobileNo = pData.ShowMobileNo;
                mActiveVenue.ShowOnlineAddress = pData.ShowAddress;
                mActiveVenue.ShowOnlineNationality = pData.ShowNationality;
                mActiveVenue.ShowOnlineIDPassport = pData.ShowIDPassport;
                mActiveVenue.ShowAvailability = pData.ShowAvailability;
                mActiveVenue.AllowPayLater = pData.AllowPayLater;
                mActiveVenue.DisplayUnitsLeft = pData.DisplayUnitsLeft;
                mActiveVenue.SendGuestConfirmationSMS = pData.SendGuestConfirmationSMS;
                mActiveVenue.SendVenueConfirmationSMS = pData.SendVenueConfirmationSMS;
                mActiveVenue.SMSConfNumbers = pData.SMSConfNumbers;
                mActiveVenue = await SdlVenueInfo.Save(mActiveVenue);
                /*------------------------------------ Upload Venue Info to web ------------------------------------*/
                var webVenue = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<OnlineVenueModel>("/SdlVenue/LoadVenue?pVenueID=" + pVenueID);
                // Web venue fields match the struct names one for one, and every other field on
                // the loaded web model is posted back unchanged.
                webVenue.EnforceModeOfTravel = pData.EnforceModeOfTravel;
                webVenue.EnforceBusinessSource = pData.EnforceBusinessSource;
                webVenue.EnforceTelNo = pData.EnforceTelNo;
                webVenue.EnforceMobileNo = pData.EnforceMobileNo;
                webVenue.EnforceAddress = pData.EnforceAddress;
                webVenue.EnforceNationality = pData.EnforceNationality;
                webVenue.EnforceIDPassport = pData.EnforceIDPassport;
                webVenue.ShowModeOfTravel = pData.ShowModeOfTravel;
                webVenue.ShowBusinessSource = pData.ShowBusinessSource;
                webVenue.ShowTelNo = pData.ShowTelNo;
                webVenue.ShowMobileNo = pData.ShowMobileNo;
                webVenue.ShowAddress = pData.ShowAddress;
                webVenue.ShowNationality = pData.ShowNationality;
                webVenue.ShowIDPassport = pData.ShowIDPassport;
                webVenue.ShowAvailability = pData.ShowAvailability;
                webVenue.AllowPayLater = pData.AllowPayLater;
                webVenue.DisplayUnitsLeft = pData.DisplayUnitsLeft;
                webVenue.SendGuestConfirmationSMS = pData.SendGuestConfirmationSMS;
                webVenue.SendVenueConfirmationSMS = pData.SendVenueConfirmationSMS;
                webVenue.SMSConfNumbers = pData.SMSConfNumbers;
                bool webResult = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>("/SdlVenue/UploadVenueInfoNew", webVenue);
                // The local venue is saved before the web upload, so a failed upload leaves local
                // and web settings out of step.
                if (webResult)
                {
                    await SdlVenueInfo.UpdateCRSActive(mActiveVenue.VenueID, true);
                    resp = new Structs.ResponseStruct
                    {
                        Result = true,
                        MessageText = ""
                    };
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
                throw new Exception("Could not upload Venue Info New for lordalia channel", ex);
            }
            return resp;
        }

        /// <summary>
        /// Posts the agent list for the instance's venue and channel, then uploads the rate of each
        /// agent in turn. A failed post, a missing rate ID or a failed rate upload sets a failure
        /// response while the loop carries on, so the latest failure message is returned; a failed
        /// package check returns at once.
        /// </summary>
        public async Task<Structs.ResponseStruct> UploadAgents(List<OnlineAgentModel> pAgents)
		{
			var resp = new Structs.ResponseStruct
			{
				Result = true,
				MessageText = "Agent Details uploaded successfully !"
			};
			try
			{
				// A null or empty list reports success without posting anything.
				bool res = (pAgents != null && pAgents.Count != 0);
				// With a null or empty list, res stays false, so both the post and the rate loop
				// are skipped.
				if (res)
				{
					res = await new CommunicationWrapper(APIs.GDSAdminAPI).PostAsync<bool>("/SdlAgent/UploadLordaliaChannelAgents" + "?pVenueID=" + mVenueID + "&pChannelID=" + mChannelID, pAgents);
					if (!res)
					{
						resp = new Structs.ResponseStruct
						{
							Result = false,
							MessageText = "Could not upload Agent details."
						};
					}
				}
				// The rate loop runs only after a successful post, which also keeps it from
				// touching a null list.
				if (res)
				{
					// One Rates helper serves every agent's rate.
					Rates ratesSetup = new Rates(mVenueID, mChannelID);
					foreach (OnlineAgentModel r in pAgents)
					{
						// An agent with no positive RateNameID sets a failure response but does
						// not stop later agents, and a later success does not restore the result.
						if (r.RateNameID > 0)
						{
							if (SdhRateName.GetRateIsPackage(r.RateNameID))
							{
								// For package rates the checks may replace resp; a failing check
								// returns at once, skipping later agents.
								ratesSetup.doOwnWebsiteUploadChecks(r.RateNameID, ref resp);
								if (!resp.Result)
								{
									return resp;
								}
							}
							// Each agent's rate is uploaded even when several agents share it, so
							// a shared rate is sent once per agent.
							bool uploaded = await ratesSetup.UploadRate(r.RateNameID);
							if (!uploaded)
							{
								resp = new Structs.ResponseStruct
								{
									Result = false,
									MessageText = "Could not upload Agent rates."
								};
							}
						}
						else
						{
							resp = new Structs.ResponseStruct
							{
								Result = false,
								MessageText = "Could not upload Agent details."
							};
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not upload Agent details for lordalia channel", ex);
			}
			return resp;
		}

		/// <summary>
		/// Room type editor row: name and text, room count, guest limits, four base64 images each
		/// paired with a changed flag, and display options such as order, time, visibility, smoking
		/// and floor size.
		/// </summary>
		public struct RoomTypeDetails
		{
			public int ProductTypeID;
			public string Name;
			public string Description;
			public string ChildPolicy;
			public int RoomCount;
			public int MaxGuests;
			public int MaxAdults;
			public int MaxChildren;
			public int MaxChild1;
			public int MaxChild2;
			public int MaxChild3;
			public string Image1;
			public bool Image1Changed;
			public string Image2;
			public bool Image2Changed;
			public string Image3;
			public bool Image3Changed;
			public string Image4;
			public bool Image4Changed;
			public string VideoLink;
			public DateTime DisplayDateTime;
			public int DisplaySequence;
			public bool AlwaysVisible;
			public bool Smoking;
			public double FloorSize;
            public List<OnlineRoomTypeModel.OnlineRoomTypeFacility> Facilities;
        }

		/*------------------------------------------------------------------------------------------------
		 * Download room types
		 *------------------------------------------------------------------------------------------------*/
		public static async Task<List<Structs.ChannelManagement.RoomTypeDetails>> GetRoomTypes(int pVenueID, int pChannelID, bool pIncludeImages = true)
		{
			// Builds one entry per active accommodation product type from the cached list, merging
			// local product type data, the web room type and optional images. A type appears only
			// when it exists on the web or the channel is online, and RoomCount is 0 in both
			// branches.
			List<Structs.ChannelManagement.RoomTypeDetails> roomTypeDetails = new List<Structs.ChannelManagement.RoomTypeDetails>();
			try
			{
				/*------------------------------- Collect All Room Type Info -----------------------------------*/
				List<RoomTypeImageStruct> roomTypeImages = new List<RoomTypeImageStruct>();
				// Images are loaded in one call and matched per type below; passing false skips
				// the call, so the image fields come from an empty RoomTypeImageStruct.
				if (pIncludeImages)
					roomTypeImages = await Rooms.GetRoomTypeImages(pVenueID, pChannelID, -1, new List<int> { });
				var rts = await Rooms.GetRoomTypesFromWeb(pVenueID, pChannelID);
				var onlinePropertyTypes = rts;
				// With no cached product types the result is empty.
				if (SdlCache.ProductTypes != null)
					foreach (var PT in SdlCache.ProductTypes)
					{
						// Only active product types of the accommodation kind are considered.
						if (PT.IsActive && PT.ProductTypeType == ProductTypeTypes.Accommodation)
						{
							var R = new RoomTypeImageStruct();
							if (pIncludeImages)
								R = roomTypeImages.Find(I => I.ProductTypeID == PT.ProductTypeID);
							// T is the web room type for this product type, or null when the web
							// has none.
							var T = onlinePropertyTypes.Find(O => O.ProductTypeID == PT.ProductTypeID);
							// Accommodation types not already on the web are still listed for
							// online channels, filled from local data with zero limits and no
							// facilities.
							if (T != null || SdlCache.IsOnlineChannel(pChannelID))
							{
								Structs.ChannelManagement.RoomTypeDetails rd = new Structs.ChannelManagement.RoomTypeDetails();
								if (T == null)
								{
									// Local fallback: description, child policy and max guests
									// come from the product type, while web-only fields take zero,
									// false or empty values and an empty facility list.
									rd = new Structs.ChannelManagement.RoomTypeDetails
									{
										ProductTypeID = PT.ProductTypeID,
										Name = PT.Name,
										RoomCount = 0,
										Description = PT.Description,
										ChildPolicy = PT.ChildPolicy,
										MaxGuests = PT.MaxPax,
										MaxAdults = 0,
										MaxChildren = 0,
										MaxChild1 = 0,
										MaxChild2 = 0,
										MaxChild3 = 0,
										Image1 = (R.Image1 == null || R.Image1.Image == null) ? null : Convert.ToBase64String(R.Image1.Image),
										Image2 = (R.Image2 == null || R.Image2.Image == null) ? null : Convert.ToBase64String(R.Image2.Image),
										Image3 = (R.Image3 == null || R.Image3.Image == null) ? null : Convert.ToBase64String(R.Image3.Image),
										Image4 = (R.Image4 == null || R.Image4.Image == null) ? null : Convert.ToBase64String(R.Image4.Image),
										VideoLink = PT.VideoLink,
										DisplayDateTime = PT.DisplayDateTime,
										DisplaySequence = 0,
										AlwaysVisible = PT.AlwaysVisible,
										Smoking = false,
										FloorSize = 0,
										BrochureLink = String.Empty,
										Facilities = new List<OnlineRoomTypeModel.OnlineRoomTypeFacility>()
									};
								}
								else
								{
									// The web room type supplies description, child policy,
									// per-guest limits, display order, smoking, floor size,
									// facilities and brochure link, while name, MaxGuests, video,
									// display time and visibility still come from the local
									// product type.
									rd = new Structs.ChannelManagement.RoomTypeDetails
									{
										ProductTypeID = PT.ProductTypeID,
										Name = PT.Name,
										RoomCount = 0,
										Description = T.ProductTypeDescription,
										ChildPolicy = T.ChildPolicy,
										MaxGuests = PT.MaxPax,
										MaxAdults = T.MaxPaxAdults,
										MaxChildren = T.MaxPaxChildren,
										MaxChild1 = T.MaxPaxChild1,
										MaxChild2 = T.MaxPaxChild2,
										MaxChild3 = T.MaxPaxChild3,
										Image1 = (R.Image1 == null || R.Image1.Image == null) ? null : Convert.ToBase64String(R.Image1.Image),
										Image2 = (R.Image2 == null || R.Image2.Image == null) ? null : Convert.ToBase64String(R.Image2.Image),
										Image3 = (R.Image3 == null || R.Image3.Image == null) ? null : Convert.ToBase64String(R.Image3.Image),
										Image4 = (R.Image4 == null || R.Image4.Image == null) ? null : Convert.ToBase64String(R.Image4.Image),
										VideoLink = PT.VideoLink,
										DisplayDateTime = PT.DisplayDateTime,
										DisplaySequence = T.DisplaySequence,
										AlwaysVisible = PT.AlwaysVisible,
										Smoking = T.Smoking,
										FloorSize = T.FloorSize,
										Facilities = T.Facilities,
										BrochureLink = T.BrochureLink
									};

								}
								// Entries keep the order of the cached product type list.
								roomTypeDetails.Add(rd);
							}
						}
					}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not get Room types for lordalia channel", ex);
			}
			return roomTypeDetails;
		}

		/*------------------------------------------------------------------------------------------------
		 * Download complete list of extra products
		 *------------------------------------------------------------------------------------------------*/
		public static async Task<List<ExtraProductDetails>> GetExtraProducts(int pVenueID)
		{
			// Returns local extra products joined to their web entries, with images read from
			// local image records; exceptions are logged and rethrown wrapped.
			var extraProducts = new List<ExtraProductDetails>();
			try
			{
				// No cached products gives an empty list without any web call.
				if (SdlCache.Products != null)
				{
					var extraProductsWeb = await GetExtraProductsWeb(pVenueID);
					if (extraProductsWeb != null)
					{
						// Only active non-accommodation products that already exist on the web are
						// returned; if the web list is null the result is empty.
						var matchingIDs = new HashSet<int>(extraProductsWeb.Select(x => x.PMSProductID));
						// A product is kept when some web entry has its ID as PMSProductID; for
						// example, a web entry with PMSProductID 40 selects local product 40,
						// whose Name is then looked up as a web Code below.
						var matchingItems = SdlCache.Products.Where(x => matchingIDs.Contains(x.ProductID)).ToList();
						foreach (var P in matchingItems)
						{
							if (SdhProduct.IsNonAccommodation(P.ProductID) && P.IsActive)
							{
								// The web entry is matched by product code equal to the local
								// product name; with no match, a blank model supplies empty price
								// and category data.
								var extraProduct = extraProductsWeb?.FirstOrDefault(e => e.Code == P.Name) ?? new OnlineProductModel();
								var salesCat = new SalesProductTypeModel();
								var salesSubCat = new SalesSubCategoryModel();
								// Category lookups run only for positive IDs; otherwise the newly
								// created blank models are used, and an empty sub-category name is
								// shown as < None >.
								if (extraProduct.SalesCategoryID > 0)
								{
									salesCat = BelraBex.SalesProductType.GetSalesProductType(extraProduct.SalesCategoryID);
								}
								if (extraProduct.SalesSubCategoryID > 0)
								{
									salesSubCat = BelraBex.SalesSubCategory.GetSalesSubCategory(extraProduct.SalesSubCategoryID);
								}
								// Images load from the local records by the product's four image
								// IDs, not from the web.
								var image1 = await SdlImage.Load(P.Image1ID);
								var image2 = await SdlImage.Load(P.Image2ID);
								var image3 = await SdlImage.Load(P.Image3ID);
								var image4 = await SdlImage.Load(P.Image4ID);
								// Each row starts unselected with CRS_ProductID -1, ready for
								// UploadExtraProducts to fill.
								extraProducts.Add(new ExtraProductDetails
								{
									ProductID = P.ProductID,
									CRS_ProductID = -1,
									Name = P.Name,
									Description = extraProduct.Description,
									UnitPrice = extraProduct.Price,
									MaxQuantity = extraProduct.MaxQuantity,
									Image1 = image1 != null ? image1.Image != null ? Convert.ToBase64String(image1.Image) : null : null,
									Image2 = image2 != null ? image2.Image != null ? Convert.ToBase64String(image2.Image) : null : null,
									Image3 = image3 != null ? image3.Image != null ? Convert.ToBase64String(image3.Image) : null : null,
									Image4 = image4 != null ? image4.Image != null ? Convert.ToBase64String(image4.Image) : null : null,
									SalesCategoryID = salesCat.SalesProductTypeID,
									SalesCategoryName = salesCat.Name,
									SalesSubCategoryID = salesSubCat.SalesSubCategoryID,
									SalesSubCategoryName = String.IsNullOrEmpty(salesSubCat.Name) ? "< None >" : salesSubCat.Name,
									Selected = false
								});
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not get extra products for lordalia channel", ex);
			}
			return extraProducts;
		}

		/*------------------------------------------------------------------------------------------------
		 * Download web extra products
		 *------------------------------------------------------------------------------------------------*/
		public static async Task<List<OnlineProductModel>> GetExtraProductsWeb(int pVenueID)
		{
			// Loads the venue's web products as they come; a failure is logged and rethrown
			// wrapped.
			try
			{
				var products = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<List<OnlineProductModel>>("/SdlProduct/LoadVenueProducts?venueID=" + pVenueID);
				return products;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not get extra products web", ex);
			}
		}

		/*------------------------------------------------------------------------------------------------
		 * Download images
		 *------------------------------------------------------------------------------------------------*/
		public static async Task<LordaliaChannelImages> GetImages(int pVenueID, int ChannelID)
		{
			// The logo bytes come from the web main image for the channel while its ID comes from
			// the cached venue record; gallery images come from local records only.
			var images = new LordaliaChannelImages();
			images.GalleryImages = new List<ChannelManagementStructs.ImageStruct>();
			try
			{
				// The main image is requested per channel, so different channels can return
				// different logos.
				var webVenueImage = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<ImageStruct>("/SdlImage/GetMainImage?pVenueID=" + pVenueID + "&pChannelID=" + ChannelID);
				var localVenueImage = new SdlImageModel();
				localVenueImage.Image = webVenueImage.Image;
				images.LogoImage = new ChannelManagementStructs.ImageStruct
				{
					ImageID = SdlCache.ActiveVenueFromDB.MainImageID,
					Base64Image = (localVenueImage.Image == null) ? null : Convert.ToBase64String(localVenueImage.Image)
				};
				//Collect Gallery Images
				var images_from_db = await SdlImage.LoadGalleryImages();
				// Each stored gallery image is base64 encoded in the order the local load returns
				// them.
				foreach (var img in images_from_db)
				{
					images.GalleryImages.Add(new ChannelManagementStructs.ImageStruct
					{
						ImageID = img.ImageID,
						Base64Image = Convert.ToBase64String(img.Image)
					});
				}
				// The gallery is padded with placeholder slots (ID -1, empty image) up to 16; for
				// example, 5 stored images gain 11 placeholders. More than 16 are returned as they
				// are.
				if (images.GalleryImages.Count <= 16)
				{
					int galleryImages = (16 - images.GalleryImages.Count);
					for (int i = 0; i < galleryImages; i++)
					{
						images.GalleryImages.Add(new ChannelManagementStructs.ImageStruct { ImageID = -1, Base64Image = string.Empty });
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not get images for lordalia channel", ex);
			}
			return images;
		}

		/*------------------------------------------------------------------------------------------------
		 * Download all specials from the web
		 *------------------------------------------------------------------------------------------------*/
		public static async Task<List<LordaliaSpecial>> GetAllSpecials(int pVenueID)
		{
			var specials = new List<LordaliaSpecial>();
			try
			{
				/*------------------------------------- Load Specials Web -----------------------------------------------*/
				var allSpecials = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<List<OnlineSpecialModel>>("/SdlSpecial/LoadAllSpecials");
				// A null or empty list yields an empty result.
				if (allSpecials != null && allSpecials.Count > 0)
				{
					foreach (var r in allSpecials)
					{
						// Voucher specials are left out of the selectable list.
						if (r.SpecialID != (int)eSpecials.Voucher)
						{
							// Only the ID and description are kept for selection in the editor.
							specials.Add(new LordaliaSpecial
							{
								SpecialID = r.SpecialID,
								Description = r.Description
							});
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not get all specials for lordalia channel", ex);
			}
			return specials;
		}

        /// <summary>
        /// Returns the web specials set up for this venue and channel, as shown for editing.
        /// </summary>
        public static async Task<List<OnlineChannelVenueSpecialModel>> GetSdlChannelVenueSpecials(int pVenueID, int pChannelID)
        {
            // No try block, so failures pass to GetActiveSpecials' catch or to the caller
            // unwrapped.
            return await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<List<OnlineChannelVenueSpecialModel>>("/SdlChannelVenueSpecial/LoadVenueSpecials" + "?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID);
        }

		public static async Task<List<LordaliaActiveSpecial>> GetActiveSpecials(int pVenueID, int pChannelID)
		{
			// Maps each web channel venue special to the editor model; PMSProductID is not copied,
			// and UploadSpecials can derive it from ProductID when it is not positive.
			var specials = new List<LordaliaActiveSpecial>();
			try
			{
				// A null or empty web list yields an empty result.
				var channelVenueSpecials = await GetSdlChannelVenueSpecials(pVenueID, pChannelID);
				if (channelVenueSpecials != null && channelVenueSpecials.Count > 0)
				{
					foreach (var s in channelVenueSpecials)
					{
						var special = new LordaliaActiveSpecial
						{
							SpecialID = s.SpecialID,
							Description = s.Description,
							StartDate = s.StartDate,
							EndDate = s.EndDate,
							Value1 = s.Value1,
							Value2 = s.Value2,
							Value3 = s.Value3,
							Value4 = s.Value4,
							Value5 = s.Value5,
							ProductID = s.ProductID,
							RoomTypeIDs = s.RoomTypeIDs,
							Voucher = s.Voucher,
							RateNameID = s.RateNameID
						};
						specials.Add(special);
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				throw new Exception("Could not get active specials for lordalia channel", ex);
			}
			return specials;
		}

		/*------------------------------------------------------------------------------------------------
		 * Download languages from the web
		 *------------------------------------------------------------------------------------------------*/
		public static async Task<List<OnlineLanguageModel>> GetLanguages()
		{
			try
			{
				// The request carries no venue or channel, so the same list comes back for every
				// venue.
				var l = await new CommunicationWrapper(APIs.GDSAdminAPI).GetAsync<List<OnlineLanguageModel>>("/Utility/GetLanguages");
				return l;
			}
			catch (Exception ex)
			{
				// Unlike the other loaders, a failure here is logged and returns an empty list
				// instead of throwing.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ChannelManagement, "", ex);
				return new List<OnlineLanguageModel>();
			}
		}
	}
}
