/*
 * ExpenseTypes builds a list of account objects for the active venue in SdlCache. These are a
 * deposit control account (non-Pastel systems) or an RC deposit control account (Pastel), an
 * opening-balance item, the first Deposits GL code, and every other GL code row from SdlGLCodes.
 * For Xero it only returns them in pObjList. For other systems it posts each one to "Account/Save"
 * and stores the returned IDs, either in the venue cache via saveVenueDetail or as mapping rows
 * via addLink. The async helpers read SdlPastelMappings for tax, code, guid and refund links, each
 * gated by the venue's accounting system, and getTaxTypeID picks a tax type ID from cached fields.
 * Every method here that queries the database catches exceptions, logs them with the venue ID and
 * returns its default value.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 1591
#pragma warning disable 1998

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns false if any save, addLink or exception fails; later successes do not reset the
        /// flag. pObjList is filled only for Xero. For other systems it comes back empty, and
        /// failures add error text to pMessage, which is read with Contains before being extended.
        /// </summary>
        private static bool ExpenseTypes(ref JArray pObjList, ref string pMessage)
        {
            // Replacing the array discards whatever the caller passed in, so the result never
            // mixes with earlier data.
            pObjList = new JArray();
            Boolean isOK = true;
            JObject obj= new JObject();
            JObject objClass = new JObject();

            List<JObject> data = new List<JObject>();
            string SQLCmd = "";

            try
            {
                // Non-Pastel systems get the deposit control account. Its category depends on the
                // system: Xero gets category 3 "Current Liability", and any other non-Pastel
                // system gets 1 "Sales".
                if (SdlCache.ActiveVenue.AccountingSystem != (int)SdlConstants.AccountingSystems.Pastel)
                {
                    objClass = new JObject();
                    objClass["Name"] = SdlCache.ActiveVenue.PastelGLDepositCode;
                    objClass["XeroCode"] = objClass["Name"];
                    objClass["Description"] = SdlCache.ActiveVenue.PastelGLDepositDescription;
                    objClass["Active"] = true;
                    objClass["OpeningBalanceItem"] = false;
                    objClass["DepositControlAccount"] = true;
                    objClass["RCDepositControlAccount"] = false;
                    // InternalGuid and ID come from the venue cache. After a successful save of
                    // this item, PastelDepositID is overwritten with the ID returned by the web
                    // call.
                    objClass["InternalGuid"] = SdlCache.ActiveVenue.PastelDepositGuid;
                    objClass["ID"] = SdlCache.ActiveVenue.PastelDepositID;

                    obj = new JObject();
                    if (SdlCache.ActiveVenue.AccountingSystem == (int)SdlConstants.AccountingSystems.Xero)
                    {
                        obj["ID"] = 3;
                        obj["Description"] = "Current Liability";
                    }
                    else
                    {
                        obj["ID"] = 1;
                        obj["Description"] = "Sales";
                    }
                    objClass["Category"] = obj;
                    data.Add(objClass);
                }

                // Only Pastel gets the RC deposit control account. It uses category 8 "Current
                // Liabilities" and carries no XeroCode or InternalGuid.
                if (SdlCache.ActiveVenue.AccountingSystem == (int)SdlConstants.AccountingSystems.Pastel)
                {
                    objClass = new JObject();
                    objClass["Name"] = SdlCache.ActiveVenue.PastelRCDepositCode;
                    objClass["Description"] = SdlCache.ActiveVenue.PastelRCDepositDescription;
                    objClass["Active"] = true;
                    objClass["OpeningBalanceItem"] = false;
                    objClass["DepositControlAccount"] = false;
                    objClass["RCDepositControlAccount"] = true;
                    objClass["ID"] = SdlCache.ActiveVenue.PastelRCDepositID;

                    obj = new JObject();
                    obj["ID"] = 8;
                    obj["Description"] = "Current Liabilities";
                    objClass["Category"] = obj;
                    data.Add(objClass);
                }

                // One database handle serves both GL code queries and is disposed after the save
                // loop finishes.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The opening-balance item is added for every accounting system. XeroCode
                    // falls back to "Open Bal" and Description falls back to the Name "Opening
                    // Balance" when the cached values are empty.
                    objClass = new JObject();
                    objClass["Name"] = "Opening Balance";
                    objClass["XeroCode"] = (!string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelCreateItemCode) ? SdlCache.ActiveVenue.PastelCreateItemCode : "Open Bal");
                    objClass["Description"] = (!string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelCreateItemDescription) ? SdlCache.ActiveVenue.PastelCreateItemDescription : objClass["Name"]);
                    objClass["Active"] = true;
                    objClass["OpeningBalanceItem"] = true;
                    objClass["DepositControlAccount"] = false;
                    objClass["RCDepositControlAccount"] = false;
                    obj = new JObject();
                    // Both branches describe the category as "Sales" but use a different ID: 16
                    // for Xero and 1 otherwise.
                    if (SdlCache.ActiveVenue.AccountingSystem == (int)SdlConstants.AccountingSystems.Xero)
                    {
                        obj["ID"] = 16;
                        obj["Description"] = "Sales";
                    }
                    else
                    {
                        obj["ID"] = 1;
                        obj["Description"] = "Sales";
                    }
                    objClass["Category"] = obj;
                    // A cached ID of zero or below is sent as 0. For example, PastelCreateItemID
                    // of -1 gives ID 0, and a null or empty cached guid gives Guid.Empty.
                    objClass["ID"] = (SdlCache.ActiveVenue.PastelCreateItemID > 0 ? SdlCache.ActiveVenue.PastelCreateItemID : 0);
                    objClass["InternalGuid"] = (!SdlCache.GuidIsNullOrEmpty(SdlCache.ActiveVenue.PastelCreateItemGuid) ? SdlCache.ActiveVenue.PastelCreateItemGuid : Guid.Empty);
                    data.Add(objClass);

                    // Selects GL codes of the Deposits expense type. Each correlated subquery
                    // takes the first mapping row with the same ExpenseTypeID and no CloseID whose
                    // PosRevenueID matches, where both being NULL also counts as a match. The
                    // columns are 0 GLAccount, 1 description, 2 mapped internal ID, 3 mapped guid,
                    // 4 ExpenseTypeID, 5 type text and 6 type ID.
                    SQLCmd = "SELECT GLAccount," +
                                    "GLAccountDescription," +
                                    "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE ((SdlGLCodes.ExpenseTypeID IS NOT NULL AND SdlPastelMappings.ExpenseTypeID=SdlGLCodes.ExpenseTypeID AND SdlPastelMappings.CloseID IS NULL AND ((SdlPastelMappings.PosRevenueID IS NULL AND SdlGLCodes.PosRevenueID IS NULL) OR SdlPastelMappings.PosRevenueID=SdlGLCodes.PosRevenueID))))," +
                                    "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE ((SdlGLCodes.ExpenseTypeID IS NOT NULL AND SdlPastelMappings.ExpenseTypeID=SdlGLCodes.ExpenseTypeID AND SdlPastelMappings.CloseID IS NULL AND ((SdlPastelMappings.PosRevenueID IS NULL AND SdlGLCodes.PosRevenueID IS NULL) OR SdlPastelMappings.PosRevenueID=SdlGLCodes.PosRevenueID))))," +
                                    "ExpenseTypeID,GLAccountType,GLAccountTypeID " +
                                    "FROM SdlGLCodes WITH (NOLOCK) WHERE ExpenseTypeID IS NOT NULL AND ExpenseTypeID = " + (int)SdlConstants.ExpenseTypes.Deposits;
                    DB.CreateCommand(SQLCmd, null);
                    DB.SetCommandTimeout(0);
                    // The method is synchronous, so each async database call is blocked on with
                    // .Result.
                    using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
                    {
                        // This is an if rather than a loop, so only the first Deposits row becomes
                        // an account even when several exist.
                        if ((SQLdta.Read()))
                        {
                            objClass = new JObject();
                            objClass["Name"] = DB.SQLGetString(SQLdta, 0).Result;
                            objClass["XeroCode"] = objClass["Name"];
                            objClass["Description"] = DB.SQLGetString(SQLdta, 1).Result;
                            objClass["Active"] = true;
                            objClass["OpeningBalanceItem"] = false;
                            objClass["DepositControlAccount"] = false;
                            objClass["RCDepositControlAccount"] = false;

                            obj = new JObject();
                            String grpTxt = DB.SQLGetString(SQLdta, 5).Result;
                            int grpId = DB.SQLGetId(SQLdta, 6).Result;
                            // Clearing the text keeps the fallback description paired with the
                            // fallback ID. For example, grpId 0 with text "Expenses" yields ID 2
                            // and "Cost of Sales", not ID 2 with "Expenses".
                            if (grpId <= 0) // Force group 2
                                grpTxt = "";

                            obj["ID"] = (grpId > 0 ? grpId : 2);
                            obj["Description"] = (!string.IsNullOrEmpty(grpTxt) ? grpTxt : "Cost of Sales"); 
                            objClass["Category"] = obj;
                            // A missing or non-positive mapped ID is sent as 0.
                            long lTmp = DB.SQLGetLongId(SQLdta, 2).Result;
                            objClass["ID"] = (lTmp > 0 ? lTmp : 0);
                            objClass["InternalGuid"] = DB.SQLGetGuid(SQLdta, 3).Result;
                            objClass["ExpenseTypeID"] = DB.SQLGetId(SQLdta, 4).Result;

                            data.Add(objClass);
                        }
                    }

                    // Fetches all remaining GL codes, excluding Deposits and RCDeposits.
                    // PosRevenueID is added as column 5, which shifts the type text to column 6
                    // and the type ID to column 7 compared with the first query.
                    SQLCmd = "SELECT GLAccount," +
                                    "GLAccountDescription," +
                                    "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE ((SdlGLCodes.ExpenseTypeID IS NOT NULL AND SdlPastelMappings.ExpenseTypeID=SdlGLCodes.ExpenseTypeID AND SdlPastelMappings.CloseID IS NULL AND ((SdlPastelMappings.PosRevenueID IS NULL AND SdlGLCodes.PosRevenueID IS NULL) OR SdlPastelMappings.PosRevenueID=SdlGLCodes.PosRevenueID))))," +
                                    "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE ((SdlGLCodes.ExpenseTypeID IS NOT NULL AND SdlPastelMappings.ExpenseTypeID=SdlGLCodes.ExpenseTypeID AND SdlPastelMappings.CloseID IS NULL AND ((SdlPastelMappings.PosRevenueID IS NULL AND SdlGLCodes.PosRevenueID IS NULL) OR SdlPastelMappings.PosRevenueID=SdlGLCodes.PosRevenueID))))," +
                                    "SdlGLCodes.ExpenseTypeID,SdlGLCodes.PosRevenueID,SdlGLCodes.GLAccountType,SdlGLCodes.GLAccountTypeID " +
                                    "FROM SdlGLCodes WITH (NOLOCK) WHERE ExpenseTypeID IS NOT NULL AND ExpenseTypeID <> " + ((int)SdlConstants.ExpenseTypes.Deposits).ToString() + " AND ExpenseTypeID <> " + ((int)SdlConstants.ExpenseTypes.RCDeposits).ToString();

                    DB.CreateCommand(SQLCmd, null);
                    DB.SetCommandTimeout(0);
                    // These are the fallback category IDs for the rows below: 3 and 16 for Xero, 8
                    // and 1 for other systems.
                    int iDepCode = SdlCache.ActiveVenue.AccountingSystem == (int)SdlConstants.AccountingSystems.Xero ? 3 : 8;
                    int iSaleCode = SdlCache.ActiveVenue.AccountingSystem == (int)SdlConstants.AccountingSystems.Xero ? 16 : 1;
                    using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
                    {
                        while (SQLdta.Read())
                        {
                            objClass = new JObject();
                            String glAccount = DB.SQLGetString(SQLdta, 0).Result;
                            objClass["Name"] = glAccount;
                            objClass["Description"] = DB.SQLGetString(SQLdta, 1).Result;
                            // XeroCode keeps at most the first 10 characters of the GL account.
                            // For example, "4000-REV-BAR-01" becomes "4000-REV-B", while shorter
                            // or empty values pass through unchanged.
                            objClass["XeroCode"] = (!string.IsNullOrEmpty(glAccount) && glAccount.Length > 10 ? glAccount.Substring(0,10) : glAccount);
                            objClass["Active"] = true;
                            objClass["OpeningBalanceItem"] = false;
                            objClass["DepositControlAccount"] = false;
                            objClass["RCDepositControlAccount"] = false;

                            int expenseTypeId = DB.SQLGetId(SQLdta, 4).Result;
                            // PostAsPayment is true only for the CreditCard, Vouchers, OtherMeals
                            // and Room expense types.
                            Boolean postAsPay = expenseTypeId > 0 && (expenseTypeId == (int)SdlConstants.ExpenseTypes.CreditCard || expenseTypeId == (int)SdlConstants.ExpenseTypes.Vouchers || expenseTypeId == (int)SdlConstants.ExpenseTypes.OtherMeals || expenseTypeId == (int)SdlConstants.ExpenseTypes.Room);
                            obj = new JObject();
                            String grpTxt = DB.SQLGetString(SQLdta, 6).Result;
                            int grpId = DB.SQLGetId(SQLdta, 7).Result;
                            if (grpId <= 0) // Force group 2
                                grpTxt = "";

                            // TaxInclusive rows fall back to the liability category and all other
                            // rows to the sales category. For example, on Xero a TaxInclusive row
                            // with grpId 0 gets ID 3, "Current Liabilities".
                            if (expenseTypeId == (int)SdlConstants.ExpenseTypes.TaxInclusive)
                            { 
                                obj["ID"] = (grpId > 0 ? grpId : iDepCode);
                                obj["Description"] = (!string.IsNullOrEmpty(grpTxt) ? grpTxt : "Current Liabilities");
                            }
                            else
                            {
                                obj["ID"] = (grpId > 0 ? grpId : iSaleCode);
                                obj["Description"] = (!string.IsNullOrEmpty(grpTxt) ? grpTxt : "Sales");
                            }
                            objClass["Category"] = obj;
                            long lTmp = DB.SQLGetLongId(SQLdta, 2).Result;
                            objClass["PostAsPayment"] = postAsPay;
                            // BankName mirrors the GL account name.
                            objClass["BankName"] = objClass["Name"];
                            objClass["ID"] = (lTmp > 0 ? lTmp : 0);
                            objClass["InternalGuid"] = DB.SQLGetGuid(SQLdta, 3).Result;
                            objClass["ExpenseTypeID"] = expenseTypeId;
                            objClass["IsRefund"] = false;
                            // Column 5 holds PosRevenueID only in this second query's layout.
                            objClass["PosRevenueID"] = DB.SQLGetId(SQLdta, 5).Result;
                            
                            data.Add(objClass);
                        }
                    }

                    // For Xero, no web calls or mapping writes are made; the built objects are
                    // simply handed back to the caller.
                    if (SdlCache.ActiveVenue.AccountingSystem == (int)SdlConstants.AccountingSystems.Xero)
                    {
                        foreach (JObject JOB2 in data)
                        {
                            pObjList.Add(JOB2);
                        }
                        isOK = true;
                    }
                    else
                    {
                        string json = ""; 
                        JObject responseJSON;
                        // addedGLCodes records each GL account saved during this run. A later row
                        // with the same Name reuses the first saved ID and only gets a mapping
                        // row. Control and opening-balance items never enter this list, so they
                        // are posted every time.
                        List<AddLinkStruct> addedGLCodes = new List<AddLinkStruct>();
                        List<JObject> glCodesList = null;

                        foreach (JObject JOB2 in data)
                        {
                            json = "";

                            // When nothing matches, Find returns the default value, whose empty
                            // GLAccount marks the name as not yet saved. A row whose Name is
                            // itself empty is therefore always treated as new.
                            AddLinkStruct item = addedGLCodes.Find(G => G.GLAccount == ((JOB2["Name"]).ToString()));

                            if (string.IsNullOrEmpty(item.GLAccount))
                            { 
                                // Not yet added, so go add it
                                if (!getWebResponse("Account/Save", JOB2, ref json, 0, ref glCodesList, true))
                                {
                                    isOK = false;
                                    // Identical error texts are kept once. For example, three
                                    // items failing with the same message add a single line to
                                    // pMessage.
                                    if (!pMessage.Contains(json))
                                    {
                                        pMessage = pMessage + (string.IsNullOrEmpty(pMessage) ? "" : "\n") + json;
                                    }
                                }
                                else
                                {
                                    // The response must parse as an object with a numeric ID. That
                                    // ID is appended to glCodesList when the list exists and does
                                    // not already hold an entry with the same ID.
                                    responseJSON = JObject.Parse(json);
                                    if (glCodesList != null && ! glCodesList.Any(C => (Int64)C["ID"] == (Int64)responseJSON["ID"]))
                                       glCodesList.Add(responseJSON);
                                    // The flags are tested in order. Opening-balance and control
                                    // accounts store the new ID in the venue cache and persist it
                                    // with saveVenueDetail, waited on synchronously, instead of
                                    // writing a mapping row.
                                    if ((bool)JOB2["OpeningBalanceItem"])
                                    {
                                        SdlCache.ActiveVenue.PastelCreateItemID = (Int64)responseJSON["ID"];
                                        saveVenueDetail().Wait();
                                    }
                                    else if ((bool)JOB2["DepositControlAccount"])
                                    {
                                        SdlCache.ActiveVenue.PastelDepositID = (Int64)responseJSON["ID"];
                                        saveVenueDetail().Wait();
                                    }
                                    else if ((bool)JOB2["RCDepositControlAccount"])
                                    {
                                        SdlCache.ActiveVenue.PastelRCDepositID = (Int64)responseJSON["ID"];
                                        saveVenueDetail().Wait();
                                    }
                                    else
                                    {
                                        // Ordinary accounts get a mapping row keyed by GL account,
                                        // ExpenseTypeID and PosRevenueID. A missing key becomes
                                        // -1; for example, the Deposits row from the first query
                                        // has no PosRevenueID, so it is linked with -1.
                                        AddLinkStruct L3 = initStruct();
                                        L3.UpdateFieldName = "Pastel_InternalID";
                                        L3.Pastel_InternalID = (Int64)responseJSON["ID"];
                                        L3.GLAccount = (JOB2["Name"]).ToString();
                                        L3.ExpenseTypeID = (JOB2["ExpenseTypeID"] != null ? (Int32)JOB2["ExpenseTypeID"] : -1);
                                        L3.PosRevenueID = (JOB2["PosRevenueID"] != null ? (Int32)JOB2["PosRevenueID"] : -1);
                                        // The entry is added before addLink runs, so even when the
                                        // link fails, later rows with the same Name still reuse
                                        // this ID.
                                        addedGLCodes.Add(L3);

                                        if (!addLink(L3))
                                        {
                                            isOK = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Already exists so just add to the SdlPastelMappings database table.
                                AddLinkStruct L2 = initStruct();
                                // Reuses the internal ID from the first save of this GL account,
                                // linking it under this row's own ExpenseTypeID and PosRevenueID.
                                L2.UpdateFieldName = "Pastel_InternalID";
                                L2.Pastel_InternalID = item.Pastel_InternalID;
                                L2.GLAccount = (JOB2["Name"]).ToString();
                                L2.ExpenseTypeID = (JOB2["ExpenseTypeID"] != null ? (Int32)JOB2["ExpenseTypeID"] : -1);
                                L2.PosRevenueID = (JOB2["PosRevenueID"] != null ? (Int32)JOB2["PosRevenueID"] : -1);

                                if (!addLink(L2))
                                {
                                    isOK = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole export with false. Web saves, cache updates and
                // links already made before it stay in place.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SpecialEvent, "", ex);
                isOK = false;
            }

            return isOK;
        }

        /// <summary>
        /// Only Pastel venues perform the lookup. It returns the Pastel_InternalID of a mapping row
        /// for the tax ID, or 0 when the system differs, no row exists, or the query throws.
        /// </summary>
        private static async Task<long> getSageTaxID(int pTaxID)
        {
            long sageID = 0;
            string SQLCmd = "";
            if (SdlCache.ActiveVenue.AccountingSystem != (int)SdlConstants.AccountingSystems.Pastel)
                return sageID;

            try
            {
                // There is no ORDER BY, so with several matching rows the first one the server
                // returns is used.
                SQLCmd = "SELECT SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=" + pTaxID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLCmd, null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            sageID = await DB.SQLGetLongId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SpecialEvent, "", ex);
            }

            return sageID;
        }

        /// <summary>
        /// Only Xero venues perform the lookup. The caller's pDBFieldName names the mapping column
        /// compared with pTaxID; for example, "TaxID" and 5 give WHERE SdlPastelMappings.TaxID=5.
        /// The method returns "" for an empty field name, another system, no row, or an error.
        /// </summary>
        private static async Task<string> getInternalCode(int pTaxID, string pDBFieldName)
        {
            if (string.IsNullOrEmpty(pDBFieldName))
                return "";

            if (SdlCache.ActiveVenue.AccountingSystem != (int)SdlConstants.AccountingSystems.Xero)
                return "";

            string code = "";
            string SQLCmd = "";

            try
            {
                SQLCmd = "SELECT SdlPastelMappings.InternalCode FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings." + pDBFieldName + "=" + pTaxID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLCmd, null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            code = await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SpecialEvent, "", ex);
            }

            return code;
        }

        /// <summary>
        /// Every fallback path returns Guid.Empty rather than null. That covers an empty field
        /// name, a non-Xero system, no matching row and an exception.
        /// </summary>
        private static async Task<Guid?> getInternalGuid(string pValue, string pDBFieldName)
        { 
            if (string.IsNullOrEmpty(pDBFieldName))
                return Guid.Empty;

            if (SdlCache.ActiveVenue.AccountingSystem != (int)SdlConstants.AccountingSystems.Xero)
                return Guid.Empty;

            // Although the type is nullable, code is only ever assigned Guid values here.
            Guid? code = Guid.Empty;
            string SQLCmd = "";

            try
            {
                // The value is quoted as a string with embedded single quotes doubled, so "Bar's
                // Tab" becomes 'Bar''s Tab'. A null value compares against ''.
                SQLCmd = "SELECT SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings." + pDBFieldName + "='" + (pValue ?? "").Replace("'", "''") + "'";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLCmd, null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            Guid g = await DB.SQLGetGuid(SQLdta, 0);
                            code = g;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SpecialEvent, "", ex);
            }

            return code;
        }
        /// <summary>
        /// Returns an empty array unless the venue uses Xero and PostRefundsToRefundCtrl is false.
        /// Otherwise it adds zero or more link objects per transaction, depending on the mapping
        /// rows found for the refunded transaction.
        /// </summary>
        private static async Task<JArray> getRefundedPayments(List<AccountingTransStruct> pTransactions, int pCloseID)
        {
            JArray xeroIDs = new JArray();
            if (SdlCache.ActiveVenue.AccountingSystem != (int)SdlConstants.AccountingSystems.Xero)
                return xeroIDs;
             
            if (SdlCache.ActiveVenue.PostRefundsToRefundCtrl)
                return xeroIDs;

            try
            {
                String SQLCmd = "";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    for (int T1 = 0; T1 < pTransactions.Count; T1++)
                    {
                        // A transaction with no positive RefundID gets a placeholder with an empty
                        // guid and PaymentTypeID -1.
                        if (pTransactions[T1].RefundID <= 0)
                        {
                            JObject objRef = new JObject();
                            objRef["InternalGUID"] = Guid.Empty;
                            objRef["IsDeposit"] = pTransactions[T1].OrigTranIsDeposit;
                            objRef["Amount"] = pTransactions[T1].Amount;
                            objRef["TransactionID"] = pTransactions[T1].TransactionID;
                            objRef["RefundID"] = pTransactions[T1].RefundID;
                            objRef["PaymentTypeID"] = -1;
                            xeroIDs.Add(objRef);
                        }
                        else
                        {
                            // Looks up the mapping of the refunded transaction and joins
                            // SdTransactions to read its payment type.
                            SQLCmd = "SELECT SdlPastelMappings.InternalGUID, SdlPastelMappings.IsDeposit, T.PaymentTypeID FROM SdlPastelMappings WITH (NOLOCK)  INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID=SdlPastelMappings.TransactionID WHERE SdlPastelMappings.TransactionID=" + pTransactions[T1].RefundID.ToString();
                            // The close filter is chosen from OrigTranReconID. A positive value or
                            // -2 pins the exact close; anything else accepts any earlier close.
                            // For example, OrigTranReconID 0 with pCloseID 42 appends " AND
                            // CloseID<42".
                            if (pTransactions[T1].OrigTranReconID > 0 || pTransactions[T1].OrigTranReconID == -2) // -2 is pre-transfer orig item
                            {
                                SQLCmd = SQLCmd + " AND CloseID=" + pTransactions[T1].OrigTranReconID.ToString();
                            }
                            else
                                SQLCmd = SQLCmd + " AND CloseID<" + pCloseID.ToString();

                            DB.CreateCommand(SQLCmd, null);

                            using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                            {
                                // Every matching mapping row is read, so one transaction can yield
                                // several entries.
                                if (SQLdta.HasRows)
                                {
                                    while (await SQLdta.ReadAsync())
                                    {
                                        JObject xeroID;
                                        Boolean isDeposit = pTransactions[T1].OrigTranIsDeposit;
                                        Boolean isRefundDep = await DB.SQLGetBoolean(SQLdta, 1);
                                        // When the refund row's deposit flag differs from the
                                        // transaction's, the entry falls back to the same
                                        // placeholder shape as unmapped refunds.
                                        if (isDeposit != isRefundDep)
                                        {
                                            // isDeposit is thr wrong way round !
                                            xeroID = new JObject();
                                            xeroID["InternalGUID"] = Guid.Empty;
                                            xeroID["IsDeposit"] = pTransactions[T1].OrigTranIsDeposit;
                                            xeroID["Amount"] = pTransactions[T1].Amount;
                                            xeroID["TransactionID"] = pTransactions[T1].TransactionID;
                                            xeroID["RefundID"] = pTransactions[T1].RefundID;
                                            xeroID["PaymentTypeID"] = -1;
                                            xeroIDs.Add(xeroID);
                                        }
                                        else
                                        {
                                            xeroID = new JObject();
                                            xeroID["InternalGUID"] = await DB.SQLGetGuid(SQLdta, 0);
                                            xeroID["IsDeposit"] = await DB.SQLGetBoolean(SQLdta, 1);
                                            xeroID["Amount"] = pTransactions[T1].Amount;
                                            xeroID["TransactionID"] = pTransactions[T1].TransactionID;
                                            xeroID["RefundID"] = pTransactions[T1].RefundID;
                                            xeroID["PaymentTypeID"] = await DB.SQLGetId(SQLdta, 2);

                                            // An entry is kept only when the mapping guid is
                                            // non-empty, so a matching row with an empty guid adds
                                            // nothing for that transaction.
                                            if (!SdlCache.GuidIsNullOrEmpty(await DB.SQLGetGuid(SQLdta, 0)))
                                                xeroIDs.Add(xeroID);
                                        }
                                    }
                                }
                                else
                                {
                                    // With no mapping rows at all, a placeholder with an empty
                                    // guid and PaymentTypeID -1 is added.
                                    JObject xeroID = new JObject();
                                    xeroID["InternalGUID"] = Guid.Empty;
                                    xeroID["isDeposit"] = pTransactions[T1].OrigTranIsDeposit;
                                    xeroID["Amount"] = pTransactions[T1].Amount;
                                    xeroID["TransactionID"] = pTransactions[T1].TransactionID;
                                    xeroID["RefundID"] = pTransactions[T1].RefundID;
                                    xeroID["PaymentTypeID"] = -1;
                                    xeroIDs.Add(xeroID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, the entries built before it are still returned.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SpecialEvent, "", ex);
            }

            return xeroIDs;
        }

        /// <summary>
        /// At exactly 14.0 percent, a positive cached override is returned: mOldAccTaxTypeID for
        /// the accommodation tax item, otherwise mOldTaxTypeID. At exactly 8.4, mOldLongTaxTypeID
        /// is used when positive. Otherwise pTaxID is returned if both it and the percentage are
        /// positive, else the zero-tax item. For example, (7, 15.0) gives 7 and (7, 0) gives
        /// PastelZeroTaxItemID.
        /// </summary>
        private static long getTaxTypeID(long pTaxID, double pTaxPerc)
        { 
            if (pTaxPerc == 14.0)
            {
                if (pTaxID == SdlCache.ActiveVenue.PastelAccommodationTaxItemID)
                {
                    if (mOldAccTaxTypeID > 0)
                        return mOldAccTaxTypeID;
                }
                else
                {
                    if (mOldTaxTypeID > 0)
                        return mOldTaxTypeID;
                }
            }

            // The comparisons are exact double equality, so a percentage such as 8.40001 skips
            // this override and falls through to the pTaxID rule.
            if (mOldLongTaxTypeID > 0 && pTaxPerc == 8.4)
                return mOldLongTaxTypeID;

            if (pTaxID > 0 && pTaxPerc > 0)
                return pTaxID;
            else
                return SdlCache.ActiveVenue.PastelZeroTaxItemID;
        }
    }
}
