using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A language that the web offers.
    /// </summary>
    public class OnlineLanguageModel
    {
    }
}
