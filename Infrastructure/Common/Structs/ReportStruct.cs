namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A report in a user's favourites.
    /// </summary>
    public struct ReportStruct
    {
    }
}
