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
            List<TypeStruct> lTypes = new List<TypeStruct>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType=" + (int)ProductTypeTypes.Accommodation + " ORDER BY Name,ProductTypeID");
                using (DbDataReader SQLdta = DB.ExecuteReader(true).GetAwaiter().GetResult())
                {
                    while (SQLdta.Read()) lTypes.Add(new TypeStruct { TypeID = DB.SQLGetId(SQLdta, 0).GetAwaiter().GetResult() });
                }
            }
            return lTypes;
        }
    }
}
