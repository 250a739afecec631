using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public class AccountingSummaryExportModel
    {
    }
}
