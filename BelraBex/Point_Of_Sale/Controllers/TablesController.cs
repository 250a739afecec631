using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// The tables (tabs) of the point of sale.
    /// </summary>
    public class TablesController
    {
        public static Task<SdhPosTabModel> Load(int pPosTabID)
        {
            return SdhPosTab.Load(pPosTabID);
        }
    }
}
