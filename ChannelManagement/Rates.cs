/*
 * Publishes a venue's rates, package extras and rate rules to online channels through the PMS2WEB
 * API, and reads uploaded rate rules back for display and deactivation. A Rates instance is tied
 * to one venue, one channel and one channel property. Its constructor loads the channel setup, and
 * that setup then decides which rates are offered, which package checks run and which price arrays
 * are sent. UploadVenueChannelRates clears the channel's current rates, checks package extras and
 * pushes them online, sends each rate name and its monthly prices through UploadRate, and then
 * posts the rate info in bulk. The static rate-rule methods split rules by the chosen weekdays
 * into date runs that share a Guid; they later regroup runs with the same Guid into one displayed
 * rule or deactivate them together.
 */
namespace ChannelManagement
{
    #region using Directives
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.PMS2WEB;
    using Infrastructure.Common.PMS2WEB.Models;
    using Infrastructure.Common.PMS2WEB.Structs;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;

    using Logging;

    using BelraBex;
    using BelraBex.Utils;

    using System;
    using System.Collections.Generic;
    using System.Data.SqlTypes;
    using System.Linq;
    using System.Threading.Tasks;

    using static Infrastructure.Common.PMS2WEB.Models.OnlineRoomTypeModel;

    using Wrapper;

    using CM = Logging.CustomLogger;
    using VenueChannelInfo = Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo;

    #endregion using Directives

    /// <summary>
    /// Instance methods use the venue, channel and channel property passed to the constructor,
    /// together with the channel info it loads. The static rate-rule methods take those IDs as
    /// parameters instead, so they can run without an instance.
    /// </summary>
    public class Rates
    {
        #region Declarations

        /// <summary>
        /// Display form of one grouped rate rule built by GetUploadedRateRules. One
        /// UploadedRateRule can stand for several stored rules that share a Guid. In that case
        /// FromDate comes from the first stored rule in the group, ToDate from the last, and
        /// RateRuleID and the other fields from the first.
        /// </summary>
        public class UploadedRateRule
        {
            public int RateRuleID;
            public int RuleType;
            public string RuleText;
            public string Value;
            public DateTime FromDate;
            public DateTime ToDate;
            public DateTime DateCreated;
            public int PublicRateID;
            public int CompanyRateID;
            public bool IsActive;
            public Guid Guid;
            /// <summary>
            /// Day names ("Monday" and so on) covered by the grouped rules. The list is empty when
            /// the group holds a single rule or when all seven days are present, so an empty list
            /// means the rule is not limited to particular weekdays.
            /// </summary>
            public List<string> WeekDays;
        }

        /// <summary>
        /// Input to UploadRateRules: one RateRuleValues per rule kind, all for the same product
        /// type. Only entries whose Active flag is set produce uploaded rules.
        /// </summary>
        public class RateRules
        {
            /// <summary>
            /// A negative value makes UploadRateRules copy each rule to every product type that
            /// GetChannelRoomRates returns for the rule's public rate, and then drop the original
            /// rule.
            /// </summary>
            public int ProductTypeID;
            public RateRuleValues CloseRoom;
            public RateRuleValues MinLengthOfStay;
            public RateRuleValues MaxLengthOfStay;
            public RateRuleValues ClosedOnArrival;
            public RateRuleValues ClosedOnDeparture;
            public RateRuleValues MinAdvance;
            public RateRuleValues MaxAdvance;
        }

        /// <summary>
        /// Settings for one rule kind as edited on screen. ToRateRule turns them into the online
        /// model, and UploadRateRules may call it several times with narrower date windows when
        /// weekdays are chosen.
        /// </summary>
        public class RateRuleValues
        {
            public int RuleType;
            public bool Active;
            public int Value;
            public DateTime FromDate;
            public DateTime ToDate;
            /// <summary>
            /// Offset unit passed on as OffsetType. getOffsetTypeString shows "H", "D", "M" and "Y"
            /// as Hours, Days, Months and Years, and shows any other value as it is.
            /// </summary>
            public string Advance;
            public int PublicRateID;
            public int CompanyRateID;
            /// <summary>
            /// When no day is set, the whole FromDate..ToDate range becomes one rule. Otherwise
            /// only runs of consecutive selected days are uploaded.
            /// </summary>
            public RateRuleWeekDays WeekDays;

            /// <summary>
            /// Builds the online rule from this object's rule type, offset, value, active flag and
            /// rate IDs, using the given venue, channel, product type and date window. The caller's
            /// window is used instead of FromDate/ToDate so that one setting can yield several
            /// weekday runs. Guid is not set here; callers assign it when runs must stay linked.
            /// </summary>
            public OnlineRateRuleModel ToRateRule(int pVenueID, int pChannelID, int pProductTypeID, DateTime pFromDate, DateTime pToDate)
            {
                return new OnlineRateRuleModel()
                {
                    VenueID = pVenueID,
                    ChannelID = pChannelID,
                    ProductTypeID = pProductTypeID,
                    PublicRateID = this.PublicRateID,
                    CompanyRateID = this.CompanyRateID,
                    FromDate = pFromDate,
                    ToDate = pToDate,
                    Type = (SPMSRateRuleType)this.RuleType,
                    OffsetType = this.Advance,
                    Value = this.Value,
                    IsActive = this.Active
                };
            }
        }

        /// <summary>
        /// Weekday selection for a rule. Each flag marks a day of the week on which the rule
        /// applies inside its date range.
        /// </summary>
        public class RateRuleWeekDays
        {
            public bool Monday;
            public bool Tuesday;
            public bool Wednesday;
            public bool Thursday;
            public bool Friday;
            public bool Saturday;
            public bool Sunday;
        }

        #endregion Declarations

        #region MemberVariables

        /// <summary>
        /// Channel and venue-channel setup loaded once in the constructor. OwnWebsiteChannel,
        /// ChannelID and the venue channel's Rates and CurrencyNumber drive rate listing, upload
        /// branching and price array selection.
        /// </summary>
        private VenueChannelInfo mVenueChannelInfo;
        private int mVenueID;
        private int mChannelID;
        /// <summary>
        /// Defaults to -1 and is passed as-is to the remove-rates and room-rate queries, and is
        /// stored on each uploaded ChannelManagerRateInfo.
        /// </summary>
        private int mChannelPropertyID;

        #endregion MemberVariables

        #region Constructors

        /// <summary>
        /// The channel setup is fetched only when both IDs are positive. With a zero or negative ID
        /// an empty VenueChannelInfo is used, so later members must cope with its channel parts not
        /// being filled in.
        /// </summary>
        public Rates(int pVenueID, int pChannelID, int pChannelPropertyID = -1)
        {
            if (pVenueID > 0 && pChannelID > 0)
            {
                // Waits synchronously for the async lookup, so constructing a Rates object blocks
                // until the channel info has loaded.
                mVenueChannelInfo = VenueChannels.GetVenueChannel(pVenueID, pChannelID).Result;
            }
            else
            {
                mVenueChannelInfo = new VenueChannelInfo();
            }

            this.mVenueID = pVenueID;
            this.mChannelID = pChannelID;
            this.mChannelPropertyID = pChannelPropertyID;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Builds the rate picker for the channel from the cached rate names, sorted by name, with
        /// a "&lt;None&gt;" entry (ID -2) placed first. When the cache holds no rate names, the
        /// result is just the "&lt;None&gt;" entry.
        /// </summary>
        public async Task<List<ComboStruct>> GetChannelRateSelection()
        {
            List<ComboStruct> threadRates = new List<ComboStruct>();

            if (BelraBex.SdlCache.RateNames != null)
            {
                DateTime now = Methods.GetCurrentDate();
                foreach (SdhRateNameModel R in BelraBex.SdlCache.RateNames)
                {
                    // Keeps a cached rate only if it is active, is not rate name 1, is not charged
                    // monthly, and has a LastDate that is not before the current date.
                    if (R.IsActive && R.RateNameID != 1 && !R.IsChargeMonthlyRate && R.LastDate >= now)
                    {

                        // IF RATE IS A PACKAGE IT MUST BE VALID FOR THE CHANNEL
                        if (R.IsPackage && !await BelraBex.SdhRateName.IsValidChannelPackage(R.RateNameID, mVenueChannelInfo.mChannel.OwnWebsiteChannel))
                        {
                            continue;
                        }

                        // Both the cached ConfOnlyRate flag and the IsConfOnlyRate lookup must say
                        // no before the rate is offered.
                        if (!R.ConfOnlyRate && !(await BelraBex.SdhRateName.IsConfOnlyRate(R.RateNameID)))
                        {
                            threadRates.Add(new ComboStruct() { ID = R.RateNameID, Text = R.Name });
                        }
                    }
                }
            }

            // Sorting happens before the insert, so "<None>" stays first whatever its text would
            // sort as.
            threadRates = threadRates.OrderBy(R => R.Text).ToList();
            threadRates.Insert(0, new ComboStruct() { ID = -2, Text = "<None>" });
            return threadRates;
        }

        /// <summary>
        /// Builds the rate slots shown for the channel. Own website channels list their stored
        /// rates. Other channels with stored rates list one slot per rate, except channels 545, 84
        /// and 549. Everything else gets a single slot holding the venue's default reservation
        /// rate. Slot labels are "Rate n", numbered by the list size at the time each slot is
        /// added.
        /// </summary>
        public List<RatesSetup> GetVenueChannelRates()
        {
            List<RatesSetup> vcRates = new List<RatesSetup>();

            try
            {
                int rateID = -1;

                // IF THE CHANNEL IS THE BOOKING ENGINE
                if (this.mVenueChannelInfo.mChannel != null &&
                    this.mVenueChannelInfo.mVenueChannel != null &&
                    this.mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                {
                    foreach (VenueChannelRatesStruct R in this.mVenueChannelInfo.mVenueChannel.Rates)
                    {
                        // Only stored rates that belong to this same channel and have a positive
                        // rate name become slots. For example, stored rates with IDs 12, 0 and 15
                        // for this channel give "Rate 1" (12) and "Rate 2" (15).
                        if (R.ChannelID == this.mVenueChannelInfo.mChannel.ChannelID && R.RateNameID > 0)
                        {
                            vcRates.Add(
                                new RatesSetup()
                                {
                                    RateName = "Rate " + (vcRates.Count + 1),
                                    PublictRateID = R.RateNameID,
                                    IncludedPriceText = R.IncludedPriceText,
                                    PublicRateName = R.RateName
                                });
                        }
                    }

                    // Makes sure an own website channel always shows at least one slot, left
                    // unselected with ID -1.
                    if (vcRates.Count == 0)
                    {
                        vcRates.Add(
                            new RatesSetup()
                            {
                                RateName = "Rate 1",
                                PublictRateID = -1,
                                IncludedPriceText = string.Empty,
                                PublicRateName = string.Empty
                            });
                    }
                }
                else
                {
                    // This path also runs when the channel info was not loaded (mChannel or
                    // mVenueChannel is null) or has no stored rates, and then falls through to the
                    // default reservation rate slot.
                    if (this.mVenueChannelInfo.mChannel != null &&
                    this.mVenueChannelInfo.mVenueChannel != null &&
                    !SdlCache.ListIsNullOrEmpty(this.mVenueChannelInfo.mVenueChannel.Rates) &&
                    this.mVenueChannelInfo.mChannel.ChannelID != 545 &&
                    this.mVenueChannelInfo.mChannel.ChannelID != 84 &&
                    this.mVenueChannelInfo.mChannel.ChannelID != 549)
                    {
                        // Channel 561 labels each slot with the stored rate name instead of the
                        // numbered "Rate n" form.
                        if (this.mVenueChannelInfo.mChannel.ChannelID == 561)
                        {
                            foreach (VenueChannelRatesStruct R in this.mVenueChannelInfo.mVenueChannel.Rates)
                            {
                                // A stored rate without a positive rate name is still listed, but
                                // with ID -1, so UploadVenueChannelRates later skips it.
                                rateID = R.RateNameID > 0 ? R.RateNameID : -1;
                                vcRates.Add(
                                    new RatesSetup()
                                    {
                                        RateName = R.RateName,
                                        PublictRateID = rateID,
                                        IncludedPriceText = string.Empty,
                                        PublicRateName = R.RateName
                                    });
                            }
                        }
                        else
                        {
                            foreach (VenueChannelRatesStruct R in this.mVenueChannelInfo.mVenueChannel.Rates)
                            {
                                rateID = R.RateNameID > 0 ? R.RateNameID : -1;
                                vcRates.Add(
                                    new RatesSetup()
                                    {
                                        RateName = "Rate " + (vcRates.Count + 1),
                                        PublictRateID = rateID,
                                        IncludedPriceText = string.Empty,
                                        PublicRateName = R.RateName
                                    });
                            }
                        }
                    }
                    else
                    {
                        // Falls back to the venue's DefaultReservationRateNameID from the cached
                        // active venue, with the name looked up for that ID.
                        vcRates.Add(
                            new RatesSetup()
                            {
                                RateName = "Rate " + (vcRates.Count + 1),
                                PublictRateID = SdlCache.ActiveVenue.DefaultReservationRateNameID,
                                IncludedPriceText = string.Empty,
                                PublicRateName = SdhRateName.GetRateName(SdlCache.ActiveVenue.DefaultReservationRateNameID)
                            });
                    }
                }
            }
            catch (Exception exc)
            {
                CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, string.Empty, exc);
                // Errors are wrapped and rethrown, so callers get one exception type with the
                // original error as its inner exception.
                throw new Exception("Could not Get Venue Channel Rates", exc);
            }

            return vcRates;
        }

        /// <summary>
        /// This method is used to upload channel rates to online
        /// </summary>
        /// <param name="pRatesSetup">The list of selected channel rates</param>
        /// <param name="pActiveUserID">Active pms user</param>
        /// <param name="pChannelID">Channel</param>
        /// <returns>Result for the process</returns>
        public async Task<ResponseStruct> UploadVenueChannelRates(List<RatesSetup> pRatesSetup, int pActiveUserID, int pChannelID, int pOnlinePortalAgentID = -1)
        {
            // Starts optimistic; resp only changes when a check or an upload fails. Both branches
            // first remove the channel's current management rates and then rebuild them, so a
            // failure partway through leaves the channel with only the rates processed so far.
            // pChannelID is not read in this method; the channel comes from the instance.
            ResponseStruct resp = new ResponseStruct() { Result = true, MessageText = "Channel Rates uploaded successfully." };

            // Declared outside the try so each loop can reuse it. It holds the slot's
            // PublictRateID converted to int.
            int rateNameID = -1;

            try
            {
                string rateName = string.Empty;
                string descript = string.Empty;
                bool isPackage = false;

                bool wasSaved = true;
                List<int> usedRateNameIDs = new List<int>();
                List<ChannelManagerRateInfo> channelRateInfo = new List<ChannelManagerRateInfo>();

                // Integrator channels (not own website) run the integrator package checks, and
                // their per-rate info is sent in bulk before the rate code mappings are cleared.
                if (!mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                {
                    // REMOVE CURRENT CHANNEL MANAGEMENT RATES
                    await new CommunicationWrapper(APIs.PMS2WEB).GetAsync<bool>("/SdlVenueChannel/RemoveChannelManagementRates2?pChannelID=" + mChannelID +
                        "&pVenueID=" + mVenueID + "&pOnlinePortalAgentID=" + pOnlinePortalAgentID + "&pChannelPropertyID=" + mChannelPropertyID);

                    // Order matters: a package check failure returns at once, and a rate upload
                    // failure stops the loop before any later slot is handled.
                    for (int i = 0; i < pRatesSetup.Count; i++)
                    {
                        // Slots with a negative ID, such as the -1 placeholder or "<None>" at -2,
                        // are skipped without error.
                        rateNameID = Convert.ToInt32(pRatesSetup[i].PublictRateID);
                        if (rateNameID < 0)
                        {
                            continue;
                        }

                        // A rate name that no longer loads is skipped silently, not reported.
                        SdhRateNameModel rateNameModel = BelraBex.SdhRateName.LoadRateName(rateNameID);
                        if (rateNameModel == null)
                        {
                            continue;
                        }

                        rateName = rateNameModel.Name;
                        descript = rateNameModel.Description;
                        isPackage = rateNameModel.IsPackage;

                        // For packages, the integrator checks may create the Package Extras
                        // categories and products online. A failure returns the message at once,
                        // after the channel rates have already been removed.
                        if (isPackage)
                        {
                            doIntegratorChannelsUploadChecks(rateNameID, ref resp);
                            if (!resp.Result)
                            {
                                return resp;
                            }
                        }

                        // A rate chosen in several slots is uploaded only once. The info record
                        // below is still added for every slot, so a repeated rate yields repeated
                        // ChannelManagerRateInfo entries.
                        if (!usedRateNameIDs.Contains(rateNameID))
                        {
                            usedRateNameIDs.Add(rateNameID);

                            if (!await UploadRate(rateNameID))
                            {
                                wasSaved = false;
                                break;
                            }
                        }

                        // The currency comes from the venue channel setup, not from the rate, so
                        // every record in one upload carries the same currency.
                        ChannelManagerRateInfo info = new ChannelManagerRateInfo
                        {
                            ChannelID = this.mChannelID,
                            ChannelPropertyID = this.mChannelPropertyID,
                            CurrencySymbol = BelraBex.SdlCache.CurrencyCodes.GetSymbol(this.mVenueChannelInfo.mVenueChannel.CurrencyNumber),
                            CurrencyNumber = this.mVenueChannelInfo.mVenueChannel.CurrencyNumber,
                            IsPackage = isPackage,
                            IsPackageInclusive = BelraBex.SdhRateName.IsPackageInclusive(rateNameID),
                            RateDesc = descript,
                            RateName = rateName,
                            RateNameID = rateNameID,
                            VenueID = this.mVenueID
                        };
                        channelRateInfo.Add(info);
                    }

                    // The bulk info post runs only if every rate upload succeeded. A post that
                    // returns false counts as a failed save.
                    if (wasSaved)
                    {
                        if (!await new CommunicationWrapper(APIs.PMS2WEB).PostAsync<bool>("/SdlVenueChannel/BulkUpdateChannelManagerRateInfo", channelRateInfo))
                        {
                            wasSaved = false;
                        }
                    }

                    // The rate code mappings are cleared only after a full successful save. The
                    // response of this call is not checked.
                    if (wasSaved)
                    {
                        // remove the code mapping codes for this channel
                        await new CommunicationWrapper(APIs.PMS2WEB).GetAsync<bool>("/SdlVenueChannel/RemoveChannelManagementRateCodes?pChannelID=" + mChannelID + "&pVenueID=" + mVenueID);
                    }
                }
                else
                {
                    // REMOVE CURRENT CHANNEL MANAGEMENT RATES
                    await new CommunicationWrapper(APIs.PMS2WEB).GetAsync<bool>("/SdlVenueChannel/RemoveChannelManagementRates2?pChannelID=" + mChannelID +
                        "&pVenueID=" + mVenueID + "&pOnlinePortalAgentID=" + pOnlinePortalAgentID + "&pChannelPropertyID=" + mChannelPropertyID);

                    // On the own website path a repeated rate is skipped entirely, so each rate
                    // name gets exactly one upload and one info record.
                    foreach (RatesSetup R in pRatesSetup)
                    {
                        rateNameID = Convert.ToInt32(R.PublictRateID);
                        // Zero passes this test, although UploadRate then rejects IDs of zero or
                        // below and the save is marked as failed.
                        if (rateNameID >= 0)
                        {
                            // continue if rate name is already saved
                            if (usedRateNameIDs.Contains(rateNameID))
                            {
                                continue;
                            }

                            // The ID is recorded before the package checks, so a later repeat of a
                            // rate that failed validation is still skipped; by then the method has
                            // already returned anyway.
                            usedRateNameIDs.Add(rateNameID);
                            string includedText = R.IncludedPriceText;

                            // Upload Channel Rates.
                            isPackage = BelraBex.SdhRateName.GetRateIsPackage(rateNameID);
                            // The included-price text wins for packages or whenever it is given;
                            // otherwise the rate's own description is used, or "" if the rate name
                            // does not load. For example, a package with empty included text gets
                            // "" here and is rejected just below.
                            descript = (isPackage || !string.IsNullOrEmpty(includedText)
                                ? includedText
                                : BelraBex.SdhRateName.LoadRateName(rateNameID)?.Description ?? "");
                            rateName = BelraBex.SdhRateName.GetRateName(rateNameID);
                            // Packages on the own website must carry a description and must pass
                            // the package product checks, which upload the extras, before the rate
                            // itself is sent.
                            if (isPackage)
                            {
                                if (string.IsNullOrEmpty(descript))
                                {
                                    resp.Result = false;
                                    resp.MessageText = "Please Include a Description for 'Included in public rate' when a Package Rate is Selected, " + rateName + ".";
                                    return resp;
                                }

                                doOwnWebsiteUploadChecks(rateNameID, ref resp);
                                if (!resp.Result)
                                {
                                    return resp;
                                }
                            }

                            // A failed rate upload stops the loop, and the bulk info post is then
                            // skipped because wasSaved is false.
                            if (!await UploadRate(rateNameID))
                            {
                                wasSaved = false;
                                break;
                            }

                            ChannelManagerRateInfo info = new ChannelManagerRateInfo
                            {
                                ChannelID = this.mChannelID,
                                ChannelPropertyID = this.mChannelPropertyID,
                                CurrencySymbol = BelraBex.SdlCache.CurrencyCodes.GetSymbol(this.mVenueChannelInfo.mVenueChannel.CurrencyNumber),
                                CurrencyNumber = this.mVenueChannelInfo.mVenueChannel.CurrencyNumber,
                                IsPackage = isPackage,
                                IsPackageInclusive = BelraBex.SdhRateName.IsPackageInclusive(rateNameID),
                                RateDesc = descript,
                                RateName = rateName,
                                RateNameID = rateNameID,
                                VenueID = this.mVenueID
                            };
                            channelRateInfo.Add(info);
                        }
                    }

                    // Unlike the integrator path, no rate code mappings are removed after a
                    // successful own website save.
                    if (wasSaved)
                    {
                        if (!await new CommunicationWrapper(APIs.PMS2WEB).PostAsync<bool>("/SdlVenueChannel/BulkUpdateChannelManagerRateInfo", channelRateInfo))
                        {
                            wasSaved = false;
                        }
                    }
                }

                // One activity entry is written for each slot in the request, including skipped
                // ones, using the name looked up for the slot's ID.
                if (wasSaved)
                {
                    foreach (RatesSetup R in pRatesSetup)
                    {
                        string rateNameString = BelraBex.SdhRateName.GetRateName(R.PublictRateID);
                        await BelraBex.SdlActivityLog.AddActivity("User successfully uploaded channel rates - " + rateNameString +
                            " to : " + mVenueChannelInfo.mChannel.Name, ActivityCategory.CommunicationEvent,
                            -1, pActiveUserID);
                    }
                }
                else
                {
                    // Keeps a specific message set by a failed check; only a plain save failure
                    // gets the generic retry message.
                    if (resp.Result)
                    {
                        resp.Result = false;
                        resp.MessageText = "Could not upload channel rates, please try again.";
                    }
                }
            }
            catch (Exception exc)
            {
                CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, string.Empty, exc);
                throw new Exception("Could not upload channel rates", exc);
            }

            return resp;
        }

        /// <summary>
        /// Validates a package rate's extras for an integrator channel and mirrors each eligible
        /// extra into the channel's "Package Extras" or "Package Extras (Taxed)" category. Failures
        /// are reported by replacing resp with a failed response, and UploadVenueChannelRates
        /// checks it after the call.
        /// </summary>
        private void doIntegratorChannelsUploadChecks(int pRateNameID, ref ResponseStruct resp)
        {
            // Maps each extra product ID of the package to its rate type for the current date. The
            // call is awaited synchronously.
            Dictionary<int, int> extras = BelraBex.SdhMonthRates.GetProductRateTypes(pRateNameID, Methods.GetCurrentDate()).Result;
            List<int> currentProductIds = new List<int>();

            if (extras.Count > 0)
            {
                // When no entry matches, FirstOrDefault on a dictionary returns the default pair
                // with Key 0, which is why the next test is Key > 0.
                KeyValuePair<int, int> invalid = extras.FirstOrDefault(r => r.Value == 0);
                // Any extra with rate type 0 rejects the whole package before anything is
                // uploaded.
                if (invalid.Key > 0)
                {
                    resp = new ResponseStruct()
                    {
                        Result = false,
                        MessageText = "Package rate selected has an invalid rate for the Extra product, " + BelraBex.SdhProduct.GetProductDescription(invalid.Key) +
                            ".\nRates for the extras must be a Per Person or Sliding rate."
                    };
                    return;
                }

                currentProductIds = extras.Keys.ToList();

                if (currentProductIds.Count > 0)
                {
                    int crsPackageExtrasProductTypeID = -1;
                    int crsPackageExtrasTaxedProductTypeID = -1;
                    // Both IDs start at -1, so the helper always looks up the two categories and
                    // creates any that are missing.
                    ResponseStruct response = createCRSPackageCategories(ref crsPackageExtrasProductTypeID, ref crsPackageExtrasTaxedProductTypeID, mChannelID);
                    // A category failure sets resp, but processing continues with the IDs as they
                    // stand; one of them may still be -1 or 0.
                    if (!response.Result)
                    {
                        resp = response;
                    }

                    SdhProductModel pmsProduct = null;
                    // All web products of the venue are loaded once and reused to match every
                    // extra in the loop below.
                    OnlineProductModel[] webProducts = Products.LoadProductsFromWeb(mVenueID).Result;

                    bool upload;
                    bool isTaxable = false;
                    int productTypeID;
                    int pmsProductID;

                    foreach (int productID in currentProductIds)
                    {
                        pmsProduct = BelraBex.SdhProduct.GetProduct(productID);
                        if (pmsProduct != null)
                        {
                            // Only active non-accommodation products are mirrored. Other extras in
                            // the package are left out without a message.
                            if (BelraBex.SdhProduct.IsNonAccommodation(pmsProduct.ProductID) && pmsProduct.IsActive && pmsProduct.ProductID == productID)
                            {
                                List<int> taxIDs = BelraBex.SdhTaxes.GetTaxIDs(pmsProduct.ProductTypeID, false).Result;

                                if (taxIDs != null)
                                {
                                    // A product counts as taxed when its product type has any tax
                                    // IDs. When the lookup returns null, isTaxable keeps the value
                                    // from the previous product, or false for the first one.
                                    isTaxable = taxIDs.Count > 0;
                                }


                                // The taxed flag chooses the target category, so the same product
                                // may be matched or created in either category.
                                productTypeID = isTaxable ? crsPackageExtrasTaxedProductTypeID : crsPackageExtrasProductTypeID;
                                upload = true;
                                pmsProductID = -1;
                                // The first two entries of this list are used as the sales
                                // category and sales subcategory, both in the comparison below and
                                // in the upload.
                                List<int> categories = BelraBex.SdhMonthRates.GetProductCategoriesFromMonthRate(pmsProduct.ProductID, pRateNameID);

                                if (webProducts != null)
                                {
                                    foreach (OnlineProductModel W in webProducts)
                                    {
                                        // Only web products already in the chosen Package Extras
                                        // category are considered. The first match, by PMS link or
                                        // by code and description, decides the outcome and ends
                                        // the search.
                                        if (W.ProductTypeID == productTypeID)
                                        {
                                            // A web product linked to this PMS product is updated
                                            // in place when any mirrored field has changed, and is
                                            // left alone when all of them match.
                                            if (pmsProduct.ProductID == W.PMSProductID)
                                            {
                                                bool chargeOnArrival = true;
                                                if (pmsProduct.MealCategoryID > 0)
                                                {
                                                    SdlMealCategoryModel mealCategory = BelraBex.SdlCache.MealCategories.Find(M => M.MealCategoryID == pmsProduct.MealCategoryID);
                                                    if (mealCategory != null)
                                                    {
                                                        chargeOnArrival = mealCategory.ChargeOnArrival;
                                                    }
                                                }

                                                // Name maps to Code. ChargeOnArrival defaults to
                                                // true here unless the product's meal category says
                                                // otherwise, so an unchanged product with no meal
                                                // category only matches a web product flagged true.
                                                if (W.Code != pmsProduct.Name ||
                                                    W.Description != pmsProduct.Description ||
                                                    W.ChargeOnArrival != chargeOnArrival ||
                                                    W.SalesCategoryID != categories[0] ||
                                                    W.SalesSubCategoryID != categories[1])
                                                {
                                                    pmsProductID = W.ProductID;
                                                    break;
                                                }
                                                else
                                                {
                                                    upload = false;
                                                    break;
                                                }
                                            }
                                            else if (W.Code == pmsProduct.Name && W.Description == pmsProduct.Description)
                                            {
                                                // An unlinked web product with the same code and
                                                // description is adopted by updating its ID, unless
                                                // it is already linked to this product with the same
                                                // charge flag; in that case nothing is uploaded.
                                                bool chargeOnArrival = true;
                                                if (pmsProduct.MealCategoryID > 0)
                                                {
                                                    SdlMealCategoryModel mealCategory = BelraBex.SdlCache.MealCategories.Find(M => M.MealCategoryID == pmsProduct.MealCategoryID);
                                                    if (mealCategory != null)
                                                    {
                                                        chargeOnArrival = mealCategory.ChargeOnArrival;
                                                    }
                                                }

                                                if (pmsProduct.ProductID != W.PMSProductID ||
                                                    W.ChargeOnArrival != chargeOnArrival)
                                                {
                                                    pmsProductID = W.ProductID;
                                                    break;
                                                }
                                                else
                                                {
                                                    upload = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // With no match, pmsProductID stays -1 and a new web product is
                                // uploaded; with a match, the matched web product's ID is sent.
                                if (upload)
                                {
                                    // Awaited synchronously. The first failed product upload stops
                                    // the loop, and the message names the channel and the product.
                                    if (!uploadProductToCRSPackageCatrgory(pmsProduct, mChannelID, productTypeID, isTaxable, pmsProductID, categories).Result)
                                    {
                                        resp = new ResponseStruct()
                                        {
                                            Result = false,
                                            MessageText = "Could not upload " + mVenueChannelInfo.mChannel.Name + " Package Product, " + pmsProduct.Name + " - " + pmsProduct.ProductID + ", please try again."
                                        };
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Own website variant of the package checks. It lists the package's extras and uploads
        /// them into the own website's Package Extras categories, and on failure replaces resp with
        /// a failed response holding the reason.
        /// </summary>
        public void doOwnWebsiteUploadChecks(int pRateNameID, ref ResponseStruct resp)
        {
            List<int> currentProductIds;
            string message;
            currentProductIds = GetPackageProducts(pRateNameID, out message);
            // GetPackageProducts returns null with a message when an extra has rate type 2 or
            // there are more than 10 extras. Either case fails the upload.
            if (currentProductIds == null || !string.IsNullOrEmpty(message))
            {
                resp = new ResponseStruct()
                {
                    Result = false,
                    MessageText = message
                };
                return;
            }

            if (currentProductIds.Count > 0)
            {
                // The instance channel is passed as both the category channel and the own website
                // channel. The call is awaited synchronously.
                ResponseStruct response = UploadPackageProducts(currentProductIds, mChannelID, mChannelID, pRateNameID).Result;
                if (!response.Result)
                {
                    resp = new ResponseStruct()
                    {
                        Result = false,
                        MessageText = response.MessageText
                    };
                }
            }
        }

        #region Channel Planning Methods

        /// <summary>
        /// This method is used to format the rate channels list
        /// by trimming every rate channel
        /// </summary>
        /// <param name="pRateChannels">Rate Channels list</param>
        /// <returns>Formated list</returns>
        private List<string> formatRateChannels(List<string> pRateChannels)
        {
            // Returns a new list with each entry trimmed, in the same order. Every element must be
            // non-null because Trim is called on it.
            IEnumerator<string> enumerator = pRateChannels.GetEnumerator();
            List<string> threadResults = new List<string>();

            while (enumerator.MoveNext())
            {
                threadResults.Add(enumerator.Current.Trim());
            }

            return threadResults;
        }

        /// <summary>
        /// This method is used to upload raterules for current venue channel
        /// </summary>
        /// <param name="pData">Raterules to be uploaded</param>
        /// <returns>Result for the upload process</returns>
        public static async Task<bool> UploadRateRules(RateRules pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            // Expands each active rule into one or more online rules, replaces "all product types"
            // rules with one copy per channel product type, and posts the result. Returns false
            // when nothing is left to upload, when the channel room rates cannot be loaded, or
            // when the post fails.
            List<OnlineRateRuleModel> rateRules = new List<OnlineRateRuleModel>();

            try
            {
                List<RateRuleValues> rateRuleValues = new List<RateRuleValues>();

                rateRuleValues.AddRange(new List<RateRuleValues>
                {
                    // IMPORTANT : DON'T CHANGE THE ORDER OF THE RULES
                    pData.CloseRoom,
                    pData.MinLengthOfStay,
                    pData.MaxLengthOfStay,
                    pData.ClosedOnArrival,
                    pData.ClosedOnDeparture,
                    pData.MinAdvance,
                    pData.MaxAdvance
                });

                // new Guid() is Guid.Empty. Each active rule gets a fresh Guid below, shared by
                // all the weekday runs split from it.
                Guid guid = new Guid();
                foreach(RateRuleValues R in rateRuleValues)
                {
                    if (R.Active)
                    {
                        // The Guid is created even for rules without weekdays, but it is only
                        // attached to the split runs; the whole-range rule in the else branch is
                        // left without it.
                        guid = Guid.NewGuid();
                        // IF CLOSED CONTAINS ONLYSOME DAYS MAKE LIST DATERANGES
                        if (R.WeekDays.Monday || R.WeekDays.Tuesday || R.WeekDays.Wednesday ||
                            R.WeekDays.Thursday || R.WeekDays.Friday || R.WeekDays.Saturday || R.WeekDays.Sunday)
                        {
                            // startDate set to the SQL minimum date means that no run is open. Any
                            // real date replaces it when a selected day starts a run.
                            DateTime date = R.FromDate, startDate = SqlDateTime.MinValue.Value;
                            // Walks the range one day at a time. A run closes on a selected day
                            // whose next weekday is not selected. Example: Mon–Wed selected over
                            // two full Monday-to-Sunday weeks gives two rules, Mon..Wed of each
                            // week. With all seven days selected no run ever closes inside the
                            // loop, so the trailing block below emits one rule for the whole
                            // range.
                            while (date.Date <= R.ToDate.Date)
                            {
                                DayOfWeek dayOfWeek = date.Date.DayOfWeek;
                                // The seven blocks are the same except for the day: open a run if
                                // none is open, then close it here when the following day is not
                                // selected. Sunday's follower is Monday, so a Sat–Mon selection
                                // forms one run that crosses the week boundary.
                                if (dayOfWeek.ToString() == "Monday" && R.WeekDays.Monday)
                                {
                                    if (startDate == SqlDateTime.MinValue.Value)
                                    {
                                        startDate = date;
                                    }

                                    // Closing gives a rule from the run's first day to the current
                                    // day, tagged with the shared Guid; startDate is then reset to
                                    // the sentinel.
                                    if (!R.WeekDays.Tuesday)
                                    {
                                        OnlineRateRuleModel RR = R.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, startDate, date);
                                        RR.Guid = guid;
                                        rateRules.Add(RR);
                                        startDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (dayOfWeek.ToString() == "Tuesday" && R.WeekDays.Tuesday)
                                {
                                    if (startDate == SqlDateTime.MinValue.Value)
                                    {
                                        startDate = date;
                                    }

                                    if (!R.WeekDays.Wednesday)
                                    {
                                        OnlineRateRuleModel RR = R.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, startDate, date);
                                        RR.Guid = guid;
                                        rateRules.Add(RR);
                                        startDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (dayOfWeek.ToString() == "Wednesday" && R.WeekDays.Wednesday)
                                {
                                    if (startDate == SqlDateTime.MinValue.Value)
                                    {
                                        startDate = date;
                                    }

                                    if (!R.WeekDays.Thursday)
                                    {
                                        OnlineRateRuleModel RR = R.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, startDate, date);
                                        RR.Guid = guid;
                                        rateRules.Add(RR);
                                        startDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (dayOfWeek.ToString() == "Thursday" && R.WeekDays.Thursday)
                                {
                                    if (startDate == SqlDateTime.MinValue.Value)
                                    {
                                        startDate = date;
                                    }

                                    if (!R.WeekDays.Friday)
                                    {
                                        OnlineRateRuleModel RR = R.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, startDate, date);
                                        RR.Guid = guid;
                                        rateRules.Add(RR);
                                        startDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (dayOfWeek.ToString() == "Friday" && R.WeekDays.Friday)
                                {
                                    if (startDate == SqlDateTime.MinValue.Value)
                                    {
                                        startDate = date;
                                    }

                                    if (!R.WeekDays.Saturday)
                                    {
                                        OnlineRateRuleModel RR = R.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, startDate, date);
                                        RR.Guid = guid;
                                        rateRules.Add(RR);
                                        startDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (dayOfWeek.ToString() == "Saturday" && R.WeekDays.Saturday)
                                {
                                    if (startDate == SqlDateTime.MinValue.Value)
                                    {
                                        startDate = date;
                                    }

                                    if (!R.WeekDays.Sunday)
                                    {
                                        OnlineRateRuleModel RR = R.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, startDate, date);
                                        RR.Guid = guid;
                                        rateRules.Add(RR);
                                        startDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                if (dayOfWeek.ToString() == "Sunday" && R.WeekDays.Sunday)
                                {
                                    if (startDate == SqlDateTime.MinValue.Value)
                                    {
                                        startDate = date;
                                    }

                                    if (!R.WeekDays.Monday)
                                    {
                                        OnlineRateRuleModel RR = R.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, startDate, date);
                                        RR.Guid = guid;
                                        rateRules.Add(RR);
                                        startDate = SqlDateTime.MinValue.Value;
                                    }
                                }

                                date = date.AddDays(1);
                            }

                            // A run still open when the range ends is closed at R.ToDate. For
                            // example, Sat–Sun selected with a range ending on a Sunday emits that
                            // last Sat..Sun pair here.
                            if (startDate > SqlDateTime.MinValue.Value)
                            {
                                date = R.ToDate;
                                OnlineRateRuleModel RR = R.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, startDate, date);
                                RR.Guid = guid;
                                rateRules.Add(RR);
                            }
                        }
                        else
                        {
                            // No weekday selected: the rule covers its full FromDate..ToDate range
                            // as a single entry.
                            OnlineRateRuleModel RR = R.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, R.FromDate, R.ToDate);
                            rateRules.Add(RR);
                        }
                    }
                }

                // Reached when no rule kind was active, or when weekday filtering left no matching
                // days. The request is logged as JSON and the method returns false.
                if (SdlCache.ListIsNullOrEmpty(rateRules))
                {
                    string logMessage = "No Raterules to upload:\n" + pData.ConvertJsonToString();
                    CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, logMessage);
                    return false;
                }

                // Loaded lazily, at most once per call, and only when some rule targets all
                // product types.
                List<OnlineRoomTypeModel.PolicySetup> rmTypePolicies = null;

                // IF WE HAVE AN ALL PRODUCT NECESITY (-1) IT IS NECESSARY TO GET THE CHANEL CATEGORIES
                for (int i = 0; i < rateRules.Count; i++)
                {
                    OnlineRateRuleModel R = rateRules[i];

                    // The for loop re-reads Count on every pass, so the copies appended below are
                    // visited later, and a copy with a non-negative product type is kept as it is.
                    if (R.ProductTypeID < 0)
                    {
                        if (rmTypePolicies == null)
                        {
                            // IF WE HAVE (-1) FOR THE CATEGORY THIS SENDS ALL CHANNEL CATEGORIES
                            rmTypePolicies = await new CommunicationWrapper(APIs.PMS2WEB).GetAsync<List<OnlineRoomTypeModel.PolicySetup>>("/SdlRoomType/GetChannelRoomRates?pVenueID=" + pVenueID.ToString() + "&pChannelID=" + pChannelID.ToString() + "&pChannelPropertyID=" + pChannelPropertyID.ToString());
                        }

                        // An empty or missing room rate list aborts the whole upload, including
                        // rules that did target a specific product type.
                        if (rmTypePolicies == null || rmTypePolicies.Count <= 0)
                        {
                            string logMessage = "GetChannelRoomRates returned false while trying to upload raterules:";
                            logMessage += "\nVenueID: " + pVenueID.ToString();
                            logMessage += "\nChannelID: " + pChannelID.ToString();
                            logMessage += "\nChannelPropertyID: " + pChannelPropertyID.ToString();
                            CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, logMessage);
                            return false;
                        }

                        // Only policies for the rule's own public rate produce copies. If none
                        // match, the rule simply disappears after the removal below.
                        foreach (OnlineRoomTypeModel.PolicySetup P in rmTypePolicies)
                        {
                            if (P.RateNameID == R.PublicRateID)
                            {
                                OnlineRateRuleModel newRuleRate = new OnlineRateRuleModel()
                                {
                                    VenueID = R.VenueID,
                                    ChannelID = R.ChannelID,
                                    ProductTypeID = P.ProductTypeID,
                                    PublicRateID = R.PublicRateID,
                                    CompanyRateID = R.CompanyRateID,
                                    Type = R.Type,
                                    OffsetType = R.OffsetType,
                                    Value = R.Value,
                                    FromDate = R.FromDate,
                                    ToDate = R.ToDate,
                                    IsActive = R.IsActive,
                                    Guid = R.Guid
                                };
                                rateRules.Add(newRuleRate);
                            }
                        }

                        // Removing the "all" rule and stepping i back keeps the next element from
                        // being skipped after the list shifts left.
                        rateRules.RemoveAt(i);
                        i--;
                    }
                }

                // Can be zero when every "all product types" rule found no matching policy; the
                // method then reaches the final return false.
                if (rateRules.Count > 0)
                {
                    bool wasSaved = await new CommunicationWrapper(APIs.PMS2WEB).PostAsync<bool>("/RateRule/UploadRateRulesInfo", rateRules);
                    if (!wasSaved)
                    {
                        string logMessage = "raterules could not be uploaded:\n" + pData.ConvertJsonToString();
                        CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, logMessage);
                    }
                    // A failed post is logged with the original request and returned as false, not
                    // thrown.
                    return wasSaved;
                }
            }
            catch (Exception exc)
            {
                CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, string.Empty, exc);
                throw new Exception("Could not upload rate rules", exc);
            }

            // Reached only when expansion left no rules to post.
            return false;
        }

        /// <summary>
        /// Fetches the stored rules for one public rate on the channel property and groups them for
        /// display with the synchronous overload. A product type of zero or below keeps rules of
        /// all product types.
        /// </summary>
        public static async Task<List<UploadedRateRule>> GetUploadedRateRules(int pProductTypeID, int pPublicRateID, int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            List<UploadedRateRule> uploadedRates = new List<UploadedRateRule>();
            try
            {
                // A null or empty response yields an empty list, because the overload returns an
                // empty list in that case.
                uploadedRates = GetUploadedRateRules(await new CommunicationWrapper(APIs.PMS2WEB).GetAsync<OnlineRateRuleModel.Rule[]>(
                    "/RateRule/GetVenueChannelRateRules?pVenueID=" + pVenueID.ToString() + "&pChannelID=" + pChannelID.ToString() + "&pPublicRateID=" + pPublicRateID.ToString() +
                    "&pChannelPropertyID=" + pChannelPropertyID.ToString()), pProductTypeID);
            }
            catch (Exception exc)
            {
                CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, string.Empty, exc);
                throw new Exception("Could not upload rate rules", exc);
            }
            return uploadedRates;
        }

        /// <summary>
        /// Groups stored rules so that runs split from one weekday selection show as one row. Rules
        /// are ordered by DateCreated; LINQ OrderBy is stable, so rules created at the same moment
        /// keep their Guid order. Consecutive rules with the same non-empty Guid form one group,
        /// and each rule with an empty Guid forms its own group.
        /// </summary>
        public static List<UploadedRateRule> GetUploadedRateRules(OnlineRateRuleModel.Rule[] rateRules, int pProductTypeID)
        {
            List<UploadedRateRule> uploadedRateRules = new List<UploadedRateRule>();
            try
            {
                if (rateRules != null && rateRules.Length > 0)
                {
                    List<OnlineRateRuleModel.Rule> rateRulesList;
                    // Filtering happens before grouping, so a Guid group spanning several product
                    // types is shown once for each filtered type.
                    if (pProductTypeID > 0)
                    {
                        rateRulesList = rateRules.Where(R => R.ProductTypeID == pProductTypeID).ToList();
                    }
                    else
                    {
                        rateRulesList = rateRules.ToList();
                    }

                    // we need to insert the guid elements so we can group the joint raterules together
                    rateRulesList = rateRulesList.OrderBy(R => R.Guid).OrderBy(R => R.DateCreated).ToList();

                    // Each inner list becomes one UploadedRateRule. subList collects the current
                    // Guid run, and previousGuid holds its Guid, or Empty when no run is open.
                    List<List<OnlineRateRuleModel.Rule>> split = new List<List<OnlineRateRuleModel.Rule>>();
                    List<OnlineRateRuleModel.Rule> subList = new List<OnlineRateRuleModel.Rule>();
                    // Starts as Guid.Empty, so the first rule never closes a run.
                    Guid previousGuid = new Guid();
                    // Example: rules in order with Guids A, A, Empty, B, B, A give the groups
                    // [A,A], [Empty], [B,B], [A]. The same Guid appearing in separate stretches
                    // produces separate rows.
                    foreach (OnlineRateRuleModel.Rule R in rateRulesList)
                    {
                        // add all the raterules with empty guid independently
                        if (R.Guid == Guid.Empty)
                        {
                            // we need to save the last raterules that has guid
                            if (previousGuid != Guid.Empty)
                            {
                                split.Add(subList);
                                subList = new List<OnlineRateRuleModel.Rule>();
                            }

                            // add to a sub list and then insert to the guid list
                            subList.Add(R);

                            // save the one item list so it can be joint to the end result
                            split.Add(subList);

                            // set new list
                            subList = new List<OnlineRateRuleModel.Rule>();

                            // assign the previous guid as empty because it didnt belong to any list
                            previousGuid = new Guid();
                        }
                        else
                        {
                            // A new non-empty Guid closes the open run. Coming from an empty-Guid
                            // rule, subList is already fresh, so nothing is added twice.
                            if (previousGuid != R.Guid && previousGuid != Guid.Empty)
                            {
                                // we need to reinitialize and save this list as raterules with same guid has ended
                                split.Add(subList);
                                subList = new List<OnlineRateRuleModel.Rule>();
                            }


                            // add the new item to the list and assign the new guid as previous guid
                            subList.Add(R);
                            previousGuid = R.Guid;
                        }
                    }

                    // save the missing list
                    if (subList.Count > 0)
                    {
                        split.Add(subList);
                    }

                    // Each group becomes one displayed rule built from its first element, so shown
                    // fields such as RateRuleID and Value come from the earliest rule in the
                    // group.
                    foreach (List<OnlineRateRuleModel.Rule> L in split)
                    {
                        OnlineRateRuleModel.Rule rateRule = L.First();
                        DateTime fromDate = L.First().FromDate;
                        // The displayed span runs from the first rule's FromDate to the last
                        // rule's ToDate. This reads naturally only because the runs of one Guid
                        // were created in date order.
                        DateTime toDate = L.Last().ToDate;
                        HashSet<string> weekDays = new HashSet<string>();

                        // Day names are collected only for multi-rule groups, by walking each
                        // rule's range. Example: groups made of Mon..Wed runs give {Monday,
                        // Tuesday, Wednesday}.
                        if (L.Count > 1)
                        {
                            foreach (OnlineRateRuleModel.Rule R in L)
                            {
                                DateTime date = R.FromDate;
                                while (date.Date <= R.ToDate.Date)
                                {
                                    weekDays.Add(date.DayOfWeek.ToString());
                                    date = date.AddDays(1);
                                }
                            }
                        }

                        // Value text: rule types 0, 3 and 4 show "Yes" when RuleValue is 1 and
                        // "No" otherwise. Other types append the offset unit when OffsetType is
                        // set, so type 5 with value 3 and offset "D" shows "3 Days", and type 1
                        // with value 2 and no offset shows "2". A full set of seven days is shown
                        // as an empty list.
                        UploadedRateRule uploadedRateRule = new UploadedRateRule
                        {
                            RuleType = rateRule.RuleType,
                            RateRuleID = rateRule.RateRuleID,
                            RuleText = getRuleType(rateRule.RuleType),
                            Value = rateRule.RuleType == 0 || rateRule.RuleType == 3 || rateRule.RuleType == 4 ? (rateRule.RuleValue == 1 ? "Yes" : "No") :
                                (!string.IsNullOrEmpty(rateRule.OffsetType) ? rateRule.RuleValue + " " + getOffsetTypeString(rateRule.OffsetType) :
                                rateRule.RuleValue.ToString()),
                            DateCreated = rateRule.DateCreated,
                            PublicRateID = rateRule.PublicRateID,
                            CompanyRateID = rateRule.CompanyRateID,
                            IsActive = rateRule.IsActive,
                            Guid = rateRule.Guid,
                            FromDate = fromDate,
                            ToDate = toDate,
                            WeekDays = weekDays.Count == 7 ? new List<string>() : weekDays.ToList()
                        };

                        uploadedRateRules.Add(uploadedRateRule);
                    }
                }
            }
            catch (Exception exc)
            {
                CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, string.Empty, exc);
                throw new Exception("Could not upload rate rules", exc);
            }
            return uploadedRateRules;
        }

        /// <summary>
        /// This method is used to deactivate the selected rate rules, including the joint rate rules
        /// </summary>
        /// <param name="pRateRuleIDs">Rates raterules ids</param>
        /// <returns>Result for the process</returns>
        public static async Task<bool> DeActivateRateRules(List<int> pRateRuleIDs, int pPublicRateID, int pVenueID, int pChannelID, int pActiveUserID)
        {
            // Deactivates the chosen rules and every rule linked to them by Guid, then always
            // returns true unless an exception is thrown. The rules are fetched without a channel
            // property ID, so selection is made from all rules of the venue, channel and public
            // rate.
            List<UploadedRateRule> uploadedRules;
            try
            {
                // The fetched rules serve two purposes: they are grouped for the Guid lookup, and
                // they are filtered down to the rules to deactivate.
                OnlineRateRuleModel.Rule[] remoteRateRulesArray = await new CommunicationWrapper(APIs.PMS2WEB).GetAsync<OnlineRateRuleModel.Rule[]>("/RateRule/GetVenueChannelRateRules?pVenueID=" + pVenueID.ToString() + "&pChannelID=" + pChannelID.ToString() + "&pPublicRateID=" + pPublicRateID.ToString());
                uploadedRules = new List<UploadedRateRule>();
                // Grouping over all product types (-1) gives each Guid group an entry whose
                // RateRuleID is that of its first rule, which is the ID the display screen hands
                // back.
                uploadedRules = Rates.GetUploadedRateRules(remoteRateRulesArray, -1);

                // A rule is chosen when its own ID is listed, or when it shares a non-empty Guid
                // with a displayed group whose ID is listed. Passing a group's first rule ID
                // therefore selects every run of that group.
                List<OnlineRateRuleModel.Rule> remoteRateRules = remoteRateRulesArray.Where(R =>
                {
                    if (pRateRuleIDs.Contains(R.RateRuleID))
                    {
                        return true;
                    }
                    else if (uploadedRules.Any(U => U.Guid != Guid.Empty && R.Guid == U.Guid && pRateRuleIDs.Contains(U.RateRuleID)))
                    {
                        // this is to cover joint raterules that where created with different date range (different ids)
                        return true;
                    }

                    return false;
                }).ToList();

                if (remoteRateRules != null && remoteRateRules.Count > 0)
                {
                    // The result of the deactivation is not checked here; only an exception
                    // changes the outcome.
                    await Rates.deActivateRateRules(remoteRateRules, pChannelID);
                }
            }
            catch (Exception exc)
            {
                CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, string.Empty, exc);
                throw new Exception("Could not upload rate rules", exc);
            }
            return true;
        }

        /// <summary>
        /// This method is used to delete the given rate rules and, for online channels,
        /// upload replacement rules with their value cleared
        /// </summary>
        /// <param name="pRateRules">Rate rules to deactivate</param>
        /// <param name="pChannelID">Channel id</param>
        /// <returns>Result for the process</returns>
        private static async Task<bool> deActivateRateRules(List<OnlineRateRuleModel.Rule> pRateRules, int pChannelID)
        {
            // Deletes the given rules. For online channels it also uploads zero-valued
            // replacements for rules whose value is 1 or more. Rules with a lower value are only
            // deleted if they are marked Updated, and are dropped from the delete list otherwise.
            // The pRateRules list passed in is modified in place.
            try
            {
                if (pRateRules != null && pRateRules.Count > 0)
                {
                    // Maps each old Guid to the new Guid given to its replacements, so
                    // replacements of one joint group stay linked under a single fresh Guid.
                    List<KeyValuePair<Guid, Guid>> guidList = new List<KeyValuePair<Guid, Guid>>();
                    List<OnlineRateRuleModel> newRules = new List<OnlineRateRuleModel>();
                    // For channels that are not online, neither replacements nor list pruning
                    // happen: every given rule goes to the delete call unchanged.
                    if (SdlCache.IsOnlineChannel(pChannelID))
                    {
                        for (int i = 0; i < pRateRules.Count; i++)
                        {
                            // Example: a min length of stay rule with value 3 gets a replacement
                            // with value 0 and ID -1. A closed rule with value 0 that is not
                            // Updated is removed from the list and left in place.
                            if (pRateRules[i].RuleValue >= 1)
                            {
                                OnlineRateRuleModel.Rule R = pRateRules[i];
                                // The replacement keeps the type, offset, dates, IDs and active
                                // flag of the deleted rule; only Value, Updated and RateRuleID are
                                // reset.
                                OnlineRateRuleModel newRule = new OnlineRateRuleModel();
                                newRule.Value = 0;
                                newRule.Updated = false;
                                newRule.RateRuleID = -1;
                                newRule.VenueID = R.VenueID;
                                newRule.ChannelID = R.ChannelID;
                                newRule.ProductTypeID = R.ProductTypeID;
                                newRule.PublicRateID = R.PublicRateID;
                                newRule.CompanyRateID = R.CompanyRateID;
                                newRule.Type = (SPMSRateRuleType)R.RuleType;
                                newRule.OffsetType = R.OffsetType;
                                newRule.FromDate = R.FromDate;
                                newRule.ToDate = R.ToDate;
                                newRule.IsActive = R.IsActive;

                                // Rules with an empty Guid get replacements whose Guid is never
                                // set here.
                                if (R.Guid != Guid.Empty)
                                {
                                    // List.Find returns a default pair, with an empty key, when
                                    // nothing matches. Since R.Guid is not empty here, a key
                                    // mismatch means the Guid has not been mapped yet.
                                    KeyValuePair<Guid, Guid> newGuid = guidList.Find(G => G.Key == R.Guid);
                                    if (newGuid.Key != R.Guid)
                                    {
                                        Guid guid = Guid.NewGuid();
                                        newRule.Guid = guid;
                                        guidList.Add(new KeyValuePair<Guid, Guid>(R.Guid, guid));
                                    }
                                    else
                                    {
                                        newRule.Guid = newGuid.Value;
                                    }
                                }

                                newRules.Add(newRule);
                            }
                            else
                            {
                                // Removing the current item and stepping i back keeps the next
                                // rule from being skipped after the list shifts.
                                if (!pRateRules[i].Updated)
                                {
                                    pRateRules.Remove(pRateRules[i]);
                                    i--;
                                }
                            }
                        }
                    }

                    // When ListIsNullOrEmpty reports that nothing is left to delete, the delete
                    // call is skipped and the flow continues as if it had succeeded.
                    bool wasSaved = SdlCache.ListIsNullOrEmpty(pRateRules);
                    if (!wasSaved)
                    {
                        // The own website flag sent to the server is the opposite of the online
                        // channel check for this channel.
                        wasSaved = await new CommunicationWrapper(APIs.PMS2WEB).PostAsync<bool>("/RateRule/DeleteRateRules?pIsOwnWebsite=" + (!SdlCache.IsOnlineChannel(pChannelID)), pRateRules);
                    }

                    if (wasSaved)
                    {
                        if (!SdlCache.ListIsNullOrEmpty(newRules))
                        {
                            // Replacements are uploaded only after a successful delete, and the
                            // upload result becomes the method's result.
                            return await new CommunicationWrapper(APIs.PMS2WEB).PostAsync<bool>("/RateRule/UploadRateRulesInfo", newRules);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, string.Empty, exc);
                throw new Exception("Could not de activate rate rules", exc);
            }

            return true;
        }

        /// <summary>
        /// Stores up to five rate name IDs as a comma-separated list on the venue, for example [12,
        /// 7, 30] becomes "12,7,30". A null or empty list clears the setting. With more than five
        /// IDs the setting is left unchanged, but the venue is still saved. The method always
        /// returns true unless an exception is thrown.
        /// </summary>
        public static async Task<bool> UpdateCalendarDisplayRates(List<int> pRateNameIDs, int pActiveUserID)
        {
            try
            {
                // Works on a copy of the venue read from the database, not on the cached one, and
                // then replaces the cache with the saved result below.
                Infrastructure.Common.Models.SdlVenueInfoModel venueModel = SdlCache.ActiveVenueFromDB;
                if (pRateNameIDs != null && pRateNameIDs.Count > 0)
                {
                    // A sixth ID or more is ignored as a whole, not cut down to five.
                    if (pRateNameIDs.Count <= 5) // maximun allowed rates in slider
                    {
                        string rateNameIds = string.Empty;
                        // Commas go only between entries, so a single ID such as 42 is stored as
                        // "42".
                        for (int i = 0; i < pRateNameIDs.Count; i++)
                        {
                            if (i > 0)
                            {
                                rateNameIds += ",";
                            }
                            rateNameIds += pRateNameIDs[i].ToString();
                        }

                        if (!string.IsNullOrEmpty(rateNameIds))
                        {
                            venueModel.CalendarDisplay = rateNameIds;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(venueModel.CalendarDisplay))
                {
                    // The setting is cleared only when it currently holds something, but the save
                    // below runs in every case.
                    venueModel.CalendarDisplay = string.Empty;
                }

                // The model returned by the save becomes the cached active venue, so later reads
                // of ActiveVenue see the new setting.
                venueModel = await BelraBex.SdlVenueInfo.Save(venueModel);
                SdlCache.ActiveVenue = venueModel;
            }
            catch (Exception exc)
            {
                CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, string.Empty, exc);
                throw new Exception("Could not Get Update alendar Display Rates", exc);
            }

            return true;
        }

        /// <summary>
        /// Expands the single-letter offset codes used by rate rules into unit words for display.
        /// Any other code is returned as it is, and null gives null.
        /// </summary>
        private static string getOffsetTypeString(string pOffsetType)
        {
            switch (pOffsetType)
            {
                case "H":
                    return "Hours";

                case "D":
                    return "Days";

                case "M":
                    return "Months";

                case "Y":
                    return "Years";

                default:
                    return pOffsetType;
            }
        }

        /// <summary>
        /// Maps rule type numbers to display labels; unknown numbers give an empty string.
        /// GetUploadedRateRules uses this alongside its own Yes/No handling for types 0, 3 and 4.
        /// </summary>
        private static string getRuleType(int pRuleTypeID)
        {
            switch (pRuleTypeID)
            {
                case 0:
                    return "Closed"; // closed

                case 3:
                    return "Closed On Arrival";

                case 4:
                    return "Closed On Departure";

                case 2:
                    return "Max LOS";

                case 1:
                    return "Min LOS";

                case 6:
                    return "Max Advance";

                case 5:
                    return "Min Advance";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Ensures that the "Package Extras" and "Package Extras (Taxed)" product types exist on
        /// the channel and returns their IDs through the ref parameters. Each one is looked up, and
        /// created when the lookup gives no positive ID. A creation failure returns a failed
        /// response at once, leaving the taxed ID untouched if the untaxed one failed.
        /// </summary>
        private ResponseStruct createCRSPackageCategories(ref int pCRSExtrasProductTypeID, ref int pCRSExtrasTaxedProductTypeID, int pChannelID)
        {
            ResponseStruct retValue = new ResponseStruct() { Result = true, MessageText = "" };
            // Always -1, sent as pProductTypeID in both existence queries.
            int productTypeID = -1;
            string result;

            // Only non-positive incoming IDs are resolved, so a caller holding a known ID skips
            // the lookup; the shown callers always pass -1.
            if (pCRSExtrasProductTypeID <= 0)
            {
                // need to check if category exists in external channel
                result = new CommunicationWrapper(APIs.PMS2WEB).Get<object[]>("/SdlProductType/ProductTypeExists?pChannelID=" + pChannelID + "&pVenueID=" + mVenueID +
                    "&pProductTypeDesc=Package Extras&pProductTypeID=" + productTypeID)[1].ToString();
                // Element 1 of the response array holds the found ID as text. A failed parse
                // leaves the out value at 0, which also leads to creation.
                if (!int.TryParse(result, out pCRSExtrasProductTypeID) || pCRSExtrasProductTypeID <= 0)
                {
                    // upload category to Channel
                    pCRSExtrasProductTypeID = createCRSProdPackageCategory(pChannelID, false).Result;
                    // Zero or below from the create call is treated as failure.
                    if (pCRSExtrasProductTypeID <= 0)
                    {
                        retValue = new ResponseStruct()
                        {
                            Result = false,
                            MessageText = "Could not upload Package Products Category, please try again."
                        };
                        return retValue;
                    }
                }
            }

            // Same lookup and create steps as above, for the taxed category, using its own
            // description.
            if (pCRSExtrasTaxedProductTypeID <= 0)
            {
                // need to check if category exists in external channel
                result = new CommunicationWrapper(APIs.PMS2WEB).Get<object[]>("/SdlProductType/ProductTypeExists?pChannelID=" + pChannelID + "&pVenueID=" + mVenueID +
                    "&pProductTypeDesc=Package Extras (Taxed)&pProductTypeID=" + productTypeID)[1].ToString();
                if (!int.TryParse(result, out pCRSExtrasTaxedProductTypeID) || pCRSExtrasTaxedProductTypeID <= 0)
                {
                    // upload category to Channel
                    pCRSExtrasTaxedProductTypeID = createCRSProdPackageCategory(pChannelID, true).Result;
                    if (pCRSExtrasTaxedProductTypeID <= 0)
                    {
                        retValue = new ResponseStruct()
                        {
                            Result = false,
                            MessageText = "Could not upload Package Products Category, please try again."
                        };
                        // Both categories are resolved, one by one, before the method reports
                        // success.
                        return retValue;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Posts a new product type for the venue and channel, with no levies, named and described
        /// as "Package Extras" or "Package Extras (Taxed)" according to pTaxed. Returns the ID from
        /// the server; callers treat zero or below as failure.
        /// </summary>
        private async Task<int> createCRSProdPackageCategory(int pChannelID, bool pTaxed)
        {
            OnlineProductTypeModel newProdType = new OnlineProductTypeModel
            {
                ChannelID = pChannelID,
                VenueID = mVenueID,
                Type = pTaxed ? "Package Extras (Taxed)" : "Package Extras",
                Description = pTaxed ? "Package Extras (Taxed)" : "Package Extras",
                Levy1Applied = false,
                Levy2Applied = false,
                Taxed = pTaxed
            };
            // The Type text must match the descriptions searched for in
            // createCRSPackageCategories, or the next upload will not find the category and will
            // create it again.
            return await new CommunicationWrapper(APIs.PMS2WEB).PostAsync<int>("/SdlProductType/UploadProductTypeInfo", newProdType);
        }

        /// <summary>
        /// Creates or updates one web product that mirrors a PMS extra inside a Package Extras
        /// category. Callers pass -1 as pCRSProductID when no web product matched, or the matched
        /// web product's ID.
        /// </summary>
        private async Task<bool> uploadProductToCRSPackageCatrgory(SdhProductModel pPMSProd, int pChannelID, int pCRSProductTypeID, bool pTaxed, int pCRSProductID, List<int> pCategories)
        {
            // Mirrored products are hidden on the web and limited to quantity 1. The price is the
            // PMS product price converted to decimal, and the link back to the PMS product is kept
            // in PMSProductID.
            OnlineProductModel prodUpload = new OnlineProductModel
            {
                ProductID = pCRSProductID,
                VenueID = mVenueID,
                ChannelID = pChannelID,
                Code = pPMSProd.Name,
                Description = pPMSProd.Description,
                DisplayOnWeb = false,
                MaxQuantity = 1,
                Type = pTaxed ? "Package Extras (Taxed)" : "Package Extras",
                Price = Convert.ToDecimal(pPMSProd.Price),
                ProductTypeID = pCRSProductTypeID,
                PMSProductID = pPMSProd.ProductID,
                ChargeOnArrival = true
            };

            // A non-empty category list is expected to hold both the sales category and the
            // subcategory, since index 1 is read as well.
            if (pCategories.Count > 0)
            {
                prodUpload.SalesCategoryID = pCategories[0];
                prodUpload.SalesSubCategoryID = pCategories[1];
            }

            // ChargeOnArrival stays true unless the product's meal category is found in the cache,
            // in which case that category's flag is used.
            if (pPMSProd.MealCategoryID > 0)
            {
                SdlMealCategoryModel mealCategory = BelraBex.SdlCache.MealCategories.Find(M => M.MealCategoryID == pPMSProd.MealCategoryID);
                if (mealCategory != null)
                {
                    prodUpload.ChargeOnArrival = mealCategory.ChargeOnArrival;
                }
            }

            // Element 0 of the response array is cast to bool and taken as the upload result.
            return (bool)(await new CommunicationWrapper(APIs.PMS2WEB).PostAsync<object[]>("/SdlProduct/UploadProductInfo", prodUpload))[0];
        }

        /// <summary>
        /// This method is used to get the extra products of a package rate for the current month
        /// </summary>
        /// <param name="pRateNameID">Rate name id</param>
        /// <param name="pMessage">Validation message</param>
        /// <returns>Product ids, or null when the rate is not valid</returns>
        public List<int> GetPackageProducts(int pRateNameID, out string pMessage)
        {
            // Reads the package's current-month rate rows and returns the product IDs of rows with
            // a positive product ID. It returns null and sets pMessage when an extra has rate type
            // 2 or when more than 10 extras are found. An empty list means the rate has no extras.
            pMessage = string.Empty;
            List<int> productIDs = new List<int>();
            // Only the current month and year are checked, so extras that appear only in later
            // months are not returned.
            SdhMonthRatesModel monthRates = BelraBex.SdhMonthRates.Load(pRateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year, null).Result;

            // With no rate rows the result is an empty list, not null, and pMessage stays empty.
            if (monthRates.mRateVals != null)
            {
                foreach (SdhMonthRatesModel.kRateVals R in monthRates.mRateVals)
                {
                    // Rows with mProductID above 0 are counted as package extras. A rate type of
                    // 2 rejects the whole package.
                    if (R.mProductID > 0)
                    {
                        if (R.mRateType == 2)
                        {
                            pMessage = "Package rate selected has an invalid rate for the Extra product, " + BelraBex.SdhProduct.GetProductDescription(R.mProductID) +
                                ".\nRates for the extras must be a Per Person or Per Unit rate";
                            return null;
                        }

                        productIDs.Add(R.mProductID);
                    }
                }

                // The count includes repeated product IDs. For example, 11 extra rows give null
                // and the limit message, even if some rows share a product.
                if (productIDs.Count > 10)
                {
                    pMessage = "Maximum 10 extra products per package permitted.\nPlease correct.";
                    return null;
                }
            }

            return productIDs;
        }

        /// <summary>
        /// This method is used to upload the extra products of a package rate to the own website
        /// </summary>
        /// <param name="pPackageProductIDs">Package product ids</param>
        /// <param name="pChannelID">Channel id</param>
        /// <param name="pOwnWebsiteChanneID">Own website channel id</param>
        /// <param name="pRateNameID">Rate name id</param>
        /// <returns>Result for the upload process</returns>
        public async Task<ResponseStruct> UploadPackageProducts(List<int> pPackageProductIDs, int pChannelID, int pOwnWebsiteChanneID, int pRateNameID)
        {
            // Mirrors each eligible extra into the own website's Package Extras categories. A
            // failed product does not stop the loop; resp keeps the failure of the last product
            // that failed.
            ResponseStruct resp = new ResponseStruct() { Result = true, MessageText = "" };
            int crsExtrasProductTypeID = -1;
            int crsExtrasTaxedProductTypeID = -1;
            bool isTaxable = false;
            bool upload = false;
            int productTypeID = -1;

            // If the categories can't be found or created, nothing is uploaded.
            resp = createCRSPackageCategories(ref crsExtrasProductTypeID, ref crsExtrasTaxedProductTypeID, pChannelID);
            // Both IDs start at -1, so both categories are always looked up or created first.
            if (!resp.Result)
            {
                return resp;
            }
            // Web products are loaded once and matched against every extra below.
            OnlineProductModel[] webProducts = await Products.LoadProductsFromWeb(mVenueID);

            foreach (int productID in pPackageProductIDs)
            {
                SdhProductModel pmsProduct = BelraBex.SdhProduct.GetProduct(productID);
                // Products that are missing, inactive or accommodation are skipped without a
                // message.
                if (pmsProduct != null && BelraBex.SdhProduct.IsNonAccommodation(pmsProduct.ProductID) && pmsProduct.IsActive && pmsProduct.ProductID == productID)
                {
                    List<int> categories = BelraBex.SdhMonthRates.GetProductCategoriesFromMonthRate(pmsProduct.ProductID, pRateNameID);
                    // Taxes are looked up by the product's product type.
                    List<int> taxIDs = await BelraBex.SdhTaxes.GetTaxIDs(pmsProduct.ProductTypeID, false);
                    // When the tax lookup returns null, isTaxable keeps the previous product's
                    // value, or false for the first product.
                    if (taxIDs != null)
                    {
                        isTaxable = taxIDs.Count > 0;
                    }

                    // The taxed flag picks both the category to search and the category to upload
                    // into.
                    productTypeID = isTaxable ? crsExtrasTaxedProductTypeID : crsExtrasProductTypeID;
                    upload = true;
                    int crsProductID = -1;

                    // When the web product list could not be loaded, every eligible extra is
                    // uploaded as new with ID -1.
                    if (webProducts != null)
                    {
                        foreach (OnlineProductModel W in webProducts)
                        {
                            // Only web products in the chosen category are compared, and the first
                            // one that matches by PMS link or by code and description ends the
                            // search.
                            if (W.ProductTypeID == productTypeID)
                            {
                                // ChargeOnArrival defaults to false in this comparison when no
                                // meal category applies, and only Code, Description and that flag
                                // are compared; sales categories are not.
                                if (pmsProduct.ProductID == W.PMSProductID)
                                {
                                    bool chargeOnArrival = false;
                                    if (pmsProduct.MealCategoryID > 0)
                                    {
                                        SdlMealCategoryModel mealCategory = BelraBex.SdlCache.MealCategories.Find(M => M.MealCategoryID == pmsProduct.MealCategoryID);
                                        if (mealCategory != null)
                                        {
                                            chargeOnArrival = mealCategory.ChargeOnArrival;
                                        }
                                    }

                                    // Any difference updates the linked web product using its ID.
                                    // An exact match sets upload to false and the product is
                                    // skipped.
                                    if (W.Code != pmsProduct.Name ||
                                        W.Description != pmsProduct.Description ||
                                        W.ChargeOnArrival != chargeOnArrival)
                                    {
                                        crsProductID = W.ProductID;
                                        break;
                                    }

                                    upload = false;
                                    break;
                                }

                                // An unlinked web product with the same code and description is
                                // reused by updating its ID, unless it is already linked to this
                                // product with the same charge flag.
                                if (W.Code == pmsProduct.Name && W.Description == pmsProduct.Description)
                                {
                                    bool chargeOnArrival = false;
                                    if (pmsProduct.MealCategoryID > 0)
                                    {
                                        SdlMealCategoryModel mealCategory = BelraBex.SdlCache.MealCategories.Find(M => M.MealCategoryID == pmsProduct.MealCategoryID);
                                        if (mealCategory != null)
                                        {
                                            chargeOnArrival = mealCategory.ChargeOnArrival;
                                        }
                                    }

                                    if (pmsProduct.ProductID != W.PMSProductID ||
                                        W.ChargeOnArrival != chargeOnArrival)
                                    {
                                        crsProductID = W.ProductID;
                                        break;
                                    }

                                    upload = false;
                                    break;
                                }
                            }
                        }
                    }

                    // upload stays true with crsProductID -1 when nothing matched, which sends the
                    // product as new.
                    if (upload)
                    {
                        // Uploads into the own website channel argument, while the categories were
                        // resolved for pChannelID; doOwnWebsiteUploadChecks passes the same ID for
                        // both.
                        if (!await uploadProductToCRSPackageCatrgory(pmsProduct, pOwnWebsiteChanneID, productTypeID, isTaxable, crsProductID, categories))
                        {
                            resp = new ResponseStruct()
                            {
                                Result = false,
                                MessageText = "Could not upload Own Website Package Product, " + pmsProduct.Name + " - " + pmsProduct.ProductID + ", please try again."
                            };
                        }
                    }
                }
            }

            // Result is true when every needed upload succeeded, or holds the last failure message
            // otherwise.
            return resp;
        }
        #endregion Channel Planning Methods

        /// <summary>
        /// This method is used to upload rate name to the selected channel
        /// </summary>
        /// <param name="pRateNameID">Rate name id</param>
        /// <returns>Result for the upload process</returns>
        public async Task<bool> UploadRateName(int pRateNameID)
        {
            // Sends the rate name, its description (or "" when the rate name does not load) and
            // its package flags to the channel as an active month rate. Both text values are
            // trimmed before sending. Errors are logged and turned into false instead of being
            // rethrown, unlike the other upload methods.
            try
            {
                string rateName = BelraBex.SdhRateName.GetRateName(pRateNameID);
                string descript = BelraBex.SdhRateName.LoadRateName(pRateNameID)?.Description ?? "";
                bool isPackage = BelraBex.SdhRateName.GetRateIsPackage(pRateNameID);

                OnlineRateNameModel rateNameModel = new OnlineRateNameModel()
                {
                    RateNameID = pRateNameID,
                    Name = rateName.Trim(),
                    Description = descript.Trim(),
                    IsMonthRate = true,
                    IsInternet = false,
                    IsPackage = isPackage,
                    HasChanged = true,
                    IsActive = true,
                    VenueID = mVenueID,
                    ChannelID = mChannelID,
                    ConfOnlyRate = false,
                    IsPackageInclusive = BelraBex.SdhRateName.IsPackageInclusive(pRateNameID)
                };
                // A positive ID from the server counts as success; zero or below means the name
                // was not stored.
                return await new CommunicationWrapper(APIs.PMS2WEB).PostAsync<int>("/SdhRateName/UploadRateName", rateNameModel) > 0;
            }
            catch (Exception exc)
            {
                CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, "Could not Update Rate name", exc);
                return false;
            }
        }

        /// <summary>
        /// This method is used to upload rate to internet
        /// </summary>
        /// <param name="pRateNameID">Rate id</param>
        /// <returns>Result for the upload process</returns>
        public async Task<bool> UploadRate(int pRateNameID)
        {
            // Uploads the rate name and then every saved month of prices from the current month
            // onward, one post per month. IDs of zero or below are rejected at once with false.
            if (pRateNameID <= 0)
            {
                return false;
            }

            bool allSaved = true;

            List<SdhMonthRatesModel> monthRates = new List<SdhMonthRatesModel>();

            try
            {
                // The name must be uploaded first; if it fails, no prices are sent.
                if (!await UploadRateName(pRateNameID))
                {
                    return false;
                }

                int c;
                // Only months with saved accommodation rates are loaded. Example: with the current
                // month 6 of year Y, saved months 5/Y, 6/Y and 3/(Y+1) load the last two.
                List<DateTime> dates = await BelraBex.SdhMonthRates.GetAccomSavedDates(pRateNameID);
                for (int i = 0; i < dates.Count; i++)
                {
                    if (dates[i].Year > Methods.GetCurrentDate().Year ||
                        (dates[i].Year == Methods.GetCurrentDate().Year && dates[i].Month >= Methods.GetCurrentDate().Month))
                    {
                        monthRates.Add(await BelraBex.SdhMonthRates.Load(pRateNameID, dates[i].Month, dates[i].Year, null));
                    }
                }

                if (monthRates != null)
                {
                    foreach (SdhMonthRatesModel M in monthRates)
                    {
                        if (M.mRateVals != null)
                        {
                            // The first rate row's year and month decide whether a loaded month is
                            // still current. Rows from earlier months are skipped again here even
                            // though the date filter above already removed them.
                            if (M.mRateVals[0].mYear >= Methods.GetCurrentDate().Year)
                            {
                                if (M.mRateVals[0].mYear == Methods.GetCurrentDate().Year)
                                {
                                    if (M.mRateVals[0].mMonth < Methods.GetCurrentDate().Month)
                                    {
                                        continue;
                                    }
                                }

                                OnlineRateModel rateModel = new OnlineRateModel();

                                List<OnlineRateModel.RateValues> rateVals = new List<OnlineRateModel.RateValues>();
                                // Only package rows and rows without an extra product are sent;
                                // extra product rows are left out of the upload.
                                for (c = 0; c < M.mRateVals.Count; c++)
                                {
                                    // Which price groups are copied depends on the channel. Arrays
                                    // that are not copied stay all zero, since new decimal arrays
                                    // start at 0.
                                    if (M.mRateVals[c].mIsPackage || M.mRateVals[c].mProductID <= 0)
                                    {
                                        bool uploadUnit = false;
                                        bool uploadPP = false, uploadAdults = false;
                                        // With no channel loaded, every price group is sent.
                                        if (mVenueChannelInfo.mChannel == null)
                                        {
                                            uploadUnit = uploadAdults = uploadPP = true;
                                        }
                                        else if (mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                                        {
                                            // Own website channels always get adult, child and
                                            // unit prices, and per-person prices only for rows
                                            // with a positive product type.
                                            uploadPP = M.mRateVals[c].mProductTypeID > 0;
                                            uploadUnit = uploadAdults = true;
                                        }
                                        else
                                        {
                                            // Other channels always get adult, child and
                                            // per-person prices, and unit prices only for rows
                                            // with a positive product type.
                                            uploadUnit = M.mRateVals[c].mProductTypeID > 0;
                                            uploadPP = uploadAdults = true;
                                        }

                                        // Each target array is sized from the source list's count,
                                        // and the copy loops below fill day slots 0 to 30, one per
                                        // day of the month.
                                        OnlineRateModel.RateValues R = new OnlineRateModel.RateValues
                                        {
                                            mMonthRateID = M.mRateVals[c].mMonthRateID,
                                            mProductID = M.mRateVals[c].mProductID,
                                            mProductTypeID = M.mRateVals[c].mProductTypeID,
                                            mVenueID = M.mRateVals[c].mVenueID,
                                            mMonth = M.mRateVals[c].mMonth,
                                            mYear = M.mRateVals[c].mYear,
                                            mRateType = M.mRateVals[c].mRateType,
                                            mRateNameID = M.mRateVals[c].mRateNameID,
                                            mIsActive = M.mRateVals[c].mIsActive,
                                            mIsPackage = M.mRateVals[c].mIsPackage,

                                            // RATES
                                            mSingle = new decimal[M.mRateVals[c].mAdult1.Count],
                                            mSharing = new decimal[M.mRateVals[c].mAdult2.Count],
                                            mExtraAdult = new decimal[M.mRateVals[c].mAdult3.Count],
                                            mAdult4 = new decimal[M.mRateVals[c].mAdult4.Count],
                                            mAdult5 = new decimal[M.mRateVals[c].mAdult5.Count],
                                            mAdult6 = new decimal[M.mRateVals[c].mAdult6.Count],
                                            mAdult7 = new decimal[M.mRateVals[c].mAdult7.Count],
                                            mAdult8 = new decimal[M.mRateVals[c].mAdult8.Count],
                                            mAdult9p = new decimal[M.mRateVals[c].mAdult9p.Count],
                                            mChild1 = new decimal[M.mRateVals[c].mChild1.Count],
                                            mChild2 = new decimal[M.mRateVals[c].mChild2.Count],
                                            mChild3 = new decimal[M.mRateVals[c].mChild3.Count],
                                            mUnit = new decimal[M.mRateVals[c].mUnit.Count],
                                            mAdultpp = new decimal[M.mRateVals[c].mAdultpp.Count],
                                            mChild1pp = new decimal[M.mRateVals[c].mChild1pp.Count],
                                            mChild2pp = new decimal[M.mRateVals[c].mChild2pp.Count],
                                            mChild3pp = new decimal[M.mRateVals[c].mChild3pp.Count],
                                            mQuantity = new int[M.mRateVals[c].mQuantity.Count]
                                        };

                                        // Adult and child occupancy prices are copied as a block:
                                        // Single, Sharing and ExtraAdult come from Adult1 to
                                        // Adult3, followed by adults 4 to 9+ and children 1 to 3.
                                        if (uploadAdults)
                                        {
                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mSingle[i] = M.mRateVals[c].mAdult1[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mSharing[i] = M.mRateVals[c].mAdult2[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mExtraAdult[i] = M.mRateVals[c].mAdult3[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mAdult4[i] = M.mRateVals[c].mAdult4[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mAdult5[i] = M.mRateVals[c].mAdult5[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mAdult6[i] = M.mRateVals[c].mAdult6[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mAdult7[i] = M.mRateVals[c].mAdult7[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mAdult8[i] = M.mRateVals[c].mAdult8[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mAdult9p[i] = M.mRateVals[c].mAdult9p[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mChild1[i] = M.mRateVals[c].mChild1[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mChild2[i] = M.mRateVals[c].mChild2[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mChild3[i] = M.mRateVals[c].mChild3[i];
                                            }
                                        }

                                        // Unit prices are copied only when the channel rules above
                                        // allow them.
                                        if (uploadUnit)
                                        {
                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mUnit[i] = M.mRateVals[c].mUnit[i];
                                            }
                                        }

                                        // Per-person prices for adults and the three child bands
                                        // are copied together.
                                        if (uploadPP)
                                        {
                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mAdultpp[i] = M.mRateVals[c].mAdultpp[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mChild1pp[i] = M.mRateVals[c].mChild1pp[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mChild2pp[i] = M.mRateVals[c].mChild2pp[i];
                                            }

                                            for (int i = 0; i < 31; i++)
                                            {
                                                R.mChild3pp[i] = M.mRateVals[c].mChild3pp[i];
                                            }
                                        }

                                        // Quantities are always copied, whatever the channel.
                                        for (int i = 0; i < 31; i++)
                                        {
                                            R.mQuantity[i] = M.mRateVals[c].mQuantity[i];
                                        }

                                        rateVals.Add(R);
                                    }
                                }

                                rateModel.RateVals = rateVals.ToArray();
                                // One post per month; the first failed month stops the loop and
                                // leaves allSaved false.
                                if (!await new CommunicationWrapper(APIs.PMS2WEB).PostAsync<bool>("/SdhRate/UploadRateInfo", rateModel))
                                {
                                    allSaved = false;
                                    break;
                                }
                                else
                                {
                                    // Each success sets allSaved back to true, so the final value
                                    // reflects the last month posted.
                                    allSaved = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                allSaved = false;
                CM.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaErrorLog, string.Empty, exc);
                // Unlike UploadRateName, errors here are rethrown, so UploadVenueChannelRates sees
                // them as exceptions rather than as false.
                throw new Exception("Could not save rate info", exc);
            }

            return allSaved;
        }

        /// <summary>
        /// This method is used to get all the account rates
        /// </summary>
        /// <param name="pAccountID">Account id</param>
        /// <param name="pChannelID">Channel id</param>
        /// <returns>Account rates list</returns>
        public static async Task<SdhAccountRatesModel> FilterAccountRates(int pAccountID, int pChannelID)
        {
            // Keeps only the account's agent rates whose rate name is one of the channel's rate
            // slots for the active venue. An account with no agent rates is returned unchanged.
            SdhAccountRatesModel accountRates = await SdhAccountRates.LoadAll(pAccountID);

            if (accountRates.AgentRates != null && accountRates.AgentRates.Count > 0)
            {
                // Creating the instance loads the channel info synchronously, and that info then
                // drives which slots GetVenueChannelRates returns.
                Rates ratesData = new Rates(SdlCache.ActiveVenue.VenueID, pChannelID);

                List<RatesSetup> ratesSetup = ratesData.GetVenueChannelRates();

                // Matching uses PublictRateID, so a default-rate slot or a -1 placeholder slot
                // still takes part in the filter.
                accountRates.AgentRates = accountRates.AgentRates.Where(R => ratesSetup.Any(rs => rs.PublictRateID == R.mRateNameID)).ToList();
            }

            return accountRates;
        }

        #endregion Methods
    }
}
