using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The product subcategories of the venue.
    /// </summary>
    public class SubCategory
    {
        /// <summary>
        /// Whether the subcategory holds no accommodation.
        /// </summary>
        public static bool IsSubCategoryNonAccommodation(int pSubCategoryID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The subcategory pSubCategoryID.
        /// </summary>
        public static SubCategoryModel GetSubCategory(int pSubCategoryID)
        {
            throw new NotImplementedException();
        }
    }
}
