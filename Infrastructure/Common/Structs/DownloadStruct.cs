namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A downloaded legacy remark to save on a reservation.
    /// </summary>
    public struct DownloadStruct
    {
        public int ReservationID { get; set; }
        public string Remark { get; set; }
    }
}
