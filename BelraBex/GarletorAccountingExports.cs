// Toolbox Xero Sync 1.77
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;

using System.Security.Cryptography.X509Certificates;

using System.Net.Http;
using System.Net.Http.Headers;

using System.Resources;


using Microsoft.Win32;
#pragma warning disable 618


#if ! XAMARIN
using System.Web;
using CurrencyCodes;
#endif

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using System.Xml.XPath;
#if ! XAMARIN
using Ionic.Zip;
#endif

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Infrastructure.Common.Enums;

#if ! XAMARIN
#endif

// E-Voucher
#if ! XAMARIN
#endif

using Logging;




#if ! XAMARIN
using AutoMapper;
#endif

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        // Added pSupplierProducts
        private static bool Products(ref Newtonsoft.Json.Linq.JArray pObjList, ref string pMessage, bool pSupplierProducts = false)
        {
            pObjList = new Newtonsoft.Json.Linq.JArray();
            bool Result = true;
            Newtonsoft.Json.Linq.JObject objCategory = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JObject objClass = new Newtonsoft.Json.Linq.JObject();
            List<Newtonsoft.Json.Linq.JObject> List = new List<Newtonsoft.Json.Linq.JObject>();
            string lSQLStatement = "";
            try
            {
                if (pSupplierProducts)
                {
                    objClass = new Newtonsoft.Json.Linq.JObject();
                    objClass["Name"] = GarletorCache.ActiveVenue.PastelDeliveryCode;
                    objClass["Description"] = GarletorCache.ActiveVenue.PastelDeliveryDescription;
                    objClass["Active"] = true;
                    objClass["SupplierItem"] = false;
                    objClass["SupplierDiscItem"] = false;
                    objClass["SupplierDelItem"] = true;
                    objCategory = new Newtonsoft.Json.Linq.JObject();
                    objCategory["ID"] = SdlCache.ActiveVenue.AccountingSystem == (int)GarletorEnums.AccountingSystem.Xero ? 7 : 4;
                    objCategory["Description"] = "Expenses";
                    objClass["Category"] = objCategory;
                    objClass["ID"] = GarletorCache.ActiveVenue.PastelDeliveryID > 0 ? GarletorCache.ActiveVenue.PastelDeliveryID : 0;
                    objClass["InternalGuid"] = !GarletorCache.GuidIsNullOrEmpty(GarletorCache.ActiveVenue.PastelDeliveryGuid) ? GarletorCache.ActiveVenue.PastelDeliveryGuid : Guid.Empty;
                    List.Add(objClass);
                    objClass = new Newtonsoft.Json.Linq.JObject();
                    objClass["Name"] = GarletorCache.ActiveVenue.PastelSupDiscCode;
                    objClass["Description"] = GarletorCache.ActiveVenue.PastelSupDiscDescription;
                    objClass["Active"] = true;
                    objClass["SupplierItem"] = false;
                    objClass["SupplierDiscItem"] = true;
                    objClass["SupplierDelItem"] = false;
                    objCategory = new Newtonsoft.Json.Linq.JObject();
                    objCategory["ID"] = 4;
                    objCategory["Description"] = "Expenses";
                    objClass["Category"] = objCategory;
                    objClass["ID"] = GarletorCache.ActiveVenue.PastelSupDiscID > 0 ? GarletorCache.ActiveVenue.PastelSupDiscID : 0;
                    objClass["InternalGuid"] = !GarletorCache.GuidIsNullOrEmpty(GarletorCache.ActiveVenue.PastelSupDiscGuid) ? GarletorCache.ActiveVenue.PastelSupDiscGuid : Guid.Empty;
                    List.Add(objClass);
                }
                if (!pSupplierProducts)
                {
                    lSQLStatement = "SELECT GLAccount,GLAccountDescription,(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE ( (G.ProductID IS NOT NULL AND GarletorPastelMappings.ProductID=G.ProductID AND GarletorPastelMappings.CloseID IS NULL) OR (GarletorPastelMappings.LevyID=G.LevyID AND GarletorPastelMappings.CloseID IS NULL))),G.ProductID,G.LevyID,NULL,NULL,G.PosRevenueID,G.GLAccountTypeID,G.GLAccountType FROM GarletorGLCodes G WITH (NOLOCK) WHERE ProductID IS NOT NULL OR LevyID IS NOT NULL GROUP BY GLAccount,GLAccountDescription,G.ProductID,G.LevyID,G.PosRevenueID,G.GLAccountTypeID,G.GLAccountType";
                }
                else
                {
                    lSQLStatement = "SELECT GLAccount,GLAccountDescription,(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE ( ((GarletorGLCodes.Purchase_ProductID IS NOT NULL) AND (GarletorPastelMappings.Purchase_ProductID=GarletorGLCodes.Purchase_ProductID))) AND GarletorPastelMappings.CloseID IS NULL),Purchase_ProductID,NULL,NULL FROM GarletorGLCodes WITH (NOLOCK) WHERE Purchase_ProductID IS NOT NULL";
                }
                using (IDatabase lDatabase = DatabaseHandler.GetDatabaseHandler())
                {
                    lDatabase.CreateCommand(lSQLStatement, null);
                    // Don't respect the timeout settings as this query is extremely heavy.
                    lDatabase.SetCommandTimeout(0);
                    using (DbDataReader lReader = lDatabase.ExecuteReader().Result)
                    {
                        while (lReader.Read())
                        {
                            objClass = new Newtonsoft.Json.Linq.JObject();
                            objClass["Name"] = lDatabase.SQLGetString(lReader, 0).Result;
                            objClass["Description"] = lDatabase.SQLGetString(lReader, 1).Result;
                            objClass["Active"] = true;
                            objClass["SupplierItem"] = false;
                            objClass["SupplierDiscItem"] = false;
                            objClass["SupplierDelItem"] = false;
                            objCategory = new Newtonsoft.Json.Linq.JObject();

                            
                            if (pSupplierProducts)
                            {
                                // Added support for Xero
                                objCategory = new Newtonsoft.Json.Linq.JObject();
                                objCategory["ID"] = GarletorCache.ActiveVenue.AccountingSystem == 1 ? 2 : 5;
                                objCategory["Description"] = "Cost of Sales";
                                objClass["Category"] = objCategory;
                                objClass["Purchase_ProductID"] = lDatabase.SQLGetId(lReader, 3).Result;
                                objClass["Purchase_CategoryID"] = lDatabase.SQLGetId(lReader, 4).Result;
                                objClass["Purchase_SubCategoryID"] = lDatabase.SQLGetId(lReader, 5).Result;
                            }
                            else
                            {
                                // Added support for Xero
                                int lCategoryID = GarletorCache.ActiveVenue.AccountingSystem == 1 ? 1 : 16;
                                objCategory["ID"] = lReader.IsDBNull(8) ? lCategoryID : lDatabase.SQLGetId(lReader, 8).Result;
                                objCategory["Description"] = lReader.IsDBNull(9) ? "Sales" : lDatabase.SQLGetString(lReader, 9).Result;
                                objClass["Category"] = objCategory;
                                objClass["ProductID"] = lDatabase.SQLGetId(lReader, 3).Result;
                                objClass["LevyID"] = lDatabase.SQLGetId(lReader, 4).Result;
                                objClass["CategoryID"] = lDatabase.SQLGetId(lReader, 5).Result;
                                objClass["SubCategoryID"] = lDatabase.SQLGetId(lReader, 6).Result;
                                objClass["PosRevenueID"] = lDatabase.SQLGetId(lReader, 7).Result;
                            }

                            long lID = lDatabase.SQLGetLongId(lReader, 2).Result;
                            objClass["ID"] = lID > 0 ? lID : 0;     //We don't know if the sync will load the ID as an Int32 or an Int64 so parse as an Int64 to be safe...
                            List.Add(objClass);

                        }
                    }
                }

                if (SdlCache.ActiveVenue.AccountingSystem == (int)GarletorEnums.AccountingSystem.Xero)
                {
                    foreach (Newtonsoft.Json.Linq.JObject objJObject in List)
                    {
                        pObjList.Add(objJObject);
                    }
                    Result = true;
                }
                else
                {
                    //Send to Atom API
                    List<AddLinkStruct> LocalList = new List<AddLinkStruct>();
                    List<Newtonsoft.Json.Linq.JObject> jListAccounts = null;        //Default Accounts that were created
                    foreach (Newtonsoft.Json.Linq.JObject objJObject in List)
                    {
                        string lResult = "";
                        //Check if we have already created one
                        AddLinkStruct lFoundCode = LocalList.Find(G => G.GLAccount == objJObject["Name"].ToString());
                        if (string.IsNullOrEmpty(lFoundCode.GLAccount) && !getWebResponse("Account/Save", objJObject, ref lResult, 0, ref jListAccounts, true))        
                        {
                            Result = false;
                            if (!pMessage.Contains(lResult))
                            {
                                pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + lResult;
                            }
                        }
                        else
                        {
                            // Found that the code existed already so create it in out GarletorPastelMappings table and continue
                            if (!string.IsNullOrEmpty(lFoundCode.GLAccount))
                            {
                                AddLinkStruct lNew = initStruct();
                                lNew.UpdateFieldName = "Pastel_InternalID";
                                lNew.Pastel_InternalID = lFoundCode.Pastel_InternalID;
                                lNew.GLAccount = objJObject["Name"].ToString();
        
                                lNew.ProductID = objJObject["ProductID"] != null ? (int)objJObject["ProductID"] : -1;
                                lNew.CategoryID = objJObject["CategoryID"] != null ? (int)objJObject["CategoryID"] : -1;
                                lNew.SubCategoryID = objJObject["SubCategoryID"] != null ? (int)objJObject["SubCategoryID"] : -1;
                                lNew.LevyID = objJObject["LevyID"] != null ? (int)objJObject["LevyID"] : -1;
                                // Added Supplier Product support
                                lNew.Purchase_ProductID = objJObject["Purchase_ProductID"] != null ? (int)objJObject["Purchase_ProductID"] : -1;
                                lNew.Purchase_CategoryID = objJObject["Purchase_CategoryID"] != null ? (int)objJObject["Purchase_CategoryID"] : -1;
                                lNew.Purchase_SubCategoryID = objJObject["Purchase_SubCategoryID"] != null ? (int)objJObject["Purchase_SubCategoryID"] : -1;
        
                                // Added Revenue Category
                                lNew.PosRevenueID = objJObject["PosRevenueID"] != null ? (int)objJObject["PosRevenueID"] : -1;
                                if (!addLink(lNew))
                                    Result = false;
                            }

                            else
                            {
                                objClass = Newtonsoft.Json.Linq.JObject.Parse(lResult);
                                if (jListAccounts != null)
                                    if (!jListAccounts.Any(C => (long)C["ID"] == (long)objClass["ID"])) jListAccounts.Add(objClass);     //Add to our list so that child Jscript setup objects can poll existing Items

                                if ((bool) objJObject["SupplierItem"])
                                {
                                    GarletorCache.ActiveVenue.PastelSupplierItemID = (long) objClass["ID"];
                                    saveVenueDetail().Wait();
                                }
                                else if ((bool)objJObject["SupplierDiscItem"])
                                {
                                    GarletorCache.ActiveVenue.PastelSupDiscID = (long)objClass["ID"];
                                    saveVenueDetail().Wait();
                                }
                                else if ((bool)objJObject["SupplierDelItem"])
                                {
                                    GarletorCache.ActiveVenue.PastelDeliveryID = (long)objClass["ID"];
                                    saveVenueDetail().Wait();
                                }
                                else
                                {
                                    AddLinkStruct lNew = initStruct();
                                    lNew.UpdateFieldName = "Pastel_InternalID";
                                    lNew.Pastel_InternalID = (long) objClass["ID"];
                                    lNew.GLAccount = objJObject["Name"].ToString();

                                    lNew.ProductID = objJObject["ProductID"] != null ? (int)objJObject["ProductID"] : -1;
                                    lNew.CategoryID = objJObject["CategoryID"] != null ? (int)objJObject["CategoryID"] : -1;
                                    lNew.SubCategoryID = objJObject["SubCategoryID"] != null ? (int)objJObject["SubCategoryID"] : -1;
                                    lNew.LevyID = objJObject["LevyID"] != null ? (int)objJObject["LevyID"] : -1;
                                    lNew.Purchase_ProductID = objJObject["Purchase_ProductID"] != null ? (int)objJObject["Purchase_ProductID"] : -1;
                                    lNew.Purchase_CategoryID = objJObject["Purchase_CategoryID"] != null ? (int)objJObject["Purchase_CategoryID"] : -1;
                                    lNew.Purchase_SubCategoryID = objJObject["Purchase_SubCategoryID"] != null ? (int)objJObject["Purchase_SubCategoryID"] : -1;
                                    lNew.PosRevenueID =objJObject["PosRevenueID"] != null ? (int)objJObject["PosRevenueID"] : -1;
                                    LocalList.Add(lNew);
                                    if (!addLink(lNew))
                                        Result = false;
                                }
                            }
                        }
                    }

                }
                
            }
            catch (Exception lException)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", lException, false);
                Result = false;
            }
            return Result;
        }


        private static bool PaymentTypes(ref Newtonsoft.Json.Linq.JArray pObjList, ref string pMessage, bool pRetainedCreditOnly = false)
        {
            pObjList = new Newtonsoft.Json.Linq.JArray();
            bool Result = true;
            Newtonsoft.Json.Linq.JObject objClass = new Newtonsoft.Json.Linq.JObject();
            List<Newtonsoft.Json.Linq.JObject> List = new List<Newtonsoft.Json.Linq.JObject>();
            string lSQLStatement = "";
            try
            {
                using (IDatabase lDatabase = DatabaseHandler.GetDatabaseHandler())
                {
                    lSQLStatement = "SELECT GLAccount,GLAccountDescription,(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.PaymentTypeID=GarletorGLCodes.PaymentTypeID AND GarletorPastelMappings.CloseID IS NULL),(SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.PaymentTypeID=GarletorGLCodes.PaymentTypeID AND GarletorPastelMappings.CloseID IS NULL),PaymentTypeID,GLAccountType,GLAccountTypeID FROM GarletorGLCodes WITH (NOLOCK) WHERE PaymentTypeID IS NOT NULL";
                    // This is to be  more specific to only be Retained Credit which is ID #31
                    if (pRetainedCreditOnly)
                        lSQLStatement += " AND PaymentTypeID=" + (int)Infrastructure.Common.Enums.GarletorEnums.PosPayType.RetainedCredit;
                    
                    lDatabase.CreateCommand(lSQLStatement, null);
                    lDatabase.SetCommandTimeout(0);
                    using (DbDataReader lReader = lDatabase.ExecuteReader().Result)
                    {
                        while (lReader.Read())
                        {
                            objClass = new Newtonsoft.Json.Linq.JObject();
                            objClass["Name"] = lDatabase.SQLGetString(lReader, 0).Result;
                            objClass["XeroCode"] = objClass["Name"];
                            objClass["Description"] = lDatabase.SQLGetString(lReader, 1).Result;
                            objClass["BankName"] = objClass["Name"];
                            objClass["Active"] = true;
                            objClass["Default"] = false;

                            long lID = lDatabase.SQLGetLongId(lReader, 2).Result;
                            objClass["ID"] = lID > 0 ? lID : 0;             //We don't know if the sync will load the ID as an Int32 or an Int64 so parse as an Int64 to be safe...
                            objClass["InternalGuid"] = lDatabase.SQLGetGuid(lReader, 3).Result;     //We need to keep track of these locally as the API doesn't return it...
                            int lPaymentTypeID = lDatabase.SQLGetId(lReader, 4).Result;
                            objClass["PaymentTypeID"] = lPaymentTypeID;
                            bool lIsRefund = GarletorPaymentType.IsRefund(lPaymentTypeID);
                            objClass["IsRefund"] = lIsRefund;

                            // Any payment types other than pure refunds are not bank returns.
                            if (lIsRefund || SdlCache.ActiveVenue.AccountingSystem == (int)GarletorEnums.AccountingSystem.Xero)
                            {
                                string lGLAccountType = lDatabase.SQLGetString(lReader, 5).Result;
                                int lGLAccountTypeID = lDatabase.SQLGetId(lReader, 6).Result;
                                if (SdlCache.ActiveVenue.AccountingSystem == (int)GarletorEnums.AccountingSystem.Xero || (!string.IsNullOrEmpty(lGLAccountType) && lGLAccountType.ToLower() != "bank"))
                                {
                                    Newtonsoft.Json.Linq.JObject objCategory = new Newtonsoft.Json.Linq.JObject();
                                    objCategory["ID"] = lGLAccountTypeID > 0 ? (int)lGLAccountTypeID : 1;
                                    objCategory["Description"] = !string.IsNullOrEmpty(lGLAccountType) ? lGLAccountType : "Bank";
                                    objClass["Category"] = objCategory;
                                }
                                else
                                {
                                    //Don't respect pure refunds
                                    objClass["IsRefund"] = false;
                                }
                            }

                            List.Add(objClass);
                        }
                    }

                    if (!pRetainedCreditOnly)
                    {
                        //Also add the expense accounting code
                        lSQLStatement = "SELECT GLAccount,GLAccountDescription,(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.ExpenseTypeID=GarletorGLCodes.ExpenseTypeID AND GarletorPastelMappings.CloseID IS NULL),(SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.ExpenseTypeID=GarletorGLCodes.ExpenseTypeID AND GarletorPastelMappings.CloseID IS NULL),ExpenseTypeID FROM GarletorGLCodes WITH (NOLOCK) WHERE ExpenseTypeID IS NOT NULL AND ExpenseTypeID = " + 6;
                        lDatabase.CreateCommand(lSQLStatement, null);
                        lDatabase.SetCommandTimeout(0);
                        using (DbDataReader lReader = lDatabase.ExecuteReader().Result)
                        {
                            if (lReader.Read())
                            {
                                int lExpenseTypeID = lDatabase.SQLGetId(lReader, 4).Result;
                                objClass = new Newtonsoft.Json.Linq.JObject();
                                objClass["Name"] = lDatabase.SQLGetString(lReader, 0).Result;
                                objClass["Description"] = lDatabase.SQLGetString(lReader, 1).Result;
                                objClass["BankName"] = objClass["Name"];
                                objClass["XeroCode"] = objClass["Name"];
                                objClass["Active"] = true;
                                objClass["Default"] = false;
                                objClass["CommissionPaid"] = true;

                                long lID = lDatabase.SQLGetLongId(lReader, 2).Result;
                                objClass["ID"] = lID > 0 ? lID : 0;             //We don't know if the sync will load the ID as an Int32 or an Int64 so parse as an Int64 to be safe...
                                objClass["InternalGuid"] = lDatabase.SQLGetGuid(lReader, 3).Result;     //We need to keep track of these locally as the API doesn't return it...
                                objClass["ExpenseTypeID"] = lExpenseTypeID;
                                List.Add(objClass);
                            }
                        }
                    }
                }

                if (SdlCache.ActiveVenue.AccountingSystem == (int)GarletorEnums.AccountingSystem.Xero)
                {
                    foreach (Newtonsoft.Json.Linq.JObject objJObject in List)
                    {
                        pObjList.Add(objJObject);
                    }
                    Result = true;
                }
                else
                {
                    //Send to Atom API

                    List<AddLinkStruct> LocalList = new List<AddLinkStruct>();
                    List<Newtonsoft.Json.Linq.JObject> jListAccounts = null;            //Default Accounts & Banks that were created
                    List<Newtonsoft.Json.Linq.JObject> jListBanks = null;
                    foreach (Newtonsoft.Json.Linq.JObject objJObject in List)
                    {
                        string lResult = "";
                        //Check if we have already created one
                        AddLinkStruct lFoundCode = LocalList.Find(G => G.GLAccount == objJObject["Name"].ToString());
                        bool isRefund = objJObject["IsRefund"] != null && (bool)objJObject["IsRefund"];
                        // Added the isRefund && string.IsNullOrEmpty(lfoundCode...
                        if (isRefund && string.IsNullOrEmpty(lFoundCode.GLAccount) && !getWebResponse("Account/Save", objJObject, ref lResult, 0, ref jListAccounts, true))
                        {
                            Result = false;
                            if (!pMessage.Contains(lResult))
                                pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + lResult;
                        }
                        else if (!isRefund && string.IsNullOrEmpty(lFoundCode.GLAccount) && !getWebResponse("BankAccount/Save", objJObject, ref lResult, 0, ref jListBanks, true))
                        {
                            Result = false;
                            if (!pMessage.Contains(lResult))
                                pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + lResult;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(lFoundCode.GLAccount))
                            {
                                AddLinkStruct lNew = initStruct();
                                lNew.UpdateFieldName = "Pastel_InternalID";
                                lNew.Pastel_InternalID = lFoundCode.Pastel_InternalID;
                                lNew.GLAccount = objJObject["Name"].ToString();

                                lNew.PaymentTypeID = objJObject["PaymentTypeID"] != null ? (int)objJObject["PaymentTypeID"] : -1;
                                lNew.ExpenseTypeID = objJObject["ExpenseTypeID"] != null ? (int)objJObject["ExpenseTypeID"] : -1;
                                if (!addLink(lNew))
                                    Result = false;
                            }
                            else
                            {
                                objClass = Newtonsoft.Json.Linq.JObject.Parse(lResult);
                                if (isRefund)
                                {
                                    if (jListAccounts != null)
                                        if (!jListAccounts.Any(C => (long)C["ID"] == (long)objClass["ID"])) jListAccounts.Add(objClass);     //Add to our list so that child Jscript setup objects can poll existing Items                            
                                }
                                else
                                {
                                    if (jListBanks != null)
                                        if (!jListBanks.Any(C => (long)C["ID"] == (long)objClass["ID"])) jListBanks.Add(objClass);
                                }
                                AddLinkStruct lNew = initStruct();
                                lNew.UpdateFieldName = "Pastel_InternalID";
                                lNew.Pastel_InternalID = (long)objClass["ID"];
                                lNew.GLAccount = objJObject["Name"].ToString();

                                lNew.PaymentTypeID = objJObject["PaymentTypeID"] != null ? (int)objJObject["PaymentTypeID"] : -1;
                                lNew.ExpenseTypeID = objJObject["ExpenseTypeID"] != null ? (int)objJObject["ExpenseTypeID"] : -1;
                                LocalList.Add(lNew);
                                if (!addLink(lNew))
                                    Result = false;
                            }
                        }
                    }

                }
            }
            catch (Exception lException)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", lException, false);
                Result = false;
            }
            return Result;
        }
    }
}
