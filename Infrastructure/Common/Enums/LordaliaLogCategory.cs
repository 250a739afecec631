namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The part of the program that a log entry comes from.
    /// </summary>
    public enum LordaliaLogCategory
    {
        Unassigned,
        APPLICATION,
        app,
        UserInterface,
        DevUtils,
        SDK,
        BACKOFFICE_ERROR,
        General,
        Debug,
        REPORTS
    }
}
