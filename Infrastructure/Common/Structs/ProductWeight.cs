namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A weight that products are sold in.
    /// </summary>
    public struct ProductWeight
    {
        public int WeightID { get; set; }
        public int AmountInMG { get; set; }
        public string Name { get; set; }
    }
}
