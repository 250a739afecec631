using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A bank transaction of the accounting system.
    /// </summary>
    public class BankTransaction
    {

    }
}
