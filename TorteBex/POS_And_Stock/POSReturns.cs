/*
 * Builds a spreadsheet of POS returns in a date range and exposes it as a ReportModel or as raw
 * bytes. The constructor runs the whole build synchronously, so GetViewer and GetBytes can be
 * called straight after construction. Building writes the column headers, then reads matching
 * transactions from SdTransactions, turns IDs into product, table and user names, and writes one
 * row per return. The sheet position is held in the mRow and mCol fields, which the header and
 * data writers advance in turn.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    public class POSReturns
    {
        /// <summary>
        /// Sheet filled by generateReport and read by GetViewer and GetBytes.
        /// </summary>
        ClosedXML mExcelView;

        /// <summary>
        /// Inclusive bounds for ReturnedDate in the query, also shown in the subheading.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;
        string mReportName;

        /// <summary>
        /// mCol goes back to 1 at the start of every row, while mRow only moves forward.
        /// </summary>
        int mCol = 1;

        int mRow = 1;

        public POSReturns(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            // The start is cut to midnight; the ToEndOfDay result is used as the upper bound of an
            // inclusive <= comparison.
            mEndDate = pEndDate.ToEndOfDay();
            mReportName = "POS Returns";

            // Wait blocks until the database read and every row are written, so the object is
            // complete once constructed.
            generateReport().Wait();
        }

        async Task generateReport()
        {
            mExcelView = new ClosedXML(mReportName);
            mExcelView.setActiveSheetName("POS Returns");

            List<string> transactionsSubHeading;
            List<string> transactionsDescription;
            // These lists are not used here; GetViewer calls getReportInfo again for the values it
            // passes on.
            getReportInfo(out transactionsSubHeading, out transactionsDescription);

            //set the headings some bolding and size
            for (int i = 1; i < mRow; i++)
            {
                mExcelView.setRowFontBold(i);
                mExcelView.setRowFontSize(i, 10);
            }
            // mRow is still 1 here, so the column headers land on row 2 and data starts on row 3.
            mRow++;

            //print the column headers
            printColHeaders();

            //print the transactions
            await printReturns();
        }

        void getReportInfo(out List<string> pSubHeading, out List<string> pDescription)
        {
            pSubHeading = new List<string>();
            pDescription = new List<string>();

            // Subheading shows both range ends as day/month/year.
            pSubHeading.Add(String.Format("Generated for {0:dd/MM/yyyy} to {1:dd/MM/yyyy}", mStartDate, mEndDate));

            pDescription.Add("This report displays a list of all items returned within the user specified time period.");
        }

        public void printColHeaders()
        {
            // Each title is written and then mCol is post-incremented, so the seven titles take
            // columns 1 to 7 in the same order printReturns writes values.
            mCol = 1;
            //storing report filter columns as row to make sort filter available
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setCellValue(mRow, mCol++, "Date Returned");


            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Distributed);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");


            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Table Name");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Stock Returned");

            mExcelView.setColWidth(mCol, 35);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Reason");

            mRow++;
        }

        async Task printReturns()
        {
            //Get the returns
            var posReturns = await getReportData();

            //Now print off the transactions.
            if (posReturns == null || posReturns.Count <= 0)
            {
                // With no returns the sheet keeps only its header row.
                return;
            }

            foreach (ReturnsTransStruct returnedTrans in posReturns)
            {
                //print the col
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol++, returnedTrans.ReturnedDate);
                mExcelView.setCellValue(mRow, mCol++, returnedTrans.Product);
                mExcelView.setCellValue(mRow, mCol++, returnedTrans.Amount);
                mExcelView.setCellValue(mRow, mCol++, returnedTrans.TableName);
                mExcelView.setCellValue(mRow, mCol++, returnedTrans.ReturnedUser);
                mExcelView.setCellValue(mRow, mCol++, (returnedTrans.StockUpdated ? "Yes" : "No"));
                // The reason appears only when StockUpdated is true; otherwise the cell is blank.
                mExcelView.setCellValue(mRow, mCol++, (returnedTrans.StockUpdated ? returnedTrans.ReturnedReason : ""));

                mRow++;
            }
        }

        /// <summary>
        /// One returned line as read from the database, with IDs already turned into display names.
        /// </summary>
        struct ReturnsTransStruct
        {
            public DateTime ReturnedDate;
            public string Product;
            public decimal Amount;
            public string TableName;
            public string ReturnedUser;
            public bool StockUpdated;
            public string ReturnedReason;
        }

        async Task<List<ReturnsTransStruct>> getReportData()
        {
            List<ReturnsTransStruct> returnsTrans = new List<ReturnsTransStruct>();

            // Selects only returned lines inside the range that have a POS tab, no cancelling
            // transaction and no payment type; the reader below reads columns by position, so this
            // SELECT order must stay as it is.
            string query = "SELECT T.ReturnedDate,T.ProductID,T.Amount,T.PosTabID,T.UserID,T.StockUpdated,T.ReturnedReason " +
                "FROM SdTransactions T WITH (NOLOCK) " +
                "WHERE T.ReturnedDate IS NOT NULL AND T.ReturnedDate >= @StartDate AND T.ReturnedDate <= @EndDate" +
                " AND T.PosTabID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NULL";

            using (var db = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
            {
                db.CreateCommand(query);
                db.AddParameter("@StartDate", DbType.DateTime, mStartDate);
                db.AddParameter("@EndDate", DbType.DateTime, mEndDate);
                using (var SQLdta = await db.ExecuteReader(true))
                {
                    if (SQLdta.HasRows)
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ReturnsTransStruct trans = new ReturnsTransStruct();

                            DateTime returnedTime = await db.SQLGetDateTime(SQLdta, 0);
                            trans.ReturnedDate = returnedTime;

                            decimal amount = await db.SQLGetDecimal(SQLdta, 2);
                            trans.Amount = amount;

                            bool stockUpdated = await db.SQLGetBoolean(SQLdta, 5);
                            trans.StockUpdated = stockUpdated;

                            //Get the product
                            var productID = await db.SQLGetId(SQLdta, 1);
                            // Product, tab and user names are each looked up once per row.
                            trans.Product = SdhProduct.GetProductName(productID);

                            //get the table name
                            string tableName = await SdhPosTab.GetName(await db.SQLGetId(SQLdta, 3));
                            trans.TableName = tableName;

                            //Get the user
                            var userID = await db.SQLGetId(SQLdta, 4);
                            trans.ReturnedUser = GarletorUser.GetUserFirstLastName(userID);

                            //Returned reason
                            var returnedReason = await db.SQLGetString(SQLdta, 6);
                            trans.ReturnedReason = returnedReason;

                            returnsTrans.Add(trans);
                            trans = default(ReturnsTransStruct);
                        }
                    }
                }
            }

            return returnsTrans;
        }

        /// <summary>
        /// Rebuilds the subheading and description and passes them with the sheet and date range to
        /// the converter.
        /// </summary>
        public ReportModel GetViewer()
        {
            List<string> transactionsSubHeading;
            List<string> transactionsDescription;
            getReportInfo(out transactionsSubHeading, out transactionsDescription);

            ReportModel retVal = ReportConverter.Converter.ConvertFromExcel(mExcelView, mReportName, transactionsSubHeading, transactionsDescription, mStartDate, mEndDate, true);
            return retVal;
        }

        public byte[] GetBytes()
        {
            // Workbook bytes of the finished sheet.
            return mExcelView.GetAsStreamBytes();
        }
    }
}
