namespace CurrencyCodes
{
    /// <summary>
    /// A currency: its ISO 4217 code.
    /// </summary>
    public class CurrencyCode
    {
        public string Code { get; set; }
    }
}
