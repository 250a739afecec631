namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The type of an account, as SdAccounts.AccountTypeID stores it: the numbers of the contact
    /// types that the contacts report filters by (1 guest, 2 employee, 3 travel agent, 4 tour
    /// operator, 5 company, 6 other, 8 on behalf, 10 international tour operator) and of
    /// AccountType (7 patron, 9 supplier). The guest's account is the default one that the accounts
    /// report leaves out; 11 is the one type left, the internet channel's.
    /// </summary>
    public enum EAccountType
    {
        Default = 1,
        Employee = 2,
        TravelAgent = 3,
        TourOperator = 4,
        Company = 5,
        Other = 6,
        Patron = 7,
        PCO = 8,
        Supplier = 9,
        IntTourOperator = 10,
        InternetChannel = 11
    }
}
