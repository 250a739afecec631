namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The tables that hold balances.
    /// </summary>
    public enum SdBalanceTables
    {
        Invoices
    }
}
