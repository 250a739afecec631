namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A group reservation arriving on a date.
    /// </summary>
    public class GroupInfo
    {
    }
}
