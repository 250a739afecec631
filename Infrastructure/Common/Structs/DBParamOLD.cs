using System.Data;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A SQL parameter as the support window sends it to the server: its value travels as JSON
    /// text (ID 57 as "57"). The support window (net48) links this file too.
    /// </summary>
    public struct DBParamOLD
    {
        public string Name;
        public DbType DBType;
        public string Value;
    }
}
