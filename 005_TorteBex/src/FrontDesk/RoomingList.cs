using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// The rooming list report.
    /// </summary>
    public class RoomingList
    {
        /// <summary>
        /// The rooming list of pDate, with the arrival and departure options pArrivalDepart.
        /// </summary>
        public Task<ReportModel> RoomingListReport(DateTime pDate, bool pOption1, bool pOption2, bool pOption3, bool pOption4, bool pOption5, ArrivalDepartStruct pArrivalDepart)
        {
            throw new NotImplementedException();
        }
    }
}
