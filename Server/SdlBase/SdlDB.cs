using System;
using System.Data;

namespace SdlBase
{
    /// <summary>
    /// Helpers for the data sets that the property server returns.
    /// </summary>
    public static class SdlDB
    {
        #region GetDataSetTable(pDataSet)
        /// <summary>
        /// The first table of the data set, or an empty table when there is none.
        /// </summary>
        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            if (pDataSet == null || pDataSet.Tables.Count < 1)
            {
                return new DataTable();
            }

            return pDataSet.Tables[0];
        }
        #endregion
        #region SQLGetId(pValue)
        /// <summary>
        /// An ID column's value as a number, -1 when it is NULL.
        /// </summary>
        public static Int32 SQLGetId(object pValue)
        {
            if (pValue == null || pValue == DBNull.Value)
            {
                return -1;
            }

            return Convert.ToInt32(pValue);
        }
        #endregion
    }
}
