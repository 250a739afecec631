using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The line items of a posting sorted by kind: customer receipts, supplier payments, refunds, retained credits, gratuities and commissions.
    /// </summary>
    public struct PaymentsStruct
    {
        public List<AccountingLineItem> payments;
        public List<AccountingLineItem> supplierPayments;
        public List<AccountingLineItem> refunds;
        public List<AccountingLineItem> retCredits;
        public List<AccountingLineItem> gratuities;
        public List<AccountingLineItem> commissions;
    }
}
