namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Recon IDs with a meaning of their own: -2 is the first day end, shown as number 0.
    /// </summary>
    public enum SpecialDates
    {
        firstdayend = -2
    }
}
