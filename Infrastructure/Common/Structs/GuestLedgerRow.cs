/*
 * Describes one display row of the guest ledger. It has the members of DebtorLedgerRow plus
 * CaptureDate, and all of them are text except RowNumber, FontBold, Tag and TransTypeID.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A row of the guest ledger report.
    /// </summary>
    public class GuestLedgerRow
    {
        public int RowNumber { get; set; }
        public bool FontBold { get; set; }
        public string Header { get; set; }
        public string Description { get; set; }
        public string Folio { get; set; }
        public string EffectiveDate { get; set; }
        public string DR { get; set; }
        public string CR { get; set; }
        public TagStruct Tag { get; set; }
        public tranType TransTypeID { get; set; }
        public string SubRowDropDownName { get; set; }
        /// <summary>
        /// CaptureDate is text like EffectiveDate, so ordering rows by date means parsing it first.
        /// </summary>
        public string CaptureDate { get; set; }
    }
}
