using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A total per GL code and tax percentage of an export.
    /// </summary>
    public struct AccountingExportDetailsStruct
    {
        public string GLCode;
        public decimal Amount;
        public double TaxPerc;
    }
}
