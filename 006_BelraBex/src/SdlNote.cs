using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The notes and reminders of users.
    /// </summary>
    public class SdlNote
    {
        /// <summary>
        /// Saves a note.
        /// </summary>
        public static Task Save(SdlNoteModel pNote, int pActiveUserID)
        {
            throw new NotImplementedException();
        }
    }
}
