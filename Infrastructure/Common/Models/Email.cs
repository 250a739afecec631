using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An e-mail to send, with its files and documents to attach.
    /// </summary>
    public class Email
    {
        public List<string> TO { get; set; }
        public List<string> CC { get; set; }
        public List<string> BCC { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> AttachFile { get; set; }
        public List<SdhHTMLDocModel> AttachHTML { get; set; }
    }
}
