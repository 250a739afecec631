namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The deposits received in a date range or a day end with one payment type.
    /// </summary>
    public class DepositAnalysisStruct
    {
        public int PaymentTypeID { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
    }
}
