/*
 * Loads reservation statuses from SdlReservationStatuses into models with colours, and looks a
 * single status up by ID in the SdlCache.ReservationStatuses list.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The reservation statuses.
    /// </summary>
    public class SdlReservationStatus
    {
        /// <summary>
        /// The reservation status pStatusID.
        /// </summary>
        public static SdlReservationStatusModel GetReservationStatus(int pStatusID)
        {
            // List.Find returns null when no status has this ID.
            return SdlCache.ReservationStatuses.Find(pStatus => pStatus.ReservationStatusID == pStatusID);
        }

        /// <summary>
        /// The reservation statuses (SdlReservationStatuses), their colours as ARGB numbers.
        /// </summary>
        public static List<SdlReservationStatusModel> LoadAll()
        {
            // Blocks on .Result until the data set is read.
            System.Data.DataTable rows = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT ReservationStatusID,Description,IsActive,FontColor,FillColor FROM SdlReservationStatuses WITH (NOLOCK) ORDER BY ReservationStatusID", "", null).Result);
            return SdhQuery.Items(rows, row => new SdlReservationStatusModel
            {
                ReservationStatusID = DBUtils.SQLObjectGetId(row[0]),
                Description = Convert.ToString(row[1]),
                IsActive = row[2] == DBNull.Value || Convert.ToBoolean(row[2]),
                FontColor = System.Drawing.Color.FromArgb(row[3] == DBNull.Value ? System.Drawing.Color.Black.ToArgb() : Convert.ToInt32(row[3])),
                FillColor = System.Drawing.Color.FromArgb(row[4] == DBNull.Value ? System.Drawing.Color.White.ToArgb() : Convert.ToInt32(row[4]))
            });
        }
    }
}
