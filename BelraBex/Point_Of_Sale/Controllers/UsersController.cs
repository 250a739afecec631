/*
 * Loads point-of-sale users with their first, last and full names; OnlineOrderingSetup uses it to
 * build its employee list.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// The users of the point of sale.
    /// </summary>
    public class UsersController
    {
        /// <summary>
        /// With pIncludeInactive false, a user whose IsActive is NULL still counts as active
        /// because of the ISNULL default. FullName is trimmed, so first name "Ann" with an empty
        /// last name gives "Ann", not "Ann ".
        /// </summary>
        public static List<SdlUserModel> LoadAll(bool pIncludeInactive)
        {
            return SdhQuery.Items("SELECT UserID,FirstName,LastName,Username FROM SdUsers WITH (NOLOCK)" +
                (pIncludeInactive ? "" : " WHERE ISNULL(IsActive," + DatabaseHandler.SQLBoolean(true) + ") = " + DatabaseHandler.SQLBoolean(true)) + " ORDER BY FirstName,LastName", async (DB, lReader) =>
            {
                string lFirst = await DB.SQLGetString(lReader, 1);
                string lLast = await DB.SQLGetString(lReader, 2);
                return new SdlUserModel { UserID = await DB.SQLGetId(lReader, 0), Firstname = lFirst, Lastname = lLast, FullName = (lFirst + " " + lLast).Trim(), Name = await DB.SQLGetString(lReader, 3) };
            }).Result;
        }
    }
}
