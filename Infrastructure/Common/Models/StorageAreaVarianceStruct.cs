using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The categories and storage areas that the user chose for the storage area variance report.
    /// </summary>
    public struct StorageAreaVarianceStruct
    {
        public List<int> SelectedCategoryIDs;
        public List<int> SelectedStorageIDs;
    }
}
