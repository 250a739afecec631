namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A user of the program.
    /// </summary>
    public class SdlUserModel
    {
        public int UserID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string FullName { get; set; }
        public string Name { get; set; }
    }
}
