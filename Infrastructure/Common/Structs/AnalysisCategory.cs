using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// An analysis category of the accounting system, and the revenue centre mapped to it.
    /// </summary>
    public class AnalysisCategory
    {
        public long ID;
        public string AnalysisTypeID;
        public string Description;
        public int PosRevenueID;
        public string InternalGUID;
    }
}
