using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The settings of online ordering.
    /// </summary>
    public class OnlineOrderingSetup
    {
        /// <summary>
        /// Whether the online ordering website is active.
        /// </summary>
        public static Task<ResponseStruct> IsActiveOnline()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The terminals that online ordering may use.
        /// </summary>
        public static List<SdhTerminalModel> OnlineOrderingSetupTerminalLoad()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The saved settings.
        /// </summary>
        public static Task<OnlineOrderingSetupModel> LoadOnlineOrderingExistingSettings()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The employees for the drop-down list.
        /// </summary>
        public static Task<List<EmployeeUsers>> LoadEmployeesDropDown(bool pIsActive)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The saved operating hours.
        /// </summary>
        public static Task<OnlineOrderingOperatingHoursModel> LoadExistingOperatingHours()
        {
            throw new NotImplementedException();
        }
    }
}
