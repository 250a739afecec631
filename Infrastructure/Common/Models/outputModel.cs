namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The options of a day end.
    /// </summary>
    public class outputModel
    {
        public bool DoClosingStock { get; set; }
    }
}
