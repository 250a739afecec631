using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Enums
{
    public enum DefaultTerminalNo
    {
        One,
        T101,
        T201,
        T301,
    }
}
