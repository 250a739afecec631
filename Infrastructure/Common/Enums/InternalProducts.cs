namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Products that the program itself books, by ProductID.
    /// </summary>
    public enum InternalProducts
    {
        deposit = 2
    }
}
