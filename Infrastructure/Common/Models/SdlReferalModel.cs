namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A referal (how the guest heard of the venue).
    /// </summary>
    public class SdlReferalModel
    {
        public int ReferalID { get; set; }
        public string Name { get; set; }
    }
}
