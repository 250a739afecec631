namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types with a fixed meaning, as stored in SdTransactions.ExpenseTypeID: the
    /// commission expenses 2 and 6, and 14 when CommissionPaid is set (see ExpenseType).
    /// </summary>
    public enum eTransExpenseTypes
    {
        Accommodation = 2,
        OTA_Commission = 14,
        ExtraBookingCommission = 6
    }
}
