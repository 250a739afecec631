using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A venue channel's settings as chosen for upload.
    /// </summary>
    public class UploadVenueChannelModel
    {
    }
}
