using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// The answer to an agent mapping upload.
    /// </summary>
    public class AgentMappingUploadResponseModel
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
    }
}
