using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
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
        public static async Task<bool> Delete(int pAttachmentID, int pReservationID, string pFileName, int pActiveUserID)
        {
            bool deleted;
            deleted = await SdhQuery.Execute("DELETE FROM SdAttachments WHERE AttachmentID = @AttachmentID AND ReservationID = @ReservationID", "@AttachmentID", pAttachmentID, "@ReservationID", pReservationID) > 0;
            if (deleted)
            {
                string file = System.IO.Path.Combine(AttachmentFolder, pReservationID.ToString(), System.IO.Path.GetFileName(pFileName ?? ""));
                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }
                await SdlActivityLog.AddActivity("User deleted the attachment " + pFileName + " of reservation #" + pReservationID, Infrastructure.Common.Enums.ActivityCategory.Reservation, pReservationID, pActiveUserID);
            }
            return deleted;
        }

        /// <summary>
        /// The folder of the attachments, one folder a reservation (the host's setting Databases:AttachmentFolder).
        /// </summary>
        public static string AttachmentFolder { get; set; } = "Attachments";
    }
}
