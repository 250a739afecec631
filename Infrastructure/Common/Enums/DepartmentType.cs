namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The department that a product's sales count to.
    /// </summary>
    public enum DepartmentType
    {
        None = 0,
        Accommodation = 1,
        Sales = 2
    }
}
