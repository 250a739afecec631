namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types with a fixed meaning, as stored in SdTransactions.ExpenseTypeID: 2 is the
    /// commission, 6 the till's cash short or over.
    /// </summary>
    public enum ExpenseType
    {
        Commission = 2,
        Paid_Comm,
        Agent_Comm,
        Loan,
        TillShortOver,
        Credit,
        Deposit,
        Tender,
        Payment,
        GeneralAdjustment,
        Tax_Rem,
        StaffMealLodged,
        Petty_Cash,
        Insurance,
        ClientChargebackINC,
        ClientChargebackEXC,
        ClientBreakageINC,
        ClientBreakageEXC,
        CashFloat
    }
}
