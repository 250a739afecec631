using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The point-of-sale terminals.
    /// </summary>
    public class SdhTerminal
    {
        public static Task<SdhTerminalModel> Load(int pTerminalID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether some terminal sells the product type pProductTypeID from the storage area
        /// pStorageAreaID.
        /// </summary>
        public static bool IsCategoryAndStorageLinkedToTerminal(int pProductTypeID, int pStorageAreaID)
        {
            throw new NotImplementedException();
        }
    }
}
