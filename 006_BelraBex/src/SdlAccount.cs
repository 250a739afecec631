using Infrastructure.Common.Structs;
using System.Collections.Generic;
using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using System.Data;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The venue's accounts (companies and debtors).
    /// </summary>
    public class SdlAccount
    {
        /// <summary>
        /// Loads the account pAccountID.
        /// </summary>
        public static async Task<SdlAccountModel> Load(int pAccountID, bool pLoadContacts = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of the account pAccountID.
        /// </summary>
        public static string GetAccountName(int pAccountID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The main contact of the account pAccountID.
        /// </summary>
        public static Task<SdlContactModel> GetMainContact(int pAccountID)
        {
            throw new NotImplementedException();
        }

        /// The name of the account pAccountID.
        /// </summary>
        public static async Task<string> GetName(int pAccountID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fills pRatesDetails with the agent rates of the account pAccountID: AccountName,
        /// RateName, Commission, the default contact, UserName and Link.
        /// </summary>
        public static void GetAgentRateData(int pAccountID, ref DataTable pRatesDetails)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the account.
        /// </summary>
        public static Task<SdlAccountModel> Save(SdlAccountModel pAccount, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The accounts without a valid accounting code.
        /// </summary>
        public static Task<List<string>> GetInValidPastelAccounts(int pReconID, bool pIsDayEnd)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The account numbers that more than one account has.
        /// </summary>
        public static Task<List<string>> GetDuplicateAccNumbers()
        {
            throw new NotImplementedException();
        }
    }
}
