namespace Infrastructure.Common.Models
{
    /// <summary>
    /// One entry of a lookup list: its ID and its name.
    /// </summary>
    public class SdlLookupElement
    {
        public int ID { get; set; }
        public string name { get; set; }
        public string Description { get; set; }
    }
}
