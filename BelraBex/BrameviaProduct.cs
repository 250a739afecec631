namespace BelraBex
{
    /// <summary>
    /// The products under their older name: every member is SdhProduct's.
    /// </summary>
    public class BrameviaProduct : SdhProduct
    {
    }
}
