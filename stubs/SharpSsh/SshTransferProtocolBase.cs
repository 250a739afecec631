// Stand-in for the SharpSSH library (not served by any registry): only what FTPClient calls.
namespace Tamir.SharpSsh
{
    /// <summary>
    /// A file transfer over SSH to one host with a user name and password.
    /// </summary>
    public abstract class SshTransferProtocolBase
    {
        protected string mHost;
        protected string mUser;
        protected string mPassword;

        public event FileTransferEvent OnTransferStart;
        public event FileTransferEvent OnTransferProgress;
        public event FileTransferEvent OnTransferEnd;

        protected SshTransferProtocolBase(string pHost, string pUser, string pPassword)
        {
            mHost = pHost;
            mUser = pUser;
            mPassword = pPassword;
        }

        public abstract bool Connected { get; }

        public abstract void Connect(int pPort);

        public abstract void Close();

        /// <summary>
        /// Sends the local file pFromFile to pToPath on the host.
        /// </summary>
        public abstract void Put(string pFromFile, string pToPath);

        /// <summary>
        /// Fetches pFromPath from the host into the local file pToFile.
        /// </summary>
        public abstract void Get(string pFromPath, string pToFile);

        protected void SendStartMessage(string pSrc, string pDst, int pTransferred, int pTotal)
        {
            OnTransferStart?.Invoke(pSrc, pDst, pTransferred, pTotal, "");
        }

        protected void SendProgressMessage(string pSrc, string pDst, int pTransferred, int pTotal)
        {
            OnTransferProgress?.Invoke(pSrc, pDst, pTransferred, pTotal, "");
        }

        protected void SendEndMessage(string pSrc, string pDst, int pTransferred, int pTotal)
        {
            OnTransferEnd?.Invoke(pSrc, pDst, pTransferred, pTotal, "");
        }
    }
}
