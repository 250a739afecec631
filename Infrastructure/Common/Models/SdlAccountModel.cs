using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An account (company or debtor) of a venue.
    /// </summary>
    public class SdlAccountModel
    {
    }
}
