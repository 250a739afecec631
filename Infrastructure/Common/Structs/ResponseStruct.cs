namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The result of a server call: success, the record it concerns and the texts to show.
    /// The support window (net48) links this file too.
    /// </summary>
    public struct ResponseStruct
    {
        public int ID;
        public bool Result;
        public string MessageText;
        public string CaptionText;

        public ResponseStruct(bool pResult, string pMessageText)
        {
            ID = 0;
            Result = pResult;
            MessageText = pMessageText;
            CaptionText = null;
        }
    }
}
