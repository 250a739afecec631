using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct TransactionInsertData
    {
        public string InsertStr { get; set; }
        public List<SqlParamaterStruct> ParamaterList { get; set; }
    }
}
