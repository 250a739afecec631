// Stand-in for the Zapper payment SDK (not served by any registry): only what ZapperInterface
// calls. It starts no listener, so it never reports a payment.
namespace Zapper
{
    /// <summary>
    /// Starts and stops the SDK's payment listener.
    /// </summary>
    public static class Setup
    {
        /// <summary>
        /// Stops the listener. This stand-in never starts one, so there is nothing to stop.
        /// </summary>
        public static void Uninitialize()
        {
        }
    }
}
