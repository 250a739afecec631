using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The room calendar.
    /// </summary>
    public class CalendarClass
    {
        /// <summary>
        /// Every room type of the venue.
        /// </summary>
        public static List<TypeStruct> LoadAllRoomTypes()
        {
            throw new NotImplementedException();
        }
    }
}
