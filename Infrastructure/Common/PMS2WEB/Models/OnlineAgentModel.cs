using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A travel agent as the web services keep it.
    /// </summary>
    public class OnlineAgentModel
    {
        public int AgentID { get; set; }
        public int RateNameID { get; set; }
    }
}
