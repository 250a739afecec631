/*
 * Marks the dashboard's task notes complete with one parameterized UPDATE over the given note IDs,
 * and answers whether the returned row count matches the number of distinct IDs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
    /// <summary>
    /// The posted route of the cloud API's dashboard (DashboardWebserviceBuilder).
    /// </summary>
    public partial class PostController : Controller
    {
        #region Dashboard

        /// <summary>
        /// Marks the task notes pData.NoteIDs complete; true when each of them was there to mark.
        /// </summary>
        [HttpPost("CompleteEmployeeTaskNotes")]
        public async Task<bool> CompleteEmployeeTaskNotes(CompleteEmployeeTaskNotesParams pData)
        {
            // A null pData or a null list becomes empty, so the check below covers both.
            List<int> noteIDs = pData?.NoteIDs ?? new List<int>();
            if (noteIDs.Count == 0)
            {
                return false;
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Builds one placeholder per list entry: IDs [4, 9] give "IN (@Note0,@Note1)".
                DB.CreateCommand("UPDATE SdNotes SET IsComplete=@True WHERE NoteID IN (" + string.Join(",", noteIDs.Select((N, i) => "@Note" + i)) + ")");
                DB.AddParameter("@True", System.Data.DbType.Boolean, true);
                for (int i = 0; i < noteIDs.Count; i++)
                {
                    DB.AddParameter("@Note" + i, System.Data.DbType.Int32, noteIDs[i]);
                }
                // An IN list matches each row once, so duplicates count once: [4, 4, 9] expects 2.
                return await DB.ExecuteNonQuery() == noteIDs.Distinct().Count();
            }
        }

        #endregion Dashboard
    }
}
