using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The venue's interfaces to other systems and their state.
    /// </summary>
    public class SdlInterfaces
    {
        /// <summary>
        /// Marks the day end's balance reset as busy or done, so that interfaces wait for it.
        /// </summary>
        public static Task<bool> SetDayEndResetBalBusy(bool pBusy, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the categories of the ESD interface.
        /// </summary>
        public static Task<bool> SaveCategories(List<ESDCategory> pCategories)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The settings of the telephone interface.
        /// </summary>
        public static Task<TelSetupFormInfo> GetTelSetupFormInfo(int pVenueID)
        {
            throw new NotImplementedException();
        }
    }
}
