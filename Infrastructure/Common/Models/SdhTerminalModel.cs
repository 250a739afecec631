/*
 * Holds a terminal's number, description, printer name and revenue group.
 */
namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A point-of-sale terminal.
    /// </summary>
    public class SdhTerminalModel
    {
        public string Printer { get; set; }
        public int TermNo { get; set; }
        public string Description { get; set; }
        public int RevGroup { get; set; }
    }
}
