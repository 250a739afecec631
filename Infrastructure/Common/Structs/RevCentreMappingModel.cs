using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A point of sale revenue centre and the accounting code it posts to.
    /// </summary>
    public class RevCentreMappingModel
    {
        public int PosRevenueID;
        public string Name;
        public string GLAccount;
        public long AccountingID;
        public string InternalGUID;
        public bool IsActive;
    }
}
