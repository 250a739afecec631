using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A guest with an anniversary in the period.
    /// </summary>
    public struct AnniversariesStruct
    {
        public int ContactID;
        public string FirstName;
        public string LastName;
        public DateTime Date;
    }
}
