using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The fee policies of a channel property.
    /// </summary>
    public class SdlFeePolicies
    {
        public static Task<List<SdlFeePoliciesModel>> LoadAll(int pChannelPropertyID)
        {
            throw new NotImplementedException();
        }
    }
}
