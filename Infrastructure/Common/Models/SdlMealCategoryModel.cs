using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A meal category.
    /// </summary>
    public class SdlMealCategoryModel
    {
        public int MealCategoryID { get; set; }
        public bool ChargeOnArrival { get; set; }
    }
}
