namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A note kept on the venue's notes list.
    /// </summary>
    public class SdlNoteModel
    {
        public string Description { get; set; }
        public int UserCreatedID { get; set; }
    }
}
