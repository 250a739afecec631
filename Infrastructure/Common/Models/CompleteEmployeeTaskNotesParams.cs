using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The task notes that the dashboard marks complete, posted to the property server.
    /// </summary>
    public class CompleteEmployeeTaskNotesParams
    {
        public List<int> NoteIDs { get; set; }
    }
}
