namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The GL codes as imported from or exported to a spreadsheet.
    /// </summary>
    public class SdlGLCodesWeb
    {
    }
}
