namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The type of a debtor account, as SdAccounts.AccountTypeID stores it. The numbers follow the
    /// contact types that the contacts report filters by (1 guest, 2 employee, 3 travel agent,
    /// 8 on behalf); 7 is the patron (corporate) account that is reported with employees. Internal
    /// accounts are the employees' (the company reports leave out guests and internal accounts).
    /// </summary>
    public enum AccountType
    {
        Guest = 1,
        Employee = 2,
        Internal = 2,
        TravelAgent = 3,
        Corporate = 7,
        Conference = 8,
        Supplier = 9
    }
}
