using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A guest with a birthday in the period.
    /// </summary>
    public struct BirthdaysStruct
    {
        public int ContactID;
        public string FirstName;
        public string LastName;
        public DateTime Date;
    }
}
