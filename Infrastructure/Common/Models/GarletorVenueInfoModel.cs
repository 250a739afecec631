namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A venue's settings under their older name: the base of SdlVenueInfoModel, which holds the
    /// rest of them.
    /// </summary>
    public class GarletorVenueInfoModel
    {
        public string PastelGLDepositCode { get; set; }
        public byte YearEnd { get; set; }
    }
}
