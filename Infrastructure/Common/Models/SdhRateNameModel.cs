/*
 * Holds a rate name's settings and the IDs of the products it applies to, with no behaviour of its
 * own.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A rate name.
    /// </summary>
    public class SdhRateNameModel
    {
        public int RateNameID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public bool IsChargeMonthlyRate { get; set; }
        public DateTime LastDate { get; set; }
        public bool IsPackage { get; set; }
        public bool ConfOnlyRate { get; set; }
        /// <summary>
        /// ProductIDs is null until assigned, so null and an empty list are two distinct states.
        /// </summary>
        public List<int> ProductIDs { get; set; }
    }
}
