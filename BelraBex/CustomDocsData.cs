using System;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    /// <summary>
    /// What a custom document is built for: the guest, account, invoice or quote, the template
    /// and the statement options.
    /// </summary>
    public struct CustomDocsData
    {
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public int InvoiceID { get; set; }
        public int QuoteID { get; set; }
        public int TranID { get; set; }
        public int ActiveUserID { get; set; }
        public int HTMLDocID { get; set; }
        public HTMLDocType HTMLDocType { get; set; }
        public InvoiceType InvoiceType { get; set; }
        public StatementType StatementType { get; set; }
        public bool UseGroupPax { get; set; }
        public bool Email { get; set; }
        public bool StatementFromRes { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string CustomTranIDs { get; set; }
        public string OrderNumber { get; set; }
    }
}
