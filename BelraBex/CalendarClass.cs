/*
 * Lists the venue's accommodation room types by reading their IDs from SdlProductTypes.
 */
using Infrastructure.Common.Enums;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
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
            // Only TypeID is filled on each TypeStruct. Rows come back ordered by Name, with
            // ProductTypeID breaking ties. GetAwaiter().GetResult() blocks the caller until the
            // query ends.
            return SdhQuery.Items("SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType=" + (int)ProductTypeTypes.Accommodation + " ORDER BY Name,ProductTypeID",
                async (DB, SQLdta) => new TypeStruct { TypeID = await DB.SQLGetId(SQLdta, 0) }).GetAwaiter().GetResult();
        }
    }
}
