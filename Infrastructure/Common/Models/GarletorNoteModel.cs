namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A note under its older name: every member is SdlNoteModel's.
    /// </summary>
    public class GarletorNoteModel : SdlNoteModel
    {
    }
}
