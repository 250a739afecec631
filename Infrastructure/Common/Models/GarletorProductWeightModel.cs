namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A weight that products are sold in.
    /// </summary>
    public struct GarletorProductWeightModel
    {
        public int WeightID { get; set; }
        public int AmountInMG { get; set; }
        public string Name { get; set; }
    }
}
