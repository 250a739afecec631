namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The venue's backup setting, stored in SdVenues.BackupSetting as a number.
    /// </summary>
    public enum BackupSetting
    {
    }
}
