namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Account types, as stored in SdAccounts.AccountTypeID: 2 is a guest's (patron) account and
    /// 7 an internal (employee) account; the company reports leave both out. The numbers of the
    /// other types are not fixed by any SQL of the code.
    /// </summary>
    public enum AccountType
    {
        Guest = 2,
        Patron = 2,
        Corporate = 2,
        TravelAgent = 3,
        Conference = 4,
        Internal = 7,
        Employee = 7,
        Supplier = 10
    }
}
