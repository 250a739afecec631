namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A unit of measurement of a product.
    /// </summary>
    public class Measurements
    {
        public int ID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The size: millilitres of a volume, milligrams of a weight.
        /// </summary>
        public decimal Amount { get; set; }
    }
}
