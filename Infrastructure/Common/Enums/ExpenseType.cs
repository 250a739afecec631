namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types with a fixed meaning, as stored in SdTransactions.ExpenseTypeID: 2 is the
    /// commission, 6 the agent's commission (allowance) and 14 the loan, which counts as paid
    /// commission when CommissionPaid is set (the debtor statements compare the same numbers
    /// written out); 5 is the discount (the reservation report sums expense type 5 as the
    /// discount). No SQL of the code fixes the numbers of the cash float, the deposit, the tax
    /// remainder and the income adjustment.
    /// </summary>
    public enum ExpenseType
    {
        Commission = 2,
        Paid_Comm = 2,
        Expense_Commission = 2,
        Agent_Comm = 6,
        Expense_Allowance = 6,
        Loan = 14,
        CashFloat,
        Deposit,
        Tax_Rem,
        TillShortOver,
        Credit,
        Tender,
        Payment,
        GeneralAdjustment,
        StaffMealLodged,
        Petty_Cash,
        Insurance,
        ClientChargebackINC,
        ClientChargebackEXC,
        ClientBreakageINC,
        ClientBreakageEXC,
        External,
        IncomeAdjustment,
        Discount = 5
    }
}
