namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A note.
    /// </summary>
    public class SdlNoteModel
    {
    }
}
