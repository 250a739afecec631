namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A downloaded legacy remark to save on a reservation.
    /// </summary>
    public struct DownloadStruct
    {
    }
}
