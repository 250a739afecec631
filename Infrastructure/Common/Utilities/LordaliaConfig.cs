namespace Infrastructure.Common.Utilities
{
    /// <summary>
    /// The settings of LordaliaConfig.json, one folder above the program's.
    /// </summary>
    public class LordaliaConfig
    {
        public string IDPrefix { get; set; }
    }
}
