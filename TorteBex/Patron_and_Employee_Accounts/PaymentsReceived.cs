/*
 * Builds a spreadsheet of payments posted to employee and corporate accounts, selected by bank
 * date within the requested range. PaymentsReceivedReport stores the dates, creates the sheet and
 * resets the cursor, then getAccountPayments calls getBankDateDetailsAmount once for each
 * non-refund payment type in SdlCache.PaymentTypes. Each call queries that type's transactions at
 * the active venue and writes a titled section with column headings, one row per payment and a
 * total row, returning the section total. getAccountPayments sums these section totals into a
 * grand total row at the end. All writes go through the shared mExcelView and mRow, so sections
 * stack down the sheet in payment-type order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Enums;

namespace TorteBex.Patron_and_Employee_Accounts
{
    public class PaymentsReceived
    {
        /// <summary>
        /// Shared by all methods; getBankDateDetailsAmount writes into it, so it relies on
        /// PaymentsReceivedReport having created the sheet first.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor; mRow keeps advancing across sections and is never reset between payment
        /// types.
        /// </summary>
        private int mCol, mRow;
        private DateTime mStartDate, mEndDate;
     
        public async System.Threading.Tasks.Task<ReportModel> PaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            var description = new List<string>();
            const string header = "Payments Received";
            description.Add("This report generates a list of all payments received on either patron or employee acounts during the user specified time period.");
            description.Add("This report generates according to Bank Date");


            
            mExcelView = new ClosedXML("Payments Received");
            mCol = 1;
            mRow = 1;
            // Fills the sheet before conversion; nothing is written outside this call.
            await getAccountPayments();

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async System.Threading.Tasks.Task getAccountPayments()
        {
            decimal grandTotal = 0;
            string whereStr = "";
            string joinStr = "";
            string paymentTypes = "";
            // Joins each transaction to its account and account type so the filter below can test
            // AccountTypeID.
            joinStr =  " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " +
                       SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID " +
                      " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") +
                      ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            // Ends with ORDER BY, so this fragment must stay last in the SQL; that is why the
            // payment-type condition is placed before it at the call below.
            whereStr = " AND SdTransactions.AccountID IS NOT NULL " +
                       " AND ( " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " + (int)AccountType.Employee +
                      " OR " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID    = " +
                      (int)AccountType.Corporate + " ) " +
                        " ORDER BY "+ SdlCache.GetSharedTableName("SdAccounts") +".Name ";


            // With no cached payment types, no section and no grand total is written.
            if (SdlCache.PaymentTypes != null)
            {
                foreach (SdlPaymentTypeModel sdlTender in SdlCache.PaymentTypes)
                {


                    // Types flagged ShowAsRefund are skipped and add nothing to the grand total.
                    if (!sdlTender.ShowAsRefund)
                    {
                        // Replaced, not appended, on each pass, so each query covers exactly one
                        // payment type.
                        paymentTypes =  " AND SdTransactions.PaymentTypeID = " + sdlTender.PaymentTypeID;

                        decimal amount = await getBankDateDetailsAmount(mStartDate, mEndDate, joinStr, paymentTypes + whereStr, sdlTender.Name);
               
                        grandTotal += amount;
                    }

                

                }


                // Written only when the sections sum to a non-zero amount. The value goes in
                // column 7, the Amount column of the section layout, and the post-increment plus
                // the extra increment leave a blank row after it.
                if (grandTotal != 0)
                {

                    mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left,
                        XLDrawingVerticalAlignment.Center);
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Grand Total");
                    mExcelView.setCellValue(mRow++, 7, grandTotal);

                    mRow++;

                }
            }  
        }





        /// <summary>
        /// Returns 0 and writes nothing when no row matches, because the section title and headings
        /// are only written when the first row arrives.
        /// </summary>
        public async Task<decimal> getBankDateDetailsAmount(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr, string pPaymentName)
        {

            decimal amount = 0;
            decimal totalAmount= 0;
            bool found = false;
            bool canPrintHeader = true;

          
            // Moves the end to the last second of its day; for example, 31/03 becomes 31/03
            // 23:59:59.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            try
            {
                // Columns by position: 0 reservation ID, 1 effective date, 2 created date, 3 bank
                // date, 4 account name, 5 comments, 6 amount, 7 user as last name then first name.
                // Transactions that have a Cancel_TransactionID, and those from other venues, are
                // left out.
                var sqlString = "SELECT " +
                                 " SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.BankDate, " +
                                 " (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, " +
                                 " SdTransactions.Comments, SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName" +
                                 " FROM " +
                                 " SdTransactions WITH (NOLOCK)  " +
                                 " LEFT OUTER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID " +
                                 pJoinStr +
                                 " WHERE SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate " +
                                 "<= @EndDate AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" +
                                 SdlCache.ActiveVenue.VenueID +
                                 " AND SdTransactions.PaymentTypeID IS NOT NULL " +
                                 pWhereStr;

                // The start is midnight of the start day.
                var sqlParams = new List<DBParam>
                {
                    new DBParam {Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date},
                    new DBParam
                    {
                        Name = "@EndDate",
                        DBType = DbType.DateTime,
                        Value = pEndDate.Date.AddDays(1).AddSeconds(-1)
                    }
                };
                var currentDb = await HelperClass.GetDataSet2(sqlString, sqlParams);
                
                foreach (DataRow row in HelperClass.GetDataSetTable(currentDb).Rows)
                {
                    amount = 0;
                    mCol = 1;
                   
                    found = true;
                    // Writes the payment type name as a merged title row. It then writes eight
                    // column headings (Folio, Effective, Captured, Bank Date, Company, Comment,
                    // Amount and User), setting each column's width, font size, format and
                    // alignment as it goes.
                    if (canPrintHeader)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left,
                            XLDrawingVerticalAlignment.Center);
                        mExcelView.setColFontSize(mCol, 12);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow++, mCol, pPaymentName);



                        mExcelView.addRowToColumnHeadersRange(mRow);
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setColFontSize(mCol, 12);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Folio");

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColWidth(mCol, 10);
                        mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Effective");


                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColWidth(mCol, 18);
                        mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Captured");

                  

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColWidth(mCol, 18);
                        mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Bank Date");

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColWidth(mCol, 16);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Company");

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColWidth(mCol, 20);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Comment");

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setColWidth(mCol, 18);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, "Amount");

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColWidth(mCol, 18);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow++, mCol++, "User");


                        // Back to column 1 so the first data row lines up under the headings.
                        mCol = 1;
                      
                        canPrintHeader = false;
                    }
                    // Folio is left empty for rows without a positive reservation ID, but the
                    // column still advances so later values stay under their headings.
                    if (DBUtils.SQLObjectGetId(row[0]) > 0)
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row[0]));
                    else
                        mCol++;

                    // Effective and Bank Date are written as text from ToString, while Captured is
                    // written as a DateTime value.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[2]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[3]).ToString());
                    // An empty account name is shown as Guest.
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(row[4]) == "" ? "Guest" :
                    DBUtils.SQLObjectGetString(row[4]).Trim()));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[5]).Trim());

                    // Each amount is added to the section total that this method returns.
                    amount = DBUtils.SQLObjectGetDecimal(row[6]);
                    totalAmount += amount;
                    mExcelView.setCellValue(mRow, mCol++, amount);
                    mExcelView.setCellValue(mRow++, mCol++, DBUtils.SQLObjectGetString(row[7]).Trim());
                }
         
                // The total goes in column 7 under Amount; the two increments leave a blank row
                // before the next section.
                if (found)
                {

                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total");
                    mExcelView.setCellValue(mRow++, 7, totalAmount);
                    mRow++;
                    
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original as the inner exception.
                throw new Exception(ex.Message, ex);
            }

            return totalAmount;
        }



    }
}
