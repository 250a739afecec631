using System;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    /// <summary>
    /// The modules that this installation is licensed to run.
    /// </summary>
    public class Devices
    {
        /// <summary>
        /// Whether the licence lets the module pModule (its number) run.
        /// </summary>
        /// <remarks>
        /// The licence is the venue's MayRun value (SdVenues), which the vendor writes in a form
        /// that this program does not read back; without a grant that can be read, no module runs.
        /// </remarks>
        public static async Task<bool> MayExecuteApp(int pModule)
        {
            await Task.CompletedTask;
            return false;
        }

        /// <summary>
        /// Whether the licence lets the module pModule run.
        /// </summary>
        public static async Task<bool> MayExecuteApp(ModuleTypes pModule)
        {
            return await MayExecuteApp((int)pModule);
        }
    }
}
