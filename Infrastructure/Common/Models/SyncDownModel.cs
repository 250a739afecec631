using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The data that a standalone POS downloads from the server: the lookups that the POS
    /// controllers read.
    /// </summary>
    public class SyncDownModel
    {
        public List<SdlUserModel> Users { get; set; }
        public List<SdhTerminalModel> Terminals { get; set; }
        public List<SdlCountryModel> Countries { get; set; }
        public List<SdlLookupElement> Titles { get; set; }
        public List<StorageAreaModel> StorageAreas { get; set; }
    }
}
