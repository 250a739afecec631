using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// An agent's auto-cancel settings for upload.
    /// </summary>
    public class AgentAutoCancelUploadModel
    {
    }
}
