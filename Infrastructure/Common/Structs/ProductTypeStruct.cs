namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A product type that the user selected for a report, by its ID.
    /// </summary>
    public struct ProductTypeStruct
    {
        public int TypeID;
    }
}
