// Stand-in for the SharpSSH library (not served by any registry): only what FTPClient calls.
namespace Tamir.SharpSsh
{
    /// <summary>
    /// Reports a transfer from src to dst and how many of its bytes have gone.
    /// </summary>
    public delegate void FileTransferEvent(string src, string dst, int transferredBytes, int totalBytes, string message);
}
