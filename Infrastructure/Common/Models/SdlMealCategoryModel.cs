using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A meal category.
    /// </summary>
    public class SdlMealCategoryModel
    {
        public bool ChargeOnArrival { get; set; }
    }
}
