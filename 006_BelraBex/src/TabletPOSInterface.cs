using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The restaurants of the tablet POS interface (TabletPOSRestaurants).
    /// </summary>
    public class TabletPOSInterface
    {
        /// <summary>
        /// The restaurants.
        /// </summary>
        public static async Task<List<POSRestaurant>> LoadPOSRestaurants()
        {
            var lRestaurants = new List<POSRestaurant>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT RestaurantID,TabletPOSName,TabletPOSCode FROM TabletPOSRestaurants WITH (NOLOCK) ORDER BY TabletPOSName");
                using (DbDataReader lReader = await DB.ExecuteReader())
                {
                    while (await lReader.ReadAsync())
                    {
                        lRestaurants.Add(new POSRestaurant { RestaurantID = await DB.SQLGetId(lReader, 0), TabletPOSName = await DB.SQLGetString(lReader, 1), TabletPOSCode = await DB.SQLGetString(lReader, 2) });
                    }
                }
            }
            return lRestaurants;
        }

        /// <summary>
        /// Adds a restaurant; false when its code is taken.
        /// </summary>
        public static async Task<bool> AddPOSRestaurants(string pTabletPOSName, string pTabletPOSCode)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT COUNT(*) FROM TabletPOSRestaurants WITH (NOLOCK) WHERE TabletPOSCode = @Code");
                DB.AddParameter("@Code", DbType.String, pTabletPOSCode);
                if (Convert.ToInt32(await DB.ExecuteScalar()) > 0)
                {
                    return false;
                }
            }
            return await save(new POSRestaurant { TabletPOSName = pTabletPOSName, TabletPOSCode = pTabletPOSCode });
        }

        /// <summary>
        /// Deletes the restaurant.
        /// </summary>
        public static async Task<bool> DeletePOSRestaurants(POSRestaurant pRestaurant)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("DELETE FROM TabletPOSRestaurants WHERE RestaurantID = @RestaurantID");
                DB.AddParameter("@RestaurantID", DbType.Int32, pRestaurant.RestaurantID);
                return await DB.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Saves the restaurants: changes those with an ID, adds the others.
        /// </summary>
        public static async Task<bool> SavePOSRestaurants(List<POSRestaurant> pRestaurants)
        {
            bool lResult = true;
            foreach (POSRestaurant lRestaurant in pRestaurants)
            {
                lResult &= await save(lRestaurant);
            }
            return lResult;
        }

        private static async Task<bool> save(POSRestaurant pRestaurant)
        {
            bool lNew = pRestaurant.RestaurantID <= 0;
            if (lNew)
            {
                pRestaurant.RestaurantID = await SdlSequence.GetNextValue("TabletPOSRestaurants");
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(lNew
                    ? "INSERT INTO TabletPOSRestaurants (RestaurantID,TabletPOSName,TabletPOSCode) VALUES (@RestaurantID,@Name,@Code)"
                    : "UPDATE TabletPOSRestaurants SET TabletPOSName = @Name, TabletPOSCode = @Code WHERE RestaurantID = @RestaurantID");
                DB.AddParameter("@RestaurantID", DbType.Int32, pRestaurant.RestaurantID);
                DB.AddParameter("@Name", DbType.String, pRestaurant.TabletPOSName ?? "");
                DB.AddParameter("@Code", DbType.String, pRestaurant.TabletPOSCode ?? "");
                return await DB.ExecuteNonQuery() > 0;
            }
        }
    }
}
