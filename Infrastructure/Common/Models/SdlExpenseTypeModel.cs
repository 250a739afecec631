using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An expense type of the venue (SdlExpenseTypes).
    /// </summary>
    public class SdlExpenseTypeModel
    {
        public int ExpenseTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool ShowAsRefund { get; set; }
        public bool IsActive { get; set; }
    }
}
