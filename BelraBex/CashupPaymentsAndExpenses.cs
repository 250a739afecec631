namespace BelraBex
{
    /// <summary>
    /// The settings of the cash-up's payments and expenses.
    /// </summary>
    public class CashupPaymentsAndExpenses
    {
        /// <summary>
        /// How the hotel's activity of a cash-up is worked out: "Sales by Revenue Centre" takes the
        /// hotel's own sales, anything else the payments less the revenue centres' sales.
        /// </summary>
        public static string SdhValueForCashup { get; set; }
    }
}
