using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The reservation summaries of an agent account.
    /// </summary>
    public class SdhDebtorsModel
    {
        public Function ActiveoutRes { get; set; }
        public Function ConfirmedRes { get; set; }
        public Function InhouseRes { get; set; }
        public Function ProvisionalRes { get; set; }
    }
}
