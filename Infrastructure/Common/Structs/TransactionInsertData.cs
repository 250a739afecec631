using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The INSERT statement of a transaction with its parameters.
    /// </summary>
    public struct TransactionInsertData
    {
        public string InsertStr { get; set; }
        public List<SqlParamaterStruct> ParamaterList { get; set; }
    }
}
