using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The analysis types of the accounting system that revenue centres map to.
    /// </summary>
    public class AnalysisMappings
    {
        public List<AnalysisType> AnalysisTypes;
    }
}
