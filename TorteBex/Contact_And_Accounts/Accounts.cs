/*
 * Builds a spreadsheet report of active accounts and returns it converted into a ReportModel.
 * GetAccountsReport resets the sheet cursor, sets a reservation date window when one is requested,
 * applies column formatting, and then calls getAccounts. getAccounts turns the report options into
 * SQL filter fragments and hands them to printAccounts. printAccounts writes the header row, runs
 * one query, and fills one sheet row per account in name order, adding credit figures taken from
 * the debtor ageing list. The sheet, the row and column cursor, the date window and the
 * description lines are fields that these methods share, so the steps must run in the order
 * GetAccountsReport calls them.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using TorteBex.ReportConverter;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Utilities;

namespace TorteBex.Contact_And_Accounts
{
    /// <summary>
    /// Every step of a report reads and moves the instance fields below, so a single instance works
    /// on one report's sheet and cursor at a time.
    /// </summary>
    public class Accounts
    {
        /// <summary>
        /// Explanatory lines handed to the converter along with the sheet; printAccountHeader
        /// appends four lines each time it runs, and nothing in this class removes them.
        /// </summary>
        private List<string> description = new List<String>();

        #region message report generic variables

        /// <summary>
        /// Reservation date window, assigned only when the arrival or departure option is chosen;
        /// on the other path these fields are not read, because getAccounts then calls the no-date
        /// overload.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        private int mCol = 1, mRow = 1; // position in worksheet
        /// <summary>
        /// Sheet that every writer method targets; GetAccountsReport creates a new one for each
        /// report.
        /// </summary>
        ClosedXML mExcelView;

        #endregion

        /// <summary>
        /// Entry point for the report: it prepares the sheet and date window, fills the sheet
        /// through getAccounts, and returns the converted result. pStartDate and pEndDate only
        /// matter when the arrival or departure option is set.
        /// </summary>
        public async Task<ReportModel> GetAccountsReport(DateTime pStartDate, DateTime pEndDate, int pActiveVenueID, AccountsReportModel pParams)
        {

            mExcelView = new ClosedXML("Accounts");
            // Resetting the cursor puts the header on row 1, which setFormatting then registers as
            // the column header row.
            mCol = mRow = 1;
            mExcelView.setColWidth(1, 15);

            if (pParams.ArrivalRadioButton || pParams.DepartureRadioButton)
            {

                mStartDate = pStartDate.Date;
                // The end date is moved to the last second of its day. For example, a start and
                // end both on day D give a window from D at 00:00:00 to D at 23:59:59, so
                // reservations at any time on D fall inside it.
                mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            }
            // This must run before getAccounts because it reads mRow while mRow is still 1 to mark
            // the header row, and printAccountHeader moves the cursor afterwards.
            setFormatting();
            await getAccounts(pParams, pActiveVenueID);

            // The two date arguments are both the current date, not the chosen window.
            return Converter.ConvertFromExcel(mExcelView, "Accounts", description, Methods.GetCurrentDate(), Methods.GetCurrentDate());

        }

        /// <summary>
        /// Builds the WHERE suffix from the options and passes it on. Every fragment begins with
        /// AND because printAccounts appends the suffix after its own IsActive test. join stays
        /// empty on both paths.
        /// </summary>
        private async Task getAccounts(AccountsReportModel pParams, int pActiveVenueID)
        {
            bool selectReservations = false;
            string where = "", join ="";
            if (pParams.ArrivalRadioButton || pParams.DepartureRadioButton)
            {
                // Marks the reservation path, so the date window is passed on and the @StartDate
                // and @EndDate parameters get built.
                selectReservations = true;
                // With the pay-responsibility option, accounts are matched through the
                // reservation's agent account; otherwise they are matched through its other
                // account.
                if (pParams.PayRespRadioButton) //Use the agent
                {
                    where += " AND EXISTS (SELECT 1 FROM SdReservations WITH (NOLOCK) WHERE SdReservations.Agent_AccountID = " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID";
                }
                else
                {
                    where += " AND EXISTS (SELECT 1 FROM SdReservations WITH (NOLOCK) WHERE SdReservations.Other_AccountID = " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID"; //Use the guest
                }
                where += " AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID = " + pActiveVenueID;
                // The EXISTS bracket opened above stays open until the closing parenthesis below,
                // so the active, venue and date tests all apply to the reservation rows and not to
                // SdAccounts. The @StartDate and @EndDate names must match the parameter names
                // printAccounts creates.
                if (pParams.ArrivalRadioButton)
                {

                    where += " AND SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate";
                }
                else
                {

                    where += " AND SdReservations.DateDepart >= @StartDate AND SdReservations.DateDepart <= @EndDate";
                }
                where += ")";
            }

            // The country option requires a non-null country. A CountryID of zero or more also
            // pins the result to that ID, while a negative value such as -1 keeps every account
            // that has any country.
            if (pParams.CountryCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".CountryID IS NOT NULL";
                if (pParams.CountryID >= 0)
                {
                    where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".CountryID = " + pParams.CountryID;
                }
            }
            where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.Default;
            // The Default type is excluded whatever the options are. Each cleared checkbox below
            // adds one exclusion, and types not named in these checks are never excluded. For
            // example, if only CustomerCheckBox is set, the result holds Patron accounts plus any
            // types not listed here.
            if (!pParams.CustomerCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.Patron;
            }
            if (!pParams.EmployeeCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.Employee;
            }
            if (!pParams.TravelAgentCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.TravelAgent;
            }
            if (!pParams.TourOperatorCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.TourOperator;
            }
            if (!pParams.IntTourOperatorCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.IntTourOperator;
            }
            if (!pParams.CompanyCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.Company;
            }
            if (!pParams.OtherCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.Other;
            }
            if (!pParams.PCOCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.PCO;
            }
            if (!pParams.SupplierCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.Supplier;
            }
            if (!pParams.InternetChannelCheckBox)
            {
                where += " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)EAccountType.InternetChannel;

            }

            // Only the reservation path passes dates. The other path uses the overload
            // that supplies the no-date markers.
            if (selectReservations)
            {
                // The window fields were set in GetAccountsReport on this same path; join is
                // passed through but is empty.
                await printAccounts(mStartDate, mEndDate, join, where, true);
            }
            else
            {
                // No dates apply here, so the overload that supplies the marker values is used.
                await printAccounts(where, true);
            }
        }

        private async Task printAccounts(String pWhereStr, bool pIsActive)
        {
            await printAccounts(SqlDateTime.MinValue.Value, SqlDateTime.MinValue.Value, "", pWhereStr, pIsActive);
        }



        ///<summary>pStartDate	- Start date</summary>
        ///<summary>pEndDate	- End date</summary>
        ///<summary>pJoinStr		- Join part of the query</summary>
        ///<summary>pWhereStr	- Where part of the query</summary>
        ///<summary>pIsActive	- True for active accounts</summary>
        private async Task printAccounts(DateTime pStartDate, DateTime pEndDate, String pJoinStr,
             String pWhereStr, bool pIsActive)
        {
            int tmpRow = 0;
            List<DebtorAgeing> debtors = new List<DebtorAgeing>();
            // The debtor ageing list is loaded once, before the query, and searched per account by
            // AccountID instead of being queried for each row.
            debtors = BelraBex.SdhDebtor.GetDebtorAgeingDebtors();

            // The order of the selected columns is fixed. The loop below reads them by position,
            // from 0 to 30, so adding, removing or reordering a column here shifts every later
            // cell in the sheet. SdAccounts columns are filtered by their full table name,
            // because the reservation filter refers to them from inside a subquery.
            String aQry = "SELECT AccountID,Name,Description," +
                "(SELECT TOP 1 Name FROM SdlAccountTypes WITH (NOLOCK) WHERE SdlAccountTypes.AccountTypeID=" + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID)" +
                ",AccountNumber,CompanyRegNo,MerchantNumber," + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".VATRegNo,Taxed,TelNumberWork,FaxNumberWork,TelNumberCell,Email,AddrWebURL,(SELECT TOP 1 " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".CountryID=" + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".CountryID) AS Country,DepositRequired,Comment," +
                "(SELECT TOP 1 FirstName + ' ' + LastName FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID=" + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".ContactID) AS Contact,(SELECT TOP 1 " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".CountryID=" + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AddressWorkCntryID),AddressWorkCity,AddressWorkProv,AddressWorkAddress,AddressWorkCode,(SELECT TOP 1 " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".CountryID=" + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AddressPostalCntryID\t),AddressPostalCity,AddressPostalProv,AddressPostalAddress,AddressPostalCode," +
                "RedFlag,HasCreditLimit,CreditLimit " +
                "FROM " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) " + pJoinStr + " " +
                "WHERE " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) +
                pWhereStr +
                " ORDER BY Name ";
            List<DBParam> aParamList = new List<DBParam>();
            // Date parameters are added only when both dates differ from the MinValue marker,
            // which happens only on the reservation path.
            if (pStartDate != SqlDateTime.MinValue.Value && pEndDate != SqlDateTime.MinValue.Value)
            {
                // The end is moved to the last second of its day again. Because .Date drops the
                // time first, a value already at 23:59:59 comes out unchanged, so repeating the
                // step is harmless.
                pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
                DBParam aParam = new DBParam();


                aParam.Name = "@StartDate";
                aParam.DBType = DbType.DateTime;
                // The start is truncated to midnight, so its time of day never narrows the window.
                aParam.Value = pStartDate.Date;
                aParamList.Add(aParam);

                aParam = new DBParam();
                aParam.Name = "@EndDate";
                aParam.DBType = DbType.DateTime;
                aParam.Value = pEndDate;
                aParamList.Add(aParam);
            }


            // The header is written on row mRow and moves the cursor one row down, so data starts
            // on the row below it.
            printAccountHeader();

            // This copy of the cursor is taken after the header; if it still equals mRow after the
            // loop, no data row was written.
            tmpRow = mRow;

            // The query runs with the date parameters, if there are any, and rows arrive ordered
            // by Name.
            foreach (DataRow aRow in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(aQry, aParamList)).Rows)
            {
                mCol = 1;
                // AccountID at index 0 is not written to the sheet; it only keys the debtor
                // lookup. From here on, result index i lands in sheet column i, which is the order
                // the headings expect.
                int accID = BelraBex.DBUtils.SQLObjectGetId(aRow[0]);

                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[1]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[2]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[3]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[4]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[5]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[6]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[7]));

                // Taxed here, and RedFlag further down, are written as Yes or No rather than as
                // raw values.
                bool pIsTaxable = System.Convert.ToBoolean(aRow[8]);
                mExcelView.setCellValue(mRow, mCol++, pIsTaxable ? "Yes" : "No");

                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[9]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[10]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[11]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[12]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[13]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[14]));
                // DepositRequired is written as a number, while the other fields in this run are
                // written as text.
                mExcelView.setCellValue(mRow, mCol++, (float)BelraBex.DBUtils.SQLObjectGetDecimal(aRow[15]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[16]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[17]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[18]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[19]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[20]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[21]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[22]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[23]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[24]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[25]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[26]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(aRow[27]));

                bool IsChecked = System.Convert.ToBoolean(aRow[28]);
                mExcelView.setCellValue(mRow, mCol++, IsChecked ? "Yes" : "No");

                // The three credit columns are filled only for accounts that have a credit limit.
                // Total Available is the limit minus the debtor balance: a limit of 5000 and a
                // balance of 1200 give 3800, and a balance above the limit gives a negative
                // figure.
                if (BelraBex.DBUtils.SQLGetObjectBoolean(aRow[29]))
                {
                    decimal totalAmount;
                    totalAmount = BelraBex.DBUtils.SQLObjectGetDecimal(aRow[30]);
                    // Takes the first ageing entry whose AccountID matches this row's account.
                    DebtorAgeing debtor = debtors.FirstOrDefault(a => a.AccountID == accID);
                    mExcelView.setCellValue(mRow, mCol++, totalAmount);
                    mExcelView.setCellValue(mRow, mCol++, debtor.Balance);
                    mExcelView.setCellValue(mRow, mCol++, totalAmount - debtor.Balance);
                }
                else
                {
                    // Accounts without a limit get blanks in the three currency columns.
                    mExcelView.setCellValue(mRow, mCol++, "");
                    mExcelView.setCellValue(mRow, mCol++, "");
                    mExcelView.setCellValue(mRow, mCol++, "");
                }

                // The next account goes on the next row; mCol is reset at the top of the loop.
                mRow++;
            }

            if (tmpRow == mRow)
            {
                // The message goes on the first row after the header, in column 1.
                mExcelView.setCellValue(mRow, 1, "No results were found!");
            }
        }



        /// <summary>
        /// Writes the 31 fixed headings in bold on the current row and leaves the cursor at column
        /// 1 of the next row. It also appends the report's four description lines, so calling it
        /// twice would duplicate them.
        /// </summary>
        private void printAccountHeader()
        {
            description.Add("This report generates a list of all accounts, with the option of specifying which account type (eg staff, patrons, agents, company) the report should display, if not all.");
            description.Add("As well as this, the user has the option of specifying which country the accounts displayed should originate from.");
            description.Add("Accounts are listed in ascending numerical order according to the account names, unless the reservation dates option is chosen.");
            description.Add("If the user chooses arrival date, all accounts where the arrival date falls between the user specified time period will be displayed, else if departure date is chosen, all accounts where the departure date falls between the user specified time period will be displayed.");
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Account Name");
            mExcelView.setCellValue(mRow, mCol++, "Account Description");
            mExcelView.setCellValue(mRow, mCol++, "Account Type");
            mExcelView.setCellValue(mRow, mCol++, "Account Number");
            mExcelView.setCellValue(mRow, mCol++, "Company Reg. No.");
            mExcelView.setCellValue(mRow, mCol++, "Merchant Number");
            mExcelView.setCellValue(mRow, mCol++, "VAT Reg. No.");
            mExcelView.setCellValue(mRow, mCol++, "Is Taxable");
            mExcelView.setCellValue(mRow, mCol++, "Tel. No.");
            mExcelView.setCellValue(mRow, mCol++, "Fax. No.");
            mExcelView.setCellValue(mRow, mCol++, "Mobile No.");
            mExcelView.setCellValue(mRow, mCol++, "Email");
            mExcelView.setCellValue(mRow, mCol++, "Web URL");
            mExcelView.setCellValue(mRow, mCol++, "Country");
            mExcelView.setCellValue(mRow, mCol++, "Deposit %");
            mExcelView.setCellValue(mRow, mCol++, "Comments");
            mExcelView.setCellValue(mRow, mCol++, "Default Contact");
            mExcelView.setCellValue(mRow, mCol++, "Physical Address Country");
            mExcelView.setCellValue(mRow, mCol++, "City");
            mExcelView.setCellValue(mRow, mCol++, "Province");
            mExcelView.setCellValue(mRow, mCol++, "Address");
            mExcelView.setCellValue(mRow, mCol++, "Code");
            mExcelView.setCellValue(mRow, mCol++, "Postal Address Country");
            mExcelView.setCellValue(mRow, mCol++, "City");
            mExcelView.setCellValue(mRow, mCol++, "Province");
            mExcelView.setCellValue(mRow, mCol++, "Address");
            mExcelView.setCellValue(mRow, mCol++, "Code");
            mExcelView.setCellValue(mRow, mCol++, "BlackListed");


            // Columns 29 to 31 are set up here rather than in setFormatting. They are
            // right-aligned and use the currency format, so the decimal credit figures written by
            // printAccounts display as money.
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Credit Limit");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Balance");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Total Available");

            // Moves the cursor to the first data row.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Sets the page orientation, marks the current row as the column header row, and formats
        /// columns 1 to 28 as left-aligned text at font size 8 with widths set per column. The
        /// trailing comments name the heading each width belongs to.
        /// </summary>
        private void setFormatting()
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            // mRow is 1 here, so the row marked is the one printAccountHeader writes next.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);//Account Name

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 16);//Account Description

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);//Account Type


            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 14);//Account Number

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);//Company Reg. No.

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);//Merchant Number

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);//VAT Reg. No.

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 8);//Is taxable

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);//Tel. No.

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);//Fax. No.

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);//Mobile No.

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);//Email

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);//Web URL

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);//Country

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 9);//Deposit

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);//Comments

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 13);//Default Contact

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);//Physical Address Country

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 11);//City

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);//Province

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);//Address

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);//Code

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);//Postal Address Country

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);//City

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 13);//Province

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);//Address

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 7);//Code

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The last text column, 28, lines up with the BlackListed heading. The cursor ends at
            // 29, but printAccountHeader resets it to 1 before writing.
            mExcelView.setColWidth(mCol++, 11);//Blacklisted

        }

    }
}
