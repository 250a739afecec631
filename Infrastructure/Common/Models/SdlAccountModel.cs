/*
 * Holds an account's identity, contact details, tax number and linked contacts.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An account (company or debtor) of a venue.
    /// </summary>
    public class SdlAccountModel
    {
        public int AccountID { get; set; }
        public int AccountTypeID { get; set; }
        public string Name { get; set; }
        public string AccountNumber { get; set; }
        public int ContactID { get; set; }
        public string VATRegNo { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// IsActive is the only property here with an initializer, so a new account counts as
        /// active until a caller clears it. Contacts stays null until it is assigned.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public List<SdlContactModel> Contacts { get; set; }
        public string EmailAddress { get; set; }
        public int BuyerInvoiceType { get; set; }
        public string TelNo { get; set; }
        public string FaxNo { get; set; }
    }
}
