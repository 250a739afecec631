using System.Data;

namespace TorteBex
{
    /// <summary>
    /// Data set helpers of the reports.
    /// </summary>
    public static class DataSetExtensions
    {
        /// <summary>
        /// The first table of the data set, or an empty table when there is none.
        /// </summary>
        public static DataTable GetDataSetTable(this DataSet pDataSet)
        {
            return HelperClass.GetDataSetTable(pDataSet);
        }
    }
}
