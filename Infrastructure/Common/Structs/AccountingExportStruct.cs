using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The data of one accounting export, month end or sales recon: its transactions, goods received and returned, and balances.
    /// </summary>
    public struct AccountingExportStruct
    {
        public int ExportID;
        public DateTime ExportDate;
        public DateTime ReconDate;
        public DateTime PrevReconDate;
        public AccountingExportBalances Balances;
        public List<AccountingTransStruct> Transactions;
        public List<AccountingGRVInvoices> GRVInvoices;
        public List<AccountingGRVInvoices> GRVCreditNotes;
        public List<AccountingExportDetailsStruct> Details;
    }
}
