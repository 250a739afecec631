using System;

namespace Infrastructure.Common
{
    /// <summary>
    /// The partners that integrate with the program.
    /// </summary>
    public enum IntegratorPartners
    {
        onlineportal
    }
}
