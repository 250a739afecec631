using System;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace TorteBex.Month_End
{
    /// <summary>
    /// The summary report of one day-end or month-end run.
    /// </summary>
    public class ExportSelected
    {
        /// <summary>
        /// Takes the run pReconID of the kind pAccountingType.
        /// </summary>
        public ExportSelected(int pReconID, ReportAccountingType pAccountingType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The summary of the run.
        /// </summary>
        public ReportModel doExportMonthEnd()
        {
            throw new NotImplementedException();
        }
    }
}
