namespace BelraBex
{
    /// <summary>
    /// The month rates under their older name: every member is SdhMonthRates's.
    /// </summary>
    public class BrameviaMonthRates : SdhMonthRates
    {
    }
}
