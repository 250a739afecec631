namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A guest with a birthday in the period.
    /// </summary>
    public struct BirthdaysStruct
    {
    }
}
