using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Enums
{
    public enum ProductTypeTypes
    {
        None,
        POS,
        Accommodation = 0,
        ACCOMODATION = Accommodation,
        RoomType = Accommodation,
        Bookable = Accommodation,
    }
}
