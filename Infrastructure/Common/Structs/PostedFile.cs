namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A file that the client uploaded.
    /// </summary>
    public struct PostedFile
    {
        public string FileName;
        public byte[] Data;
    }
}
