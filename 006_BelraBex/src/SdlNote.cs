using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The venue's notes.
    /// </summary>
    public class SdlNote
    {
        /// <summary>
        /// Saves pNote for the user pActiveUserID.
        /// </summary>
        public static async Task<SdlNoteModel> Save(SdlNoteModel pNote, int pActiveUserID)
        {
            pNote.UserCreatedID = pActiveUserID;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("INSERT INTO SdNotes (Description,UserCreatedID,IsReminded,UserID,DueDate,EmployeeGroupID,DateCreated) VALUES (@Description,@UserCreatedID,@IsReminded,@UserID,@DueDate,@EmployeeGroupID,@DateCreated)");
                DB.AddParameter("@Description", DbType.String, pNote.Description);
                DB.AddParameter("@UserCreatedID", DbType.Int32, pNote.UserCreatedID);
                DB.AddParameter("@IsReminded", DbType.Boolean, pNote.IsReminded);
                DB.AddParameter("@UserID", DbType.Int32, pNote.UserID);
                DB.AddParameter("@DueDate", DbType.DateTime, pNote.DueDate);
                DB.AddParameter("@EmployeeGroupID", DbType.Int32, pNote.EmployeeGroupID);
                DB.AddParameter("@DateCreated", DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDateTime());
                pNote.Saved = await DB.ExecuteNonQuery() > 0;
            }
            return pNote;
        }
    }
}
