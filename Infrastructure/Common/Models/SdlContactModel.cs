namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A contact (guest or person of an account).
    /// </summary>
    public class SdlContactModel
    {
        public string EmailAddress { get; set; }
    }
}
