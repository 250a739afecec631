/*
 * Manages the rows of TabletPOSRestaurants. Adding checks that the code is unused and then uses
 * the private save that SavePOSRestaurants also uses. That save chooses insert or update by ID.
 */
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
        public static Task<List<POSRestaurant>> LoadPOSRestaurants()
        {
            return SdhQuery.Items("SELECT RestaurantID,TabletPOSName,TabletPOSCode FROM TabletPOSRestaurants WITH (NOLOCK) ORDER BY TabletPOSName",
                async (DB, lReader) => new POSRestaurant { RestaurantID = await DB.SQLGetId(lReader, 0), TabletPOSName = await DB.SQLGetString(lReader, 1), TabletPOSCode = await DB.SQLGetString(lReader, 2) });
        }

        /// <summary>
        /// Adds a restaurant; false when its code is taken.
        /// </summary>
        public static async Task<bool> AddPOSRestaurants(string pTabletPOSName, string pTabletPOSCode)
        {
            // Only this add path checks the code. SavePOSRestaurants writes codes without it, and
            // the check and the insert run as separate statements.
            if (Convert.ToInt32(await SdhQuery.Scalar("SELECT COUNT(*) FROM TabletPOSRestaurants WITH (NOLOCK) WHERE TabletPOSCode = @Code", "@Code", pTabletPOSCode)) > 0)
            {
                return false;
            }
            return await save(new POSRestaurant { TabletPOSName = pTabletPOSName, TabletPOSCode = pTabletPOSCode });
        }

        /// <summary>
        /// Deletes the restaurant.
        /// </summary>
        public static async Task<bool> DeletePOSRestaurants(POSRestaurant pRestaurant)
        {
            // Returns false when no row had this ID.
            return await SdhQuery.Execute("DELETE FROM TabletPOSRestaurants WHERE RestaurantID = @RestaurantID", "@RestaurantID", pRestaurant.RestaurantID) > 0;
        }

        /// <summary>
        /// Saves the restaurants: changes those with an ID, adds the others.
        /// </summary>
        public static async Task<bool> SavePOSRestaurants(List<POSRestaurant> pRestaurants)
        {
            // Starts true and is ANDed with each save, so one failure makes the result false while
            // the rest are still saved. An empty list returns true.
            bool lResult = true;
            foreach (POSRestaurant lRestaurant in pRestaurants)
            {
                lResult &= await save(lRestaurant);
            }
            return lResult;
        }

        private static async Task<bool> save(POSRestaurant pRestaurant)
        {
            // An ID of zero or below means new. The sequence value is written back onto the passed
            // object, so the caller sees it.
            bool lNew = pRestaurant.RestaurantID <= 0;
            if (lNew)
            {
                pRestaurant.RestaurantID = await SdlSequence.GetNextValue("TabletPOSRestaurants");
            }
            // Null names and codes are stored as empty strings. An update whose ID matches no row
            // returns false.
            return await SdhQuery.Execute(lNew
                ? "INSERT INTO TabletPOSRestaurants (RestaurantID,TabletPOSName,TabletPOSCode) VALUES (@RestaurantID,@Name,@Code)"
                : "UPDATE TabletPOSRestaurants SET TabletPOSName = @Name, TabletPOSCode = @Code WHERE RestaurantID = @RestaurantID",
                "@RestaurantID", pRestaurant.RestaurantID, "@Name", pRestaurant.TabletPOSName ?? "", "@Code", pRestaurant.TabletPOSCode ?? "") > 0;
        }
    }
}
