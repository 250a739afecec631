/*
 * Produces the guest online service-request report by writing a worksheet through a ClosedXML
 * wrapper and then converting that sheet to a ReportModel. The public method creates a fresh sheet
 * and resets the shared row and column cursors. The private method writes the header row at row 1
 * and one row per request below it. Only after that does the conversion run, so the sheet must be
 * filled before ConvertFromExcel is called.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.FrontDesk
{
    public class GuestOnlineComments
    {
        #region Declared

        /// <summary>
        /// The sheet being built. It is replaced on each report call, so earlier output is not
        /// carried over.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// mCol and mRow are 1-based cursors shared by both methods; after the data is written,
        /// mRow sits one past the last written row.
        /// </summary>
        private int mCol;
        private int mRow;

        #endregion
        #region Method

        /// <summary>
        /// Builds the report main data
        /// </summary>
        public async Task<ReportModel> GuestOnlineCommentsReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();
            String header = "GOS - Service Requests";
            description.Add("This report lists all service requests by guests from the 'Guest Online' Website, between a user specified time period.");

            mExcelView = new ClosedXML(header);
            mCol = 1;
            mRow = 1;
            await guestOnlineComments(pStartDate, pEndDate);
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
        private async Task guestOnlineComments(DateTime pStartDate, DateTime pEndDate)
        {
            
            mCol = 1;
            DBParam tnDBParam;
            List<DBParam> tnDBParams;
            // Example: an end date at midnight on the 10th becomes 23:59:59 on the 10th, so
            // comments created at any time during the end day pass the <= comparison.
            pEndDate = pEndDate.AddDays(1); //start of next day
            pEndDate = pEndDate.AddSeconds(-1); //ends of previous day with seconds excluded

            // Row 1 is marked as the column header range before its captions are written.
            mExcelView.setRowWrapText(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Each caption also sets its whole column's alignment, text format and width, then
            // moves mCol to the next column.
            mExcelView.setCellValue(mRow, mCol, "Created Date");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol += 1;

            mExcelView.setCellValue(mRow, mCol, "Guest Name");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol += 1;

            mExcelView.setCellValue(mRow, mCol, "Folio #");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 10);
            mCol += 1;

            mExcelView.setCellValue(mRow, mCol, "Room");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol += 1;

            mExcelView.setCellValue(mRow, mCol, "Comments");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 100);
            mCol += 1;

            // Data rows start at row 2.
            mRow += 1;

            // The guest name joins first and last name through ISNULL, so a missing part leaves a
            // stray space instead of a null. The room is the product name and description. The
            // inner join drops comments whose reservation is absent, and results run newest first,
            // with ties ordered by reservation ID descending.
            String tnSQL = "SELECT " +
                " G.DateCreated, " +
                " (SELECT ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '') FROM "+SdlCache.GetSharedTableName("SdContacts") + " AS C WITH (NOLOCK) WHERE G.ContactID=C.ContactID) AS GuestName, " +
                "  G.ReservationID, " +
                " (SELECT P.Name + ' - ' + P.Description FROM SdlProducts AS P WITH (NOLOCK) WHERE Res.ProductID=P.ProductID) AS Room, G.Comments " +
                " FROM GuestOnlineComments AS G WITH (NOLOCK) INNER JOIN SdReservations AS Res WITH (NOLOCK) ON G.ReservationID=Res.ReservationID " +
                " WHERE G.DateCreated>=@StartDate AND G.DateCreated<=@EndDate ORDER BY G.DateCreated DESC, G.ReservationID DESC";

            tnDBParams = new List<DBParam>();
            tnDBParam = new DBParam();
            tnDBParam.Name = "@StartDate";
            tnDBParam.DBType = System.Data.DbType.DateTime;
            tnDBParam.Value = pStartDate;
            tnDBParams.Add(tnDBParam);
            tnDBParam = new DBParam();
            tnDBParam.Name = "@EndDate";
            tnDBParam.DBType = System.Data.DbType.DateTime;
            tnDBParam.Value = pEndDate;
            tnDBParams.Add(tnDBParam);

            DataSet tnDataSet = await HelperClass.GetDataSet2(tnSQL, tnDBParams);
            DataTable tnDT = HelperClass.GetDataSetTable(tnDataSet);

            // With no table or no rows, only the header row remains on the sheet.
            if(tnDT !=null && tnDT.Rows.Count > 0)
            {
                foreach (DataRow tnRow in tnDT.Rows)
                {
                    mCol = 1;
                    // Cells follow header order and mCol is reset for each row; the last column is
                    // written without advancing the cursor.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(tnRow[0]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(tnRow[1]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(tnRow[2]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(tnRow[3]));
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(tnRow[4]));
                    // Wraps the row just written, then advances mRow for the next record.
                    mExcelView.setRowWrapText(mRow++);
                }
            }
        }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public GuestOnlineComments()
        {

        }
        #endregion
    }
}
