/*
 * Reads accounting setup from the external Pastel service and the local database, and pushes
 * revenue-centre analysis categories back to Pastel. GetAccountCategories and GetAnalysisTypes act
 * only when the venue's AccountingSystem is 1. They load credentials, wait on RateLimiter, send a
 * GET request and turn the JSON Results array into a list. On an exception they log it and return
 * whatever was built so far. LoadRevCentreMapping reads revenue centres with their GL accounts and
 * Pastel mappings from SQL. AnalysisCategories builds category objects from GL codes; when
 * posting, it merges them with Pastel's existing categories, saves the analysis type and writes
 * the returned IDs back through addLink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data.Common;
using System.Data;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Logging;
using BelraBex.Utils;
using Newtonsoft.Json;
using System.Web;
using CurrencyCodes;
using System.Threading.Tasks;


namespace BelraBex
{
public partial class SdlAccountingExports
{	

/// <summary>
/// Returns Pastel account categories plus a synthetic "Bank" entry, and reports problems through
/// pMessage rather than by throwing.
/// </summary>
public static List<Infrastructure.Common.Structs.AccountingCategory> GetAccountCategories(ref string pMessage)
{
    List<AccountingCategory> objList = new List<AccountingCategory>();

    // For any other accounting system the list comes back empty and pMessage is left untouched.
    if (SdlCache.ActiveVenue.AccountingSystem != 1) return objList; // External Pastel only

    try
    {
        string userName = "", password = "";
        getCredentials(out userName, out password);
        if (SdlCache.ActiveVenue.AccountingSystem == 1) RateLimiter.WaitUntilLimit();
        string responseString = Utils.WebRequests.DoWebRequest(new Utils.WebRequests.RequestStruct()
        {
            Method = "GET",
            AuthorizeHeader = true,
            UserName = userName,
            Password = password,
            URL = getURL() + "AccountCategory/Get?apikey=" + getAPIKey() + "&companyid=" + SdlCache.ActiveVenue.PastelCompanyID.ToString(),
            LogType = LordaliaLogType.CedarEODExport

        }, true);
        if (!string.IsNullOrEmpty(responseString))
        {
            // A body that does not start with "{" is taken as error text. It is appended on a new
            // line unless pMessage already contains it: "A" plus "B" gives "A\nB", and "B" is not
            // added twice.
            if (!responseString.StartsWith("{"))
            {
                if (!pMessage.Contains(responseString)) pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + responseString;
            }
            else
            {
                Newtonsoft.Json.Linq.JObject objJson = Newtonsoft.Json.Linq.JObject.Parse(responseString);
                // The parsed JSON must have a Results array; if it is missing, the exception is
                // handled by the catch below.
                foreach (Newtonsoft.Json.Linq.JObject obj in objJson["Results"].GetArray())
                {
                    objList.Add(new AccountingCategory()
                    {
                        Description = obj["Description"].GetValue<string>(),
                        ID = obj["ID"].GetValue<int>()
                    });
                }
                //Add 1 extra for plain old 'bank'
                objList.Add(new AccountingCategory()
                {
                    Description = "Bank",
                    ID = -1
                });
            }
        }
    }
    catch (Exception exc)
    {
        // An exception replaces pMessage outright, so any text appended earlier is lost.
        pMessage = exc.Message;
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CedarEODExport, "", exc, false, LordaliaLogCategory.UserInterface);
    }

    return objList;
}

/// <summary>
/// Wraps the current Pastel analysis types, as GetAnalysisTypes returns them, in an
/// AnalysisMappings object.
/// </summary>
public static AnalysisMappings GetAnalysisMappings()
{
    return new AnalysisMappings(){
        AnalysisTypes = GetAnalysisTypes()
    };
}

/// <summary>
/// Fetches every Pastel analysis type with its nested categories. An empty list means a non-Pastel
/// system, a failed call or no types.
/// </summary>
public static List<Infrastructure.Common.Structs.AnalysisType> GetAnalysisTypes()
{
    List<AnalysisType> objList = new List<AnalysisType>();

    if (SdlCache.ActiveVenue.AccountingSystem != 1) return objList; // External Pastel only

    try
    {
        string userName = "", password = "";
        getCredentials(out userName, out password);
        if (SdlCache.ActiveVenue.AccountingSystem == 1) RateLimiter.WaitUntilLimit();
        string responseString = WebRequests.DoWebRequest(new WebRequests.RequestStruct()
        {
            Method = "GET",
            AuthorizeHeader = true,
            UserName = userName,
            Password = password,
            URL = getURL() + "AnalysisType/Get?apikey=" + getAPIKey() + "&companyid=" + SdlCache.ActiveVenue.PastelCompanyID.ToString(),
            LogType = LordaliaLogType.CedarEODExport

        }, true);
        // Unlike GetAccountCategories, a non-JSON body is ignored silently and yields an empty
        // list.
        if (!string.IsNullOrEmpty(responseString) && responseString.StartsWith("{"))
        {
            JObject objJson = JObject.Parse(responseString);
            foreach (Newtonsoft.Json.Linq.JObject obj in objJson["Results"].GetArray())
            {
                AnalysisType newType = new AnalysisType()
                {
                    Description = obj["Description"].GetValue<string>(),
                    ID = obj["ID"].GetValue<Int64>(),
                    Active = obj["Active"].GetValue<bool>(),
                    AnalysisCategories = new List<AnalysisCategory>()
                };

                // Each type object must carry an AnalysisCategories array. The category's
                // AnalysisTypeId is kept as a string, while the IDs are read as Int64.
                foreach (Newtonsoft.Json.Linq.JObject AC in obj["AnalysisCategories"].GetArray())
                {
                    newType.AnalysisCategories.Add(new AnalysisCategory()
                    {
                        AnalysisTypeID = AC["AnalysisTypeId"].GetValue<string>(),
                        Description = AC["Description"].GetValue<string>(),
                        ID = AC["ID"].GetValue<Int64>()
                    });
                }

                // Normalises a null description to empty, so later description comparisons and
                // ToString calls do not see null.
                if (newType.Description == null) newType.Description = String.Empty;

                objList.Add(newType);
            }
        }
    }
    catch (Exception exc)
    {
        // Only logged; callers cannot tell a failure from an empty result, and types added before
        // the exception are still returned.
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CedarEODExport, "", exc, false, LordaliaLogCategory.UserInterface);
    }
    return objList;
}

/// <summary>
/// Loads revenue centres with their GL account, Pastel internal ID and mapping GUID. Active centres
/// are always listed. Inactive ones are listed only if a transaction links them to a sales recon,
/// month end or accounting export that passes the filters built below.
/// </summary>
public static async Task<List<Infrastructure.Common.Structs.RevCentreMappingModel>> LoadRevCentreMapping()
{
    List<RevCentreMappingModel> mappings = new List<RevCentreMappingModel>();
    try
    {
        //20/09/17 - If export system is not External Pastel, then this only caters for regular Revenue Centres and Void Revenue Centres in Cloud Tills
        //           If there are no exports or month ends in progress we do not consider deactivated revenue centres
        //           And if there are exports the Revenue centre must have been used in the exports
        bool loadAll = SdlCache.ActiveVenue.AccountingSystem == 3 ||
                       SdlCache.ActiveVenue.AccountingSystem == 4 ||
                       SdlCache.ActiveVenue.AccountingSystem == 0;
        // Each fragment starts as "linked to this kind of record". Unless loadAll is set, it is
        // narrowed to unexported records of that kind, and only while no record of the other two
        // kinds has been exported.
        string tranTable = "(T.SalesReconID IS NOT NULL";
        string monthEndsTable = "(T.MonthEndID IS NOT NULL";
        string exportsTable = "(T.Pastel_ExportID IS NOT NULL";
        string joinTable = string.Empty;
        string SQL1 = string.Empty;
        if (!loadAll)
        {
            // These CTEs collect the IDs of sales recons, month ends and accounting exports that
            // have a DateExported. They are used both for per-row LEFT JOINs and for NOT EXISTS
            // checks across the whole table.
            SQL1 = @"WITH SalesReconCheck AS (
								SELECT DISTINCT SalesReconID 
								FROM SdSalesRecon WITH (NOLOCK) 
								WHERE DateExported IS NOT NULL
							),
							MonthEndsCheck AS (
								SELECT DISTINCT MonthEndID 
								FROM SdlMonthEnds WITH (NOLOCK) 
								WHERE DateExported IS NOT NULL
							),
							AccountingExportsCheck AS (
								SELECT DISTINCT AccountingExportID 
								FROM SdlAccountingExports WITH (NOLOCK) 
								WHERE DateExported IS NOT NULL
							)";
            // A NULL from one of these LEFT JOINs means the transaction's linked record has not
            // been exported.
            joinTable = @"LEFT JOIN MonthEndsCheck M WITH (NOLOCK) ON M.MonthEndID=T.MonthEndID
							  LEFT JOIN SalesReconCheck D WITH (NOLOCK) ON D.SalesReconID=T.SalesReconID
							  LEFT JOIN AccountingExportsCheck A WITH (NOLOCK) ON A.AccountingExportID=T.Pastel_ExportID";
            //Sales Recon check
            tranTable += @" AND D.SalesReconID IS NULL " +
                         @" AND NOT EXISTS(SELECT A1.AccountingExportID FROM AccountingExportsCheck A1 WITH (NOLOCK))" +
                         @" AND NOT EXISTS(SELECT M1.MonthEndID FROM MonthEndsCheck M1 WITH (NOLOCK))";
            //Month End Check
            monthEndsTable += @" AND M.MonthEndID IS NULL " +
                              @" AND NOT EXISTS(SELECT A1.AccountingExportID FROM AccountingExportsCheck A1 WITH (NOLOCK))" +
                              @" AND NOT EXISTS(SELECT D1.SalesReconID FROM SalesReconCheck D1 WITH (NOLOCK))";
            //Exports Check
            exportsTable += @" AND A.AccountingExportID IS NULL " +
                            @" AND NOT EXISTS(SELECT M1.MonthEndID FROM MonthEndsCheck M1 WITH (NOLOCK))" +
                            @" AND NOT EXISTS(SELECT D1.SalesReconID FROM SalesReconCheck D1 WITH (NOLOCK))";
        }
        // Closes the parentheses opened in the initial fragments, so each condition stays grouped
        // whether or not the narrowing was added.
        tranTable += ")";
        monthEndsTable += ")";
        exportsTable += ")";
        // SQL1 is empty when loadAll is set, so the statement then starts directly at SELECT. The
        // transaction join produces one row per transaction, and GROUP BY folds them back to one
        // row per revenue centre and mapping combination.
        string SQL = SQL1 + @" 
						 SELECT
						 RC.PosRevenueID
						,RC.Name
						,G.GLAccount
						,PM.Pastel_InternalID
						,PM.InternalGUID
						,RC.IsActive
						 FROM SdlPOSRevenueCentres RC WITH (NOLOCK)
						 LEFT JOIN SdlGLCodes G WITH (NOLOCK) ON G.PosRevenueID=RC.PosRevenueID
						 LEFT JOIN SdlPastelMappings PM WITH (NOLOCK) ON PM.PosRevenueID=RC.PosRevenueID
						 LEFT JOIN SdTransactions T WITH (NOLOCK) ON T.RevenueCentreID=RC.PosRevenueID
						 " + joinTable + @"
						 WHERE ((RC.IsActive=" + DatabaseHandler.SQLBoolean(true) + @")
						 OR ((RC.IsActive=" + DatabaseHandler.SQLBoolean(false) + ") AND (T.RevenueCentreID IS NOT NULL) AND ((" + exportsTable + ") OR (" + tranTable + ") OR (" + monthEndsTable + @"))
						))
						GROUP BY RC.PosRevenueID,RC.Name,G.GLAccount,PM.Pastel_InternalID,PM.InternalGUID,RC.IsActive";
        using (var DB = DatabaseHandler.GetDatabaseHandler(""))
        {
            DB.CreateCommand(SQL);
            DB.SetCommandTimeout(0);
            using (DbDataReader SQLdta = await DB.ExecuteReader(true))
            {
                while (await SQLdta.ReadAsync())
                {
                    RevCentreMappingModel mapping = new RevCentreMappingModel();
                    // Columns are read by ordinal, so this order must match the SELECT list above.
                    mapping.PosRevenueID = await DB.SQLGetId(SQLdta, 0);
                    mapping.Name = await DB.SQLGetString(SQLdta, 1);
                    mapping.GLAccount = await DB.SQLGetString(SQLdta, 2);
                    mapping.AccountingID = await DB.SQLGetLongId(SQLdta, 3);
                    // The GUID is stored as its string form.
                    mapping.InternalGUID = (await DB.SQLGetGuid(SQLdta,4)).ToString();
                    mapping.IsActive = await DB.SQLGetBoolean(SQLdta, 5);
                    mappings.Add(mapping);
                }
            }
        }
    }
    catch (Exception exc)
    {
        // Only logged; the mappings read before the failure are still returned.
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CedarEODExport, "", exc, false, LordaliaLogCategory.UserInterface);
    }
    return mappings;
}

/// <summary>
/// Builds one JSON category per GL code row into pObjList. With pPost set, it also syncs those
/// categories with the venue's Pastel analysis type and saves the returned Pastel IDs locally.
/// Returns false if mapping, saving or linking fails; pMessage carries the reason.
/// </summary>
private static bool AnalysisCategories(ref JArray pObjList, ref string pMessage, bool pPost = false)
{
    // pObjList is always replaced with a fresh array, so the caller's earlier contents are
    // discarded.
    pObjList = new JArray();
    var JanalysisArray = new JArray();
    bool retValue = true;
    Newtonsoft.Json.Linq.JObject objLordalia = new Newtonsoft.Json.Linq.JObject();
    try
    {
        // The WHERE on G.PosRevenueID keeps only rows that have a GL code, so mappings without a
        // GL code are dropped.
        string SQL = @"SELECT G.PosRevenueID,G.GLAccount,M.Pastel_InternalID,M.InternalGUID FROM SdlGlCodes G WITH (NOLOCK) " +
            "FULL OUTER JOIN SdlPastelMappings M WITH (NOLOCK) ON M.PosRevenueID=G.PosRevenueID WHERE G.PosRevenueID IS NOT NULL " +
            "GROUP BY G.PosRevenueID,G.GLAccount,M.Pastel_InternalID,M.InternalGUID";
        using (var DB = DatabaseHandler.GetDatabaseHandler(""))
        {
            DB.CreateCommand(SQL);
            DB.SetCommandTimeout(0);
            // The async reader calls are blocked on with .Result, so this method stays
            // synchronous.
            using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
            {
                while (SQLdta.Read())
                {
                    objLordalia = new Newtonsoft.Json.Linq.JObject();
                    objLordalia["PosRevenueID"] = DB.SQLGetId(SQLdta, 0).Result;
                    objLordalia["Description"] = DB.SQLGetString(SQLdta, 1).Result;
                    Int64 PastelID = DB.SQLGetLongId(SQLdta, 2).Result;
                    // A missing or non-positive Pastel ID is stored as 0. Later steps treat 0 as
                    // "not yet known to Pastel".
                    objLordalia["ID"] = PastelID <= 0 ? 0 : PastelID;
                    objLordalia["InternalGUID"] = DB.SQLGetGuid(SQLdta, 3).Result.ToString();
                    // Every category is tagged with the venue's configured analysis type ID.
                    objLordalia["AnalysisTypeID"] = SdlCache.ActiveVenue.AccountingAnalysisTypeID;
                    JanalysisArray.Add(objLordalia);
                }
            }
        }
        // Without pPost, the local categories are returned unchanged and nothing is sent to
        // Pastel.
        if (!pPost)
        {
            //populate the exports object with the AnalysisCategories
            foreach (var obj in JanalysisArray)
            {
                pObjList.Add(obj);
            }
        }
        else //Sync the Categories with Pastel
        {
            // Syncing needs a mapped analysis type; without one, nothing is fetched or posted.
            if (string.IsNullOrEmpty(SdlCache.ActiveVenue.AccountingAnalysisTypeID))
            {
                pMessage = "Revenue Centre Analysis type not mapped";
                retValue = false;
            }
            else
            {
                //get all registered AnalysisTypes and categories
                List<AnalysisType> AnalysisTypeList = GetAnalysisTypes();
                //match them to whatever is mapped
                if (!SdlCache.ListIsNullOrEmpty(AnalysisTypeList))
                {
                    // Matches the configured type by comparing the Int64 ID as a string against
                    // the stored ID.
                    Infrastructure.Common.Structs.AnalysisType currentAnalysisType = AnalysisTypeList.Find(T => T.ID.ToString() == SdlCache.ActiveVenue.AccountingAnalysisTypeID);
                    //loop through lordalia AC's
                    foreach (Newtonsoft.Json.Linq.JObject obj in JanalysisArray)
                    {
                        // First pass: fill in or correct each local category's Pastel ID using the
                        // remote categories of that type.
                        long pastelID = (long)obj["ID"];
                        // For an unknown ID, a remote category with the same description supplies
                        // its ID when that ID is above zero.
                        if (pastelID <= 0)
                        {
                            //look for analype by description first
                            Infrastructure.Common.Structs.AnalysisCategory currentAnalysisCategory = currentAnalysisType.AnalysisCategories
                                .Find(AC => AC.Description == obj["Description"].ToString());
                            if (currentAnalysisCategory.ID > 0)
                                obj["ID"] = currentAnalysisCategory.ID;
                        }
                        else
                        {
                            // For a known ID, the remote category is looked up by ID first.
                            Infrastructure.Common.Structs.AnalysisCategory currentAnalysisCategory = currentAnalysisType.AnalysisCategories
                                 .Find(AC => AC.ID == pastelID);
                            // If the ID is not found remotely, the match falls back to
                            // description. With no match, the ID is reset to 0, so Pastel can
                            // create the category again.
                            if (currentAnalysisCategory.ID <= 0)
                            {
                                currentAnalysisCategory = currentAnalysisType.AnalysisCategories
                                .Find(AC => AC.Description == obj["Description"].ToString());
                                obj["ID"] = currentAnalysisCategory.ID <= 0 ? 0 : currentAnalysisCategory.ID;
                            }
                        }
                    }
                    //add any missing categories from pastel
                    for (int n = 0; n < currentAnalysisType.AnalysisCategories.Count; n++)
                    {
                        // Second pass: remote categories that match no local entry by description
                        // or by ID are appended.
                        bool found = false;
                        foreach (var obj in JanalysisArray)
                        {
                            if (currentAnalysisType.AnalysisCategories[n].Description == obj["Description"].ToString())
                            {
                                found = true;
                                break;
                            }
                            if (currentAnalysisType.AnalysisCategories[n].ID == (long)obj["ID"])
                            {
                                found = true;
                                break;
                            }

                        }
                        if (!found)
                        {
                            // Appended entries carry PosRevenueID -1, since they belong to no
                            // local revenue centre. Example: remote "Bar" with ID 7 and no local
                            // "Bar" or ID 7 becomes {Description:"Bar", ID:7, PosRevenueID:-1}.
                            JanalysisArray.Add(new Newtonsoft.Json.Linq.JObject
                            {
                                ["Description"] = currentAnalysisType.AnalysisCategories[n].Description,
                                ["AnalysisTypeID"] = SdlCache.ActiveVenue.AccountingAnalysisTypeID,
                                ["ID"] = currentAnalysisType.AnalysisCategories[n].ID,
                                ["PosRevenueID"] = -1
                            });
                        }
                    }
                }

                // Local rows come first in JanalysisArray, so a local category wins over an
                // appended remote one with the same description.
                foreach (var obj in JanalysisArray)
                {
                    //Skip any duplicate descriptions
                    if (!pObjList.Any(obj1 => obj1["Description"].ToString() == obj["Description"].ToString()))
                        pObjList.Add(obj);
                }

                //prepare analysisCategoryObject
                string lstrResult = "";
                // The whole analysis type, including every deduplicated category, is sent in a
                // single save request.
                var objAnalyType = new Newtonsoft.Json.Linq.JObject
                {
                    ["ID"] = SdlCache.ActiveVenue.AccountingAnalysisTypeID,
                    ["Active"] = true,
                    ["Description"] = SdlCache.ActiveVenue.AccAnalysisTypeDescription,
                    ["AnalysisCategories"] = pObjList

                };

                #region Cloud
                // On failure, lstrResult holds the error text. It is appended to pMessage with the
                // same no-repeat rule used in GetAccountCategories.
                if (!getWebResponse("AnalysisType/Save", objAnalyType, ref lstrResult))
                {
                    retValue = false;
                    if (!pMessage.Contains(lstrResult)) pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + lstrResult;
                }
                else
                {
                    //UPDATE lordalia with new ID
                    Newtonsoft.Json.Linq.JObject objClass = Newtonsoft.Json.Linq.JObject.Parse(lstrResult);
                    // The saved response must return the type's ID; without it, none of the
                    // category IDs are written back.
                    if (objClass["ID"].IsNullOrEmpty())
                    {
                        pMessage = "Could not map AnalysisType object";
                        retValue = false;
                    }
                    else
                    {
                        // Returned categories without an ID are skipped.
                        if (!objClass["AnalysisCategories"].IsNullOrEmpty())
                            foreach (Newtonsoft.Json.Linq.JObject AC in objClass["AnalysisCategories"].GetArray())
                            {
                                if (!AC["ID"].IsNullOrEmpty())
                                {
                                    // The link writes the returned ID into Pastel_InternalID for
                                    // the revenue centre that owns this description.
                                    var linkStruct = initStruct();
                                    linkStruct.UpdateFieldName = "Pastel_InternalID";
                                    linkStruct.GLAccount = AC["Description"].ToString();
                                    linkStruct.Pastel_InternalID = (long)AC["ID"];
                                    // Every JanalysisArray entry with the same description is
                                    // linked, including appended remote entries whose PosRevenueID
                                    // is -1 and any duplicates dropped from pObjList.
                                    foreach (Newtonsoft.Json.Linq.JObject obj in JanalysisArray) //match the Revenue Centre ID
                                    {
                                        if (obj["Description"].ToString() == AC["Description"].ToString())
                                        {
                                            // A failed link sets the message and false result but
                                            // does not stop the remaining links.
                                            linkStruct.PosRevenueID = (int)obj["PosRevenueID"];
                                            if (!addLink(linkStruct))
                                            {
                                                pMessage = "Could not map AnalysisCategory object";
                                                retValue = false;
                                            }
                                        }
                                        //else object ID returned does not match what was sent
                                        //no way to correct but overwrite the ID on LordaliaPOS next time we post an export
                                    }
                                }
                            }
                    }
                }
                #endregion
            }
        }
    }
    catch (Exception exc)
    {
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CedarEODExport, "", exc, false, LordaliaLogCategory.UserInterface);
        // Any exception, including from the blocking reads or the JSON parsing, makes the whole
        // sync report failure. pMessage is not updated here.
        retValue = false;
    }
    return retValue;
}
}
}
