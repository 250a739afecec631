using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// The stay rules of a rate on the web.
    /// </summary>
    public class OnlineRateRuleModel
    {
        public class Rule
        {
        }
    }
}
