using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// An analysis type of the accounting system with its categories.
    /// </summary>
    public class AnalysisType
    {
        public long ID;
        public string Description;
        public bool Active;
        public List<AnalysisCategory> AnalysisCategories;
    }
}
