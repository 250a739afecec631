namespace BelraBex
{
    /// <summary>
    /// The venue's accounting system settings, with the numbers of AccountingSystem (1 Pastel,
    /// 2 Xero, 4 Sage).
    /// </summary>
    public static class Venue
    {
        public const int AccountingSystemSage_Pastel = AccountingSystem.Pastel;
        public const int AccountingSystemXero = AccountingSystem.Xero;
        public const int AccountingSystemSage = AccountingSystem.Sage;
        public const int AccountingSystemVerify = 17;
    }
}
