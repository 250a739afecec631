namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The settings of the telephone interface setup form.
    /// </summary>
    public class TelSetupFormInfo
    {
    }
}
