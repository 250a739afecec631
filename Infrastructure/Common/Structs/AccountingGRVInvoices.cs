/*
 * Holds one supplier voucher for an accounting export, with its totals, tax, delivery fee,
 * discount and detail lines. The export data keeps one list of these for goods received and
 * another for credit notes, so the same fields serve both.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A goods received (or returned) voucher of a supplier, with its detail lines.
    /// </summary>
    public struct AccountingGRVInvoices
    {
        public string SupplierName;
        public string Reference;
        public string OrderNumber;
        public decimal Amount;
        public decimal TaxAmount;
        public decimal TaxPerc;
        public DateTime InvoiceDate;
        public string SupplierCode;
        public string GLCode;
        public decimal DeliveryFee;
        public decimal DeliveryFeeTax;
        public decimal Discount;
        public bool DiscountIncTax;
        public long SupplierID;
        public int AccID;
        public int CreditnoteID;
        public List<DetailsStruct> Details;
    }
}
