using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A task note of a user on the dashboard.
    /// </summary>
    public class EmployeeTaskNotes
    {
        public int NoteID { get; set; }
        public string Description { get; set; }
        public int UserID { get; set; }
        public int UserCreatedID { get; set; }
        public DateTime DueDate { get; set; }
        public bool IsComplete { get; set; }
    }
}
