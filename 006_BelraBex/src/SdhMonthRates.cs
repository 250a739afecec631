using System;
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using Infrastructure.Common;
using System.Net.Http;

namespace BelraBex
{
    public class SdhMonthRates
    {
        /// <summary>
        /// One completed rate record: a rate name ID paired with the month and year it covers.
        /// </summary>
        private struct CompletedAPIRate
        {
            public Int32 RateNameID;
            public Int32 Month;
            public Int32 Year;
        }
    }
}
