using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A special as the booking engine keeps it.
    /// </summary>
    public struct LordaliaSpecial
    {
        public int SpecialID;
        public string Description;
    }
}
