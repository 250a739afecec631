namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types (SdTransactions.ExpenseTypeID) that stand for sales rather than expenses.
    /// </summary>
    public enum ExpenseTypes
    {
        ACCOMMODATION = 40,
        REVENUE,
        ROOM_BALANCE_CF,
        ROOM_BALANCE_BF,
        ROOM_SALES,
        IntlFreightInsurance
    }
}
