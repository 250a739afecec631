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
        public static List<SdlUserModel> LoadAll(bool pIncludeInactive)
        {
            var lUsers = new List<SdlUserModel>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT UserID,FirstName,LastName,Username FROM SdUsers WITH (NOLOCK)" +
                    (pIncludeInactive ? "" : " WHERE ISNULL(IsActive," + DatabaseHandler.SQLBoolean(true) + ") = " + DatabaseHandler.SQLBoolean(true)) + " ORDER BY FirstName,LastName");
                using (DbDataReader lReader = DB.ExecuteReader().Result)
                {
                    while (lReader.Read())
                    {
                        string lFirst = DB.SQLGetString(lReader, 1).Result;
                        string lLast = DB.SQLGetString(lReader, 2).Result;
                        lUsers.Add(new SdlUserModel { UserID = DB.SQLGetId(lReader, 0).Result, Firstname = lFirst, Lastname = lLast, FullName = (lFirst + " " + lLast).Trim(), Name = DB.SQLGetString(lReader, 3).Result });
                    }
                }
            }
            return lUsers;
        }
    }
}
