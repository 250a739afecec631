using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A company's rates.
    /// </summary>
    public class SdhAccountRatesModel
    {
    }
}
