namespace BelraBex.Point_Of_Sale.Printing.Formatted
{
    /// <summary>
    /// A printer's report on a queued slip: printed, or failed and why.
    /// </summary>
    public class UpdateQueueModel
    {
        public int QueueID { get; set; }
        public bool Printed { get; set; }
        public string FailureReason { get; set; }
        public DocketConstructionData DocketData { get; set; }
    }
}
