namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A currency that the venue accepts.
    /// </summary>
    public class SdhCurrencyModel
    {
        public int CurrencyID { get; set; }
        public int CurrencyNumber { get; set; }
        public string Symbol { get; set; }
    }
}
