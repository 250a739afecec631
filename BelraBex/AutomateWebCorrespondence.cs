/*
 * Sends the guest an automatic confirmation e-mail when a change makes a reservation confirmed,
 * then logs the send. DoAutomatedCorrespondence reads the active venue from the cache and checks
 * the venue's auto-send switch for conference or accommodation bookings. It then decides from
 * pType whether the change counts as a confirmation. Only after that does it load the guest, build
 * the message with the venue's copy addresses in CC, send it through SdlMapiEmail.SendServer and,
 * on success, insert a row into SdReservationCorrespondenceLog.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The e-mails sent by themselves when reservations and transactions change.
    /// </summary>
    public class AutomateWebCorrespondence
    {
        /// <summary>
        /// Sends the correspondence of pType for the reservation and transaction.
        /// </summary>
        public static async Task DoAutomatedCorrespondence(AutomatedCorrespondenceType pType, object pData, SdhReservationModel pRes, SdhTransactionModel pTran = null)
        {
            // A reservation that becomes confirmed (its status changed, or a payment made on a
            // reserved one) sends the guest its confirmation when the venue sends them by itself.
            SdlVenueInfoModel lVenue = SdlCache.ActiveVenue;
            // Unsaved reservations, with an ID of zero or less, and a missing active venue end the
            // call before any lookup, so nothing is sent or logged.
            if (pRes == null || pRes.ReservationID <= 0 || lVenue == null) return;
            // IsConference picks which of the venue's two switches applies. With that switch off
            // the method returns, whatever pType is.
            if (!(pRes.IsConference ? lVenue.AutoSendConfConfirmation : lVenue.AutoSendAccomConfirmation)) return;
            bool lConfirmed;
            switch (pType)
            {
                case AutomatedCorrespondenceType.ReservationModified:
                    SdhReservationModel lBefore = pData as SdhReservationModel;
                    // pData is the reservation as it was before the change. If it is not an
                    // SdhReservationModel the cast gives null, and a confirmed reservation then
                    // counts as newly confirmed. A reservation that was already confirmed sends
                    // nothing.
                    lConfirmed = pRes.ReservationStatusID == (int)ReservationStatus.Confirmed && (lBefore == null || lBefore.ReservationStatusID != (int)ReservationStatus.Confirmed);
                    break;
                case AutomatedCorrespondenceType.TransactionSaved:
                    // A payment needs a PaymentTypeID above zero, and the reservation must still
                    // have the reserved status. The log is not read here, so every qualifying
                    // payment sends its own e-mail.
                    lConfirmed = pTran != null && pTran.PaymentTypeID > 0 && pRes.ReservationStatusID == (int)ReservationStatus.reserved;
                    break;
                default:
                    lConfirmed = false;
                    break;
            }
            if (!lConfirmed) return;
            SdlContactModel lGuest = pRes.ContactID > 0 ? await SdlContact.Load(pRes.ContactID) : null;
            // A guest with ContactID zero or less is never loaded, and a blank address ends the
            // call.
            if (lGuest == null || string.IsNullOrWhiteSpace(lGuest.EmailAddress)) return;
            Email lEmail = new Email
            {
                TO = new List<string> { lGuest.EmailAddress },
                CC = new List<string>(),
                BCC = new List<string>(),
                Subject = (lVenue.Name ?? "") + " - Confirmation of reservation " + pRes.ReservationID,
                Body = "Dear " + SdlContact.ContactDisplayName(lGuest) + ",\r\n\r\nYour reservation " + pRes.ReservationID + " from " + pRes.DateArrival.ToString("yyyy-MM-dd") + " to " +
                    pRes.DateDeparture.ToString("yyyy-MM-dd") + " is confirmed.\r\n\r\n" + (lVenue.AutomatedEmailMessage ?? "")
            };
            foreach (string lCopy in new[] { lVenue.AutomatedNotifyEmail1, lVenue.AutomatedNotifyEmail2 })
            {
                if (!string.IsNullOrWhiteSpace(lCopy)) lEmail.CC.Add(lCopy);
            }
            // When SendServer reports failure the method returns before the insert, so the log
            // lists only sends reported as successful.
            if (!await SdlMapiEmail.SendServer(lEmail)) return;
            using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                // LogEntryID comes from the sequence, and the other values are bound as name/value
                // pairs. The handle is disposed when the using block ends.
                await SdhQuery.Execute("INSERT INTO SdReservationCorrespondenceLog (LogEntryID,ReservationID,DateSent,Subject,EmailAddress) VALUES (NEXT VALUE FOR [Seq_SdReservationCorrespondenceLog],@ResID,@Now,@Subject,@Email)", DB, null,
                    "@ResID", pRes.ReservationID, "@Now", Infrastructure.Common.Utilities.Methods.GetCurrentDate(), "@Subject", lEmail.Subject, "@Email", lGuest.EmailAddress);
            }
        }
    }
}
