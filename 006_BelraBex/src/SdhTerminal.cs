using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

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

        /// <summary>
        /// The point-of-sale revenue centres.
        /// </summary>
        public static Task<List<PosRevenueStruct>> LoadPOSRevenues()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the terminals of the run pReconID of the kind pAccountingType have revenue
        /// centres; pMessage tells which do not.
        /// </summary>
        public static bool TerminalsHasRevenueCentre(ReportAccountingType pAccountingType, int pReconID, ref string pMessage, int pTerminalID)
        {
            throw new NotImplementedException();
        }
    }
}
