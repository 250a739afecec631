using System.Data;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct SqlParamaterStruct
    {
        public string Name { get; set; }
        public DbType Type { get; set; }
        public object Value { get; set; }
    }
}
