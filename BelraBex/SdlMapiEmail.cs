/*
 * Sends HTML e-mail over SMTP, using server and sender settings held in static fields. Configure
 * should be called before SendServer, since until then the host and sender are empty and the port
 * is 25. SendServer builds a MailMessage from the Email, fills the address lists through addAll,
 * and attaches files and HTML documents. It reports failure by logging and returning false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex
{
    /// <summary>
    /// Sends e-mail through the venue's mail server.
    /// </summary>
    public class SdlMapiEmail
    {
        private static string mSmtpHost = "";
        private static int mSmtpPort = 25;
        private static string mFrom = "";

        /// <summary>
        /// The mail server and the sender (the host's settings Email:SmtpHost, Email:SmtpPort and
        /// Email:From).
        /// </summary>
        public static void Configure(string pSmtpHost, int pSmtpPort, string pFrom)
        {
            mSmtpHost = pSmtpHost ?? "";
            mSmtpPort = pSmtpPort;
            mFrom = pFrom ?? "";
        }

        /// <summary>
        /// Sends pEmail (its body HTML, its files and HTML documents attached); false when it could
        /// not be sent.
        /// </summary>
        public static async Task<bool> SendServer(Email pEmail)
        {
            try
            {
                using (MailMessage message = new MailMessage())
                using (SmtpClient client = new SmtpClient(mSmtpHost, mSmtpPort))
                {
                    message.From = new MailAddress(mFrom);
                    addAll(message.To, pEmail.TO);
                    addAll(message.CC, pEmail.CC);
                    addAll(message.Bcc, pEmail.BCC);
                    message.Subject = pEmail.Subject ?? "";
                    message.Body = pEmail.Body ?? "";
                    // The body is always sent as HTML, whatever its content.
                    message.IsBodyHtml = true;
                    foreach (string file in pEmail.AttachFile ?? new List<string>())
                    {
                        message.Attachments.Add(new Attachment(file));
                    }
                    foreach (SdhHTMLDocModel document in pEmail.AttachHTML ?? new List<SdhHTMLDocModel>())
                    {
                        // Each HTML document is attached from memory as UTF-8 bytes, named after
                        // the document plus ".html", or "Document.html" when it has no name.
                        message.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(document.HTMLBody ?? "")), (document.Name ?? "Document") + ".html", "text/html"));
                    }
                    await client.SendMailAsync(message);
                }
                return true;
            }
            catch (Exception e) when (e is SmtpException || e is FormatException || e is IOException || e is InvalidOperationException)
            {
                // Only the four exception types in the filter are caught and logged against the
                // active venue; any other exception reaches the caller.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.eError, "Could not send the e-mail " + pEmail.Subject, e);
                return false;
            }
        }

        private static void addAll(MailAddressCollection pAddresses, List<string> pEmails)
        {
            // A null list adds no addresses.
            foreach (string email in pEmails ?? new List<string>())
            {
                pAddresses.Add(email);
            }
        }
    }
}
