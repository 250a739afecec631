using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Keeps the calls to the accounting system's web API within its rate limit.
    /// </summary>
    public static class RateLimiter
    {
        /// <summary>
        /// Waits until another call is allowed.
        /// </summary>
        public static void WaitUntilLimit()
        {
            throw new NotImplementedException();
        }
    }
}
