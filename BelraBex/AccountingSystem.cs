namespace BelraBex
{
    /// <summary>
    /// The accounting systems a venue can post to, as the venue's AccountingSystem setting stores
    /// them. Every name of a system keeps one number in all the classes that list them: 0 none,
    /// 1 Pastel (the Pastel web API), 2 Xero, 3 Pastel Evolution, 4 Sage, 5 Sage 50, and the
    /// others from 6 up.
    /// </summary>
    public static class AccountingSystem
    {
        public const int Pastel = 1;
        public const int Sage = 4;
        public const int Syspro = 7;
        public const int Xero = 2;
    }
}
