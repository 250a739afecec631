using Infrastructure.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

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
