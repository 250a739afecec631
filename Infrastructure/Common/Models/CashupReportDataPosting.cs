using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// What a cash-up report posted from a terminal is printed for: the terminal, the user, the
    /// date and the cash-up numbers.
    /// </summary>
    public class CashupReportDataPosting
    {
        public int TerminalNo { get; set; }
        public string UsrName { get; set; }
        public DateTime Today { get; set; }
        public List<int> ceditUpIds { get; set; }
    }
}
