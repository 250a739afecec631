namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A point-of-sale terminal.
    /// </summary>
    public class SdhTerminalModel
    {
        public string Printer { get; set; }
    }
}
