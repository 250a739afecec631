using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A user's favourite reports.
    /// </summary>
    public class SdlReportFavoritesModel
    {
        public List<ReportStruct> ReportFavorites { get; set; }
    }
}
