using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// The answer to an agent mapping upload.
    /// </summary>
    public class AgentMappingUploadResponseModel
    {
    }
}
