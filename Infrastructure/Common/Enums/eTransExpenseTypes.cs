namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types with a fixed meaning, as stored in SdTransactions.ExpenseTypeID.
    /// </summary>
    public enum eTransExpenseTypes
    {
        Accommodation,
        OTA_Commission,
        ExtraBookingCommission
    }
}
