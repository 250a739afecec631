namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The area of the program that a log entry comes from.
    /// </summary>
    public enum LordaliaLogCategory
    {
        APPLICATION,
        BACKOFFICE_ERROR,
        Debug,
        DevUtils,
        General,
        REPORTS,
        SDK,
        Unassigned,
        UserInterface,
        app
    }
}
