using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// An agent mapping for upload.
    /// </summary>
    public class MappedAgentUploadModel
    {
    }
}
