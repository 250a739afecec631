namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A guest with an anniversary in the period.
    /// </summary>
    public struct AnniversariesStruct
    {
    }
}
