namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The payment types (SdTransactions.PaymentTypeID) and expense types (ExpenseTypeID) that the accounting exports map to accounts.
    /// </summary>
    public enum AccEnums
    {
        Cash = 1,
        Cheque = 2,
        Credit_Card = 3,
        Credit_Card_Refund = 4,
        Debtor_Refund = 5,
        EFT = 6,
        EFT_Refund = 7,
        Granting_Refund = 8,
        Guest_Account = 9,
        International_Cash = 10,
        International_Cheque = 11,
        International_Credit_Card = 12,
        International_EFT = 13,
        Mobile_Payments = 14,
        Motivation = 15,
        Pos_Card = 16,
        Pos_EFT = 17,
        Pos_Purchase = 18,
        Refund = 19,
        Supplier = 20,
        Voucher = 21
    }
}
