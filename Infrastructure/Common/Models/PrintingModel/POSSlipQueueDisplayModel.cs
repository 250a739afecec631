/*
 * Describes one queued slip for the queue screen. It holds the queue identifier and the slip type,
 * the table and the user by both identifier and name, the terminal, when the slip was queued, and
 * why printing failed.
 */
using System;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Models.PrintingModel
{
    /// <summary>
    /// One queued slip as the queue screen shows it.
    /// </summary>
    public class POSSlipQueueDisplayModel
    {
        public int QueueID { get; set; }
        public SlipTypes SlipType { get; set; }
        public int PosTabID { get; set; }
        public string TableName { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public int POSTerminalID { get; set; }
        public DateTime DateQueued { get; set; }
        public bool PrintRaw { get; set; }
        public string FailureReason { get; set; }
    }
}
