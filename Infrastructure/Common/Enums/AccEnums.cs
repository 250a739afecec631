namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The payment types (SdTransactions.PaymentTypeID) and expense types (ExpenseTypeID) that the accounting exports map to accounts.
    /// The numbers are those of PaymentTypes and ExpenseType: 1 cash, 2 credit card, 28 and 29 the
    /// credit card and EFT refunds; 24 the refund expense.
    /// </summary>
    public enum AccEnums
    {
        Cash = 1,
        Cheque = 3,
        Credit_Card = 2,
        Credit_Card_Refund = 28,
        Debtor_Refund = 5,
        EFT = 6,
        EFT_Refund = 29,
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
        Refund = 24,
        Supplier = 20,
        Voucher = 21
    }
}
