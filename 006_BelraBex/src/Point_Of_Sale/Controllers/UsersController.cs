using System;
using System.Collections.Generic;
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
            throw new NotImplementedException();
        }
    }
}
