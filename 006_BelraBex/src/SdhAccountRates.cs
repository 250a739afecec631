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
    }
}
