namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The options that the user chose for the all-invoices report.
    /// </summary>
    public struct AllInvoicesSelectionStruct
    {
        public int Entity;
        public int ByDate;
        public int SummarisedBy;
        public bool RespEmpCheckbox;
    }
}
