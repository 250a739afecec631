namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The task notes of one user that are due by a date: how many are open and how many of them are late.
    /// </summary>
    public class EmployeeTasksStruct
    {
        public int UserID { get; set; }
        public string Name { get; set; }
        public int Tasks { get; set; }
        public int Overdue { get; set; }
    }
}
