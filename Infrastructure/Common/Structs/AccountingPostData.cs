using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// What is posted to an accounting system for one export: its ID, date, type and line items.
    /// </summary>
    public struct AccountingPostData
    {
        public int ExportID;
        public DateTime ExportDate;
        public ReportAccountingType ReportAccountingType;
        public List<AccountingLineItem> LineItems;
    }
}
