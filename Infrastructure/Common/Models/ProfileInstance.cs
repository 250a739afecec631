namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An instance of a contact profile class.
    /// </summary>
    public class ProfileInstance
    {
        public int ID { get; set; }
    }
}
