/*
 * One cash-up transaction as it is displayed: dates, reservation ID, table and invoice are held as
 * text, while the amount and forex amount are decimals.
 */
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One transaction of the cash-up display data.
    /// </summary>
    public struct CashupTransStruct
    {
        public int TransactionID;
        /// <summary>
        /// This is nullable, so a transaction with no account can be told apart from account 0.
        /// </summary>
        public int? AccountID;
        public bool IsReversal;
        public string CaptDate;
        public string EffDate;
        public string BankDate;
        public string ReservationID;
        public string Table;
        public string Invoice;
        public string ProductName;
        public string DescriptionComments;
        public string Category;
        public decimal Amount;
        public string ForexCurrSymbol;
        public decimal ForexAmount;
        public string Guest;
        public string UserName;
        public string OriginalUser;
    }
}
