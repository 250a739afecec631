using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ProductVolume
    {
        public int VolumeID { get; set; }
        public int AmountInML { get; set; }
    }
}
