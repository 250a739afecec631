namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A volume that products are sold in.
    /// </summary>
    public struct GarletorProductVolumeModel
    {
        public int VolumeID { get; set; }
        public int AmountInML { get; set; }
        public string Name { get; set; }
    }
}
