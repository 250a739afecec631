namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The cash-up payments or refunds of one payment type.
    /// </summary>
    public struct CashupPaymentsAndRefundsStruct
    {
        public int PaymentTypeID;
        public CashupTransListStruct Data;
    }
}
