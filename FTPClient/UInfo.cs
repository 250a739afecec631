namespace FTPClient
{
    /// <summary>
    /// Gives an SSH session the password to log in with.
    /// </summary>
    public class UInfo : Tamir.SharpSsh.jsch.UserInfo
    {
        private string mPassword;

        public UInfo(string pPassword)
        {
            mPassword = pPassword;
        }

        public string getPassword()
        {
            return mPassword;
        }
    }
}
