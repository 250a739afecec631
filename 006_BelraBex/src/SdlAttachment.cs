using System;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// The files attached to reservations.
    /// </summary>
    public class SdlAttachment
    {
        /// <summary>
        /// Deletes the attachment and its file.
        /// </summary>
        public static Task<bool> Delete(int pAttachmentID, int pReservationID, string pFileName, int pActiveUserID)
        {
            throw new NotImplementedException();
        }
    }
}
