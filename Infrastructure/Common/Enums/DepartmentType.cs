namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The department that a product's sales count to, by the ProductTypeType of its type
    /// (SdlProductTypes): 0 accommodation, 1 the sales (POS) types.
    /// </summary>
    public enum DepartmentType
    {
        None = 0,
        Accommodation = 0,
        Sales = 1
    }
}
