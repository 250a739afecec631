using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A product as the web services keep it.
    /// </summary>
    public class OnlineProductModel
    {
    }
}
