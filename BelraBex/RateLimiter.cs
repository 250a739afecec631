using System;
using System.Collections.Generic;
using System.Threading;

namespace BelraBex
{
    /// <summary>
    /// Keeps the calls to the accounting system's web API within its rate limit: at most
    /// CallsPerMinute calls in any minute.
    /// </summary>
    public static class RateLimiter
    {
        public const int CallsPerMinute = 100;

        private static readonly Queue<DateTime> mCalls = new Queue<DateTime>();

        /// <summary>
        /// Waits until another call is allowed, and counts it.
        /// </summary>
        public static void WaitUntilLimit()
        {
            lock (mCalls)
            {
                while (mCalls.Count > 0 && DateTime.UtcNow - mCalls.Peek() >= TimeSpan.FromMinutes(1))
                {
                    mCalls.Dequeue();
                }
                if (mCalls.Count >= CallsPerMinute)
                {
                    TimeSpan wait = mCalls.Dequeue().AddMinutes(1) - DateTime.UtcNow;
                    if (wait > TimeSpan.Zero)
                    {
                        Thread.Sleep(wait);
                    }
                }
                mCalls.Enqueue(DateTime.UtcNow);
            }
        }
    }
}
