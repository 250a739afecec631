namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The data that a standalone POS downloads from the server.
    /// </summary>
    public class SyncDownModel
    {
    }
}
