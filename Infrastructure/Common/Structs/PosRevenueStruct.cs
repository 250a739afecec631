using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct PosRevenueStruct
    {
        public bool Accomodation { get; set; }
        public bool Conference { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public bool POS { get; set; }
        public int PosRevenueID { get; set; }
    }
}
