using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ResponseStruct
    {
        public string CaptionText { get; set; }
        public int ID { get; set; }
        public string MessageText { get; set; }
        public bool Result { get; set; }
    }
}
