/*
 * Validates data before it goes to an external accounting service and posts single JSON records to
 * that service. ValidateAccountData and CheckDuplicateTypes read the account, contact, levy,
 * expense-type and payment-type data and return true only when they find nothing to report;
 * otherwise they put a readable report in the out string. getWebResponse posts one record when the
 * active venue's AccountingSystem is 1 and returns the response body, or an error text, through
 * pResponse. All three methods read their settings from SdlCache.ActiveVenue. Results come back as
 * a bool plus a message string, and most failures do not surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns true when the POST produced a non-empty body, or when a tax type already has an
        /// ID and no request is sent. Returns false when no URL was built, when the body is empty,
        /// or when any WebException occurs. In every case pResponse holds either the body or an
        /// error text. Only WebException is caught here, so any other exception reaches the caller.
        /// The codes list is only passed on to getSageID.
        /// </summary>
        private static bool getWebResponse(
            string pRequestUrl,
            JObject pOriginalData,
            ref string pResponse,
            Int32 pExportID,
            ref List<JObject> codes,
            bool pCheckDuplicate = false)
        {
            // The flag has an inverted meaning: true means failure, and the return statement flips
            // it. It starts as true, so the catch path returns false unless something changes it.
            bool wResult = true;
            JObject wData = default(JObject);

            try
            {
                pResponse = "";
                string wRequesturl = "";
                
                // This sets TLS 1.2 on the process-wide ServicePointManager before any request is
                // created, so it affects every later HttpWebRequest as well.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Only AccountingSystem 1 builds a URL. For any other value wRequesturl stays
                // empty and the method returns false below without sending anything.
                if (SdlCache.ActiveVenue.AccountingSystem == 1)
                {
                    RateLimiter.WaitUntilLimit();

                    // wData is a reference to the caller's JObject, not a copy. The trimming and
                    // the ID assignment below are therefore visible in pOriginalData afterwards.
                    wData = pOriginalData;
                    if (wData["Name"] != null)
                        wData["Name"] = wData["Name"].ToString().Trim();
                    if (wData["Description"] != null)
                        wData["Description"] = wData["Description"].ToString().Trim();

                    wRequesturl = getURL() + pRequestUrl + "?apikey=" + getAPIKey() + "&companyid=" + SdlCache.ActiveVenue.PastelCompanyID;

                    wData["ID"] = getSageID(wData, pRequestUrl, pCheckDuplicate, ref codes);

                    // For a TaxType path with a non-zero ID, nothing is posted. The updated record
                    // is returned as the response, and the method reports success.
                    if ((Convert.ToInt64(wData["ID"]) != 0) && pRequestUrl.StartsWith("TaxType/"))
                    {
                        pResponse = wData.ToString();
                        return true; //<== EXIT WITHOUTE CALLING SGA FOR TAX TYPES
                    }
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // An empty URL means the AccountingSystem 1 branch did not run, so there is
                // nowhere to post.
                if (String.IsNullOrEmpty(wRequesturl))
                    return false;
                HttpWebRequest wRequest = (HttpWebRequest)WebRequest.Create(wRequesturl);
                string username;
                string password;
                getCredentials(out username, out password);


                wRequest.KeepAlive = false;
                // The timeout is in milliseconds, so 100000 gives the call 100 seconds for the
                // request and the response.
                wRequest.Timeout = 100000;
                wRequest.Method = "POST";
                String wJsonData = "";
                if (wData != null)
                {
                    // The empty catch stops a logging failure from aborting the export request.
                    try
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Integration, "RequestUrl: " + pRequestUrl);
                        if (wData != null)
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Integration, "RequestData: " + wData?.ToString());
                    }
                    catch { }

                    wJsonData = JsonConvert.SerializeObject(wData);

                    // This is HTTP Basic authentication: the Base64 form of the UTF-8 bytes of
                    // "username:password". The header is added only when there is data to send.
                    wRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
                    wRequest.ContentType = "application/json";
                }

                if (!String.IsNullOrEmpty(wJsonData))
                {
                    // This makes a single pass over the whole serialized JSON, string values
                    // included. Three spaces become two, and four become two, so longer runs are
                    // shortened but not fully collapsed.
                    wJsonData = wJsonData.Replace("  ", " ");
                    byte[] data = new UTF8Encoding().GetBytes(wJsonData);
                    // HttpWebRequest needs ContentLength set before GetRequestStream is called.
                    // The length counts UTF-8 bytes, not characters.
                    wRequest.ContentLength = data.Length;
                    using (Stream stream = wRequest.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                // For 4xx and 5xx statuses HttpWebRequest throws a WebException here instead of
                // returning. Those cases are handled in the catch block.
                using (WebResponse response = wRequest.GetResponse())
                {
                    if (response != null)
                    {
                        using (var dataStream = response.GetResponseStream())
                        {
                            if (dataStream != null)
                            {
                                using (StreamReader reader = new StreamReader(dataStream))
                                {
                                    pResponse = reader.ReadToEnd();
                                }
                            }
                        }
                    }
                }

                try
                {
                    if (!String.IsNullOrEmpty(pResponse))
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Integration, "ResponseData: " + pResponse);
                    }
                }
                catch { }

                // On AccountingSystem 1, a body carrying the 401 text is replaced with a
                // credentials message. The body is still non-empty, so the method still returns
                // true.
                if ((SdlCache.ActiveVenue.AccountingSystem == 1) && (pResponse.Contains("The remote server returned an error: (401) Unauthorized.")))
                {
                    pResponse = "Your Sage username and/or password is incorrect.";
                }

                // An empty body counts as failure, so a successful call must return some content.
                wResult = ( String.IsNullOrEmpty(pResponse));
            }
            catch (WebException webException)
            {
                // wErrorResponse becomes the text returned to the caller, while wMessage is the
                // more detailed text that goes to the log.
                string wErrorResponse = "";
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Integration, "RequestUrl: " + pRequestUrl);
                string wMessage = string.Empty;
                if (webException.Response != null)
                {
                    HttpWebResponse response = (HttpWebResponse)webException.Response;
                    if (response != null)
                    {
                        // The status description is preferred; when it is empty, the status code
                        // name, such as Unauthorized, is used instead.
                        if (String.IsNullOrEmpty(response.StatusDescription))
                        {
                            wErrorResponse = response.StatusCode.ToString();
                            wMessage = "StatusCode: " + response.StatusCode.ToString();
                        }
                        else
                        {
                            wErrorResponse = response.StatusDescription;
                            wMessage = "StatusDescription: " + response.StatusDescription;
                        }
                    }
                    else if (!String.IsNullOrEmpty(webException.Message))
                    {
                        wErrorResponse = webException.Message;
                        wMessage = "ExceptionMessage: " + webException.Message;
                    }
                }
                else if (!String.IsNullOrEmpty(webException.Message))
                {
                    wErrorResponse = webException.Message;
                    wMessage = "ExceptionMessage: " + webException.Message;
                }

                // This follows the inner exceptions only while each message says to see the inner
                // one. After the first inner message, at most 10 more levels are appended.
                if ((wMessage.Contains("see inner exception")) && (webException.InnerException != null))
                {
                    Exception wInnerException = webException.InnerException;
                    wMessage = wMessage + "\nInner exception: " + wInnerException.Message;
                    int wCount = 0;
                    while ((wInnerException.Message.Contains("see inner exception")) && (wInnerException.InnerException != null))
                    {
                        wCount++;
                        wInnerException = wInnerException.InnerException;
                        wMessage = wMessage + "\nInner exception: " + wInnerException.Message;
                        if (wCount >= 10)
                            break;
                    }
                }

                // Any error body the server sent is read and appended to both the returned text
                // and the logged text.
                if ((webException.Response != null) && (!String.IsNullOrEmpty(webException.Response.ToString())))
                {
                    string line = string.Empty;
                    using (Stream streamError = webException.Response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(streamError, true))
                        {
                            line += reader.ReadToEnd();
                        }
                    }
                    wErrorResponse = wErrorResponse + "\n" + line;

                    wMessage = wMessage + "\nMessage: " + line;
                }
                // The record's Name is appended so the caller can tell which record failed.
                // Because wData is the same object, this is the trimmed name whenever the trimming
                // step ran.
                wErrorResponse = wErrorResponse + "\n" + pOriginalData["Name"].GetValue<string>();

                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Integration, wMessage);
                if (wData != null)
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Integration, "Data:\n" + wData?.ToString());
                if (!String.IsNullOrEmpty(pResponse))
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Integration, "Response:\n" + pResponse);
                // The error text always replaces pResponse, whatever it held before.
                pResponse = wErrorResponse;

                // The 401 case is matched on the exact exception message. wResult is already true,
                // so the method still returns false; only the message changes.
                if ((SdlCache.ActiveVenue.AccountingSystem == 1) && (webException.Message == "The remote server returned an error: (401) Unauthorized."))
                {
                    pResponse = "Your Sage username and/or password is incorrect.";
                    wResult = true;
                }
            }

            return (!wResult);
        }


        /// <summary>
        /// Runs its checks in a fixed order and returns false with a report at the first one that
        /// fails. First it collapses double spaces in account and contact names in the database,
        /// then it checks for duplicate account names. For AccountingSystem 1 only, it then checks
        /// account names and finally contact names for invalid characters. Any exception is logged
        /// and rethrown wrapped, so callers never get false for a database error.
        /// </summary>
        public static bool ValidateAccountData(out string pResponse)
        {
            pResponse = "";
            string wSql;

            List<string> wRows = new List<string>();

            try
            {
                string wSdAccounts = SdlCache.GetSharedTableName("SdAccounts");
                string wSdContacts = SdlCache.GetSharedTableName("SdContacts");

                using (IDatabase wDatabaseHandler = DatabaseHandler.GetDatabaseHandler(""))
                {


                    //Update any double spaces in the account names and contact names
                    wDatabaseHandler.CreateCommand("update " + wSdAccounts + " set Name = Replace(Name, '  ', ' ') where Name like '%  %'");
                    wDatabaseHandler.SetCommandTimeout(0);
                    wDatabaseHandler.AddParameter("@DatePosted", DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate());
                    wDatabaseHandler.ExecuteNonQuery().Wait();

                    // Each row is rewritten in one REPLACE pass, and only rows whose names contain
                    // two spaces in a row are touched. A run of three spaces therefore leaves two
                    // behind, as in the account update above.
                    wDatabaseHandler.CreateCommand("update " + wSdContacts + " set FirstName = Replace(FirstName, '  ', ' '),LastName = Replace(LastName, '  ', ' ') where FirstName like '%  %' or LastName like '%  %'");
                    wDatabaseHandler.SetCommandTimeout(0);
                    wDatabaseHandler.AddParameter("@DatePosted", DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate());
                    wDatabaseHandler.ExecuteNonQuery().Wait();


                    wRows = new List<string>();

                    // This runs after the space cleanup, so names that differed only by doubled
                    // spaces now match and are reported as duplicates. Whether names that differ
                    // only in case count as equal depends on the column's collation.
                    wSql = "SELECT Name FROM " + wSdAccounts + " WITH (NOLOCK) group by Name having (COUNT(*) > 1)";
                    wDatabaseHandler.CreateCommand(wSql);
                    wDatabaseHandler.SetCommandTimeout(0);
                    using (DbDataReader wReader = wDatabaseHandler.ExecuteReader(true).Result)
                    {
                        while (wReader.Read())
                        {
                            wRows.Add(wDatabaseHandler.SQLGetString(wReader, 0).Result);
                        }
                    }
                    if (wRows.Count > 0)
                    {
                        // The report is a fixed header followed by one duplicated name per line.
                        // For example, two accounts named Bar Sales produce a single "Bar Sales"
                        // line, because the query groups by name.
                        pResponse = "The following account names are duplicated.\nMerge the accounts before continuing.\n";
                        foreach (string wRow in wRows)
                        {
                            pResponse += "\n" + wRow;
                        }
                        return false; //<== EXIT FUNCTION
                    }


                    if (SdlCache.ActiveVenue.AccountingSystem == 1)
                    {
                        // The allowed set is ASCII letters, digits, space, and the listed
                        // punctuation. Accented letters, apostrophes, parentheses and # all fail
                        // the check.
                        char[] wACCOUNT_NAME_VALID_CHARACTERS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 _.%,@:;/\\!&-+?$=*".ToCharArray();

                        wRows = new List<string>();
                        wSql = "SELECT Name FROM " + wSdAccounts + " WITH (NOLOCK)";
                        // With PostSummaryTotals only accounts of type 11 are checked; without it,
                        // every account with a positive AccountID is checked.
                        if (SdlCache.ActiveVenue.PostSummaryTotals)
                        {
                            wSql += " WHERE AccountTypeID=" + 11.ToString();
                        }
                        else
                        {
                            wSql += " WHERE AccountID>0";
                        }
                        wDatabaseHandler.CreateCommand(wSql);
                        wDatabaseHandler.SetCommandTimeout(0);
                        string wMessage = string.Empty;
                        using (DbDataReader wReader = wDatabaseHandler.ExecuteReader(true).Result)
                        {
                            while (wReader.Read())
                            {
                                string wName = wDatabaseHandler.SQLGetString(wReader, 0).Result;
                                // The scan stops at the first invalid character, so each name is
                                // listed once and only its first bad character is recorded. For
                                // accounts, wMessage is neither deduplicated nor separated: "Café
                                // (Main)" and "Zoë" give "éë".
                                for (int wIndu = 0; wIndu < wName.Length; wIndu++)
                                {
                                    if (!wACCOUNT_NAME_VALID_CHARACTERS.Any(C => C == wName[wIndu]))
                                    {
                                        wMessage += wName.Substring(wIndu, 1);
                                        wRows.Add(wName);
                                        break;
                                    }
                                }
                            }
                        }
                        if (wRows.Count > 0)
                        {
                            pResponse = "The following account names contains invalid characters (" + wMessage + ").\nRemove invalid characters before continuing.\n";
                            foreach (string wRow in wRows)
                            {
                                pResponse += "\n" + wRow;
                            }
                            return false; //<== EXIT FUNCTION
                        }


                        // Contacts are checked only when totals are not posted in summary. With
                        // PostSummary set, only contacts linked to an account are checked.
                        if (!SdlCache.ActiveVenue.PostSummaryTotals)
                        {
                            wRows = new List<string>();
                            // ISNULL turns a missing part into an empty string. A contact with
                            // only a last name therefore reads " Smith", and the joining space
                            // passes the check.
                            wSql = "SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " + wSdContacts + " WITH (NOLOCK)";
                            if (SdlCache.ActiveVenue.PostSummary)
                            {
                                wSql += " WHERE AccountID IS NOT NULL"; 
                            }
                            wDatabaseHandler.CreateCommand(wSql);
                            wDatabaseHandler.SetCommandTimeout(0);
                            wMessage = string.Empty;
                            using (DbDataReader wReader = wDatabaseHandler.ExecuteReader(true).Result)
                            {
                                while (wReader.Read())
                                {
                                    string wName = wDatabaseHandler.SQLGetString(wReader, 0).Result;
                                    for (int wIndu = 0; wIndu < wName.Length; wIndu++)
                                    {
                                        if (!wACCOUNT_NAME_VALID_CHARACTERS.Any(C => C == wName[wIndu]))
                                        {
                                            // Here the characters are deduplicated and separated
                                            // by spaces. "O'Neil", "D'Arcy" and "Zoë" give "' ë",
                                            // while all three names are still listed.
                                            if (!wMessage.Contains(wName.Substring(wIndu, 1)))
                                            {
                                                if (!string.IsNullOrEmpty(wMessage))
                                                {
                                                    wMessage += " ";
                                                }
                                                wMessage += wName.Substring(wIndu, 1);
                                            }
                                            wRows.Add(wName);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (wRows.Count > 0)
                            {
                                pResponse = "The following contact names contains invalid characters (" + wMessage + ").\nRemove invalid characters before continuing.\n";
                                foreach (string wRow in wRows)
                                {
                                    pResponse += "\n" + wRow;
                                }
                                return false; //<== EXIT FUNCTION
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The original exception is logged first and then wrapped, so the caller sees the
                // wrapper with the detail kept as its inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Integration, "", ex);
                throw new Exception("Could not update export info", ex); //<== EXIT FUNCTION
            }

            // This line is reached when every check passed. It is also reached when
            // AccountingSystem is not 1 and the only check was for duplicates.
            return true;
        }


        /// <summary>
        /// Loads levies, expense types and payment types synchronously through .Result. Each list
        /// is then checked for items that share a name but have different IDs. The findings from
        /// all three lists go into one report, and the method returns true only when nothing was
        /// found.
        /// </summary>
        public static bool CheckDuplicateTypes(out string pResponse)
        {
            List<LevyInfo> wLevies = SdhLevies.LoadAll(false).Result;
            var wExpenseTypes = SdlExpenseType.LoadAll(false).Result;
            var wPaymentTypes = SdlPaymentType.LoadAll(false).Result;

            pResponse = string.Empty;

            var wResult = new List<string>();
            // Every ordered pair is compared, so a name is added once for each other item that
            // shares it. Two levies named VAT add VAT twice, and three add it six times. The names
            // are compared with ==, which is exact and case-sensitive.
            for (int wIndx = 0; wIndx < wLevies.Count; wIndx++)
            {
                for (int wIndy = 0; wIndy < wLevies.Count; wIndy++)
                {
                    // The ID comparison stops an item from matching itself. Two items with the
                    // same ID and the same name are never reported.
                    if ((wLevies[wIndx].mLevyID != wLevies[wIndy].mLevyID) && (wLevies[wIndx].mName == wLevies[wIndy].mName))
                    {
                        wResult.Add(wLevies[wIndx].mName);
                    }
                }
            }

            if (wResult.Count > 0)
            {
                // Only this first header has no leading newline. The later headers begin with a
                // newline, so when no levies are duplicated the report starts with a blank line.
                pResponse = "The following Levies have duplicate names:";
                foreach (string wMessage in wResult)
                {
                    pResponse += "\n" + wMessage;
                }
            }

            wResult = new List<string>();
            for (int wIndu = 0; wIndu < wExpenseTypes.Count; wIndu++)
            {
                for (int wIndx = 0; wIndx < wExpenseTypes.Count; wIndx++)
                {
                    if ((wExpenseTypes[wIndu].ExpenseTypeID != wExpenseTypes[wIndx].ExpenseTypeID) && (wExpenseTypes[wIndu].Name == wExpenseTypes[wIndx].Name))
						{ wResult.Add(wExpenseTypes[wIndu].Name); }
                }
            }
            if (wResult.Count > 0)
            {
                pResponse += "\nThe following ExpenseTypes have duplicate names:";
                foreach (string wMessage in wResult)
                {
                    pResponse += "\n" + wMessage;
                }
            }

            wResult = new List<string>();
            for (int wIndu = 0; wIndu < wPaymentTypes.Count; wIndu++)
            {
                for (int wIndx = 0; wIndx < wPaymentTypes.Count; wIndx++)
                {
                    if ((wPaymentTypes[wIndu].PaymentTypeID != wPaymentTypes[wIndx].PaymentTypeID) && (wPaymentTypes[wIndu].Name == wPaymentTypes[wIndx].Name))
						{ wResult.Add(wPaymentTypes[wIndu].Name); }
                }
            }
            if (wResult.Count > 0)
            {
                pResponse += "\nThe following PaymentTypes have duplicate names:";
                foreach (string wMessage in wResult)
                {
                    pResponse += "\n" + wMessage;
                }
            }

            // The closing advice is added only when at least one section was written.
            if (!string.IsNullOrEmpty(pResponse))
            {
                pResponse += "\n\nPlease rectify these items accordingly.";
            }

            // True means none of the three lists has a duplicated name.
            return string.IsNullOrEmpty(pResponse);
        }
    }
}
