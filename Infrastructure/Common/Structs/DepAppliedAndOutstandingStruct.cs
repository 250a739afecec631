namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// How much of a deposit is applied and how much is still outstanding.
    /// </summary>
    public struct DepAppliedAndOutstandingStruct
    {
        public decimal AmountAllocated;
        public decimal AmountOutstanding;
    }
}
