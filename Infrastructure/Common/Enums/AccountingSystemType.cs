namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The accounting systems a venue can post to, as the venue's AccountingSystem setting stores
    /// them. Every name of a system keeps one number in all the classes that list them: 0 none,
    /// 1 Pastel (the Pastel web API), 2 Xero, 3 Pastel Evolution, 4 Sage, 5 Sage 50, and the
    /// others from 6 up.
    /// </summary>
    public static class AccountingSystemType
    {
        public const int INNLEDGER_XERO = 15;
        public const int INTERNAL = 0;
        public const int PASTEL = 1;
        public const int PASTEL_DIRECT = 1;
        public const int POSTLOGIC = 11;
        public const int Pastel = 1;
        public const int SAGE_LIVE = 14;
        public const int XERO = 2;
    }
}
