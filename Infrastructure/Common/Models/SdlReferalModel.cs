namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A referral (business source) of the venue (SdlReferals).
    /// </summary>
    public class SdlReferalModel
    {
        public int ReferalID { get; set; }
        public string Name { get; set; }
    }
}
