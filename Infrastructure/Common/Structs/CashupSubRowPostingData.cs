using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A cash-up summary row with the data behind it.
    /// </summary>
    public struct CashupSubRowPostingData
    {
        public TransTagStruct Tag;
        public CashupDisplayDataStruct DisplayData;
        public List<string> ChargedCategoryNames;
        public List<string> ChargedPostedCategoryNames;
    }
}
