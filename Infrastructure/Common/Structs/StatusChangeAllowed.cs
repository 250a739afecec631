namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Which reservation status changes the user may make.
    /// </summary>
    public struct StatusChangeAllowed
    {
    }
}
