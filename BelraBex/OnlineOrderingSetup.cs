/*
 * Reads the online ordering settings: the single saved setup row, its operating hours by day, and
 * the terminals and employees that the setup form offers. IsActiveOnline builds on
 * LoadOnlineOrderingExistingSettings, which returns a model with ID 0 when no row exists, so an ID
 * of zero or less means nothing is set up. Employees come from UsersController.LoadAll, and
 * terminals come from Terminals.GetAllTerminals.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The settings of online ordering (OnlineOrderingSetup, OnlineOrderingOperatingHours).
    /// </summary>
    public class OnlineOrderingSetup
    {
        /// <summary>
        /// Whether the online ordering website is active.
        /// </summary>
        public static async Task<ResponseStruct> IsActiveOnline()
        {
            OnlineOrderingSetupModel lSetup = await LoadOnlineOrderingExistingSettings();
            // This check runs before IsActive, so a missing setup reports "not set up" rather than
            // "not active".
            if (lSetup.OnlineOrderingSetupID <= 0)
            {
                return new ResponseStruct(false, "Online ordering is not set up");
            }
            // Only this branch fills ID on the response, and the message follows IsActive.
            return new ResponseStruct(lSetup.IsActive, lSetup.IsActive ? "Online ordering is active" : "Online ordering is not active") { ID = lSetup.OnlineOrderingSetupID };
        }

        /// <summary>
        /// The terminals that online ordering may use.
        /// </summary>
        public static List<SdhTerminalModel> OnlineOrderingSetupTerminalLoad()
        {
            return Terminals.GetAllTerminals(new SQLCommandList());
        }

        /// <summary>
        /// The saved settings (an ID of 0 when there are none).
        /// </summary>
        public static Task<OnlineOrderingSetupModel> LoadOnlineOrderingExistingSettings()
        {
            // Only rows with a positive ID count, and TOP 1 with ORDER BY picks the lowest such ID
            // when several exist. When no row exists, the fallback model is returned, with
            // WebsiteURL set to an empty string and every other member at its default.
            return SdhQuery.First("SELECT TOP 1 OnlineOrderingSetupID,TerminalID,RateNameID,EmployeeUserID,IsActive,WebsiteURL FROM OnlineOrderingSetup WITH (NOLOCK) WHERE OnlineOrderingSetupID > 0 ORDER BY OnlineOrderingSetupID",
                async (DB, lReader) => new OnlineOrderingSetupModel
                {
                    OnlineOrderingSetupID = await DB.SQLGetId(lReader, 0),
                    TerminalID = await DB.SQLGetId(lReader, 1),
                    RateNameID = await DB.SQLGetId(lReader, 2),
                    EmployeeUserID = await DB.SQLGetId(lReader, 3),
                    IsActive = await DB.SQLGetBoolean(lReader, 4),
                    WebsiteURL = await DB.SQLGetString(lReader, 5)
                }, new OnlineOrderingSetupModel { WebsiteURL = "" });
        }

        /// <summary>
        /// The employees for the drop-down list: the active users, or all with pIsActive false.
        /// </summary>
        public static Task<List<EmployeeUsers>> LoadEmployeesDropDown(bool pIsActive)
        {
            var lEmployees = new List<EmployeeUsers>();
            // LoadAll takes an include-inactive flag, so the flag is inverted: pIsActive true
            // gives only active users, and false gives everyone. Each user's FullName becomes the
            // drop-down Name.
            foreach (SdlUserModel lUser in Point_Of_Sale.Controllers.UsersController.LoadAll(!pIsActive))
            {
                lEmployees.Add(new EmployeeUsers { UserID = lUser.UserID, Name = lUser.FullName });
            }
            // The list is built synchronously, so the returned task is already complete.
            return Task.FromResult(lEmployees);
        }

        /// <summary>
        /// The saved operating hours, by day of the week.
        /// </summary>
        public static async Task<OnlineOrderingOperatingHoursModel> LoadExistingOperatingHours()
        {
            // Each stored row becomes one OperatingDay, sorted by DayOfWeek. Opening and closing
            // times stay as the stored strings, and a day with no row is simply absent.
            return new OnlineOrderingOperatingHoursModel
            {
                Days = await SdhQuery.Items("SELECT DayOfWeek,IsOpen,OpenTime,CloseTime FROM OnlineOrderingOperatingHours WITH (NOLOCK) ORDER BY DayOfWeek",
                    async (DB, lReader) => new OnlineOrderingOperatingHoursModel.OperatingDay
                    {
                        DayOfWeek = await DB.SQLGetInt(lReader, 0),
                        IsOpen = await DB.SQLGetBoolean(lReader, 1),
                        OpenTime = await DB.SQLGetString(lReader, 2),
                        CloseTime = await DB.SQLGetString(lReader, 3)
                    })
            };
        }
    }
}
