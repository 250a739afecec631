namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The heading figures of the trial balance report.
    /// </summary>
    public class TrailBalanceLabel
    {
        public string Date { get; set; }
        public string CloseNumber { get; set; }
    }
}
