namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Whether and how a point-of-sale line was returned.
    /// </summary>
    public enum ReturnedTypes
    {
        None,
    }
}
