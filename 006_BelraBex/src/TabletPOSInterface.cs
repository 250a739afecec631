using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The restaurants of the tablet POS interface.
    /// </summary>
    public class TabletPOSInterface
    {
        /// <summary>
        /// The restaurants.
        /// </summary>
        public static Task<List<POSRestaurant>> LoadPOSRestaurants()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds a restaurant.
        /// </summary>
        public static Task<bool> AddPOSRestaurants(string pTabletPOSName, string pTabletPOSCode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the restaurant.
        /// </summary>
        public static Task<bool> DeletePOSRestaurants(POSRestaurant pRestaurant)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the restaurants.
        /// </summary>
        public static Task<bool> SavePOSRestaurants(List<POSRestaurant> pRestaurants)
        {
            throw new NotImplementedException();
        }
    }
}
