using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An allocation of products to an account.
    /// </summary>
    public class AllocationModel
    {
        public int AllocationID { get; set; }
        public int AccountID { get; set; }
        public int ProductID { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
    }
}
