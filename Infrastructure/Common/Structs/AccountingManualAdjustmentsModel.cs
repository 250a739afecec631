/*
 * One row of the manual adjustments report, with its folio, dates, names and description kept as
 * display strings.
 */
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A row of the manual adjustments report.
    /// </summary>
    public class AccountingManualAdjustmentsModel
    {
        public string Folio { get; set; }
        public string Tag { get; set; }
        public bool FontBold { get; set; }
        public string EffectiveDate { get; set; }
        public string BankDate { get; set; }
        public string CaptureDate { get; set; }
        public string PaymentDescription { get; set; }
        public string CompanyName { get; set; }
        public string GuestName { get; set; }
        /// <summary>
        /// The amount appears twice, as display text here and as a decimal below; nothing in this
        /// class keeps the two in step.
        /// </summary>
        public string Amount { get; set; }
        public decimal AmountNumber { get; set; }
    }
}
