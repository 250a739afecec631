namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An employee in a drop-down list.
    /// </summary>
    public class EmployeeUsers
    {
        public int UserID { get; set; }
        public string Name { get; set; }
    }
}
