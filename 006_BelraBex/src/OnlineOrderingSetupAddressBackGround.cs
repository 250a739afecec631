using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The address background image of online ordering.
    /// </summary>
    public class OnlineOrderingSetupAddressBackGround
    {
        /// <summary>
        /// The address background image.
        /// </summary>
        public static Task<OnlineOrderingSetupAddressBackGroundModel> LoadAddressBackGround()
        {
            throw new NotImplementedException();
        }
    }
}
