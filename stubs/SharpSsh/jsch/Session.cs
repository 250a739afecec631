// Stand-in for the SharpSSH library (not served by any registry): only what FTPClient calls,
// handing the work on to SSH.NET.
using System;
using Renci.SshNet;

namespace Tamir.SharpSsh.jsch
{
    /// <summary>
    /// A logged-in connection to an SSH host, on which channels are opened.
    /// </summary>
    public class Session
    {
        private string mUser;
        private string mHost;
        private int mPort;
        private UserInfo mUserInfo;

        public Session(string pUser, string pHost, int pPort)
        {
            mUser = pUser;
            mHost = pHost;
            mPort = pPort;
        }

        public void setUserInfo(UserInfo pUserInfo)
        {
            mUserInfo = pUserInfo;
        }

        /// <summary>
        /// Checks that the host takes the user's password.
        /// </summary>
        public void connect()
        {
            using (SftpClient client = newClient())
            {
                client.Connect();
                client.Disconnect();
            }
        }

        public Channel openChannel(string pType)
        {
            if (pType != "sftp")
            {
                throw new NotSupportedException("Channel type " + pType);
            }
            return new ChannelSftp(newClient());
        }

        public void disconnect()
        {
        }

        private SftpClient newClient()
        {
            return new SftpClient(mHost, mPort, mUser, mUserInfo?.getPassword() ?? "");
        }
    }
}
