namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types with a fixed meaning, as stored in SdTransactions.ExpenseTypeID: 2 is the
    /// commission, 6 the agent's commission (allowance) and 14 the loan, which counts as paid
    /// commission when CommissionPaid is set (the debtor statements compare the same numbers
    /// written out); 5 is the discount (the reservation report sums expense type 5 as the
    /// discount); 24 is the credit note (the exports mark credit notes by expense type 24). No SQL
    /// of the code fixes the numbers of the others.
    /// </summary>
    public enum ExpenseType
    {
        Commission = 2,
        Paid_Comm = 2,
        Expense_Commission = 2,
        Agent_Comm = 6,
        Expense_Allowance = 6,
        Loan = 14,
        CashFloat = 15,
        Deposit = 16,
        Tax_Rem = 17,
        TillShortOver = 18,
        Credit = 24,
        Tender = 20,
        Payment = 21,
        GeneralAdjustment = 22,
        StaffMealLodged = 23,
        Petty_Cash = 24,
        Insurance = 25,
        ClientChargebackINC = 26,
        ClientChargebackEXC = 27,
        ClientBreakageINC = 28,
        ClientBreakageEXC = 29,
        External = 30,
        IncomeAdjustment = 31,
        Discount = 5
    }
}
