using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One display line of an invoice: the transactions packed onto it.
    /// </summary>
    public struct sTransDispInfo
    {
        public List<SdhTransactionModel> mTransacts;
    }
}
