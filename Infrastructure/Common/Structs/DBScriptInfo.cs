namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One database script as SsScripts stores it. The support window (net48) links this file too.
    /// </summary>
    public class DBScriptInfo
    {
        public int mScriptID;
        public string mName;
        public bool mReplicationOnly;
        public string mScript;
    }
}
