namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A contact type of the lookup list.
    /// </summary>
    public class SdlContactTypeModel
    {
        public int ContactTypeID { get; set; }
        public string Name { get; set; }
    }
}
