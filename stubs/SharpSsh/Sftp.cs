// Stand-in for the SharpSSH library (not served by any registry): only what FTPClient calls,
// handing the work on to SSH.NET.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Renci.SshNet;

namespace Tamir.SharpSsh
{
    /// <summary>
    /// SFTP transfers to one host.
    /// </summary>
    public class Sftp : SshTransferProtocolBase
    {
        private SftpClient mClient;

        public Sftp(string pHost, string pUser, string pPassword) : base(pHost, pUser, pPassword)
        {
        }

        public override bool Connected
        {
            get { return mClient != null && mClient.IsConnected; }
        }

        public override void Connect(int pPort)
        {
            mClient = new SftpClient(mHost, pPort, mUser, mPassword);
            mClient.Connect();
        }

        public override void Close()
        {
            if (mClient != null)
            {
                mClient.Disconnect();
                mClient.Dispose();
                mClient = null;
            }
        }

        public override void Put(string pFromFile, string pToPath)
        {
            using (FileStream source = File.OpenRead(pFromFile))
            {
                int total = (int)source.Length;
                int sent = 0;
                SendStartMessage(pFromFile, pToPath, 0, total);
                mClient.UploadFile(source, pToPath, true, (ulong pBytes) =>
                {
                    sent = (int)pBytes;
                    SendProgressMessage(pFromFile, pToPath, sent, total);
                });
                SendEndMessage(pFromFile, pToPath, total, total);
            }
        }

        public override void Get(string pFromPath, string pToFile)
        {
            int total = (int)mClient.GetAttributes(pFromPath).Size;
            int received = 0;
            SendStartMessage(pFromPath, pToFile, 0, total);
            using (FileStream target = File.Create(pToFile))
            {
                mClient.DownloadFile(pFromPath, target, (ulong pBytes) =>
                {
                    received = (int)pBytes;
                    SendProgressMessage(pFromPath, pToFile, received, total);
                });
            }
            SendEndMessage(pFromPath, pToFile, received, total);
        }

        /// <summary>
        /// The names of the files in a folder of the host that match the path's last part, which
        /// may hold the wildcards * and ?.
        /// </summary>
        public string[] GetFileList(string pPath)
        {
            int slash = pPath.LastIndexOf('/');
            string folder = slash >= 0 ? pPath.Substring(0, slash) : ".";
            string pattern = slash >= 0 ? pPath.Substring(slash + 1) : pPath;
            Regex match = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$");

            return mClient.ListDirectory(folder == "" ? "/" : folder)
                .Select(F => F.Name)
                .Where(N => match.IsMatch(N))
                .ToArray();
        }
    }
}
