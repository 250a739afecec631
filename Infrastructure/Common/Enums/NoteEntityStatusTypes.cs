namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Which task notes the dashboard asks for.
    /// </summary>
    public enum NoteEntityStatusTypes
    {
        OWN
    }
}
