namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A conference type of the venue (SdlConferenceTypes).
    /// </summary>
    public class SdlConferenceTypeModel
    {
        public int ConferenceTypeID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
