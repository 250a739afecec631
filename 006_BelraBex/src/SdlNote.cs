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
            throw new NotImplementedException();
        }
    }
}
