namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How orders are sent to a supplier.
    /// </summary>
    public enum SupplierCommunicationMethod
    {
        Email = 1,
        XMLEDIOnly = 2
    }
}
