namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A volume that products are sold in.
    /// </summary>
    public struct ProductVolume
    {
        public int VolumeID { get; set; }
        public int AmountInML { get; set; }
        public string Name { get; set; }
    }
}
