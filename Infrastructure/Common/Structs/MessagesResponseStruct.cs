using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The result of a server call with the messages to show.
    /// </summary>
    public struct MessagesResponseStruct
    {
        public bool Result;
        public List<string> Messages;
    }
}
