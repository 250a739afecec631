/*
 * Pushes a venue's PMS products into the CRS web service and reads venue-channel data back from
 * it. Products loads its channel information when it is built, then UploadProducts goes through
 * the given PMS product IDs. For each product it resolves the untaxed and taxed CRS category IDs
 * and matches the product against the web product list. It uploads new or changed products and
 * collects the matching CRS product IDs. VenueChannels holds static wrappers around CRS calls, and
 * most of them log failures and return a fallback value instead of throwing. Several calls block
 * on async tasks through .Result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex;
using Wrapper;
using VenueChannelInfo = Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo;

namespace ChannelManagement
{
    public class Products
    {
        #region Fields

        //= Product variables
        private VenueChannelInfo mVenueChannelInfo;
        /// <summary>
        /// Venue ID used in the category lookups, the category and product uploads, and the product
        /// reload below.
        /// </summary>
        private int mVenueID = 0;
        private int mChannelID = 0;
        private int mChannelPropertyID = 0;
        #endregion

        #region constructors

        /// <summary>
        /// Blocks on GetVenueChannels and keeps the entry for pChannelID; mVenueChannelInfo is null
        /// when no entry has that channel ID. pChannelPropertyID defaults to -1.
        /// </summary>
        public Products(int pVenueID, int pChannelID, int pChannelPropertyID = -1)
        {
            List<VenueChannelInfo> venueChannels = VenueChannels.GetVenueChannels(pVenueID).Result;
            mVenueChannelInfo = venueChannels.FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
            mVenueID = pVenueID;
            mChannelID = pChannelID;
            mChannelPropertyID = pChannelPropertyID;
        }

        #endregion

        #region CRS Crud Operations

        /// <summary>
        /// pChannelID drives the category lookup and creation, while pOwnWebsiteChanneID is the
        /// channel stamped on each uploaded product. webProducts is passed by ref because it is
        /// replaced by a fresh load after a new product is created, so the caller and later
        /// iterations see the new entry. A failing product sets Result false but the loop goes on,
        /// so MessageText holds the last failure only.
        /// </summary>
        public ResponseStruct UploadProducts(List<int> pProductIDs, ref OnlineProductModel[] webProducts, int pChannelID, int pOwnWebsiteChanneID, out List<int> pCRSProductIDs)
        {
            ResponseStruct response = new ResponseStruct {Result = true, MessageText = ""};
            pCRSProductIDs = new List<int>();
            /*
             *USE CASES UPLOADING PMS PRODUCTS TO CRS
            *======================================
            *CASE 1:: Same product exists in CRS, just the POS setup has changed
            *           ACTION: Update product
            *
            *                           
            *CASE 2:: Same product exists in CRS and nothing has changed
            *           ACTION: None
            *                          
            *
            *CASE 4:: New products added to POS
            *           ACTION: Add Product
            *
            */
            int xFoodCRSID = -1; int xTaxedFoodCRSID = -1; bool xIsTaxed = false; bool xUploadProduct = false; int xCategoryCRSID = -1;
            // The category IDs and xIsTaxed are declared outside the loop and carry over between
            // products; once a category ID is positive, getCRSCategories skips its lookup on later
            // products.
            foreach (var xProductID in pProductIDs)
            {
                // Non-positive IDs are skipped without affecting the response.
                if (xProductID <= 0) continue;

                string xCategoryName = SdhProductType.GetProductTypeNameFromProductID(xProductID);


                //======================================================================

                ResponseStruct xCategoryResponse = getCRSCategories(xCategoryName, ref xFoodCRSID, ref xTaxedFoodCRSID, pChannelID);
                // A category failure fails the whole response but only skips this product.
                if (!xCategoryResponse.Result)
                {
                    response.Result = false;
                    response.MessageText = xCategoryResponse.MessageText;
                    continue;
                }
                //======================================================================

                //======================================================================
                SdhProductModel xPMSProduct = SdhProduct.GetProduct(xProductID);
                // Only active, non-accommodation products whose fetched ID equals the requested ID
                // are considered.
                if (xPMSProduct != null && SdhProduct.IsNonAccommodation(xPMSProduct.ProductID) && xPMSProduct.IsActive && xPMSProduct.ProductID == xProductID)
                {
                    // Check if it is a taxable product
                    List<int> xTaxIDs = SdhTaxes.GetTaxIDs(xPMSProduct.ProductTypeID).Result;
                    // When the tax list is null, xIsTaxed keeps the previous product's value
                    // (false for the first product).
                    if (xTaxIDs != null) xIsTaxed = xTaxIDs.Count > 0;
                    // For example, a product type with two tax IDs gets the "(Taxed)" category ID.
                    xCategoryCRSID = xIsTaxed ? xTaxedFoodCRSID : xFoodCRSID;

                    //======================================================================
                    xUploadProduct = true;
                    // Stays -1 for a product with no CRS match. It becomes the CRS ID when an
                    // existing CRS product differs, and it is sent as ProductID in the upload.
                    int xEditedCRSProductID = -1;
                    // A null list is treated as empty, and only web products in the chosen CRS
                    // category can match.
                    foreach (OnlineProductModel xOnlineProduct in webProducts ?? new OnlineProductModel[0])
                    {
                        if (xOnlineProduct.ProductTypeID == xCategoryCRSID)
                        {
                            // First match rule: the web product already carries this PMS product
                            // ID.
                            if (xPMSProduct.ProductID == xOnlineProduct.PMSProductID)
                            {
                                pCRSProductIDs.Add(xOnlineProduct.ProductID);
                                bool xChargeOnArrival = false;
                                if (xPMSProduct.MealCategoryID > 0)
                                {
                                    var xMealCategory = SdlCache.MealCategories.Find(M => M.MealCategoryID == xPMSProduct.MealCategoryID);
                                    if (xMealCategory != null) xChargeOnArrival = xMealCategory.ChargeOnArrival;
                                }
                                // Name is compared with Code. A difference in name, description or
                                // charge-on-arrival turns the match into an edit; otherwise
                                // nothing is uploaded.
                                if (xOnlineProduct.Code != xPMSProduct.Name || xOnlineProduct.Description != xPMSProduct.Description || xOnlineProduct.ChargeOnArrival != xChargeOnArrival)
                                {
                                    //== CASE 1 :
                                    xEditedCRSProductID = xOnlineProduct.ProductID;

                                }
                                else
                                {
                                    //== CASE 2 :
                                    xUploadProduct = false;
                                }
                                // The first matching web product ends the search.
                                break;
                            }
                            // Second match rule: same name and description under a different or
                            // missing PMS link.
                            if (xOnlineProduct.Code == xPMSProduct.Name && xOnlineProduct.Description == xPMSProduct.Description)
                            {
                                pCRSProductIDs.Add(xOnlineProduct.ProductID);
                                bool xChargeOnArrival = false;
                                if (xPMSProduct.MealCategoryID > 0)
                                {
                                    var xMealCategory = SdlCache.MealCategories.Find(M => M.MealCategoryID == xPMSProduct.MealCategoryID);
                                    if (xMealCategory != null) xChargeOnArrival = xMealCategory.ChargeOnArrival;
                                }
                                // Because the PMS ID check above failed, the IDs always differ
                                // here, so this branch takes the edit path and the upload stamps
                                // the PMS ID onto that CRS product.
                                if (xPMSProduct.ProductID != xOnlineProduct.PMSProductID || xOnlineProduct.ChargeOnArrival != xChargeOnArrival)
                                {
                                    //== CASE 1 :
                                    xEditedCRSProductID = xOnlineProduct.ProductID;
                                }
                                else
                                {
                                    //== CASE 2
                                    xUploadProduct = false;
                                }
                                break;
                            }
                        }
                    }
                    //======================================================================
                    if (xUploadProduct)
                    {

                        // The upload result is the first element of the CRS reply; on failure the
                        // message names the product and its PMS ID.
                        if (!uploadProductToCRSCatrgory(xCategoryName, xPMSProduct, pOwnWebsiteChanneID, xCategoryCRSID, xIsTaxed, xEditedCRSProductID).Result)
                        {
                            response.Result = false;
                            response.MessageText = "Could not upload Own Website Product, " + xPMSProduct.Name + " - " + xPMSProduct.ProductID + ", please try again !";
                        }
                        else if(xEditedCRSProductID <= 0)//== CASE 4  and xEditedCRSProductID is the same, else secondary channel products would have already received the PMS product ID
                        {
                            // Only after creating a new product is the venue's product list
                            // reloaded so its CRS ID can be found by PMS ID. If the reload fails,
                            // webProducts becomes null and later products see an empty list.
                            webProducts = LoadProductsFromWeb(mVenueID).Result;
                            var xUpLoadedProduct = webProducts?.FirstOrDefault(W => W.PMSProductID == xPMSProduct.ProductID);
                            if (xUpLoadedProduct != null && xUpLoadedProduct.ProductID > 0)
                            {
                                pCRSProductIDs.Add(xUpLoadedProduct.ProductID);
                            }
                        }
                    }
                }
            }


            // Result is true only if no product hit a category or upload failure.
            return response;
        }

        /// <summary>
        /// Resolves each ID that is not positive: it asks CRS whether a product type with that name
        /// exists and creates one if the returned ID is not positive. The taxed lookup uses the
        /// name plus " (Taxed)", which matches the name createCRSProdCategory gives a taxed
        /// category. A failure on the untaxed ID returns before the taxed ID is touched.
        /// </summary>
        private ResponseStruct getCRSCategories(string pCaegoryName, ref int pCRSExtrasProductTypeID, ref int pCRSExtrasTaxedProductTypeID, int pChannelID)
        {
            ResponseStruct response = new ResponseStruct {Result = true, MessageText = ""};

            //============================================================================
            // Create if food tag does not exist
            if (pCRSExtrasProductTypeID <= 0)
            {
                var xResult = new CommunicationWrapper(APIs.CRS).Get<object[]>("/SdlProductType/ProductTypeExists?pChannelID=" + pChannelID + "&pVenueID=" + mVenueID + "&pProductTypeDesc=" + pCaegoryName + "&pProductTypeID=-1");
                // The reply's second element is taken as the ID; int.Parse throws if it is not
                // numeric.
                pCRSExtrasProductTypeID = int.Parse(xResult[1].ToString());
                if (pCRSExtrasProductTypeID <= 0)
                {
                    pCRSExtrasProductTypeID = createCRSProdCategory(pCaegoryName, pChannelID, false).Result;
                    if (pCRSExtrasProductTypeID <= 0)
                    {
                        response.Result = false;
                        response.MessageText = "Could not upload Products Category, please try again !";
                        return response;
                    }
                }
            }

            if (pCRSExtrasTaxedProductTypeID <= 0)
            {
                // Same lookup as above with the " (Taxed)" suffix added to the description.
                var xResult = new CommunicationWrapper(APIs.CRS).Get<object[]>("/SdlProductType/ProductTypeExists?pChannelID=" + pChannelID + "&pVenueID=" + mVenueID + "&pProductTypeDesc=" + pCaegoryName + " (Taxed)&pProductTypeID=-1");
                pCRSExtrasTaxedProductTypeID = int.Parse(xResult[1].ToString());
                if (pCRSExtrasTaxedProductTypeID <= 0)
                {
                    pCRSExtrasTaxedProductTypeID = createCRSProdCategory(pCaegoryName, pChannelID, true).Result;
                    if (pCRSExtrasTaxedProductTypeID <= 0)
                    {
                        response.Result = false;
                        response.MessageText = "Could not upload Products Category, please try again !";
                        return response;
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Posts a new CRS product type with both levies off and with Type and Description set to
        /// the same name. It returns the ID CRS sends back, which callers treat as failure when it
        /// is not positive.
        /// </summary>
        private async Task<int> createCRSProdCategory(string pCaegoryName, int pChannelID, bool pTaxed)
        {
            OnlineProductTypeModel xDetails = new OnlineProductTypeModel();
            xDetails.ChannelID = pChannelID;
            xDetails.VenueID = mVenueID;
            xDetails.Type = pTaxed ? pCaegoryName + " (Taxed)" : pCaegoryName;
            xDetails.Description = xDetails.Type;
            xDetails.Levy1Applied = false;
            xDetails.Levy2Applied = false;
            xDetails.Taxed = pTaxed;
 
            return await new CommunicationWrapper(APIs.CRS).PostAsync<int>("/SdlProductType/UploadProductTypeInfo", xDetails);
        }
        /// <summary>
        /// Builds the CRS product from the PMS product with DisplayOnWeb off and MaxQuantity 1.
        /// pCRSProductID is -1 for new products and the existing CRS ID for edits. ChargeOnArrival
        /// comes from the cached meal category and stays at its default when the category ID is not
        /// positive or not found.
        /// </summary>
        private async Task<bool> uploadProductToCRSCatrgory(string pCategoryName, SdhProductModel pPMSProd, int pChannelID, int pCRSProductTypeID, bool pTaxed, int pCRSProductID)
        {
            OnlineProductModel xDetails = new OnlineProductModel();
            xDetails.ProductID = pCRSProductID;
            xDetails.VenueID = mVenueID;
            xDetails.ChannelID = pChannelID;
            xDetails.Code = pPMSProd.Name;
            xDetails.Description = pPMSProd.Description;
            xDetails.DisplayOnWeb = false;
            xDetails.MaxQuantity = 1;
            xDetails.Type = pTaxed ? pCategoryName + " (Taxed)" : pCategoryName;
            // Price is converted to decimal for the CRS model.
            xDetails.Price = System.Convert.ToDecimal(pPMSProd.Price);
            xDetails.ProductTypeID = pCRSProductTypeID;
            xDetails.PMSProductID = pPMSProd.ProductID;
            if (pPMSProd.MealCategoryID > 0)
            {
                var xMealCategory = SdlCache.MealCategories.Find(M => M.MealCategoryID == pPMSProd.MealCategoryID);
                if (xMealCategory != null)
                {
                    xDetails.ChargeOnArrival = xMealCategory.ChargeOnArrival;
                }
            }
            object[] erm =  await new CommunicationWrapper(APIs.CRS).PostAsync<object[]>("/SdlProduct/UploadProductInfo", xDetails);
            // The first element of the reply is cast to bool; a non-bool value there throws.
            return (bool)erm[0];
        }

        /// <summary>
        /// Any exception during the request yields null instead of a list.
        /// </summary>
        public static async Task<OnlineProductModel[]> LoadProductsFromWeb(int pVenueID)
        {
 
            try
            {
                return await new CommunicationWrapper(APIs.CRS).GetAsync<OnlineProductModel[]>("/SdlProduct/LoadVenueProducts?venueID=" + pVenueID);
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
    /// <summary>
    /// Static CRS calls for a venue's channels, currency use and contract acceptance.
    /// </summary>
    public class VenueChannels
    {
        #region Static methods

        /// <summary>
        /// Returns an empty list when the request throws; the failure is logged under the active
        /// venue's ID, not pVenueID.
        /// </summary>
        public static async Task<List<VenueChannelInfo>> GetVenueChannels(int pVenueID)
        {

            var channels = new List<VenueChannelInfo>();
            try
            {
                channels = await new CommunicationWrapper(APIs.CRS).GetAsync<List<VenueChannelInfo>>("/SdlVenueChannel/DownloadPMSVenueChannels?venueID=" + pVenueID);
                // Each channel's currency symbol is filled in from the cached currency table by
                // its currency number.
                if (!SdlCache.ListIsNullOrEmpty(channels))
                {
                    for (int i = 0; i < channels.Count; i++)
                    {
                        channels[i].mVenueChannel.CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(channels[i].mVenueChannel.CurrencyNumber);
                    }
                }
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ServiceConnection, "", ex);
            }
            return channels;
        }
        /// <summary>
        /// On failure this returns a default-constructed VenueChannelInfo rather than null. A null
        /// reply from the service is returned as null without the symbol lookup.
        /// </summary>
        public static async Task<VenueChannelInfo> GetVenueChannel(int pVenueID, int pChannelID)
        {
            VenueChannelInfo venueChannelInfo = new VenueChannelInfo();
            try
            {
                venueChannelInfo = await new CommunicationWrapper(APIs.CRS).GetAsync<VenueChannelInfo>(string.Format("/SdlVenueChannel/DownloadPMSVenueChannel?venueID={0}&pChannelID={1}",pVenueID, pChannelID));
                if (venueChannelInfo != null)
                {
                    venueChannelInfo.mVenueChannel.CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(venueChannelInfo.mVenueChannel.CurrencyNumber);
                }
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ServiceConnection, "", ex);
            }
           return venueChannelInfo;
        }
        /// <summary>
        /// On failure this logs and returns an empty list.
        /// </summary>
        public static async Task<List<SaveCommsStruct>> GetVenueChannelsSaveComms(int pVenueID)
        {
            try
            {
                return await new CommunicationWrapper(APIs.CRS).GetAsync<List<SaveCommsStruct>>("/SdlVenueChannel/GetVenueChannelsSaveComms?pVenueID=" + pVenueID);
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ServiceConnection, "", ex);
                return new List<SaveCommsStruct>();
            }
        }
        /// <summary>
        /// False means either that the currency is not in use or that the request failed, which is
        /// logged.
        /// </summary>
        public static async Task<bool> GetVenueChannelsIsCurrencyInUse(int pVenueID, int pCurrencyNumber)
        {
            try
            {
                return await new CommunicationWrapper(APIs.CRS).GetAsync<bool>("/SdlVenueChannel/GetVenueChannelsIsCurrencyInUse?pVenueID=" + pVenueID + "&pCurrencyNumber=" + pCurrencyNumber);
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ServiceConnection, "", ex);
            }
            return false;
        }
        #endregion

        #region Contract

        /// <summary>
        /// Delegates to the shared utility that builds the contract URL for a channel.
        /// </summary>
        public static string GetChannelContractURL(int pChannelID)
        {
            return Infrastructure.Common.Utilities.Methods.GetContractUrl(pChannelID);
        }
        /// <summary>
        /// The response starts as the failure message and is replaced only when CRS returns true.
        /// The acceptance date comes from GetCurrentDate, and the IP address is sent empty.
        /// </summary>
        public static async Task<ResponseStruct> SaveContractAgreement(ContractDetailsStruct pContractDetails, int pActiveUserID)
        {
            ResponseStruct resp = new ResponseStruct(false, "Could not save Contract Agreement, please try again !");

            // This call has no try/catch, so request exceptions reach the caller.
            if (await new CommunicationWrapper(APIs.CRS).GetAsync<bool>("/ChannelContract/SaveContractAgreement?pVenueID=" + pContractDetails.VenueID + "&pChannelID=" + pContractDetails.ChannelID + "&pDateAccepted=" + Infrastructure.Common.Utilities.Methods.GetCurrentDate() + "&pIP_Address=" + string.Empty))
            {
                // Records the acceptance in the activity log under the configuration category for
                // the acting user before the success response is built.
                await SdlActivityLog.AddActivity(string.Format("User accepted contract for channel ID: {0}", pContractDetails.ChannelID), ActivityCategory.Configuration, -1, pActiveUserID);
                resp = new ResponseStruct(true, "Saved Contract Agreement !");
            }

            return resp;
        }

        #endregion
    }
}
