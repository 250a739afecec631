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
            throw new NotImplementedException();
        }

        public static Task<SdhAccountRatesModel> LoadAll(int pAccountID)
        {
            throw new NotImplementedException();
        }
    }
}
