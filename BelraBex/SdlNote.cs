/*
 * Stores a note as a new SdNotes row with the creating user and the current time, and reports the
 * outcome on the note itself.
 */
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
            // The creator is always the active user passed in, and it replaces whatever the caller
            // put on the note.
            pNote.UserCreatedID = pActiveUserID;
            // Saved becomes true only when the insert affects at least one row. DateCreated comes
            // from the shared clock helper, not from the note.
            pNote.Saved = await SdhQuery.Execute("INSERT INTO SdNotes (Description,UserCreatedID,IsReminded,UserID,DueDate,EmployeeGroupID,DateCreated) VALUES (@Description,@UserCreatedID,@IsReminded,@UserID,@DueDate,@EmployeeGroupID,@DateCreated)",
                "@Description", pNote.Description, "@UserCreatedID", pNote.UserCreatedID, "@IsReminded", pNote.IsReminded, "@UserID", pNote.UserID, "@DueDate", pNote.DueDate, "@EmployeeGroupID", pNote.EmployeeGroupID, "@DateCreated", Infrastructure.Common.Utilities.Methods.GetCurrentDateTime()) > 0;
            return pNote;
        }
    }
}
