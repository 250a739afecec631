namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The outcome of a save or check: whether it worked, the ID it gave and a message.
    /// </summary>
    public struct ResponseStruct
    {
        public bool Result;
        public int ID;
        public string CaptionText;
        public string MessageText;
    }
}
