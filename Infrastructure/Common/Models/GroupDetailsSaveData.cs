namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The details of a group reservation to copy to its members.
    /// </summary>
    public class GroupDetailsSaveData
    {
    }
}
