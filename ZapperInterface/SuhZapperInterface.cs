/*
 * Polls the Zapper payments API for open POS tabs and books each new completed payment as a
 * transaction in the local database. The constructor starts one background polling loop per site
 * and records the site in ActiveZapperSites so it is polled only once. Each minute
 * GetZapperPayments gets references from getZapperReferences, fetches payments with
 * getPaymentsByReference, and saves each unfiled payment with its tip and vouchers. For a POS tab
 * it then reads the balance from the database, closes a settled tab, removes the invoice from
 * Zapper, and prints a docket.
 */
namespace ZapperInterface
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlTypes;
    using System.Threading.Tasks;
    using Zapper.QRCode.Enums;
    using System.Linq;
    using Zapper;
    using Infrastructure.Common.Models;
    using BelraBex.Point_Of_Sale.Printing.Formatted;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Enums;
    using Logging;
    using Newtonsoft.Json.Linq;
    using DatabaseHandlers;
    using BelraBex;
    using static BelraBex.Utils.WebRequests;
    using static BelraBex.SdlCache;
    using System.Globalization;
    using Infrastructure.Common.Utilities;

    /// <summary>
    /// This class does all the Zapper interfacing 
    /// </summary>
    public class SuhZapperInterFace
    {
        /// <summary>
        /// Starts fetching the Zapper payments for the specified site.
        /// </summary>
        /// <param name="pSiteID">Site identifier.</param>
        public SuhZapperInterFace(long pSiteID)
        {
            // The shared site list is created on first use, so the Contains check below never runs
            // on null.
            if (SdlCache.ListIsNullOrEmpty(ActiveZapperSites))
                ActiveZapperSites = new List<long>();
            // Site IDs of zero or below are ignored. A site already in the list is not started
            // again, which keeps one polling loop per site across instances.
            if (!(pSiteID > 0) || ActiveZapperSites.Contains(pSiteID))
                return;
            // The returned task is not awaited. The constructor returns at once while the loop,
            // which for -1 never ends on its own, keeps running in the background.
            SuhZapperInterFace.GetZapperPayments(pSiteID, -1);
            // The site is recorded only after the loop has been started, so a later instance for
            // the same site returns early at the check above.
            ActiveZapperSites.Add(pSiteID);
        }

        #region Methods to Suite the New Zapper

        /*
         * Zapper New Interface Methods 
         * Get Zapper Money
         * This service will use the new zapper way of doing thing where you use Zapper Open rest API to manually get the money, 
         * doing this will elminate doubling up.
         */

        /// <summary>
        /// Gets the zapper payments.
        /// </summary>
        /// <returns>The zapper payments.</returns>
        /// <param name="pSiteID">Site identifier.</param>
        /// <param name="pPosTabID">Particular postab id if -1 do for all.</param>
        public static async Task<SdhTransactionModel> GetZapperPayments(long pSiteID, int pPosTabID = -1)
        {
            // Holds the last transaction built. It is returned only when a single tab was
            // requested. It is reset for each reference, so a stale result from an earlier
            // reference is not returned.
            SdhTransactionModel Rslt = null;

            // The outer catch logs and rethrows. It is reached only by failures outside the inner
            // try blocks, such as the delay itself, and that ends the polling loop.
            try
            {
                // Runs until a single-tab request returns. With pPosTabID of -1 it polls forever.
                while (true)
                {
                    // The one-minute wait comes before each pass, so even a single-tab request
                    // waits a minute before its first lookup.
                    await Task.Delay(60000);
                    // Failures during a pass are logged and the loop goes on to the next minute,
                    // so one bad pass does not stop polling.
                    try
                    {
                        // With pPosTabID above zero this yields only that tab. Otherwise it yields
                        // every open tab.
                        var references = await SuhZapperInterFace.getZapperReferences(pPosTabID);
                        if (!SdlCache.ListIsNullOrEmpty(references))
                        {
                            foreach (var reference in references)
                            {
                                // Failures for one reference are logged, and the remaining
                                // references in this pass are still processed.
                                try
                                {
#pragma warning disable 0219
                                    DateTime loadDate = Methods.GetCurrentDate();
#pragma warning restore 0219

                                    Rslt = null;
                                    //Get the Paymnents 
                                    var refer = string.Empty;
                                    // The external reference sent to Zapper is the tab name with
                                    // spaces turned into underscores, so "Table 4" becomes
                                    // "Table_4". A reservation becomes "RES_" plus its ID. A tab
                                    // with no name is skipped.
                                    if (reference.ReferenceType == ReferenceType.POS)
                                    {

                                        refer = await SdhPosTab.GetName(reference.ID);
                                        if (string.IsNullOrEmpty(refer))
                                            continue;
                                        refer = refer.Replace(' ', '_');
                                    }
                                    else
                                        refer = "RES_" + reference.ID;

                                    // A one-second pause between references spaces out the API
                                    // calls within a pass.
                                    await Task.Delay(1000);
                                    var payments = SuhZapperInterFace.getPaymentsByReference(refer, pSiteID);


                                    if (SdlCache.ListIsNullOrEmpty(payments))
                                        continue;

                                    foreach (var pay in payments)
                                    {
                                        // Failures for a single payment are logged, so later
                                        // payments for the same reference are still handled.
                                        try
                                        {

                                            // Only payments whose status string is exactly "1" are
                                            // booked. All others are skipped and may be picked up
                                            // on a later pass.
                                            if (pay.PaymentStatus != "1")
                                                continue;

                                            //Check if the pay has already been filed 
                                            if ((await BelraBex.DBUtils.Exists("SdTransactions", $" WHERE Cancel_TransactionID IS NULL AND ZapperID='{pay.ZapperID.Replace("'", "''")}'")))
                                                continue;

                                            //Now Check if the Order has not been closed 
                                            SdhPosTabModel pt = null;
                                            // Both a tab and a reservation are loaded with the
                                            // same ID. Only the one matching the reference type is
                                            // checked below.
                                            SdhReservationModel res = null;
                                            //Try to Load a POS tab
                                            pt = await SdhPosTab.Load(reference.ID);
                                            //Try to load a Reservation 
                                            res = await SdhReservation.Load(reference.ID);

                                            // Booking goes ahead only when the referenced tab or
                                            // reservation loaded as a saved record. Otherwise the
                                            // payment is left for a later pass.
                                            if ((reference.ReferenceType == ReferenceType.POS && pt.Saved) || (reference.ReferenceType == ReferenceType.RES && res.Saved))
                                            {

                                                // Payments are stored as negative amounts, which is
                                                // what lets them offset the tab balance summed in
                                                // GetTabBalanceFromDatabase.
                                                Rslt = new SdhTransactionModel(ActiveVenue.VenueID, TransactionTypes.CASH);
                                                Rslt.PaymentTypeID = (int)SdlConstants.PaymentMethod.Zapper;
                                                // Worked example: PaidAmount 120 with TipAmount 20
                                                // gives -120, then -140. The tip is also booked
                                                // separately as gratuity once the save succeeds.
                                                Rslt.Amount = -1 * pay.PaidAmount;
                                                if (pay.TipAmount > 0)
                                                    Rslt.Amount = Rslt.Amount - pay.TipAmount;
                                                // All three dates take the Zapper payment time,
                                                // which is parsed from the paymentUTCDate field.
                                                Rslt.DateCreated = pay.PaymentDate;
                                                Rslt.BankDate = pay.PaymentDate;
                                                Rslt.DateEffective = pay.PaymentDate;
                                                Rslt.IsPOSPrinted = true;

                                                if (reference.ReferenceType == ReferenceType.POS)
                                                {
                                                    //POS REFERENCE
                                                    Rslt.PosTabID = pt.PosTabID;
                                                    // For a POS tab, the first room's reservation is
                                                    // used first. An external reservation ID above zero
                                                    // then overrides it.
                                                    Rslt.AccountID = pt.AccountID;
                                                    Rslt.ContactID = pt.ContactID;

                                                    if (!SdlCache.ListIsNullOrEmpty(pt.Rooms))
                                                        Rslt.ReservationID = pt.Rooms[0];
                                                    if (pt.ExternalReservationID > 0)
                                                        Rslt.ReservationID = pt.ExternalReservationID;
                                                }
                                                else if (reference.ReferenceType == ReferenceType.RES)
                                                {
                                                    //RESERVATION REFERENCE
                                                    Rslt.AccountID = res.AgentID;
                                                    // A reservation with an agent is billed to that
                                                    // agent's main contact. Without one, the
                                                    // reservation's own contact is used.
                                                    if (res.AgentID > 0)
                                                    {
                                                        //If there is a valid Account , get the Main contact
                                                        var acquote = await SdlAccount.GetMainContact(res.AgentID);
                                                        Rslt.ContactID = acquote.ContactID;
                                                    }
                                                    else
                                                    {
                                                        Rslt.ContactID = res.ContactID;
                                                    }

                                                    Rslt.ReservationID = reference.ID;
                                                }

                                                // Storing the Zapper payment reference is what makes
                                                // the duplicate check above skip this payment on
                                                // later passes.
                                                Rslt.ZapperID = pay.ZapperID;

                                                var UserID = await SdhPosTab.GetUserIDForPosTab(reference.ID);

                                                // The cash-sale flag is true only when the
                                                // transaction has neither an account above zero nor
                                                // a reservation above zero. The returned model
                                                // replaces Rslt, so Saved reflects the stored
                                                // record.
                                                Rslt = await SdhTransaction.SaveNew(Rslt, Rslt.AccountID, Rslt.ReservationID, -1, Rslt.PaymentTypeID, Rslt.AccountID <= 0 && !(Rslt.ReservationID > 0), UserID);

                                                // Tip, vouchers, closing and printing run only when
                                                // the payment itself was saved.
                                                if (Rslt.Saved)
                                                {
                                                    //GRATUITY IS LOADED
                                                    if (pay.TipAmount > 0)
                                                    {
                                                        await SdhTransaction.AddGratuity(Rslt, pay.TipAmount);
                                                    }
                                                    //ADD VOUCHERS BACK
                                                    if (!SdlCache.ListIsNullOrEmpty(pay.Vouchers))
                                                    {
                                                        // Each voucher on the payment is booked as its own
                                                        // expense transaction built from the saved payment.
                                                        for (int a = 0; a < pay.Vouchers.Count; a++)
                                                            await SuhZapperInterFace.addZapperVoucher(Rslt, pay.Vouchers[a].Amount);
                                                    }

                                                    if (reference.ReferenceType == ReferenceType.POS)
                                                    {
                                                        // The balance is read after the payment, tip and
                                                        // vouchers have been saved, so it includes them.
                                                        decimal balance = await GetTabBalanceFromDatabase(reference.ID);

                                                        // The balance is truncated to whole cents, so
                                                        // anything below one cent counts as settled. For
                                                        // example, 0.004 becomes 0, and -0.009 becomes 0 as
                                                        // well.
                                                        if ((Math.Truncate(balance * 100) / 100) == 0)
                                                        {
                                                            // CloseTable takes pt by ref and replaces it with
                                                            // the saved model, so the docket below prints the
                                                            // closed tab.
                                                            if (CloseTable(ref pt))
                                                            {
                                                                //Clear this payment off Zapper
                                                                SuhZapperInterFace.CloseBasket(pay);
                                                            }
                                                        }

                                                        // A docket is printed for every saved POS payment,
                                                        // whether or not the tab was closed.
                                                        await SuhZapperInterFace.PrintDocket(pt, ActiveVenue.InterfaceUserID, pSiteID);

                                                        // A single-tab request ends after its first booked
                                                        // POS payment. Any remaining payments for it wait
                                                        // for a later call.
                                                        if (pPosTabID > 0)
                                                            return Rslt;          //We are requesting fpr a particular postab so break out 
                                                    }
                                                }
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.VoucherMoney, "", ex);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.VoucherMoney, "", ex);
                                }
                            }

                        }

                        // A single-tab request also ends after one pass even when nothing was
                        // booked, returning null in that case.
                        if (pPosTabID > 0)
                            return Rslt;          //We are requesting fpr a particular postab so break out
                    }
                    catch (Exception ex)
                    {
                        CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.VoucherMoney, "", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.VoucherMoney, "", ex);
                throw;
            }
        }

        /// <summary>
        /// Prints the docket.
        /// </summary>
        /// <returns>The docket.</returns>
        /// <param name="pPostab">Postab.</param>
        /// <param name="pActiveUserID">Active user identifier.</param>
        /// <param name="pSiteID">Site identifier.</param>
        public static async Task<bool> PrintDocket(SdhPosTabModel pPostab, int pActiveUserID, long pSiteID)
        {
            //Now Print the Postab  
            List<SdhTransactionModel> Trans = await SdhTransaction.LoadTransactions("WHERE PostabID = " + pPostab.PosTabID + " AND Cancel_TransactionID IS NULL", 0);
            // The terminal printed to is the one the tab was opened on.
            SdhTerminalModel Term = await SdhTerminal.Load(pPostab.OpenTerminalID);

            //Get the Room Name
            int resID = -1;
            var roomName = string.Empty;

            // A room from the tab's first reservation takes priority. Otherwise an external
            // reservation is shown as "Reservation #" followed by its ID, and resID stays -1.
            if (!ListIsNullOrEmpty(pPostab.Rooms))
                resID = pPostab.Rooms[0];
            else if (pPostab.ExternalReservationID > 0)
                roomName = $"Reservation #{pPostab.ExternalReservationID}";
            if (resID > 0)
                roomName = await SdhReservation.GetRoomName(resID);

            // The docket lists every non-cancelled transaction on the tab and is attributed to the
            // display name of pActiveUserID.
            await new DocketSlip().PrintDocket(Trans, Term, pPostab.Name, false, SdlUser.UserDisplayName(pActiveUserID), roomName, resID, pSiteID);

            // Returns true once the print call completes. A failure surfaces as an exception to
            // the caller instead.
            return true;
        }


        /// <summary>
        /// Adds the zapper voucher.
        /// </summary>
        /// <returns>The zapper voucher.</returns>
        /// <param name="pTran">Transaction that owns the voucher.</param>
        /// <param name="pAmount">Amount of the voucher.</param>
        private static async Task<bool> addZapperVoucher(SdhTransactionModel pTran, decimal pAmount)
        {
            /*Add the Zapper Voucher*/
            var tran = pTran;
            // The passed payment transaction is reshaped into a voucher-debit expense with no
            // payment type, product or levy.
            tran.TransactionType = TransactionTypes.EXPENSE;
            tran.Comments = "Zapper Voucher";
            // A TransactionID of -1 makes the save below store a new record rather than update the
            // payment.
            tran.TransactionID = -1;
            tran.LevyID = tran.PaymentTypeID = tran.ProductID = -1;
            tran.ExpenseTypeID = (int)SdlConstants.Expenses.VoucherDebit;
            tran.AmountInclLevies = 0;
            // The voucher amount is negated, so a voucher of 15 is booked as -15.
            tran.Amount = -1 * pAmount;
            tran.Quantity = 1;
            tran.DateEffective = Methods.GetCurrentDate();
            // The tip user becomes the user of the transaction that was passed in.
            tran.Tip_UserID = pTran.UserID;
            tran.IsPOSPrinted = true;
            // Only the first tax entry configured for the voucher-debit expense is applied, and
            // only when it is active. Any further entries are ignored.
            var TaxInfo = SdhTaxes.GetExpenseTaxInfos((int)SdlConstants.Expenses.VoucherDebit);
            if (TaxInfo != null)
            {
                for (int ti = 0; ti < TaxInfo.Count; ti++)
                {
                    if (ti == 0)
                    {
                        if (TaxInfo[ti].mIsActive)
                        {
                            tran.Tax1ID = TaxInfo[ti].mTaxID;
                            string taxLable = tran.TaxLabel;
                            bool isLongStay = false;
                            // Tax is worked out on the negated amount for today's date. The label
                            // and the long-stay flag come back through the ref and out parameters.
                            tran.Tax1 = SdhTaxes.CalculateTax(out isLongStay, tran.Amount, TaxInfo[ti].mTaxID, tran.ProductID, Methods.GetCurrentDate().Date, ref taxLable, tran.Quantity, false, tran.RateNameID);
                            tran.TaxLabel = taxLable;
                            tran.Tax1Perc = TaxInfo[ti].mPercentage;
                            tran.IsLongStay = isLongStay;
                        }
                    }
                }
            }

            // The result reports whether the new voucher transaction was stored.
            tran = await SdhTransaction.SaveNew(tran, tran.AccountID, tran.ReservationID, tran.ProductID, tran.PaymentTypeID, tran.IsCashSale, tran.UserID);
            return tran.Saved;
        }

        /// <summary>
        /// Gets zapper reference ID's that we need to query the Zapper API for new data.
        /// </summary>
        /// <returns>The zapper IDs.</returns>
        /// <param name="pPosTabID">Tag.</param>
        private static async Task<List<ZapperReference>> getZapperReferences(int pPosTabID)
        {
            // Every reference produced here is of the POS type.
            var Rslt = new List<ZapperReference>();

            try
            {
                List<int> Ids;
                // A tab ID above zero is used as given without checking that the tab is open.
                // Otherwise the open tab IDs are loaded.
                if (pPosTabID > 0)
                    Ids = new List<int> { pPosTabID };
                else
                    Ids = await SdhPosTab.GetOpenPostabIDs();

                if (!ListIsNullOrEmpty(Ids))
                {
                    foreach (var id in Ids)
                    {
                        Rslt.Add(new ZapperReference()
                        {
                            ID = id,
                            ReferenceType = ReferenceType.POS
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and an empty or partial list is returned, so that
                // pass simply books fewer references.
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.VoucherMoney, "", ex);
            }

            return Rslt;
        }

        /// <summary>
        /// Checks the balance on a pos tab.
        /// </summary>
        /// <param name="pTag">POS Tab number.</param>
        public static async Task<decimal> GetTabBalanceFromDatabase(int pTag)
        {
            // The balance stays 0 when pTag is zero or below, or when the query returns no row.
            decimal balance = 0;
            try
            {
                string queryString = "";

                if (pTag > 0)
                {
                    // Sums non-cancelled transactions on the tab that are not charged to a
                    // reservation or an account, so amounts moved to a room or account leave this
                    // balance.
                    queryString = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE PosTabID=" + pTag + " AND Cancel_TransactionID IS NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL";
                    using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(queryString);
                        using (var sqlDTA = await DB.ExecuteReader(true))
                        {
                            if (await sqlDTA.ReadAsync())
                            {
                                // The first column of the single row holds the sum.
                                balance = await DB.SQLGetDecimal(sqlDTA, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.SDL, "", ex);
                // Any error is logged and passed on to the caller rather than read as a balance.
                throw;
            }

            return balance;
        }


        /// <summary>
        /// Close the pos tab.
        /// </summary>
        /// <returns><c>true</c> if this instance close table the specified pPosTab; otherwise, <c>false</c>.</returns>
        /// <param name="pPosTab">Postab.</param>
        /// <param name="pIsDeleted">If set to <c>true</c> statis is deleted.</param>
        public static bool CloseTable(ref SdhPosTabModel pPosTab, bool pIsDeleted = false)
        {
            // Returns false when the tab fails to save, and in that case the transactions are left
            // untouched.
            bool Rslt = false;

            // The tab is closed in the interface user's name, dated now, and released from any
            // user holding it.
            pPosTab.Closed_UserID = ActiveVenue.InterfaceUserID;
            pPosTab.Closed_Date = Methods.GetCurrentDate();
            pPosTab.Closed = true;
            pPosTab.IsDeleted = pIsDeleted;
            pPosTab.HeldByUserID = -1;
            // The save is waited on synchronously. The caller's reference is replaced with the
            // saved model.
            pPosTab = SdhPosTab.Save(pPosTab).Result;

            if (pPosTab.Saved)
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Every non-cancelled transaction on the closed tab gets the interface user as
                    // its originator.
                    var query = "UPDATE SdTransactions SET Originator_UserID=" + ActiveVenue.InterfaceUserID + " WHERE PosTabID=" + pPosTab.PosTabID + " AND Cancel_TransactionID IS NULL";
                    DB.CreateCommand(query);
                    // The update runs with a command timeout of 0 and is waited on before the
                    // method returns.
                    DB.SetCommandTimeout(0);
                    DB.ExecuteNonQuery().Wait();
                }
                Rslt = true;
            }

            return Rslt;
        }

        /// <summary>
        /// Closes the basket in the Zapper API.
        /// </summary>
        /// <returns><c>true</c>, if basket was successfully closed, <c>false</c> otherwise.</returns>
        /// <param name="pPayment">P payment.</param>
        private static bool CloseBasket(Payment pPayment)
        {
            //Clear this payment off Zapper
            var headers = new List<ExtraHeader>();
            // Invoice removal authenticates with a bearer token built from the venue's Zapper key.
            headers.Add(new ExtraHeader { Name = "Authorization", Value = "Bearer " + ActiveVenue.ZapperKey });
            // Sends a DELETE for the invoice matching the payment's external reference, addressed
            // by the venue's merchant and site IDs. The response is not examined.
            DoWebRequest(new RequestStruct
            {
                AuthorizeHeader = false,
                ContentType = "application/json",
                Method = "DELETE",
                LogType = LordaliaLogType.VoucherMoney,
                URL = Wrapper.CommunicationWrapper.ServiceURL("Zapper", $"/business/api/v1/merchants/{ActiveVenue.ZapperMerchantID}/sites/{ActiveVenue.ZapperSiteID}/invoices?externalReference={pPayment.invoiceExternalReference}"),
                ExtraHeaders = headers
            }, true);

            // The method returns false whatever the request did, and its only caller ignores the
            // result.
            return false;
        }

        /// <summary>
        /// Loads a list of completed payments for a particular invoice refference.
        /// </summary>
        /// <returns>The payments by reference.</returns>
        /// <param name="reference">Reference.</param>
        /// <param name="pSiteID">Site identifier.</param>
        private static List<Payment> getPaymentsByReference(string reference, long pSiteID)
        {
            // The IP with its port appended is not used further in this method.
            string IP = ActiveVenue.ZapperIP;

            if (ActiveVenue.ZapperPort > 0)
                IP += ActiveVenue.ZapperPort;

            List<Payment> Rslt = new List<Payment>();
            // One Payment value is reused while parsing. Because Payment is a struct, each Add
            // below stores a copy. Vouchers gets a fresh list per element so copies do not share a
            // list.
            Payment newPayment = new Payment() { PaymentStatus = string.Empty };
            try
            {
                var headers = new List<ExtraHeader>();
                // The API key is the venue's Zapper key with its dashes removed, sent as an
                // x-api-key header.
                headers.Add(new ExtraHeader { Name = "x-api-key", Value = $"{ActiveVenue.ZapperKey.ToString().Replace("-", "")}" });
                // Payments are requested by external reference for the passed pSiteID, not for the
                // venue's Zapper site ID.
                var response = DoWebRequest(new RequestStruct
                {
                    AuthorizeHeader = false,
                    Accept = "application/json",
                    Method = "GET",
                    LogType = LordaliaLogType.VoucherMoney,
                    URL = Wrapper.CommunicationWrapper.ServiceURL("Zapper", $"/business/api/v1/merchants/{ActiveVenue.ZapperMerchantID}/sites/{pSiteID}/payments?externalReference={reference}"),
                    ExtraHeaders = headers
                }, true);

                // Only a response whose text starts with "[" is parsed as a JSON array. Anything
                // else yields an empty list.
                if (response != null && !string.IsNullOrEmpty(response.ToString()) && response.ToString().StartsWith("["))
                {
                    JArray a = JArray.Parse(response.ToString());

                    foreach (JObject o in a)
                    {
                        newPayment.Vouchers = new List<Voucher>();

                        newPayment.siteReference = o["siteReference"] == null ? string.Empty : o["siteReference"].ToString();
                        newPayment.ZapperID = o["paymentReference"] == null ? string.Empty : o["paymentReference"].ToString();
                        newPayment.MerchantOrderID = o["invoiceReference"] == null ? string.Empty : o["invoiceReference"].ToString();
                        newPayment.invoiceExternalReference = o["invoiceExternalReference"] == null ? string.Empty : o["invoiceExternalReference"].ToString();
                        // A missing payment date falls back to the SQL minimum date, so the value
                        // can still be stored.
                        newPayment.PaymentDate = o["paymentUTCDate"] == null ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : DateTime.Parse(o["paymentUTCDate"].ToString());
                        // Amounts arrive in cents and are parsed with the "en" culture, then
                        // divided by 100. For example, a tenderedAmount of 12550 becomes 125.50.
                        newPayment.PaidAmount = o["tenderedAmount"] == null ? 0 : Convert.ToDecimal(o["tenderedAmount"], CultureInfo.GetCultureInfo("en")) / 100;

                        if (o["vouchers"] != null)
                        {
                            foreach (JObject j in (JArray)o["vouchers"])
                            {
                                Voucher newVoucher = new Voucher();

                                newVoucher.Amount = j["amount"] == null ? 0 : Convert.ToDecimal(j["amount"], CultureInfo.GetCultureInfo("en")) / 100;
                                // A voucher with no merchantLiable field is treated as not
                                // merchant liable.
                                newVoucher.MerchantLiable = j["merchantLiable"] == null ? false : Convert.ToBoolean(j["merchantLiable"]);

                                newPayment.Vouchers.Add(newVoucher);
                            }
                        }

                        // The customer is filled in only when the element has one. Otherwise the
                        // value kept from the previous element stays in place.
                        if (o["customer"] != null)
                        {
                            JObject j = (JObject)o["customer"];
                            {
                                newPayment.customer = new Customer();
                                newPayment.customer.FirstName = j["firstName"] == null ? string.Empty : j["firstName"].ToString();
                                newPayment.customer.LastName = j["lastName"] == null ? string.Empty : j["lastName"].ToString();
                            }
                        }


                        // Invoiced and tip amounts use the same cent-to-unit conversion as the
                        // tendered amount.
                        newPayment.InvoicedAmount = o["invoicedAmount"] == null ? 0 : Convert.ToDecimal(o["invoicedAmount"], CultureInfo.GetCultureInfo("en")) / 100;
                        newPayment.TipAmount = o["tipAmount"] == null ? 0 : Convert.ToDecimal(o["tipAmount"], CultureInfo.GetCultureInfo("en")) / 100;
                        newPayment.CurrencyIso = o["currencyISOCode"] == null ? string.Empty : o["currencyISOCode"].ToString();
                        // The status is kept as the raw string that GetZapperPayments compares
                        // against "1".
                        newPayment.PaymentStatus = o["status"] == null ? string.Empty : o["status"].ToString();

                        Rslt.Add(newPayment);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or request failure is logged and discards payments already parsed,
                // returning an empty list.
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.VoucherMoney, "", ex);
                return new List<Payment>();
            }

            return Rslt;
        }

        #endregion //Zapper New Interface Methods


        /// <summary>
        /// Stop the listener.
        /// </summary>
        public static void StopListener()
        {
            // Delegates to Zapper.Setup.Uninitialize. Nothing here touches ActiveZapperSites or
            // the polling loops.
            Zapper.Setup.Uninitialize();
        }

        /// <summary>
        /// Builds a list of combo entries for the Currency enum, one per value in declaration
        /// order.
        /// </summary>
        public static List<ComboStruct> getZapperCurrencies()
        {
            var currencies = Enum.GetValues(typeof(Currency)).Cast<Currency>().ToArray();

            var retList = new List<ComboStruct>();

            for (var i = 0; i < currencies.Length; i++)
            {
                retList.Add(new ComboStruct()
                {
                    Text = currencies[i].ToString(),
                    ID = (int)currencies[i]
                });
            }

            return retList;
        }


        /// <summary>
        /// Customer.
        /// </summary>
        private struct Customer
        {
            /// <summary>
            /// Filled from the customer's firstName and lastName fields, or empty when a field is
            /// missing.
            /// </summary>
            public string FirstName;
            public string LastName;
        }

        /// <summary>
        /// Voucher.
        /// </summary>
        private struct Voucher
        {
            /// <summary>
            /// Parsed but not read when vouchers are booked. Only Amount is used there.
            /// </summary>
            public bool MerchantLiable;
            public decimal Amount;
        }

        /// <summary>
        /// Payment.
        /// </summary>
        private struct Payment
        {
            /// <summary>
            /// Fields are filled by getPaymentsByReference. Only ZapperID, the amounts, the date,
            /// the status, the vouchers and invoiceExternalReference are read afterwards.
            /// </summary>
            public string siteReference;
            /// <summary>
            /// Taken from paymentReference. It is stored on the transaction and is the key used to
            /// avoid booking a payment twice.
            /// </summary>
            public string ZapperID;
            public string MerchantOrderID;
            /// <summary>
            /// Sent back to Zapper by CloseBasket to remove the settled invoice.
            /// </summary>
            public string invoiceExternalReference;
            public DateTime PaymentDate;
            /// <summary>
            /// Tendered amount in currency units, stored on the transaction as a negative amount.
            /// </summary>
            public decimal PaidAmount;
            public decimal InvoicedAmount;
            public decimal TipAmount;
            public string CurrencyIso;

            /// <summary>
            /// gets the status of the order.
            /// </summary>
            public string PaymentStatus;

            /// <summary>
            /// The vouchers.
            /// </summary>
            public List<Voucher> Vouchers;

            /// <summary>
            /// The customer.
            /// </summary>
            public Customer customer;
        }

        /// <summary>
        /// Decides how a reference ID is turned into a Zapper external reference and which record
        /// is loaded and billed.
        /// </summary>
        private enum ReferenceType
        {
            /// <summary>
            /// A POS tab ID, matched by the tab's name.
            /// </summary>
            POS = 1,
            /// <summary>
            /// A reservation ID, matched as "RES_" plus the ID.
            /// </summary>
            RES = 2,
        }

        /// <summary>
        /// Zapper Reference to query new orders to know whether we need to look for them.
        /// </summary>
        private struct ZapperReference
        {
            /// <summary>
            /// The reference ID.
            /// This is a postab ID or a reservation ID
            /// refers to the reference type.
            /// </summary>
            public int ID;

            /// <summary>
            /// The type of reference.
            /// </summary>
            public ReferenceType ReferenceType;
        }
    }
}
