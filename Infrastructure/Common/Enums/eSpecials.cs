using System;

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Kinds of special.
    /// </summary>
    public enum eSpecials
    {
        Voucher
    }
}
