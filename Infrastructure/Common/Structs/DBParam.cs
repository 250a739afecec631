using System.Data;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DBParam
    {
        public DbType DBType { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
