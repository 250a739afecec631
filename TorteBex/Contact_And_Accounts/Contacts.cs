/*
 * Builds a contact list report as a single-section ReportModel, with optional filters on
 * reservation arrival or departure period, contact type, profile class, residential country,
 * nationality, province, city and red flag. GetContactsReport fixes the report period and whether
 * reservation dates matter, then awaits LoadData. LoadData calls SetSqlSuffix, which writes the
 * join and where fragments into instance fields. GetSQLData then splices those fragments into one
 * grouped SQL query and binds parameters for dates, province and city. LoadData turns each result
 * row into 23 cells whose order matches the columns from MakeColumns. Because the fields carry
 * state between these calls, SetSqlSuffix must finish before GetSQLData within one request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using ClosedXML;
using DatabaseHandlers;
using BelraBex;


namespace TorteBex.Contact_And_Accounts
{
    /// <summary>
    /// This report details contacts with optional time period or country parameters.
    /// </summary>
    public class Contacts
    {
        #region Local Variables

        /// <summary>
        /// WHERE fragment rebuilt by SetSqlSuffix on every LoadData call; each piece begins with "
        /// AND " so the whole string can follow the IsActive condition in GetSQLData directly.
        /// </summary>
        private string mWhereStr;
        /// <summary>
        /// Holds the reservation joins only after SetSqlSuffix runs with mDoDates true;
        /// GetContactsReport empties it in the non-date branch so the query joins titles alone.
        /// </summary>
        private string mJoinStr; //Joins for special cases such as time period queries
        private bool mDoDates; //When true filters contacts on reservation dates.
        private DateTime mStartDate; //Start of the report period.
        private DateTime mEndDate; //End of the report period.
        private ClosedXML mExcelView;
        private int mCol = 1, mRow = 1;
        private List<string> description = new List<string>();
        /// <summary>
        /// Static, so it is shared by every Contacts instance; all columns, sections, rows and
        /// cells of the report are created through it.
        /// </summary>
        public static ReportBuilder mBuilder = new ReportBuilder();
        #endregion

        #region ModuleReport Overloads

        public Contacts()
        {
            // Assigning here replaces the static builder for all instances, not only this one.
            mBuilder = new ReportBuilder();
            mDoDates = false; 
        }

        /// <summary>
        /// Returns the finished report even when data loading fails, in which case the single
        /// section has columns but no rows. pStartDate and pEndDate matter only when the arrival or
        /// departure option is chosen; the other filters in pParams are read later by SetSqlSuffix
        /// and GetSQLData.
        /// </summary>
        public async Task<ReportModel> GetContactsReport(DateTime pStartDate, DateTime pEndDate, ContactReportModel pParams)
        {
            // These notes describe the report to the user and are handed to the ReportModel
            // constructor.
            List<string> warnings = new List<string>();
            warnings.Add("This report generates a list of contacts and gives the user the option of specifying which contact type the report should display (eg.companies/agents/employees), if not all.");
            warnings.Add("To only show contacts from a specific country, user is given the option of specifying which countries contacts to display.");
            warnings.Add("The option is given for users to only display contacts where the arrival or departure dates fall between the user specified time period.");
            warnings.Add("The contacts are listed in numerical order according to the contact IDs.");
            
            if (pParams.ArrivalRadioButton || pParams.DepartureRadioButton) //Only do most time consuming queries if date needed
            {
                mDoDates = true; 
                mStartDate = pStartDate.Date;
                // A chosen end day becomes 23:59:59 on that day, so a reservation on the last day
                // that carries a time of day still passes the inclusive <= @EndDate test.
                mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1); //Add one day then remove 1 second
            }
            else
            {
                mDoDates = false;
                mJoinStr = "";
                // Without a date filter both bounds are today; GetSQLData still binds them as
                // parameters, but the query text then never references @StartDate or @EndDate.
                mStartDate = Methods.GetCurrentDate();
                mEndDate = Methods.GetCurrentDate();
            }

            // The period stored on the model is whatever mStartDate and mEndDate hold after the
            // branch above.
            ReportModel toReturn = new ReportModel("Contacts", new List<String>(), warnings, mStartDate, mEndDate, true);
            
            //Get contacts info report
            toReturn.DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");
            ReportModel.Section contactsInfo = mBuilder.NewSection();
            contactsInfo.Columns.AddRange(MakeColumns());
            // LoadData yields an empty list on any failure, so this line does not throw for query
            // errors.
            contactsInfo.Rows.AddRange(await LoadData(pParams));
            toReturn.AddSection(contactsInfo);
            return toReturn;
        }
        #endregion

        #region Make Columns

        /// <summary>
        /// Returns a list of columns to be used in reports.
        /// </summary>
        /// <returns>List of columns</returns>
        private List<ReportModel.Column> MakeColumns()
        {
            // The list order defines the column order, and LoadData adds cells positionally, so
            // adding, removing or moving a column here needs the same change to the cell order
            // there. Each column is marked Sticky right after it is added by indexing the last
            // element.
            var toReturn = new List<ReportModel.Column>
            {
                mBuilder.NewColumn("Contact ID", true, false, "", "", 0, 0, 75)
            };
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Title", true, false, "", "", 0, 0, 50));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("First Name", true, false, "", "", 0, 0, 135));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Last Name", true, false, "", "", 0, 0, 135));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Anniversary", true, false, "", "", 0, 0, 125));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Birthday", true, false, "", "", 0, 0, 125));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Email Address", true, false, "", "", 0, 0, 300));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Work Tel. No.", true, false, "", "", 0, 0, 135));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Work Fax. No.", true, false, "", "", 0, 0, 135));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Work Address", true, false, "", "", 0, 0, 250));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Mobile", true, false, "", "", 0, 0, 135));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Special Requirement", true, false, "", "", 0, 0, 500));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Company Name", true, false, "", "", 0, 0, 200));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Contact Type", true, false, "", "", 0, 0, 150));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Nationality", true, false, "", "", 0, 0, 200));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Residential Country", true, false, "", "", 0, 0, 200));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Residential Province", true, false, "", "", 0, 0, 200));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Residential City", true, false, "", "", 0, 0, 200));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            // Visits and Guest Consent are the two columns created with centred alignment; their
            // cells in LoadData are centred too.
            toReturn.Add(mBuilder.NewColumn("Visits", true, false, "", "", 0, 0, 50, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Date Created", true, false, "", "", 0, 0, 125));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("ID Number", true, false, "", "", 0, 0, 150));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Passport", true, false, "", "", 0, 0, 150));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            toReturn.Add(mBuilder.NewColumn("Guest Consent", true, false, "", "", 0, 0, 100, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
            toReturn[toReturn.Count - 1].Style.Sticky = true;
            return toReturn;
        }
        #endregion

        #region Load Data

        /// <summary>
        /// Loads data from the database and builds the report rows.
        /// </summary>
        /// <param name="pParams">Report parameters</param>
        private async Task<List<ReportModel.Row>> LoadData(ContactReportModel pParams)
        {
            try
            {
                List<ReportModel.Row> toReturn = new List<ReportModel.Row>();
                // Must complete before GetSQLData, whose query text reads the mWhereStr and
                // mJoinStr this call sets.
                await SetSqlSuffix(pParams);
                //Get a dataset of all requests
                DataTable requestTable = await GetSQLData(pParams);
                 //Loop through rows and make all lines of report.
                foreach(DataRow row in requestTable.Rows)
                {
                    ReportModel.Row current = mBuilder.NewRow();
                    // Cell 0 is the contact ID read through SQLObjectGetId and turned into text;
                    // cells 1 to 3 are title, first name and last name.
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetId(row[0]).ToString()));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[1])));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[2])));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[3])));

                    //date
                    if (DBUtils.SQLObjectGetDateTime(row[4]) == System.Data.SqlTypes.SqlDateTime.MinValue)
                        current.Cells.Add(mBuilder.NewCell(""));
                    else
                        current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetDateTime(row[4]).ToString("dd/MM/yyyy")));

                    // As with the anniversary date above, a value equal to SqlDateTime.MinValue
                    // becomes a blank cell; any other value is formatted day/month/year.
                    if (DBUtils.SQLObjectGetDateTime(row[5]) == System.Data.SqlTypes.SqlDateTime.MinValue)
                        current.Cells.Add(mBuilder.NewCell(""));
                    else
                        current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetDateTime(row[5]).ToString("dd/MM/yyyy")));

                    // Query columns 6 to 13 map in order to email, work phone, work fax, work
                    // address, mobile, comment (the Special Requirement column), company name and
                    // contact type name.
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[6])));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[7])));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[8])));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[9])));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[10])));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[11])));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[12])));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[13])));

                    // Nationality is row[14] and residential country is row[16]; row[15] is
                    // skipped here. Placeholder text in these location columns is shown as a blank
                    // cell, each compared against the literal written on its own line.
                    current.Cells.Add(mBuilder.NewCell((DBUtils.SQLObjectGetString(row[14]) != "<Unspecified>") ? DBUtils.SQLObjectGetString(row[14]) : ""));
                    current.Cells.Add(mBuilder.NewCell((DBUtils.SQLObjectGetString(row[16]) != "<Unspecified>") ? DBUtils.SQLObjectGetString(row[16]) : ""));
                    current.Cells.Add(mBuilder.NewCell((DBUtils.SQLObjectGetString(row[17]) != "< Unspecified >") ? DBUtils.SQLObjectGetString(row[17]) : ""));
                    current.Cells.Add(mBuilder.NewCell((DBUtils.SQLObjectGetString(row[18]) != "< Unspecified >") ? DBUtils.SQLObjectGetString(row[18]) : ""));
                    // row[19] is the visit count, centred. The next cell reads row[15], the
                    // creation date, because the Date Created column follows Visits even though
                    // the query selects DateCreated earlier.
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[19]), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));

                    //date
                    if (DBUtils.SQLObjectGetDateTime(row[15]) == System.Data.SqlTypes.SqlDateTime.MinValue)
                        current.Cells.Add(mBuilder.NewCell(""));
                    else
                        current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetDateTime(row[15]).ToString("dd/MM/yyyy")));
                    
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[20])));
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(row[21])));
                    // GuestConsent is shown as Yes or No and centred.
                    current.Cells.Add(mBuilder.NewCell(DBUtils.SQLGetObjectBoolean(row[22])?"Yes":"No", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));

                    toReturn.Add(current);
                }
                return toReturn;
            }
            catch (Exception ex)
            {
                // Any failure while building the filter, running the query or reading the rows
                // ends here. The user is shown a translated error and an empty row list is
                // returned.
                MessageBoxes.ShowError("TorteBex_ErrorGettingReportData".Translate());
                // Because an empty list comes back, GetContactsReport still returns a report with
                // headings and no rows.
                return new List<ReportModel.Row>();
            }
        }

        /// <summary>
        /// The query groups active contacts by first name, last name, email, mobile, nationality,
        /// home country and consent, so contacts matching on all of these collapse to one row; MAX
        /// picks one value for the rest, and the ID shown is the largest in the group. Company,
        /// type and country names come from TOP 1 subqueries. Visits counts active, non-no-show
        /// reservations of that ID, ignoring the date and venue filters. Rows that the date join
        /// multiplies are collapsed by the grouping as well. Output is ordered by first then last
        /// name.
        /// </summary>
        private async Task<DataTable> GetSQLData(ContactReportModel pParams)
        {   
            //Get a dataset of all requests
            string sql = "SELECT MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID), MAX(" +
                        SdlCache.GetSharedTableName("SdlTitles") + ".Name), MAX(Firstname) AS Firstname, ISNULL(Lastname, '') AS Lastname, MAX(AnniversaryDate), MAX(Birthdate)" +
                        ", ISNULL(EmailAddress, '') AS EmailAddress, MAX(TelNumberWork), MAX(FaxNumberWork), MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".AddressWorkAddress), ISNULL(TelNumberCell, '') AS TelNumberCell, MAX(Comment)" +
                        ", (SELECT TOP 1 Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".AccountID))" +
                        ", (SELECT TOP 1 Name FROM " + SdlCache.GetSharedTableName("SdlContactTypes") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdlContactTypes") + ".ContactTypeID = MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID))" +
                        ", (SELECT TOP 1 " + SdlCache.GetSharedTableName("SlCountries") + ".[Name] FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID = SdContacts.CountryID)" +
                        ", MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".DateCreated)" +
                        ", (SELECT TOP 1 " + SdlCache.GetSharedTableName("SlCountries") + ".[Name] FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID = SdContacts.AddressHomeCntryID)" +
                        ", MAX(AddressHomeProv)" +
                        ", MAX(AddressHomeCity)" +
                        ", (SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID) AND SxReservationContacts.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + "))" +
                        ",MAX(IDNo),MAX(PassportNo),GuestConsent" +
                        " FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdlTitles") + ".TitleID=" + SdlCache.GetSharedTableName("SdContacts") + ".TitleID " + mJoinStr +
                        " WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".IsActive=" + DatabaseHandler.SQLBoolean(true) + mWhereStr +
                        " GROUP BY ISNULL(Firstname, ''), ISNULL(Lastname, ''), ISNULL(EmailAddress, ''), ISNULL(TelNumberCell, ''), " +
                        " SdContacts.CountryID, SdContacts.AddressHomeCntryID, GuestConsent ORDER BY Firstname, Lastname ";
            // Parameter names here must match the placeholders that SetSqlSuffix writes into
            // mWhereStr.
            var paramList = new List<DBParam>();
            // Both dates are bound unless either equals the SQL minimum date; in the flow from
            // GetContactsReport they are always set, so they are bound.
            if (mStartDate != System.Data.SqlTypes.SqlDateTime.MinValue.Value && mEndDate != System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                // Rebuilding from the Date part gives the same 23:59:59 value GetContactsReport
                // already set, so repeated runs do not move the bound forward.
                mEndDate = mEndDate.Date.AddDays(1).AddSeconds(-1); //Add one day then remove 1 second
                paramList.Add(new DBParam { Name = "@StartDate",DBType = DbType.DateTime,Value = mStartDate.Date });
                paramList.Add(new DBParam { Name = "@EndDate",DBType = DbType.DateTime,Value = mEndDate });
            }
            // Bound under the same ProvinceID and CityID tests that add the LIKE clauses in
            // SetSqlSuffix; the tests must stay in step so that each placeholder has a value.
            // Names are passed as given, so LIKE matches exactly unless the name itself contains
            // wildcards, and a null name becomes an empty string.
            if (pParams.ProvinceID >= 0)
            {
                paramList.Add(new DBParam { Name = "@ProvinceName",DBType = DbType.String,Value = pParams.ProvinceName ?? "" });
            }
            if (pParams.CityID >= 0)
            {
                paramList.Add(new DBParam { Name = "@CityName",DBType = DbType.String,Value = pParams.CityName ?? "" });
            }
            // GetDataSet2 runs the query with the parameters, and GetDataSetTable takes the table
            // out of the returned set.
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, paramList));
        }

        /// <summary>
        /// Sets up the sql suffix.
        /// </summary>
        private async Task SetSqlSuffix(ContactReportModel pParams)
        {
            // Assigning rather than appending clears the filters from any earlier run on this
            // instance. Every report leaves out contact ID 1 and contacts whose last name is 'Out
            // of Service'.
            mWhereStr = " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID != " + 1 + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname != 'Out of Service'";
            if (mDoDates) //Only do most time consuming queries if date needed
            {
                // Joining through SxReservationContacts gives one row per linked reservation; the
                // following filters keep only active reservations at the active venue.
                mJoinStr = " INNER JOIN SxReservationContacts WITH (NOLOCK) ON SxReservationContacts.ContactID = " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID INNER JOIN SdReservations WITH (NOLOCK) ON SdReservations.ReservationID = SxReservationContacts.ReservationID";
                mWhereStr += " AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID = " + SdlCache.ActiveVenue.VenueID;
                // If both options are set, arrival wins; otherwise departure dates are used. Both
                // bounds are inclusive.
                if (pParams.ArrivalRadioButton) //Arrival
                {
                    mWhereStr += " AND SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate";
                }
                else //Departure
                {
                    mWhereStr += " AND SdReservations.DateDepart >= @StartDate AND SdReservations.DateDepart <= @EndDate";
                }
            }
            // IDs above zero filter; zero or a negative value leaves this criterion out. The
            // integer IDs are written directly into the SQL text.
            if (pParams.ContactText1ID > 0) //ContactText1
            {
                mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactText1ID = " + pParams.ContactText1ID;
            }
            if (pParams.ContactText2ID > 0) //ContactText2
            {
                mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactText2ID\t = " + pParams.ContactText2ID;
            }
            if (pParams.ClassID > 0) //Custom 1
            {
                // Opens a subquery on profile instances that is closed after the branch below.
                mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SxContactProfileInstance") + " WITH (NOLOCK) WHERE ";
                // A positive InstanceID filters on that instance; zero or negative values filter
                // on all instances of the class.
                if (pParams.InstanceID > 0)
                {
                    mWhereStr += "ProfileInstanceID = " + pParams.InstanceID;
                }
                else //If instanceid
                {
                    // Every instance of the class is loaded and the conditions are joined with OR;
                    // for instance IDs 4, 7 and 9 the text becomes "ProfileInstanceID = 4 OR
                    // ProfileInstanceID = 7 OR ProfileInstanceID = 9". If the class has no
                    // instances, instance[0] throws and LoadData's catch returns no rows.
                    List<ProfileInstance> instance = await SdlProfiles.LoadInstances(pParams.ClassID);
                    mWhereStr += "ProfileInstanceID = " + instance[0].ID;
                    for (int i = 1; i < instance.Count; i++)
                    {
                        mWhereStr += " OR ProfileInstanceID = " + instance[i].ID;
                    } //for
                }
                mWhereStr += ")";
            }
            // Negative IDs disable these filters, while zero is still applied. CountryID filters
            // the home address country and NationalityID filters the contact's CountryID column.
            if (pParams.CountryID >= 0) //Country Id
            {
                mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".AddressHomeCntryID = " +
                            pParams.CountryID;
            }

            if (pParams.NationalityID >= 0) //Nationality
            {
                mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + pParams.NationalityID;
            }

            if (pParams.ProvinceID >= 0) //Province
            {
                mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".AddressHomeProv LIKE @ProvinceName";
            }

            if (pParams.CityID >= 0) //City
            {
                mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".AddressHomeCity LIKE @CityName";
            }

            // When ticked, only contacts with RedFlag set are kept.
            if (pParams.checkBoxBL)
            {
                mWhereStr += " AND RedFlag = " + DatabaseHandler.SQLBoolean(true);
            }

            //Only show selected types 

            if (pParams.CustomerCheckBox || pParams.EmployeeCheckBox || pParams.TravelAgentCheckBox
                || pParams.TourOperatorCheckBox || pParams.IntTourOperatorCheckBox || pParams.CompanyCheckBox || pParams.OtherCheckBox || pParams.PCOCheckBox)
            {
                // Type filtering applies only if at least one type box is ticked; with none
                // ticked, all types are listed. Each unticked type is then excluded by its ID, and
                // types whose IDs are not listed here are never excluded. For example, ticking
                // only Customer and Company excludes types 2, 3, 4, 10, 6 and 8, leaving 1, 5 and
                // any other IDs.
                if (!pParams.CustomerCheckBox) //Guests 
                {
                    mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 1;
                }
                if (!pParams.EmployeeCheckBox) //Employees 
                {
                    mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 2;
                }

                if (!pParams.TravelAgentCheckBox)//Travel Agents
                {
                    mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 3;
                }

                if (!pParams.TourOperatorCheckBox)//Tour Operators
                {
                    mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 4;
                }

                if (!pParams.IntTourOperatorCheckBox)//Int. Tour Operators
                {
                    mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 10;
                }

                if (!pParams.CompanyCheckBox)//Companies
                {
                    mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 5;
                }

                if (!pParams.OtherCheckBox)//Other 
                {
                    mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 6;
                }

                // The PCO box controls contact type 8.
                if (!pParams.PCOCheckBox)//On Behalf
                {
                    mWhereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 8;
                }
            }
        }

        #endregion
    }
}
