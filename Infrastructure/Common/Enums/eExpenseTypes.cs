namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types of the accounting system's bank transactions (SdTransactions.ExpenseTypeID):
    /// 24 is the credit note (see ExpenseType).
    /// </summary>
    public enum eExpenseTypes
    {
        CALL_ACCOUNT = 1,
        CREDIT_NOTE = 24,
        GENERAL_MISCELLANEOUS = 3,
        INT_ACCOUNT_OVERDRAFT = 4,
        INT_CREDIT_BALANCE = 5
    }
}
