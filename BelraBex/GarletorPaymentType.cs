namespace BelraBex
{
    /// <summary>
    /// The payment types under their older name: every member is SdlPaymentType's.
    /// </summary>
    public class GarletorPaymentType : SdlPaymentType
    {
    }
}
