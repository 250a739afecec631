namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The look of the program's windows; SdVenues stores 1 for the classic one.
    /// </summary>
    public enum SkinTypes
    {
        classic = 1
    }
}
