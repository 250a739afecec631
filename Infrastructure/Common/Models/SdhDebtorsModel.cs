using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhDebtorsModel
    {
        public object ActiveoutRes { get; set; }
        public object ConfirmedRes { get; set; }
        public object InhouseRes { get; set; }
        public object ProvisionalRes { get; set; }
    }
}
