using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// An entry of a pick list: its ID and text.
    /// </summary>
    public struct ComboStruct
    {
        public int ID;
        public string Text;
    }
}
