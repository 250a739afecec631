using System;

namespace BelraBex.Utils
{
    /// <summary>
    /// Web requests to outside services.
    /// </summary>
    public class WebRequests
    {
    }
}
