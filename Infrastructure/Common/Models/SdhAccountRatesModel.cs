/*
 * Wraps a list of agent rate entries; the list is not initialised here, so it stays null until it
 * is set.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A company's rates.
    /// </summary>
    public class SdhAccountRatesModel
    {
        public List<AccountRatesInfo> AgentRates { get; set; }
    }
}
