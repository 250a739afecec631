namespace BelraBex
{
    /// <summary>
    /// The expense types under their older name: every member is SdlExpenseType's.
    /// </summary>
    public class GarletorExpenseType : SdlExpenseType
    {
    }
}
