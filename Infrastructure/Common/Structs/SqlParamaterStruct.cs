using System.Data;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One parameter of an SQL statement.
    /// </summary>
    public struct SqlParamaterStruct
    {
        public string Name { get; set; }
        public DbType Type { get; set; }
        public object Value { get; set; }
    }
}
