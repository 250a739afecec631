using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DBParam
    {
        public int DBType { get; set; }
        public string Name { get; set; }
        public DateTime Value { get; set; }
    }
}
