namespace CurrencyCodes
{
    /// <summary>
    /// A currency: its ISO 4217 number and code, and its symbol.
    /// </summary>
    public class CurrencyCode
    {
        public string Code { get; set; }
        public int Number { get; set; }
        public string Symbol { get; set; }
    }
}
