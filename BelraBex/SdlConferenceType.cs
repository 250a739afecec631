/*
 * Looks up a conference type's name by its ID with a parameterised query whose data set is read
 * through SdlCache.
 */
using System;

namespace BelraBex
{
    /// <summary>
    /// The venue's conference types (SdlConferenceTypes).
    /// </summary>
    public class SdlConferenceType
    {
        /// <summary>
        /// The name of the conference type pConferenceTypeID.
        /// </summary>
        public static string GetConferenceTypeNameFromID(int pConferenceTypeID)
        {
            // The ID is passed as an Int32 parameter rather than written into the SQL text.
            System.Data.DataTable rows = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT Name FROM SdlConferenceTypes WITH (NOLOCK) WHERE ConferenceTypeID = @ConferenceTypeID", "",
                new System.Collections.Generic.List<Infrastructure.Common.Structs.DBParam> { new Infrastructure.Common.Structs.DBParam { Name = "@ConferenceTypeID", DBType = System.Data.DbType.Int32, Value = pConferenceTypeID } }).Result);
            // An unknown ID gives an empty string; otherwise the result is the first row's Name
            // column.
            return rows.Rows.Count == 0 ? "" : Convert.ToString(rows.Rows[0][0]);
        }
    }
}
