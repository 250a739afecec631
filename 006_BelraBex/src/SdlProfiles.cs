using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The contact profile classes and their instances.
    /// </summary>
    public class SdlProfiles
    {
        /// <summary>
        /// The instances of the profile class pClassID.
        /// </summary>
        public static async Task<List<ProfileInstance>> LoadInstances(int pClassID)
        {
            throw new NotImplementedException();
        }
    }
}
