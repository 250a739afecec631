namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The income of a date range or a day end: accommodation, the rest, and their total.
    /// </summary>
    public class IncomeAnalysisModel
    {
        public decimal AccommodationIncome { get; set; }
        public decimal OtherIncome { get; set; }
        public decimal TotalIncome { get; set; }
    }
}
