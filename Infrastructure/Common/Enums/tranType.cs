namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of a row of the day-end and month-end reports, which decides what clicking it
    /// opens. roomCharge is also the ProductTypeType of accommodation (ProductType.Accommodation).
    /// </summary>
    public enum tranType
    {
        roomCharge = 0,
        Normal,
        Sales,
        SalesTransaction,
        Payment,
        PaymentTransaction,
        Expense,
        ExpensesRow,
        ExceptExpenseTransaction,
        DebtorContraRow,
        ftSales,
        ftPayment,
        ftExpense,
        typeTable,
        AR,
        GL,
        CS,
        Income,
        Types,
        Banked
    }
}
