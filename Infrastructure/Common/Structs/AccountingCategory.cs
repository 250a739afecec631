using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// An account category of the accounting system.
    /// </summary>
    public class AccountingCategory
    {
        public int ID;
        public string Description;
    }
}
