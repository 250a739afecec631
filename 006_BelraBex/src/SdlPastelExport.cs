namespace BelraBex
{
    /// <summary>
    /// The export of accounting data to Pastel.
    /// </summary>
    public class SdlPastelExport
    {
        /// <summary>
        /// The kind of a line of a Pastel document.
        /// </summary>
        public enum PastelExportLineType
        {
            InventoryItem = 1
        }
    }
}
