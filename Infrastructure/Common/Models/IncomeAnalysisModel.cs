namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An answer of a property-server dashboard route that the cloud API calls; the route, and with it
    /// the members, is still missing (README).
    /// </summary>
    public class IncomeAnalysisModel
    {
    }
}
