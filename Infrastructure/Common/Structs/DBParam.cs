using System.Data;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One named parameter of an SQL statement.
    /// </summary>
    public struct DBParam
    {
        public string Name { get; set; }
        public DbType DBType { get; set; }
        public object Value { get; set; }
    }
}
