using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A note kept on the venue's notes list, or a reminder for a user.
    /// </summary>
    public class SdlNoteModel
    {
        public string Description { get; set; }
        public int UserCreatedID { get; set; }
        public bool IsReminded { get; set; }
        public int UserID { get; set; }
        public DateTime DueDate { get; set; }
        public bool Saved { get; set; }
        public int EmployeeGroupID { get; set; }
    }
}
