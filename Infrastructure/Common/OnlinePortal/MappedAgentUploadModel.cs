/*
 * Bundles an agent, its portal rates and a venue ID for one upload. Rates stays null unless it is
 * assigned.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// An agent mapping for upload.
    /// </summary>
    public class MappedAgentUploadModel
    {
        public OnlineAgentModel OnlineAgent { get; set; }
        public List<OnlinePortalRate> Rates { get; set; }
        public int VenueID { get; set; }
    }
}
