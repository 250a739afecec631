/*
 * Public fields on a struct. Dates and ReservationID are text while Amount and ForexAmount are
 * decimal.
 */
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One detail line of a cash-up.
    /// </summary>
    public struct TransCashupItem
    {
        public string CaptDate;
        public string EffDate;
        public string BankDate;
        public string ReservationID;
        public string Table;
        public string Invoice;
        public string ProductName;
        public string DescriptionComments;
        /// <summary>
        /// Amount and ForexAmount are separate, and no rate relates them here.
        /// </summary>
        public decimal Amount;
        public string ForexCurrSymbol;
        public decimal ForexAmount;
        public string Guest;
        public string UserName;
        public string OriginalUser;
        /// <summary>
        /// The row's display colour is held as a string.
        /// </summary>
        public string ForeColor;
        /// <summary>
        /// TransTagStruct is a struct, so the tag is embedded by value and copied along with the
        /// item.
        /// </summary>
        public TransTagStruct Tag;
        public string Category;
        /// <summary>
        /// A nullable AccountID lets a line carry no account, distinct from 0. ExtAccountID is
        /// separate text.
        /// </summary>
        public int? AccountID;
        public string ExtAccountID;
        public string dateCashedUp;
        public string description;
        public int ID;
        public string Name;
    }
}
