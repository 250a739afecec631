/*
 * One row of the accounting summary export report. Its GL code, dates and tax columns are held as
 * display strings, alongside a tag and a transaction type.
 */
using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A row of the accounting summary export report.
    /// </summary>
    public class AccountingSummaryExportRow
    {
        public string Debtor { get; set; }
        public bool FontBold { get; set; }
        public bool RevCentreHeader { get; set; }
        public string GLCode { get; set; }
        public string GLDescription { get; set; }
        public string Folio { get; set; }
        public string EffectiveDate { get; set; }
        public string BankDate { get; set; }
        public string CaptureDate { get; set; }
        /// <summary>
        /// The excluding-tax, tax, including-tax and percentage columns are strings, so any sum
        /// over rows must parse them back into numbers.
        /// </summary>
        public string ExclTax { get; set; }
        public string Tax { get; set; }
        public string InclTax { get; set; }
        public string TaxPercentage { get; set; }
        public string TotalCredit { get; set; }
        public TagStruct Tag { get; set; }
        public tranType TransTypeID { get; set; }
        public string SubRowDropDownName { get; set; }
        /// <summary>
        /// Rows of this same type nest here, so one row can head a tree of rows; the list is null
        /// until it is set.
        /// </summary>
        public List<AccountingSummaryExportRow> SubRows { get; set; }
    }
}
