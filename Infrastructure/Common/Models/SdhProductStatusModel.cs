using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhProductStatusModel
    {
        public string ProductStatusName { get; set; }
    }
}
