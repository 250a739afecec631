namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A division (province or state) of a country (GarletorProvinces).
    /// </summary>
    public class SdlDivisionModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
