namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of invoice a document is printed as.
    /// </summary>
    public enum InvoiceType
    {
    }
}
