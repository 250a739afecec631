using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A company's rates.
    /// </summary>
    public class AccountRatesInfo
    {
        public int mRateNameID { get; set; }
    }
}
