namespace BelraBex
{
    /// <summary>
    /// The product types under their older name: every member is SdhProductType's.
    /// </summary>
    public class BrameviaProductType : SdhProductType
    {
    }
}
