using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Month_End
{
    /// <summary>
    /// The management by department report of the month-ends pStartID to pEndID.
    /// </summary>
    public class ManagementByDepartmentNew
    {
        /// <summary>
        /// Builds the report of the month-ends pStartID to pEndID.
        /// </summary>
        public static Task<ManagementByDepartmentNew> CreateAsync(int pStartID, int pEndID, bool pOption1, bool pOption2)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The built report.
        /// </summary>
        public ReportModel GetViewer()
        {
            throw new NotImplementedException();
        }
    }
}
