namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The reservation summaries of an agent account.
    /// </summary>
    public enum functions
    {
        activeout,
        confirmed,
        inhouse,
        provisional,
    }
}
