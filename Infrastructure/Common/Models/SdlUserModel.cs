using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A user of the program.
    /// </summary>
    public class SdlUserModel
    {
    }
}
