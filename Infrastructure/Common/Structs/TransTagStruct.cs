using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The tag of a cash-up row or line: what it shows and where it comes from.
    /// </summary>
    public struct TransTagStruct
    {
        public string Description;
        public CashupTranType pType;
        public int? AccountID;
        public int PaymentTypeID;
    }
}
