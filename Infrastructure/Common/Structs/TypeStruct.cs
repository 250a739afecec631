namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A type that the user selected for a report, by its ID.
    /// </summary>
    public struct TypeStruct
    {
        public int TypeID;
    }
}
