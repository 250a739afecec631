using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A list of cash-up transactions.
    /// </summary>
    public struct CashupTransListStruct
    {
        public List<CashupTransStruct> Item;
    }
}
