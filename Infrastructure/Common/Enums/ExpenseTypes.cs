namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types of the accounting exports.
    /// </summary>
    public enum ExpenseTypes
    {
        IntlFreightInsurance,
    }
}
