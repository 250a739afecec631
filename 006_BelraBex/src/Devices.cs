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
        public static async Task<bool> MayExecuteApp(int pModule)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the licence lets the module pModule run.
        /// </summary>
        public static async Task<bool> MayExecuteApp(ModuleTypes pModule)
        {
            throw new NotImplementedException();
        }
    }
}
