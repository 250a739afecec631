/*
 * Holds one point-of-sale table: its name, the terminal it is open on and the user holding it, and
 * the linked account, contact, rooms and external reservation. It also carries closed and deleted
 * flags, with who closed the table and when.
 */
using System;
using System.Collections.Generic;
namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A point-of-sale table (tab).
    /// </summary>
    public class SdhPosTabModel
    {
        public int PosTabID { get; set; }
        public string Name { get; set; }
        public bool Closed { get; set; }
        public bool IsDeleted { get; set; }
        public List<int> Rooms { get; set; }
        public int ExternalReservationID { get; set; }
        public bool Saved { get; set; }
        public int OpenTerminalID { get; set; }
        public int HeldByUserID { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public int Closed_UserID { get; set; }
        /// <summary>
        /// This is not nullable, so a table that is still open carries some date value here as
        /// well.
        /// </summary>
        public DateTime Closed_Date { get; set; }
    }
}
