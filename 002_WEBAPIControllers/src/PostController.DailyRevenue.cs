using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
  public partial class PostController : Controller
  {
    #region Daily revenue

    [HttpPost("PrintRevenueVSBudget")]
    public async Task<ReportModel> PrintRevenueVSBudget([FromBody] DailyRevenueDetails pDetails)
    {
      return await new TorteBex.Revenue.DailyRevenueVSBudget().printRevenueVSBudget(pDetails);
    }

    #endregion
  }
}
