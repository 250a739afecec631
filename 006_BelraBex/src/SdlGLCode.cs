using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The GL codes of the venue (SdlGLCodes): loading, saving and checking their mappings.
    /// </summary>
    public class SdlGLCode
    {
        /// <summary>
        /// The GL codes that match the given WHERE clause.
        /// </summary>
        public static Task<List<SdlGLCodeModel>> loadall(string pWhere)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The INSERT statement of a GL code.
        /// </summary>
        public static string GetInsertString(SdlGLCodeModel pCode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether day ends close from month ends, reconciliations come from sales recons and
        /// exports from the accounting holding.
        /// </summary>
        public static void CheckAccountingExported(out bool pDoCloseFromMonthEnds, out bool pReConsFromSalesRecon, out bool pExportFromAccountingHolding)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the GL codes of the revenue centres mapped to analysis categories.
        /// </summary>
        public static Task SaveRevenueCentreCodes(List<AnalysisCategory> pMappings)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether every revenue centre is mapped.
        /// </summary>
        public static Task<bool> ValidateRevCentreMapping()
        {
            throw new NotImplementedException();
        }
    }
}
