namespace Infrastructure.Common.Utilities
{
    /// <summary>
    /// The XML settings file Lordalia.config.
    /// </summary>
    public class LordaliaXMLConfig
    {
        public string IDPrefix;
    }
}
