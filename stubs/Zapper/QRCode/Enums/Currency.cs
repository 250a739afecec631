// Stand-in for the Zapper payment SDK (not served by any registry): only what ZapperInterface
// calls.
namespace Zapper.QRCode.Enums
{
    /// <summary>
    /// The currencies that payments can be taken in, numbered by their ISO 4217 codes.
    /// </summary>
    public enum Currency
    {
        ZAR = 710,
        GBP = 826,
        USD = 840,
        EUR = 978
    }
}
