namespace Infrastructure.Common.Utilities
{
    /// <summary>
    /// The settings of Lordalia.config in the program's folder.
    /// </summary>
    public class LordaliaXMLConfig
    {
        public string IDPrefix { get; set; }
    }
}
