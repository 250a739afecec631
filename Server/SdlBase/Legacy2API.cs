using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace SdlBase
{
    /// <summary>
    /// The support window's client of the property server. Each call goes to the server endpoint
    /// of the same work, at the address in the settings (ServerURL). A failed request throws.
    /// </summary>
    public static class Legacy2API
    {
        private static readonly HttpClient mClient = new HttpClient() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        #region ServerURL
        /// <summary>
        /// The property server's address, ending in "/".
        /// </summary>
        public static string ServerURL
        {
            get
            {
                string vURL = ConfigurationManager.AppSettings["ServerURL"];

                if (string.IsNullOrEmpty(vURL))
                {
                    vURL = "http://127.0.0.1:8523/LordaliaServer/Web/";
                }

                return vURL.EndsWith("/") ? vURL : vURL + "/";
            }
        }
        #endregion
        #region Requests
        /// <summary>
        /// Builds the endpoint's address with its query parameters.
        /// </summary>
        private static string url(string pEndpoint, params object[] pNameValues)
        {
            StringBuilder vURL = new StringBuilder(ServerURL + pEndpoint);

            for (int A = 0; A < pNameValues.Length; A += 2)
            {
                string vValue = pNameValues[A + 1] is DateTime ? ((DateTime)pNameValues[A + 1]).ToString("yyyy-MM-ddTHH:mm:ss") : Convert.ToString(pNameValues[A + 1]);
                vURL.Append(A == 0 ? "?" : "&").Append(pNameValues[A]).Append("=").Append(Uri.EscapeDataString(vValue ?? ""));
            }

            return vURL.ToString();
        }

        private static async Task<T> getAsync<T>(string pURL)
        {
            using (HttpResponseMessage vResponse = await mClient.GetAsync(pURL).ConfigureAwait(false))
            {
                return await read<T>(vResponse).ConfigureAwait(false);
            }
        }

        private static async Task<T> postAsync<T>(string pURL, object pBody)
        {
            using (StringContent vContent = new StringContent(JsonConvert.SerializeObject(pBody), Encoding.UTF8, "application/json"))
            using (HttpResponseMessage vResponse = await mClient.PostAsync(pURL, vContent).ConfigureAwait(false))
            {
                return await read<T>(vResponse).ConfigureAwait(false);
            }
        }

        private static async Task<T> read<T>(HttpResponseMessage pResponse)
        {
            string vBody = await pResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!pResponse.IsSuccessStatusCode)
            {
                throw new HttpRequestException(pResponse.RequestMessage.RequestUri.AbsolutePath + " : " + (int)pResponse.StatusCode + " " + pResponse.ReasonPhrase + (string.IsNullOrEmpty(vBody) ? "" : "\n" + vBody));
            }

            // The server answers a string as plain text, and a null one with no body.
            return pResponse.Content.Headers.ContentType?.MediaType == "text/plain" ? (T)(object)vBody : JsonConvert.DeserializeObject<T>(vBody);
        }
        #endregion
        #region Data sets
        /// <summary>
        /// Runs a query on the server's database and returns its rows (GetDataSet3).
        /// </summary>
        public static Task<DataSet> GetDataSet1(string pSQLstr)
        {
            return getAsync<DataSet>(url("GetDataSet3", "pSQLstr", pSQLstr, "pSharedDBName", ""));
        }

        /// <summary>
        /// Runs a command on the server's database and returns the rows affected, -1 when the server
        /// could not run it (SetDataSet3).
        /// </summary>
        public static int SetDataSet1(string pSQLstr)
        {
            return getAsync<int>(url("SetDataSet3", "pSQLstr", pSQLstr, "pSharedDBName", "")).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs a command with parameters, whose values travel as JSON text (SetDataSet2).
        /// </summary>
        public static int SetDataSet2(string pSQLstr, List<DBParamOLD> pParams)
        {
            return postAsync<int>(url("SetDataSet2", "pSQLstr", pSQLstr), pParams).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs a stored procedure on the server's database (SetDataSetStoredProcedure1).
        /// </summary>
        public static int SetDataSetStoredProcedure1(string pName)
        {
            return getAsync<int>(url("SetDataSetStoredProcedure1", "pName", pName)).GetAwaiter().GetResult();
        }
        #endregion
        #region Database scripts
        /// <summary>
        /// The database scripts that the server holds (LoadDBScripts).
        /// </summary>
        public static List<DBScriptInfo> LoadDBScripts()
        {
            return getAsync<List<DBScriptInfo>>(url("LoadDBScripts")).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Applies the scripts and the meta-update on the server (DoMetaUpdate).
        /// </summary>
        public static bool DoMetaUpdate(List<DBScriptInfo> pScripts)
        {
            return postAsync<bool>(url("DoMetaUpdate"), pScripts).GetAwaiter().GetResult();
        }
        #endregion
        #region Activity log
        /// <summary>
        /// Writes an entry to the activity log (AddActivity).
        /// </summary>
        public static bool AddActivity(string pDescription, ActivityCategory pCategory, int pLinkID, int pActiveUserID)
        {
            return getAsync<bool>(url("AddActivity", "pDescription", pDescription, "pCategory", pCategory, "pLinkID", pLinkID, "pActiveUserID", pActiveUserID)).GetAwaiter().GetResult();
        }
        #endregion
        #region Accounting and history
        /// <summary>
        /// Clears all accounting data (ClearMBO).
        /// </summary>
        public static bool ClearMBO()
        {
            return getAsync<bool>(url("ClearMBO")).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Deletes the newest accounting export and returns its ID, -1 when there is none
        /// (ClearLastAccountingExport).
        /// </summary>
        public static int ClearLastAccountingExport()
        {
            return getAsync<int>(url("ClearLastAccountingExport")).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Recalculates the accounting balances (RecalcAccountingBalances).
        /// </summary>
        public static bool RecalcAccountingBalances()
        {
            return getAsync<bool>(url("RecalcAccountingBalances")).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Invoices all reservations older than pInvDate (InvoiceAllHistoryTransactions).
        /// </summary>
        public static ResponseStruct InvoiceAllHistoryTransactions(DateTime pInvDate, int pActiveUserID)
        {
            return getAsync<ResponseStruct>(url("InvoiceAllHistoryTransactions", "pInvDate", pInvDate, "pActiveUserID", pActiveUserID)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Invoices all cancellation fees older than pInvDate (InvoiceAllHistoryCancellationFees).
        /// </summary>
        public static bool InvoiceAllHistoryCancellationFees(DateTime pInvDate, int pActiveUserID)
        {
            return getAsync<bool>(url("InvoiceAllHistoryCancellationFees", "pInvDate", pInvDate, "pActiveUserID", pActiveUserID)).GetAwaiter().GetResult();
        }
        #endregion
        #region Server
        /// <summary>
        /// The name of the server's database (GetDatabaseName).
        /// </summary>
        public static string GetDatabaseName()
        {
            return getAsync<string>(url("GetDatabaseName")).GetAwaiter().GetResult();
        }
        #endregion
    }
}
