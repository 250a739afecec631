namespace BelraBex
{
    /// <summary>
    /// Constants of the venue's settings.
    /// </summary>
    public static class SdlConstants
    {
        /// <summary>
        /// The accounting systems, with the numbers of the venue's AccountingSystem setting.
        /// </summary>
        public enum AccountingSystems
        {
            Pastel = 1,
            Xero = 2
        }

        /// <summary>
        /// The kinds of GL code that expense types post to (SdlGLCodes.ExpenseTypeID).
        /// </summary>
        public enum ExpenseTypes
        {
            Deposits = 1,
            Room,
            OtherMeals,
            CreditCard,
            Vouchers,
            TaxInclusive,
            RCDeposits
        }

        /// <summary>
        /// Expenses with a fixed meaning.
        /// </summary>
        public enum Expenses
        {
            VoucherDebit = 1
        }

        /// <summary>
        /// Payment methods with a fixed meaning.
        /// </summary>
        public enum PaymentMethod
        {
            Zapper = 1
        }
    }
}
