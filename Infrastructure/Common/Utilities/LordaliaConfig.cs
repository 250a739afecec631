namespace Infrastructure.Common.Utilities
{
    /// <summary>
    /// The JSON settings file LordaliaConfig.json.
    /// </summary>
    public class LordaliaConfig
    {
        public string IDPrefix;
    }
}
