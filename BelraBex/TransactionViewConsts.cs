namespace BelraBex
{
    /// <summary>
    /// How the transactions of an invoice are viewed.
    /// </summary>
    public static class TransactionViewConsts
    {
        public const int TRANSVIEW_NO_SUMMARY = 0;
        public const int TRANSVIEW_ALL_SUMMARY = 1;
        public const int TRANSVIEW_PACKAGE_SUMMARY = 2;
    }
}
