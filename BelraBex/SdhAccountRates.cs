using System.Collections.Generic;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using System;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// The rates of agent and company accounts.
    /// </summary>
    public class SdhAccountRates
    {
        public static Task FixAgentRates()
        {
            // An account keeps no link to a rate name that is gone.
            return SdhQuery.Execute("DELETE FROM SxAccountRates WHERE RateNameID IS NULL OR RateNameID NOT IN (SELECT RateNameID FROM SdlRateNames WHERE RateNameID IS NOT NULL)");
        }

        /// <summary>
        /// The rate names of the account pAccountID.
        /// </summary>
        public static async Task<SdhAccountRatesModel> LoadAll(int pAccountID)
        {
            SdhAccountRatesModel lModel = new SdhAccountRatesModel { AgentRates = new List<AccountRatesInfo>() };
            foreach (System.Data.DataRow lRow in (await SdhQuery.Rows("SELECT RateNameID FROM SxAccountRates WITH (NOLOCK) WHERE AccountID=@AccountID ORDER BY RateNameID", "@AccountID", pAccountID)).Rows)
            {
                lModel.AgentRates.Add(new AccountRatesInfo { mRateNameID = DBUtils.SQLObjectGetId(lRow[0]) });
            }
            return lModel;
        }
    }
}
