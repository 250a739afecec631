/*
 * Builds grouped reservation reports on a ClosedXML sheet and converts the sheet into a
 * ReportModel. Each public report method sets mReportName, the header and the description lines,
 * and creates a new sheet. It then walks a cached lookup list and calls printReservationListData
 * once per group, passing a SQL fragment that starts with " AND" and a group title. That method
 * builds the query from whereString, getStatusWhereString and the fragment, and writes a header,
 * one row per reservation and a group total. It also adds the group's sums into the m-prefixed
 * grand totals, which printGrandTotal writes at the end. No report method resets the row cursor,
 * the totals or the description list, so one instance serves one report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using DatabaseHandlers;
using Wrapper;

namespace TorteBex.Reservations
{
	/// <summary>
	/// Holds the state of one report run: the sheet, a row and column cursor into it, the selected
	/// layout and the running grand totals. Methods write cells at mRow and mCol and move the
	/// cursor forward, so the calls must come in order: header, rows, group total, and then the
	/// grand total.
	/// </summary>
	public class ReservationBy
	{
		/// <summary>
		/// Each report method replaces this before any group is written, and every cell write in
		/// the class goes through it.
		/// </summary>
		private ClosedXML mExcelView;
		/// <summary>
		/// Current 1-based column. printReportHeader and each data row set it back to 1 before
		/// writing across.
		/// </summary>
		private int mCol;
		/// <summary>
		/// Current row, starting at 0. The first group moves it to 1 before its header, so with a
		/// group title the title is on row 1 and the column headers are on row 2.
		/// </summary>
		private int mRow;
		int mReservationStatus = -1;
		/// <summary>
		/// Title handed to the converter together with the description lines.
		/// </summary>
		private string header;
		/// <summary>
		/// Start and end of the range as sent to the queries. printReservationListData sets both
		/// for every group and pushes the end to the last second of the end day.
		/// </summary>
		private DateTime mStartDate;
		private DateTime mEndDate;
		/// <summary>
		/// Selects the layout. whereString, printReportHeader and printReservationListData add or
		/// skip columns based on it, and getTotalIndex picks the total column from it, so it must
		/// be set before the first group.
		/// </summary>
		private WebReportName mReportName;
		/// <summary>
		/// Only the BookedBy report sets this, from the struct. getTotalIndex uses it to move the
		/// total label one column right when the Booked By Contact column is present.
		/// </summary>
		private bool mBookedByContact = false;
		/// <summary>
		/// Grand totals across groups. printReservationListData adds a group's sums here only when
		/// that group returned rows, and printGrandTotal reads them at the end.
		/// </summary>
		private decimal mTotalPackage = 0;
		private decimal mTotalPackageExtras = 0;
		private decimal mTotalAccom = 0;
		private decimal mTotalConf = 0;
		private decimal mTotalNonTaxCharges = 0;
		private decimal mTotalCharges = 0;
		private decimal mTotalRevenue = 0;
		private decimal mTotalPayments = 0;
		private decimal mTotalTax = 0;
		private decimal mTotalExpenses = 0;
		private decimal mTotalRefund = 0;
		private decimal mTotalLevies = 0;
		private decimal mTotalCommissions = 0;
		/// <summary>
		/// Bed and room nights include only non-conference reservations, as counted row by row.
		/// </summary>
		private decimal mTotalBeds = 0;
		private decimal mTotalRooms = 0;
		/// <summary>
		/// Head counts summed over every listed reservation, conference ones included.
		/// </summary>
		private int mTotalAdults = 0;
		private int mTotalChildren = 0;
		/// <summary>
		/// Lines handed to the converter. Each report method appends four of them.
		/// </summary>
		private List<string> description = new List<string>();

		/// <summary>
		/// Lists reservations grouped by employee, either the one who created each reservation
		/// (pCreatedEmployee) or the one responsible for it. A value of -1 for pEmployee means
		/// every user in the cache. A user with no reservations produces no section.
		/// </summary>
		public async Task<ReportModel> ReservationByEmployeeReport(DateTime pStartDate, DateTime pEndDate, int pEmployee, bool pCreatedEmployee, ReservationByStruct pReservationByStruct)
		{
			// Set before anything else because the query builder, the header writer and
			// getTotalIndex all read it. The Employee layout puts the total label in column 16.
			mReportName = WebReportName.Employee;
			header = "Reservation By Employee";
			description.Add("Reservation By Employee");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Employee");

			// When the user cache is null, no group is written. The grand total sum is then zero,
			// so printGrandTotal writes nothing either.
			if (GarletorCache.Users != null)
			{
				foreach (GarletorUserModel user in GarletorCache.Users)
				{
					// When a single employee is selected, the loop stops after that user's group.
					if (pEmployee != -1)
					{
						// Other users are passed over until the chosen one is reached.
						if (pEmployee != user.UserID)
						{
							continue;
						}

						// pCreatedEmployee picks the column to group on: UserID for the creator,
						// Responsible_UserID for the responsible user. The same column is passed
						// as the order-by, and whereString also adds it to the select list.
						if (pCreatedEmployee)
						{
							// The user id is joined into the fragment as text. The fragment starts
							// with " AND" so it can follow the status clauses, and the group title
							// is the user's display name.
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct," AND SdReservations.UserID = " + user.UserID + "","SdReservations.UserID", GarletorUser.UserDisplayName(user.UserID));
						}
						else
						{
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct," AND SdReservations.Responsible_UserID = " + user.UserID + "","SdReservations.Responsible_UserID", GarletorUser.UserDisplayName(user.UserID));
						}

						// The chosen user has been printed, so no other user needs to be checked.
						break;
					}
					else
					{
						// With every user selected, each user costs one query. Users with no
						// matching reservations write nothing, not even a blank row.
						if (pCreatedEmployee)
						{
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.UserID = " + user.UserID + "", "SdReservations.UserID", GarletorUser.UserDisplayName(user.UserID));
						}
						else
						{
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.Responsible_UserID = " + user.UserID + "", "SdReservations.Responsible_UserID", GarletorUser.UserDisplayName(user.UserID));
						}
					}
				}
			}
			// mReportName was set above, so only the plain grand total branch runs here.
			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					// printGrandTotal writes nothing when the totals sum to zero, for example when
					// no user had any reservations in the range.
					printGrandTotal();
				}
			}

			// The description list is a field, so it would gain four more lines if the same
			// instance were used for a second report.
			return ReportConverter.Converter.ConvertFromExcel(mExcelView,header, description, pStartDate, pEndDate);

		}

		/// <summary>
		/// Groups by booking account. Guest-booked reservations (no Other_AccountID) come first,
		/// under the name "Guest", when pAll or pGuest is set.
		/// </summary>
		public async Task<ReportModel> ReservationByBookedByReport(DateTime pStartDate, DateTime pEndDate, int pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, bool pGuest, ReservationByStruct pReservationByStruct)
		{
			// The BookedBy layout splits the guest name into first and last name columns and, when
			// BookedByContact is set, adds a contact column.
			mReportName = WebReportName.BookedBy;
			// Copied before the first group. getTotalIndex reads this copy, while the query and
			// the row writer read the struct flag, and both come from the same value.
			mBookedByContact = pReservationByStruct.BookedByContact;
			header = "Reservation By Booked By";
			description.Add("Reservation By Booked By");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Booked By");

			// mStartDate and mEndDate are set here because resersExistOnAccount reads them before
			// printReservationListData has run.
			mStartDate = pStartDate;
			// Uses the same widening as printReservationListData, so the existence check and the
			// group query cover the same range.
			mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

			// Guest bookings form a group of their own when all types or guests are requested. The
			// account loop below never produces this group, because it filters on one specific
			// Other_AccountID.
			if (pAll || pGuest)
			{
				// In this group the booking account name is empty, so the Booked By cell shows
				// "<Guest>".
				await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.Other_AccountID IS NULL", "SdReservations.Other_AccountID", "Guest");
			}
			// Accounts are visited in cache order, and each account that passes the tests becomes
			// one group titled with its name.
			foreach (AccountsStruct Account in GarletorCache.Accounts)
			{
				// && binds tighter than ||, so with pBookedBy set to -1 every account passes this
				// test, active or not.
				if (Account.mIsActive && pBookedBy == Account.mAccountID || pBookedBy == -1)
				{
					// Accounts of type 2 and 7 pass this filter only when the account flag is
					// set.
					if (pAll || pCompany && Account.mAccountTypeID != 2 && Account.mAccountTypeID != 7 || pAccount && (Account.mAccountTypeID == 2 || Account.mAccountTypeID == 7))
					{
						// Runs an existence query before the full group query, so an account with
						// no reservations in the range is skipped after one small check.
						if (await resersExistOnAccount(Account.mAccountID, pReservationByStruct))
						{
							// With one account chosen, that account is printed and the loop ends.
							if (pBookedBy != -1)
							{
								if (pBookedBy != Account.mAccountID)
								{
									continue;
								}
								// The filter and the order-by both use Other_AccountID.
								// whereString appends the order-by column to the select list.
								await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.Other_AccountID = " + Account.mAccountID + "", "SdReservations.Other_AccountID", Account.mName);

								break;
							}
							// All-accounts path: each account that passed the type filter and the
							// existence check is printed in turn.
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.Other_AccountID = " + Account.mAccountID + "", "SdReservations.Other_AccountID", Account.mName);
						}
					}
				}
			}
			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByBusinessSourceReport(DateTime pStartDate, DateTime pEndDate, int pBusSource, bool pUseRepServer, ReservationByStruct pReservationByStruct)
		{
			// The BusinessSource layout puts the total label in column 16.
			mReportName = WebReportName.BusinessSource;
			header = "Reservation By Business Source";
			description.Add("Reservation By Business Source");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Business Source");

			// Every referral in the cache is a candidate. Unlike the status or room reports, there
			// is no IsActive test here.
			foreach (GarletorReferalModel Ref in GarletorCache.Referals)
			{
				if (pBusSource != -1)
				{
					// Other referrals are passed over until the chosen one is reached.
					if (pBusSource != Ref.ReferalID)
					{
						continue;
					}

					// Groups on ReferalID. Reservations with no referral match no group and are
					// not listed.
					await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReferalID = " + Ref.ReferalID + "", "SdReservations.ReferalID", Ref.Name);

					// The chosen referral has been printed, so the loop ends.
					break;
				}
				else
				{
					// With all referrals selected, each referral runs one query, and empty ones
					// write nothing.
					await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReferalID = " + Ref.ReferalID + "", "SdReservations.ReferalID", Ref.Name);

				}
			}
			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);

		}

		/// <summary>
		/// The group heading uses the venue's own label for market categories, ReservationText1.
		/// </summary>
		public async Task<ReportModel> ReservationByResText1Report(DateTime pStartDate, DateTime pEndDate, int pResText1, bool pUseRepServer, ReservationByStruct pReservationByStruct)
		{
			// Uses the UserDefined layout, which puts the total label in column 16.
			mReportName = WebReportName.UserDefined;
			// The header, the description and the sheet name all take the venue's label, so they
			// change when that venue setting changes.
			header = "Reservation By " + GarletorCache.ActiveVenue.ReservationText1;
			description.Add("Reservation By " + GarletorCache.ActiveVenue.ReservationText1);
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By " + GarletorCache.ActiveVenue.ReservationText1);

			// With a null category cache no groups are written, and the grand total step finds
			// only zeros.
			if (GarletorCache.MarketCategories != null)
			{
				foreach (GarletorMarketCategoryModel MarketCategory in GarletorCache.MarketCategories)
				{
					// Inactive categories are skipped even when pResText1 selects them, so
					// choosing an inactive one prints no group.
					if (MarketCategory.IsActive)
					{
						if (pResText1 != -1)
						{
							// Other categories are passed over until the chosen one is reached.
							if (pResText1 != MarketCategory.MarketCategoryID)
							{
								continue;
							}

							// The filter and the order-by use MarketCategoryID, and the group
							// title is the category name.
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.MarketCategoryID = " + MarketCategory.MarketCategoryID + "", "SdReservations.MarketCategoryID", MarketCategory.Name);

							break;
						}
						else
						{
							// With all categories selected, each active category runs one query.
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.MarketCategoryID = " + MarketCategory.MarketCategoryID + "", "SdReservations.MarketCategoryID", MarketCategory.Name);
						}
					}
				}
			}

			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);

		}

		public async Task<ReportModel> ReservationByNationalityReport(DateTime pStartDate, DateTime pEndDate, int pNationality, bool pUseRepServer, ReservationByStruct pReservationByStruct)
		{
			// The Nationality layout puts the total label in column 16.
			mReportName = WebReportName.Nationality;
			header = "Reservation By Nationality";
			description.Add("Reservation By Nationality");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Nationality");

			// A null country cache leaves the report without groups.
			if (GarletorCache.Countries != null)
			{
				// Index loop over the cached countries. Each country that has matching guests
				// becomes a group.
				for (int PCounter = 0; PCounter < GarletorCache.Countries.Count; PCounter++)
				{
					if (pNationality != -1)
					{
						// Other countries are passed over until the chosen one is reached.
						if (pNationality != GarletorCache.Countries[PCounter].ID)
						{
							continue;
						}
						// Nationality comes from the guest contact's CountryID, through a subquery
						// on the shared contacts table.
						await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + GarletorCache.Countries[PCounter].ID + ")", "SdReservations.ContactID", GarletorCache.Countries[PCounter].Name);

						// The chosen country has been printed, so the loop ends.
						break;
					}
					else
					{
						// Reservations whose contact has no country, or that have no contact,
						// match no group. Rows inside a country are ordered by
						// SdReservations.ContactID.
						await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + GarletorCache.Countries[PCounter].ID + ")", "SdReservations.ContactID", GarletorCache.Countries[PCounter].Name);
					}
				}
			}

			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByPayResponsibilityReport(DateTime pStartDate, DateTime pEndDate, int pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, ReservationByStruct pReservationByStruct)
		{
			// The PayResponsibility layout puts the total label in column 16.
			mReportName = WebReportName.PayResponsibility;
			header = "Reservation By Pay Responsibility";
			description.Add("Reservation By Pay Responsibility");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Pay Responsibility");

			// The guest group, with no Agent_AccountID, is written only when pAll is set. This
			// report has no separate guest flag.
			if (pAll)
			{
				await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.Agent_AccountID IS NULL", "SdReservations.Agent_AccountID", "Guest");
			}

			// Accounts are visited in cache order.
			foreach (AccountsStruct Account in GarletorCache.Accounts)
			{
				// Only active accounts are considered, whatever pBookedBy holds, so choosing an
				// inactive account prints nothing.
				if (Account.mIsActive)
				{
					// Same type split as the BookedBy report: types 2 and 7 follow pAccount, all
					// other types follow pCompany, and pAll admits both.
					if (pAll || pCompany && Account.mAccountTypeID != 2 && Account.mAccountTypeID != 7 || pAccount && (Account.mAccountTypeID == 2 || Account.mAccountTypeID == 7))
					{
						// There is no existence check here, so every passing account runs the full
						// group query. Empty accounts still write nothing.
						if (pBookedBy != -1)
						{
							if (pBookedBy != Account.mAccountID)
							{
								continue;
							}
							// Groups on Agent_AccountID, the paying account, with the account name
							// as the title.
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.Agent_AccountID = " + Account.mAccountID + "", "SdReservations.Agent_AccountID", Account.mName);

							// The chosen account has been printed, so the loop ends.
							break;
						}
						else
						{
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.Agent_AccountID = " + Account.mAccountID + "", "SdReservations.Agent_AccountID", Account.mName);
						}
					}
				}
			}
			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		/// <summary>
		/// Groups by postal province within pCountry. Divisions known for that country are listed
		/// first. Countries with no divisions fall back to the distinct free-text province values
		/// found on contacts that are not in the province table.
		/// </summary>
		public async Task<ReportModel> ReservationByProvinceReport(DateTime pStartDate, DateTime pEndDate, int pCountry, int pProvince, bool pUseRepServer, ReservationByStruct pReservationByStruct)
		{
			// Holds the free-text province lookup used when the country has no division list.
			DataSet DataSet;

			// The ProvinceState layout puts the total label in column 16.
			mReportName = WebReportName.ProvinceState;
			header = "Reservation By Province/State";
			description.Add("Reservation By Province/State");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Province/State");

			// Countries are scanned for the one whose ID equals pCountry. All other countries are
			// passed over.
			foreach (GarletorCountryModel Country in GarletorCache.Countries)
			{
				if (Country.ID == pCountry)
				{
					// A country with a division list is grouped by those division names.
					if (Country.HasDivisions)
					{
						// Divisions are visited in list order, and each becomes a group titled
						// with its name.
						foreach (GarletorDivisionModel Province in Country.Divisions)
						{
							if (pProvince != -1)
							{
								// Other divisions are passed over until the chosen one is reached.
								if (pProvince != Province.ID)
								{
									continue;
								}
								// Matching is done on the province name text, escaped through
								// SQLString, and not on an id. Passing an empty order-by means
								// each group is not sorted.
								await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".AddressPostalProv IS NOT NULL AND " + GarletorCache.GetSharedTableName("SdContacts") + ".AddressPostalProv =" + DBUtils.SQLString(Province.Name,false) + "))", "", Province.Name);

								break;
							}
							else
							{
								// Uses the same name match as the single-province branch: a
								// contact's AddressPostalProv must equal the division name as SQL
								// compares it.
								await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE AddressPostalProv IS NOT NULL AND AddressPostalProv =" + DBUtils.SQLString(Province.Name,false) + "))", "", Province.Name);
							}
						}
						// After the country that matched has been handled, the loop stops.
						if (pCountry != -1)
						{
							// The chosen country's divisions have been printed. In this case the
							// free-text values are not added.
							break;
						}
						else
						{
							// Lists the distinct non-empty province texts on this country's
							// contacts that are not names in GarletorProvinces. GROUP BY returns
							// each text once.
							DataSet = await HelperClass.GetDataSet1("SELECT AddressPostalProv FROM SdContacts WITH (NOLOCK) WHERE AddressPostalProv IS NOT NULL AND LEN(AddressPostalProv) > 0 AND AddressPostalCntryID=" + Country.ID + " AND AddressPostalProv NOT IN (SELECT Name FROM GarletorProvinces) GROUP BY AddressPostalProv;");

							// A null or empty result adds no groups.
							if (DataSet != null && DataSet.Tables != null && DataSet.Tables.Count > 0)
							{
								foreach (DataTable DataTable in DataSet.Tables)
								{
									if (DataTable.Rows != null && DataTable.Rows.Count > 0)
									{
										// Each text value becomes its own group, titled with that
										// text and matched exactly against the contacts.
										foreach (DataRow DataRow in DataTable.Rows)
										{
											await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".AddressPostalProv IS NOT NULL AND " + GarletorCache.GetSharedTableName("SdContacts") + ".AddressPostalProv =" + DBUtils.SQLString(DataRow[0].ToString(),false) + "))", "", DataRow[0].ToString());
										}
									}
								}
							}
							// The free-text groups have been printed, so the scan ends.
							break;
						}
					}
					else if (pCountry == -1)
					{
						// Ends the scan without writing any group.
						break;
					}
					else
					{
						// A country without divisions is grouped only by the free-text province
						// values found on its contacts.
						DataSet = await HelperClass.GetDataSet1("SELECT AddressPostalProv FROM SdContacts WITH (NOLOCK) WHERE AddressPostalProv IS NOT NULL AND LEN(AddressPostalProv) > 0 AND AddressPostalCntryID=" + Country.ID + " AND AddressPostalProv NOT IN (SELECT Name FROM GarletorProvinces) GROUP BY AddressPostalProv;");

						if (DataSet != null && DataSet.Tables != null && DataSet.Tables.Count > 0)
						{
							foreach (DataTable DataTable in DataSet.Tables)
							{
								if (DataTable.Rows != null && DataTable.Rows.Count > 0)
								{
									foreach (DataRow DataRow in DataTable.Rows)
									{
										await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".AddressPostalProv IS NOT NULL AND " + GarletorCache.GetSharedTableName("SdContacts") + ".AddressPostalProv =" + DBUtils.SQLString(DataRow[0].ToString(),false) + "))", "", DataRow[0].ToString());
									}
								}
							}
						}
						// Only the matched country is processed, so the scan ends here.
						break;
					}
				}
			}
			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByRoomReport(DateTime pStartDate, DateTime pEndDate, int pRoom, bool pUseRepServer, ReservationByStruct pReservationByStruct)
		{
			// The Room layout puts the total label in column 16.
			mReportName = WebReportName.Room;
			header = "Reservation By Room";
			description.Add("Reservation By Room");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Room");

			// A null product cache leaves the report without groups.
			if (GarletorCache.Products != null)
			{
				foreach (SdhProductModel Product in GarletorCache.Products)
				{
					// Inactive products are skipped even when pRoom selects them.
					if (Product.IsActive)
					{
						// Only accommodation or conference products form groups. Reservations on
						// other products are not listed.
						if (SdhProduct.IsAccommodation(Product.ProductID) || SdhProduct.IsConference(Product.ProductID))
						{
							if (pRoom != -1)
							{
								// Other products are passed over until the chosen one is reached.
								if (pRoom != Product.ProductID)
								{
									continue;
								}

								// The title joins name and description, so a product named "A1"
								// with the description "Sea view" is titled "A1 - Sea view".
								await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ProductID = " + Product.ProductID + "", "SdReservations.ProductID", Product.Name + " - " + Product.Description);

								// The chosen room has been printed, so the loop ends.
								break;
							}
							else
							{
								// With all rooms selected, each qualifying product runs one query.
								await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ProductID = " + Product.ProductID + "", "SdReservations.ProductID", Product.Name + " - " + Product.Description);

							}
						}
					}
				}
			}

			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByRoomTypeReport(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pUseRepServer, ReservationByStruct pReservationByStruct)
		{
			// The RoomType layout puts the total label in column 16.
			mReportName = WebReportName.RoomType;
			header = "Reservation By Room Type";
			description.Add("Reservation By Room Type");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Room Type");

			// A null type cache leaves the report without groups.
			if (GarletorCache.ProductTypes != null)
			{
				foreach (SdhProductTypeModel ProductType in GarletorCache.ProductTypes)
				{
					// Inactive types are skipped even when pRoomType selects them.
					if (ProductType.IsActive)
					{
						// Only accommodation or conference types form groups.
						if (ProductType.IsAccommodation || ProductType.IsConference)
						{
							// Ids are joined with commas and the trailing comma is then removed.
							// For example, products 3, 5 and 9 give "3,5,9". A type with no active
							// products is skipped, because IN () would be invalid SQL.
							string pProducts = "";
							if (pRoomType != -1)
							{
								// Other types are passed over until the chosen one is reached.
								if (pRoomType != ProductType.ProductTypeID)
								{
									continue;
								}

								if (GarletorCache.Products != null)
								{
									// Collects the ids of the active products of this type from
									// the product cache.
									foreach (SdhProductModel Product in GarletorCache.Products)
									{
										if (Product.IsActive)
										{
											if (Product.ProductTypeID == ProductType.ProductTypeID)
											{
												pProducts += Product.ProductID + ",";
											}
										}
									}
								}

								// An empty list prints nothing, yet the loop still ends below. A
								// chosen type with no active products therefore gives a report
								// with no groups.
								if (pProducts.Length > 0)
								{
									pProducts = pProducts.Remove(pProducts.Length - 1, 1);
									// Reservations are matched by product membership, so a
									// reservation on an inactive product of this type is not
									// listed.
									await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ProductID IN (" + pProducts + ")", "SdReservations.ProductID", ProductType.Name);
								}
								// The chosen type has been handled, so the loop ends.
								break;
							}
							else
							{
								// pProducts is declared inside the type loop, so each type starts
								// with an empty list.
								if (GarletorCache.Products != null)
								{
									foreach (SdhProductModel Product in GarletorCache.Products)
									{
										if (Product.IsActive)
										{
											if (Product.ProductTypeID == ProductType.ProductTypeID)
											{
												pProducts += Product.ProductID + ",";
											}
										}
									}
								}

								if (pProducts.Length > 0)
								{
									pProducts = pProducts.Remove(pProducts.Length - 1, 1);
									// With all types selected, each type that has active products
									// runs one query.
									await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ProductID IN (" + pProducts + ")", "SdReservations.ProductID", ProductType.Name);
								}
							}
						}
					}
				}
			}

			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByStatusReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus, ReservationByStruct pReservationByStruct)
		{
			// The ReservationStatuses layout puts the total label in column 16.
			mReportName = WebReportName.ReservationStatuses;
			header = "Reservation By Reservation Status";
			description.Add("Reservation By Reservation Status");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Reservation Status");

			// A null status cache leaves the report without groups.
			if (GarletorCache.ReservationStatuses != null)
			{
				foreach (SdlReservationStatusModel ResStat in GarletorCache.ReservationStatuses)
				{
					// Inactive statuses are skipped even when pReservationStatus selects them.
					if (ResStat.IsActive)
					{
						if (pReservationStatus != -1)
						{
							// Other statuses are passed over until the chosen one is reached.
							if (pReservationStatus != ResStat.ReservationStatusID)
							{
								continue;
							}

							// This filter is combined with getStatusWhereString. A status whose
							// flag is off therefore lists only its tentative reservations, and
							// none at all when Tentative is off as well.
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationStatusID = " + ResStat.ReservationStatusID + "", "SdReservations.ReservationStatusID", ResStat.Description);

							break;
						}
						else
						{
							// With all statuses selected, each active status runs one query.
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationStatusID = " + ResStat.ReservationStatusID + "", "SdReservations.ReservationStatusID", ResStat.Description);
						}
					}
				}
			}
			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByTypeReport(DateTime pStartDate, DateTime pEndDate, int pType, bool pUseRepServer, bool pIncCompTypes, ReservationByStruct pReservationByStruct)
		{
			// The ReservationType layout puts the total label in column 16.
			mReportName = WebReportName.ReservationType;
			header = "Reservation By Reservation Type";
			description.Add("Reservation By Reservation Type");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Reservation Type");

			// The conference-type loop also sits inside this check, so a null ResTypes cache gives
			// no conference groups either.
			if (GarletorCache.ResTypes != null)
			{
				foreach (GarletorReservationTypeModel ResType in GarletorCache.ResTypes)
				{
					// Inactive reservation types are skipped even when pType selects them.
					if (ResType.IsActive)
					{
						// Complimentary types are only included when pIncCompTypes is set.
						if (ResType.IsComplimentary == false || pIncCompTypes && ResType.IsComplimentary)
						{
							if (pType != -1)
							{
								// Other types are passed over until the chosen one is reached.
								if (pType != ResType.ReservationTypeID)
								{
									continue;
								}

								// Groups on ReservationTypeID, titled with the type description.
								await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationTypeID = " + ResType.ReservationTypeID + "", "SdReservations.ReservationTypeID", ResType.Description);

								// The chosen type has been printed, so this loop ends and the
								// conference block is skipped.
								break;
							}
							else
							{
								await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationTypeID = " + ResType.ReservationTypeID + "", "SdReservations.ReservationTypeID", ResType.Description);
							}
						}
					}
				}

				// Conference types are listed after the reservation types. A selected type that is
				// a reservation type does not also select the conference type of the same number.
				if (GarletorCache.ConferenceTypes != null && (pType == -1 || GarletorCache.ResTypes.Exists(R => R.ReservationTypeID == pType) == false))
				{
					// Conference types are visited in cache order, and each active one becomes a
					// group.
					foreach (GarletorConferenceTypeModel ConfType in GarletorCache.ConferenceTypes)
					{
						if (ConfType.IsActive)
						{
							if (ConfType.IsActive)
							{
								if (pType != -1)
								{
									// Other conference types are passed over until the chosen one
									// is reached.
									if (pType != ConfType.ConferenceTypeID)
									{
										continue;
									}

									// Groups on ConferenceTypeID, titled with the conference type
									// name.
									await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ConferenceTypeID = " + ConfType.ConferenceTypeID + "", "SdReservations.ConferenceTypeID", ConfType.Name);

									// The chosen conference type has been printed, so the loop
									// ends.
									break;
								}
								else
								{
									// With all types selected, each active conference type runs
									// one query.
									await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ConferenceTypeID= " + ConfType.ConferenceTypeID + "", "SdReservations.ConferenceTypeID", ConfType.Name);
								}
							}
						}
					}
				}
			}

			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByVoucherReport(DateTime pStartDate, DateTime pEndDate, string pVoucher, ReservationByStruct pReservationByStruct)
		{
			// The Voucher layout adds a Voucher column after Username in both the header and the
			// rows.
			mReportName = WebReportName.Voucher;
			header = "Reservation By Voucher";
			description.Add("Reservation By Voucher");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Voucher");

			// A null voucher is treated as empty, which lists every reservation as a single
			// unnamed group.
			if (pVoucher == null)
			{
				pVoucher = "";
			}

			// From here on the value is never null, so the length test below is safe.
			string pVoucherID = pVoucher;

			// A non-empty voucher gives one group titled with the voucher text.
			if (pVoucherID.Length > 0)
			{
				// The voucher text is escaped by DBUtils.SQLString and matched exactly. The
				// order-by is ReservationID, which whereString does not append a second time.
				await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.Voucher = " + DBUtils.SQLString(pVoucherID, true) + "", "SdReservations.ReservationID", pVoucherID);
			}
			else
			{
				// With no voucher, the filter only requires a positive ReservationID. The rows are
				// ordered by ReservationID, and the empty title means printReportHeader writes no
				// title row.
				await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationID > 0", "SdReservations.ReservationID", "");
			}

			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> OwnWebsiteReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
		{
			// The end date is widened here as well because getVenueNamesOnReservations reads
			// mEndDate before any group runs.
			mStartDate = pStartDate;
			mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
			// The OwnWebsite layout puts the total label in column 16.
			mReportName = WebReportName.OwnWebsite;
			header = "Reservation By Booking Engine";
			description.Add("Reservation By Booking Engine");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Booking Engine");

			// One group per returned venue. The active venue is always in the list.
			List<VenueNameID> venues = await getVenueNamesOnReservations(pReservationByStruct);
			foreach (VenueNameID venue in venues)
			{
				// A reservation belongs to its source venue when it has one, and otherwise to the
				// venue it is booked at. Only own-website bookings whose web reference contains
				// "S-" are counted.
				string pFilterSQL = " AND ((SdReservations.FromVenueID IS NOT NULL AND SdReservations.FromVenueID = " + venue.VenueID 
					+ ") OR " + " (SdReservations.FromVenueID IS NULL AND SdReservations.VenueID = " + venue.VenueID +"))" 
					+ " AND FromOwnWebsite = " + DatabaseHandler.SQLBoolean(true) + "AND WebResNumber IS NOT NULL AND WebResNumber LIKE '%S-%'";

				// Groups are titled with the venue name and ordered by FromVenueID. A venue with
				// no matching web bookings writes nothing.
				await printReservationListData(pStartDate, pEndDate, pReservationByStruct, pFilterSQL, "SdReservations.FromVenueID", venue.Name);
			}

			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByRateReport(DateTime pStartDate, DateTime pEndDate, int pSelectedRate, ReservationByStruct pReservationByStruct)
		{
			// The Rate layout puts the total label in column 16.
			mReportName = WebReportName.Rate;
			header = "Reservation By Rate";
			description.Add("Reservation By Rate");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Rate");

			if (GarletorCache.RateNames != null)
			{
				// A local reference to the cached list, iterated in cache order.
				List<SdhRateNameModel> rateNameList = GarletorCache.RateNames;
				foreach (SdhRateNameModel RateName in rateNameList)
				{
					// Inactive rates are skipped even when pSelectedRate selects them.
					if (RateName.IsActive)
					{
						if (pSelectedRate != -1)
						{
							// Other rates are passed over until the chosen one is reached.
							if (pSelectedRate != RateName.RateNameID)
							{
								continue;
							}

							// Groups on RateNameID, titled with the rate description.
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.RateNameID = " + RateName.RateNameID + "", "SdReservations.RateNameID", RateName.Description);

							// The chosen rate has been printed, so the loop ends.
							break;
						}
						else
						{
							// With all rates selected, each active rate runs one query.
							await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.RateNameID = " + RateName.RateNameID + "", "SdReservations.RateNameID", RateName.Description);
						}
						
					}
				}
				// Here the grand total is only printed when the rate cache is not null.
				if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
				{
					if (mReportName == WebReportName.RevenueListCustom)
					{
						printGrandTotalCustom();
					}
					else
					{
						printGrandTotal();
					}
				}
			}


			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByReasonReport(DateTime pStartDate, DateTime pEndDate, int pResReason, ReservationByStruct pReservationByStruct)
		{
			// The ReservationReason layout puts the total label in column 16.
			mReportName = WebReportName.ReservationReason;
			header = "Reservation By Reservation Reason";
			description.Add("Reservation By Reservation Reason");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation By Reservation Reason");

			if (GarletorCache.ReservationReasons != null)
			{
				// Reasons are taken in cache order, with no active test.
				for (int PCounter = 0; PCounter < GarletorCache.ReservationReasons.Count; PCounter++)
				{
					if (pResReason != -1)
					{
						// Other reasons are passed over until the chosen one is reached.
						if (pResReason != GarletorCache.ReservationReasons[PCounter].ReservationReasonID)
						{
							continue;
						}
						// The subquery returns the same id when the reason exists in
						// GarletorReservationReasons, so the filter keeps reservations that carry
						// that reason id.
						await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationReasonID IN (SELECT ReservationReasonID FROM GarletorReservationReasons WITH (NOLOCK) WHERE GarletorReservationReasons.ReservationReasonID = " + GarletorCache.ReservationReasons[PCounter].ReservationReasonID + ")", "SdReservations.ReservationReasonID", GarletorCache.ReservationReasons[PCounter].Description);

						// The chosen reason has been printed, so the loop ends.
						break;
					}
					else
					{
						// With all reasons selected, each reason runs one query.
						await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationReasonID IN (SELECT ReservationReasonID FROM GarletorReservationReasons WITH (NOLOCK) WHERE GarletorReservationReasons.ReservationReasonID = " + GarletorCache.ReservationReasons[PCounter].ReservationReasonID + ")", "SdReservations.ReservationReasonID", GarletorCache.ReservationReasons[PCounter].Description);
					}
				}
			}
			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationListReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
		{
			// This layout changes the contact captions to "Booked By Work Phone" and "Booked By
			// Cell", and puts the total label in column 16.
			mReportName = WebReportName.ReservationList;
			header = "Reservation List";
			description.Add("Reservation List");
			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// Initialise the ClosedXML object reference
			mExcelView = new ClosedXML("Reservation List");

			// With an empty filter and ordering by ReservationID, this produces a single untitled
			// group.
			await printReservationListData(pStartDate, pEndDate, pReservationByStruct, "", "SdReservations.ReservationID", "");

			if (mReportName != WebReportName.RevenueListCMS && mReportName != WebReportName.RevenueListCMSCustom)
			{
				if (mReportName == WebReportName.RevenueListCustom)
				{
					printGrandTotalCustom();
				}
				else
				{
					printGrandTotal();
				}
			}

			return ReportConverter.Converter.ConvertFromExcel(mExcelView,header, description, pStartDate, pEndDate);

		}

		/// <summary>
		/// Lists the source venues of the reservations in the range, named by an API lookup, with
		/// the active venue always added. The date mode must set the WHERE, as in whereString. It
		/// uses mStartDate and mEndDate, so those must be set before the call; OwnWebsite sets them
		/// first.
		/// </summary>
		private async Task<List<VenueNameID>> getVenueNamesOnReservations(ReservationByStruct pReservationByStruct)
		{
			// Filled from the venue name service. The active venue is appended afterwards if it is
			// not already there.
			List<VenueNameID> venues = new List<VenueNameID>();
			int[] pVenueIDs;

			// The query has no DISTINCT, so a source venue id appears in the array once per
			// matching reservation.
			string pQuery = "select FromVenueID from SdReservations WITH (NOLOCK)";
			// Same four date modes as whereString, tested in the same order, so the first true
			// flag wins.
			if (pReservationByStruct.Arrival)
			{
				pQuery += " WHERE SdReservations.DateArrival>=@DateArrival AND SdReservations.DateArrival<=@DateDepart";
			}
			else if (pReservationByStruct.ArrivalAndStayOver)
			{
				pQuery += " WHERE SdReservations.DateDepart>@DateArrival AND SdReservations.DateArrival<=@DateDepart";
			}
			else if (pReservationByStruct.Departure)
			{
				pQuery += " WHERE SdReservations.DateDepart>=@DateArrival AND SdReservations.DateDepart<=@DateDepart";
			}
			else if (pReservationByStruct.Capture)
			{
				pQuery += " WHERE SdReservations.DateCreated>=@DateArrival AND SdReservations.DateCreated<=@DateDepart";
			}
			// Mirrors the report conditions and also drops conference-room reservations, the
			// Blocked status and rows with no source venue. Only reservations booked at the active
			// venue count.
			pQuery += " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID <>" + (int)GarletorCache.Enum.ResStatusID.Blocked + " AND SdReservations.VenueID=" + GarletorCache.ActiveVenue.VenueID + getStatusWhereString(pReservationByStruct) +" AND SdReservations.FromVenueID IS NOT NULL";

			List<DBParam> Params = new List<DBParam>();

			// Same parameter names as in the main report query, bound to the widened range held in
			// the fields.
			DBParam Param = new DBParam();
			Param.Name = "@DateArrival";
			Param.DBType = DbType.DateTime;
			Param.Value = mStartDate;
			Params.Add(Param);

			Param = new DBParam();
			Param.Name = "@DateDepart";
			Param.DBType = DbType.DateTime;
			Param.Value = mEndDate;
			Params.Add(Param);

			// GetDataSet2 runs the parameterised query, and GetDataSetTable takes its table.
			DataTable venueTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(pQuery, Params));

			// The array has one slot per returned row, and each source venue id is sent to the
			// name service.
			pVenueIDs = new int[venueTable.Rows.Count];
			if (venueTable != null && venueTable.Rows != null && venueTable.Rows.Count > 0)
			{
				for (int i = 0; i < venueTable.Rows.Count; i++)
				{
					// Each row's FromVenueID is converted with SQLObjectGetId into the matching
					// array slot.
					pVenueIDs[i] = DBUtils.SQLObjectGetId(venueTable.Rows[i][0]);
				}

				// Posts the id array to the GarletorAPI venue endpoint. The reply is an array of
				// mapping strings.
				var pVenueNameMappings = await new CommunicationWrapper(APIs.GarletorAPI).PostAsync<string[]>("/GarletorVenue/GetVenueNamesFromSHD", pVenueIDs);
				// A null or empty reply leaves the list empty, so only the active venue is added
				// below.
				if (pVenueNameMappings != null && pVenueNameMappings.Length > 0)
				{
					for (int i = 0; i < pVenueNameMappings.Length; i++)
					{
						// Each mapping is expected as "id,name". Entries with no comma or a
						// non-numeric id are dropped.
						var mapping = pVenueNameMappings[i].Split(',');
						if (mapping != null && mapping.Length > 1)
						{
							VenueNameID mappedVenue = new VenueNameID();
							// Only the text between the first and second comma is kept, so
							// "12,North, East" gives the name "North".
							mappedVenue.Name = mapping[1];
							int pTempVenueID;
							// An entry with a non-numeric id is dropped, even though its name was
							// already read.
							if (int.TryParse(mapping[0], out pTempVenueID))
							{
								mappedVenue.VenueID = pTempVenueID;
								venues.Add(mappedVenue);
							}
						}
					}
				}
			}

			//check if current venue was added, otherwise add it
			bool ventureFoundInList = false;
			// The active venue is added when missing, so its own bookings with no source venue
			// still get a group.
			for (int venueCounter = 0; venueCounter < venues.Count; venueCounter++)
			{
				// The match is by id only. The name from the service is kept when the active venue
				// is found.
				if (venues[venueCounter].VenueID == GarletorCache.ActiveVenue.VenueID)
				{
					ventureFoundInList = true;
				}
			}

			if (!ventureFoundInList)
			{
				VenueNameID mappedVenue = new VenueNameID();
				mappedVenue.Name = GarletorCache.ActiveVenue.Name;
				mappedVenue.VenueID = GarletorCache.ActiveVenue.VenueID;
				// The active venue is appended last, so its group follows the service's venues.
				venues.Add(mappedVenue);
			}

			return venues;
		}

		/// <summary>
		/// Checks whether any reservation in the range is booked by the account, so that accounts
		/// with no bookings are skipped. It uses mStartDate and mEndDate, which
		/// ReservationByBookedByReport sets before the loop.
		/// </summary>
		private async Task<bool> resersExistOnAccount(int pAcountID, ReservationByStruct pReservationByStruct)
		{
			// Starts empty because DBUtils.Exists receives the table name separately and only
			// needs the WHERE part.
			string pQuery = string.Empty;
			// Same four date modes as whereString, so the existence check and the group query
			// select on the same date.
			if (pReservationByStruct.Arrival)
			{
				pQuery += " WHERE SdReservations.DateArrival>=@DateArrival AND SdReservations.DateArrival<=@DateDepart";
			}
			else if (pReservationByStruct.ArrivalAndStayOver)
			{
				pQuery += " WHERE SdReservations.DateDepart>@DateArrival AND SdReservations.DateArrival<=@DateDepart";
			}
			else if (pReservationByStruct.Departure)
			{
				pQuery += " WHERE SdReservations.DateDepart>=@DateArrival AND SdReservations.DateDepart<=@DateDepart";
			}
			else if (pReservationByStruct.Capture)
			{
				pQuery += " WHERE SdReservations.DateCreated>=@DateArrival AND SdReservations.DateCreated<=@DateDepart";
			}
			// Besides the report conditions, this drops conference-room and Blocked reservations.
			// An account whose only reservations in the range are of those kinds is treated as
			// having none and is skipped.
			pQuery += " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID <>" + (int)GarletorCache.Enum.ResStatusID.Blocked + " AND SdReservations.VenueID=" + GarletorCache.ActiveVenue.VenueID + getStatusWhereString(pReservationByStruct) + " AND SdReservations.Other_AccountID = " + pAcountID;
			// The parameter names passed here must match the ones inside the fragment. The dates
			// are the widened values from the fields.
			return await DBUtils.Exists("SdReservations", mStartDate, mEndDate, pQuery, "@DateArrival", "@DateDepart");
		}

		/// <summary>
		/// Writes a single grand total row with no children column. The layout matches the custom
		/// revenue list layouts from getTotalIndex.
		/// </summary>
		private void printGrandTotalCustom()
		{
			// This step leaves a blank row after the last group's total row, because
			// printReservationListData has already moved past that row.
			mRow++;
			// For the two custom layouts getTotalIndex gives 7 or 8. For the others it is the same
			// column the group totals use.
			int pIndex = getTotalIndex();
			mExcelView.setRowFontBold(mRow);
			// Voucher reports shift by 2, as the group total rows do.
			if (mReportName == WebReportName.Voucher)
			{
				pIndex += 2;
			}

			mExcelView.setCellValue(mRow, pIndex++, "Grand Total");
			mExcelView.setCellValue(mRow, pIndex++, mTotalAdults.ToString("0"));
			// After the adults count this row leaves one blank cell and then moves straight to the
			// amounts.
			mExcelView.setCellValue(mRow, pIndex++, "");
			mExcelView.setCellValue(mRow, pIndex++, mTotalPackage);
			mExcelView.setCellValue(mRow, pIndex++, mTotalAccom);
			mExcelView.setCellValue(mRow, pIndex++, mTotalPackageExtras);
			mExcelView.setCellValue(mRow, pIndex++, mTotalConf);
			mExcelView.setCellValue(mRow, pIndex++, mTotalNonTaxCharges);
			mExcelView.setCellValue(mRow, pIndex++, mTotalCharges);
			mExcelView.setCellValue(mRow, pIndex++, mTotalExpenses);
			mExcelView.setCellValue(mRow, pIndex++, mTotalRefund);
			mExcelView.setCellValue(mRow, pIndex++, mTotalRevenue - mTotalTax);
			mExcelView.setCellValue(mRow, pIndex++, mTotalTax);
			mExcelView.setCellValue(mRow, pIndex++, mTotalRevenue);
			// Leaves the cursor on the next empty row.
			mRow++;
		}

		/// <summary>
		/// Writes the grand total row and then a charges-only row. Nothing is printed when the sum
		/// of all amounts is zero, which includes the case where no group had any rows.
		/// </summary>
		private void printGrandTotal()
		{
			// This sum mirrors the per-row "Total" and leaves out the package total, so a report
			// with only package amounts still prints nothing.
			decimal pGrandTotal = mTotalAccom + mTotalConf + mTotalCharges + mTotalPayments + mTotalExpenses + mTotalLevies + mTotalCommissions + mTotalPackageExtras + mTotalRefund;
			// A zero sum returns before the cursor moves, so not even a blank row is added.
			if (pGrandTotal == 0)
			{
				return;
			}

			// Skips one row, so a blank row separates the last group total from the grand total.
			mRow++;
			// Starts in the same column as each group's Total label, so the grand figures sit
			// under the group figures.
			int pIndex = getTotalIndex();
			mExcelView.setRowFontBold(mRow);
			if (mReportName == WebReportName.Voucher)
			{
				pIndex += 2;
			}

			mExcelView.setCellValue(mRow, pIndex++, "Grand Total");
			// The row follows the group total cell by cell: adults, children, a blank under the
			// rate column, and then the amounts in header order.
			mExcelView.setCellValue(mRow, pIndex++, mTotalAdults.ToString("0"));
			mExcelView.setCellValue(mRow, pIndex++, mTotalChildren.ToString("0"));
			mExcelView.setCellValue(mRow, pIndex++, "");
			mExcelView.setCellValue(mRow, pIndex++, mTotalPackage);
			mExcelView.setCellValue(mRow, pIndex++, mTotalAccom);
			mExcelView.setCellValue(mRow, pIndex++, mTotalPackageExtras);
			mExcelView.setCellValue(mRow, pIndex++, mTotalConf);
			mExcelView.setCellValue(mRow, pIndex++, mTotalCharges);
			mExcelView.setCellValue(mRow, pIndex++, mTotalLevies);
			mExcelView.setCellValue(mRow, pIndex++, mTotalPayments);
			mExcelView.setCellValue(mRow, pIndex++, mTotalExpenses);
			mExcelView.setCellValue(mRow, pIndex++, mTotalRefund);
			mExcelView.setCellValue(mRow, pIndex++, mTotalCommissions);
			// The same sum that the zero test used above.
			mExcelView.setCellValue(mRow, pIndex++, pGrandTotal);
			// Nett revenue has the same parts as the per-row Nett cell: no payments, no refunds
			// and no package total.
			mExcelView.setCellValue(mRow, pIndex++, mTotalAccom + mTotalConf + mTotalCommissions + mTotalLevies + mTotalExpenses + mTotalCharges + mTotalPackageExtras);
			// Bed and room nights are written only for layouts that have those columns. Every
			// report method in this class sets such a layout.
			if (mReportName != WebReportName.RevenueList && mReportName != WebReportName.RevenueListCMS)
			{
				mExcelView.setCellValue(mRow, pIndex++, mTotalBeds);
				mExcelView.setCellValue(mRow, pIndex++, mTotalRooms);
			}

			// The charges row goes directly under the grand total row.
			mRow++;
			// The start column is computed again, because pIndex ran past the end of the row
			// above.
			pIndex = getTotalIndex();
			mExcelView.setRowFontBold(mRow);
			if (mReportName == WebReportName.Voucher)
			{
				pIndex += 2;
			}

			mExcelView.setCellValue(mRow, pIndex++, "Grand Total Charges");
			// This skips past the adult and child columns and the next cell. The increment inside
			// the condition always runs, because a value cannot equal both names at once. Together
			// with the pre-increment below, the charges total lands 4 columns after the label.
			pIndex += 2;
			if (mReportName != WebReportName.RevenueListCMSCustom || mReportName != WebReportName.RevenueListCustom)
			{
				pIndex++;
			}
			// Charges total is accommodation, conference, other charges and package extras. With
			// 1000, 200, 50 and 30 the cell shows 1280. The cursor is not moved after this row.
			mExcelView.setCellValue(mRow, ++pIndex, mTotalAccom + mTotalConf + mTotalCharges + mTotalPackageExtras);
		}

		/// <summary>
		/// Returns the optional extra columns in a fixed order. printReservationListData and
		/// printReportHeader must test the same flags in the same order, because values are matched
		/// to cells by position.
		/// </summary>
		private string getExtraFiledsSQLStr(ReservationByStruct pReservationByStruct)
		{
			// Each flag appends one select item, two for CarReg. Each item starts with a comma so
			// it can follow the fixed columns and the voucher column.
			string pSQL = "";
			// Shared table names are resolved once and reused in the subqueries below.
			string pContacts = GarletorCache.GetSharedTableName("SdContacts");
			string pCountries = GarletorCache.GetSharedTableName("SlCountries");
			string pAccounts = GarletorCache.GetSharedTableName("SdAccounts");
			string pMarketCategories = GarletorCache.GetSharedTableName("GarletorMarketCategories");

			if (pReservationByStruct.Nationality)
			{
				// Country name of the guest contact, through a nested lookup. It is NULL when the
				// reservation has no contact.
				pSQL += " , (SELECT " + pCountries + ".Name FROM " + pCountries + " WITH (NOLOCK) WHERE " + pCountries + ".CountryID = (SELECT " + pContacts + ".CountryID FROM " + pContacts + " WITH (NOLOCK) WHERE " + pContacts + ".ContactID = SdReservations.ContactID and " + pContacts + ".ContactID IS NOT NULL)) ";
			}
			if (pReservationByStruct.BusSource)
			{
				// Referral name. It is NULL when the reservation has no ReferalID.
				pSQL += " , (SELECT GarletorReferals.Name FROM GarletorReferals WITH (NOLOCK) WHERE GarletorReferals.ReferalID = SdReservations.ReferalID AND SdReservations.ReferalID IS NOT NULL) ";
			}
			if (pReservationByStruct.Province)
			{
				// Postal province of the guest contact. Only non-empty text counts, and anything
				// else gives NULL.
				pSQL += " , (SELECT C.AddressPostalProv FROM " + pContacts + " C WITH (NOLOCK) WHERE SdReservations.ContactID = C.ContactID AND LEN(C.AddressPostalProv) > 0 AND C.AddressPostalProv IS NOT NULL)";
			}
			if (pReservationByStruct.CarReg)
			{
				// Two registration columns follow. The row writer reads both but fills one cell.
				pSQL += " ,(Select CarRegistration1 FROM " + pContacts + " C WITH (NOLOCK) WHERE C.ContactID = SdReservations.ContactID AND SdReservations.ContactID IS NOT NULL) ";
				pSQL += " ,(Select CarRegistration2 FROM " + pContacts + " C WITH (NOLOCK) WHERE C.ContactID = SdReservations.ContactID AND SdReservations.ContactID IS NOT NULL) ";
			}
			if (pReservationByStruct.BookedBy)
			{
				// Name of the booking account. It is NULL for guest bookings, which the row writer
				// shows as "Guest".
				pSQL += " ,(SELECT " + pAccounts + ".Name FROM " + pAccounts + " WITH (NOLOCK) WHERE " + pAccounts + ".AccountID = SdReservations.Other_AccountID) ";
			}
			if (pReservationByStruct.PayResp)
			{
				// Name of the paying account. As with the booking account, NULL becomes "Guest" in
				// the row.
				pSQL += " , (SELECT " + pAccounts + ".Name FROM " + pAccounts + " WITH (NOLOCK) WHERE " + pAccounts + ".AccountID = SdReservations.Agent_AccountID)";
			}
			if (pReservationByStruct.ResText1)
			{
				// Market category name, shown under the venue's first reservation label.
				pSQL += " ,(SELECT " + pMarketCategories + ".Name FROM " + pMarketCategories + " WITH (NOLOCK) WHERE " + pMarketCategories + ".MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL)";
			}
			if (pReservationByStruct.ResText2)
			{
				// The raw UserField1 value, shown under the venue's second reservation label.
				pSQL += " ,SdReservations.UserField1";
			}
			if (pReservationByStruct.ResType)
			{
				// Reservation type description.
				pSQL += " , (SELECT GarletorReservationTypes.Description FROM GarletorReservationTypes WITH (NOLOCK) WHERE GarletorReservationTypes.ReservationTypeID = SdReservations.ReservationTypeID AND SdReservations.ReservationTypeID IS NOT NULL) ";
			}
			if (pReservationByStruct.ResStatus)
			{
				// Reservation status description.
				pSQL += " , (SELECT GarletorReservationStatuses.Description FROM GarletorReservationStatuses WITH (NOLOCK) WHERE GarletorReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) ";
			}
			if (pReservationByStruct.Remarks)
			{
				pSQL += " , SdReservations.Remarks";
			}
			if (pReservationByStruct.Discount)
			{
				// Sums the reservation's non-cancelled transactions with expense type 5. The row
				// writer outputs the sum as text.
				pSQL += " , (SELECT SUM (SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ExpenseTypeID = " + 5 + " AND SdTransactions.ReservationID = SdReservations.ReservationID AND Cancel_TransactionID IS NULL)";
			}
			if (pReservationByStruct.Eta)
			{
				// When Is24Hours is set, ETA is used, otherwise StartTime. ETD below follows the
				// same rule with EndTime.
				pSQL += " , CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " THEN ETA ELSE StartTime END";
			}
			if (pReservationByStruct.Etd)
			{
				pSQL += " , CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " THEN ETD ELSE EndTime END";
			}
			if (pReservationByStruct.Town)
			{
				// Postal city of the guest contact, non-empty values only.
				pSQL += " , (SELECT C.AddressPostalCity FROM " + pContacts + " C WITH (NOLOCK) WHERE SdReservations.ContactID = C.ContactID AND LEN(C.AddressPostalCity) > 0 AND C.AddressPostalCity IS NOT NULL)";
			}
			if (pReservationByStruct.WebReference)
			{
				// The booking engine's web reference stored on the reservation.
				pSQL += " ,SdReservations.WebResNumber";
			}
			if (pReservationByStruct.ResidentialCountry)
			{
				// The alias G comes from the join added in addJoinsForExtraFieldsSQLStr; these
				// flags must stay listed in that join's condition.
				pSQL += " ,ISNULL((SELECT C.Name FROM SlCountries C WITH (NOLOCK) WHERE C.CountryID = G.AddressHomeCntryID), '')";
			}
			if (pReservationByStruct.ResidentialProvince)
			{
				// ISNULL turns missing values into empty strings here and in the neighbouring
				// G-based columns.
				pSQL += " ,ISNULL(G.AddressHomeProv, '')";
			}
			if (pReservationByStruct.PostalCountry)
			{
				pSQL += " ,ISNULL((SELECT C.Name FROM SlCountries C WITH (NOLOCK) WHERE C.CountryID = G.AddressPostalCntryID), '')";
			}
			if (pReservationByStruct.ReservationReason)
			{
				// The alias RR needs the reason join, which is only added when ReservationReason
				// is set.
				pSQL += " ,ISNULL(RR.Description, '')";
			}
			if (pReservationByStruct.NoVisits)
			{
				// Counts the contact's reservation links, leaving out links to inactive or no-show
				// reservations. This reservation is included when it qualifies.
				pSQL += " ,(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=G.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive=0 OR NoShow =1))";
			}
			if (pReservationByStruct.Voucher)
			{
				// Optional voucher column. It is separate from the voucher column that whereString
				// always selects.
				pSQL += " ,ISNULL(SdReservations.Voucher, '')";
			}
			if (pReservationByStruct.NoCars)
			{
				// Counts the non-blank registrations, giving 0, 1 or 2. A value that is only
				// spaces counts as blank because of the TRIM.
				pSQL += " ,CASE WHEN (G.CarRegistration1 IS NULL OR TRIM(G.CarRegistration1) = '') AND (G.CarRegistration2 IS NULL OR TRIM(G.CarRegistration2) = '') THEN 0 ELSE CASE WHEN (G.CarRegistration1 IS NOT NULL AND NOT TRIM(G.CarRegistration1) = '') AND (G.CarRegistration2 IS NULL OR TRIM(G.CarRegistration2) = '') THEN 1 ELSE CASE WHEN (G.CarRegistration1 IS NULL OR TRIM(G.CarRegistration1) = '') AND (G.CarRegistration2 IS NOT NULL AND NOT TRIM(G.CarRegistration2) = '') THEN 1 ELSE CASE WHEN (G.CarRegistration1 IS NOT NULL AND NOT TRIM(G.CarRegistration1) = '') AND (G.CarRegistration2 IS NOT NULL AND NOT TRIM(G.CarRegistration2) = '') THEN 2 ELSE 0 END END END END AS [No. of cars]";
			}
			// Returns an empty string when no flag is set, so no extra columns are added.
			return pSQL;
		}

		/// <summary>
		/// Adds the LEFT JOINs that the G and RR aliases in the extra columns need. LEFT JOIN keeps
		/// reservations that have no contact or no reason.
		/// </summary>
		private string addJoinsForExtraFieldsSQLStr(ReservationByStruct pReservationByStruct)
		{
			string pSQL = "";
			// One contact join serves all five columns that read through the G alias.
			if (pReservationByStruct.ResidentialCountry || pReservationByStruct.ResidentialProvince || pReservationByStruct.PostalCountry || pReservationByStruct.NoVisits || pReservationByStruct.NoCars)
			{
				pSQL += " LEFT JOIN SdContacts G WITH (NOLOCK) ON G.ContactID = SdReservations.ContactID";
			}
			if (pReservationByStruct.ReservationReason)
			{
				// Reason join. It is only needed by the ReservationReason column.
				pSQL += " LEFT JOIN GarletorReservationReasons RR WITH (NOLOCK) ON RR.ReservationReasonID = SdReservations.ReservationReasonID";
			}
			// An empty string when neither join is needed.
			return pSQL;
		}

		/// <summary>
		/// Builds the main SELECT and the start of its WHERE clause for one venue. The column order
		/// here is what printReservationListData reads by position. The WHERE keyword is only added
		/// when one of the four date modes is set; with none set the string would go straight from
		/// FROM to " AND", so exactly one mode must be true.
		/// </summary>
		private string whereString(int pVenueID, string pOrderBy, ReservationByStruct pReservationByStruct)
		{
			// Resolved once and used in every contact subquery below.
			string pContacts = GarletorCache.GetSharedTableName("SdContacts");
			// For the booker contact, a guest-booked reservation (no Other_AccountID) uses the
			// guest's contact, and an account-booked one uses Account_ContactID.
			string pBookerContact = "((" + pContacts + ".ContactID = SdReservations.ContactID) AND (SdReservations.Other_AccountID IS NULL)) OR ((" + pContacts + ".ContactID = SdReservations.Account_ContactID) AND (SdReservations.Other_AccountID IS NOT NULL))";
			// A transaction counts toward a reservation through Conf_ReservationID when that is
			// set, and otherwise through ReservationID. This keeps a conference-linked transaction
			// from being counted under both reservations.
			string pReservationLink = "((SdTransactions.Conf_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.Conf_ReservationID IS NOT NULL AND SdTransactions.Conf_ReservationID = SdReservations.ReservationID))";
			// Appended after each reservation link condition in the amount subqueries.
			string pVenueFilter = " AND SdTransactions.VenueID = " + pVenueID;
			// Product sums join through the product and its type, so each line's ProductTypeType
			// can be tested.
			string pProductTransactions = "SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID=GarletorProductTypes.ProductTypeID WHERE SdTransactions.VenueID = " + pVenueID;
			// Plain transaction sums, used for expenses, refunds, levies and commission.
			string pTransactions = "SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.VenueID = " + pVenueID;

			// DISTINCT applies to the whole select list, not only to the parenthesised
			// ReservationID. The nine fixed columns are read in exactly this order.
			string pSQL = "SELECT DISTINCT(SdReservations.ReservationID),SdReservations.ProductID,SdReservations.GroupName,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.IntTourOperatorID,SdReservations.DateCreated,SdReservations.DateArrival,SdReservations.DateDepart";

			// Full name of the booked-by contact, taken from Account_ContactID. ISNULL on each
			// part keeps a NULL first or last name from blanking the whole name.
			if (mReportName == WebReportName.BookedBy && pReservationByStruct.BookedByContact)
			{
				pSQL += ",(SELECT ISNULL(SdContacts.Firstname, '') +  ' ' + ISNULL(SdContacts.Lastname, '') FROM SdContacts WITH (NOLOCK) WHERE SdContacts.ContactID = SdReservations.Account_ContactID)";
			}

			if (mReportName == WebReportName.BookedBy)
			{
				// First and last name as two separate columns, so the row writer fills two cells
				// for BookedBy.
				pSQL += ",(SELECT TOP 1 " + pContacts + ".FirstName FROM " + pContacts + " WITH (NOLOCK) WHERE " + pContacts + ".ContactID = SdReservations.ContactID),(SELECT TOP 1 " + pContacts + ".LastName FROM " + pContacts + " WITH (NOLOCK) WHERE " + pContacts + ".ContactID = SdReservations.ContactID)";
			}
			else
			{
				// One concatenated guest name column for every other layout.
				pSQL += " ,(SELECT TOP 1 ( ISNULL(" + pContacts + ".Firstname, '') + ' ' + ISNULL(" + pContacts + ".Lastname, '')) FROM " + pContacts + " WITH (NOLOCK) WHERE " + pContacts + ".ContactID = SdReservations.ContactID)";
			}

			// Work phone, cell and the first email come from the booker contact. A guest booking
			// therefore shows the guest's details, and an account booking shows the account
			// contact's details.
			pSQL += ",(SELECT TOP 1 " + pContacts + ".TelNumberWork FROM " + pContacts + " WITH (NOLOCK) WHERE " + pBookerContact + ")";
			pSQL += ",(SELECT TOP 1 " + pContacts + ".TelNumberCell FROM " + pContacts + " WITH (NOLOCK) WHERE " + pBookerContact + ")";
			pSQL += ",(SELECT TOP 1 " + pContacts + ".EmailAddress FROM " + pContacts + " WITH (NOLOCK) WHERE " + pBookerContact + ")";
			// The second email is always the guest contact's own address.
			pSQL += ",(SELECT TOP 1 " + pContacts + ".EmailAddress FROM " + pContacts + " WITH (NOLOCK) WHERE (" + pContacts + ".ContactID = SdReservations.ContactID))";
			// Children is the sum of the three child fields. It is followed by IsConference, which
			// the row writer uses for night counts.
			pSQL += ",SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3),SdReservations.IsConference";
			// RateNameID 1 is shown as "Custom Rate", followed by the custom package name when
			// there is one.
			pSQL += ",(CASE WHEN SdReservations.RateNameID = 1 THEN ISNULL('Custom Rate - ' + (SELECT cr.PackageName FROM SdCustomRates cr WITH (NOLOCK) WHERE cr.CustomRateID = SdReservations.CustomRateID),'Custom Rate') ELSE (SELECT rn.Name FROM GarletorRateNames rn WITH (NOLOCK) WHERE rn.RateNameID = SdReservations.RateNameID AND SdReservations.RateNameID IS NOT NULL) END)";

			// Package total
			pSQL += ",((" + pProductTransactions + " AND SdTransactions.Package_RateNameID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND " + pReservationLink + pVenueFilter + "))";

			// Accommodation
			pSQL += ",(" + pProductTransactions + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND " + pReservationLink + pVenueFilter;
			// The accommodation sum has no Package_RateNameID test, so a packaged accommodation
			// line counts both here and in the package total.
			pSQL += " AND GarletorProductTypes.ProductTypeType=" + 0 + ")";

			// Conference
			pSQL += ",(" + pProductTransactions + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND " + pReservationLink + pVenueFilter;
			// The conference sum also includes packaged lines of that type.
			pSQL += " AND GarletorProductTypes.ProductTypeType=" + 2 + ")";

			// Other charges
			pSQL += ",(" + pProductTransactions + " AND SdTransactions.Package_RateNameID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND " + pReservationLink + pVenueFilter;
			// Other charges leave out packaged lines, which go to the package extras column.
			// Together the two cover every line of the other product types.
			pSQL += " AND (GarletorProductTypes.ProductTypeType<>" + 0 + " AND GarletorProductTypes.ProductTypeType<>" + 2 + "))";

			// Payments
			pSQL += ",(SELECT isnull(SUM(SdTransactions.Amount), 0)  FROM SdTransactions AS SdTransactions WITH (NOLOCK) WHERE SdTransactions.VenueID = " + pVenueID + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND (SdTransactions.PaymentTypeID <> " + 25 + " AND SdTransactions.PaymentTypeID <> " + 29 + " AND SdTransactions.PaymentTypeID <> " + 27 + " AND SdTransactions.PaymentTypeID <> " + 28 + " AND ((SdTransactions.PaymentTypeID IN (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + ")) OR ((SdTransactions.PaymentTypeID=" + 31 + ") AND (SdTransactions.ReservationID IS NOT NULL) AND (SdTransactions.Amount < 0)))) AND " + pReservationLink + pVenueFilter;
			// Closes the payments subquery before the debtor allocation is added to it.
			pSQL += ")";
			// Debtor allocations in the date range are added to payments. The payments side is
			// wrapped in isnull, so the sum stays non-NULL when there are no direct payments, as
			// long as the allocation expression is not NULL.
			pSQL += " + (" + SdhDebtor.GetDebtorAlloctionSQL(false, "@DateArrival", "@DateDepart", "SdReservations.ReservationID") + ")";

			// Expenses
			pSQL += ",(" + pTransactions + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID <> " + 2 + " AND " + pReservationLink + pVenueFilter;
			// Expenses leave out expense type 2, which the commission column takes, so no line is
			// counted in both.
			pSQL += ")";

			// Refunds
			pSQL += ",(" + pTransactions + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SdTransactions.PaymentTypeID<>" + 31 + ") OR (SdTransactions.ReservationID IS NULL) OR (SdTransactions.Amount >= 0)) AND (SdTransactions.PaymentTypeID = " + 25 + " OR SdTransactions.PaymentTypeID = " + 29 + " OR SdTransactions.PaymentTypeID = " + 27 + " OR SdTransactions.PaymentTypeID = " + 28 + " OR SdTransactions.PaymentTypeID IN (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")) AND " + pReservationLink + pVenueFilter;
			// Refunds are the four fixed payment type ids or any ShowRefund type, minus the type
			// 31 case that payments takes. Because the two conditions mirror each other, payments
			// and refunds never count the same transaction.
			pSQL += ")";

			// Levies
			pSQL += ",(" + pTransactions + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.LevyID IS NOT NULL AND " + pReservationLink + pVenueFilter;
			// Levies are any non-cancelled line with a LevyID.
			pSQL += ")";

			// Commission
			pSQL += ",(" + pTransactions + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID = " + 2 + " AND " + pReservationLink + pVenueFilter;
			// Commission is expense type 2 only.
			pSQL += ")";

			// Package extras
			pSQL += ",((" + pProductTransactions + " AND SdTransactions.Package_RateNameID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND " + pReservationLink + " AND (GarletorProductTypes.ProductTypeType<>" + 0 + " AND GarletorProductTypes.ProductTypeType<>" + 2 + ")" + pVenueFilter + "))";

			// Username of the user who created the reservation.
			pSQL += ",(SELECT Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.UserID)";
			// This voucher column is always selected; printReservationListData skips it by index
			// when the report is not Voucher.
			pSQL += ",(SELECT SdReservations.Voucher)";
			pSQL += getExtraFiledsSQLStr(pReservationByStruct);

			// The order-by column is appended for DISTINCT to allow ordering by it. ReservationID
			// is skipped because it is already the first column, and an empty value adds nothing.
			if (pOrderBy != "" && pOrderBy != "SdReservations.ReservationID")
			{
				// Adds the order-by column at the end of the select list, so it is read after all
				// other columns and never shifts them.
				pSQL += ", " + pOrderBy;
			}

			pSQL += " FROM SdReservations WITH (NOLOCK)";
			// Joins go after FROM and before WHERE, so the G and RR aliases are in scope for the
			// select items.
			pSQL += addJoinsForExtraFieldsSQLStr(pReservationByStruct);

			if (pReservationByStruct.Arrival)
			{
				// Arrival mode keeps reservations that arrive within the range.
				pSQL += " WHERE SdReservations.DateArrival>=@DateArrival AND SdReservations.DateArrival<=@DateDepart";
			}
			else if (pReservationByStruct.ArrivalAndStayOver)
			{
				// Stay mode keeps reservations that overlap the range. The depart test is strict,
				// so a stay departing at 00:00 on the first day of the range is left out.
				pSQL += " WHERE SdReservations.DateDepart>@DateArrival AND SdReservations.DateArrival<=@DateDepart";
			}
			else if (pReservationByStruct.Departure)
			{
				// Departure mode keeps reservations that depart within the range.
				pSQL += " WHERE SdReservations.DateDepart>=@DateArrival AND SdReservations.DateDepart<=@DateDepart";
			}
			else if (pReservationByStruct.Capture)
			{
				// Capture mode keeps reservations created within the range.
				pSQL += " WHERE SdReservations.DateCreated>=@DateArrival AND SdReservations.DateCreated<=@DateDepart";
			}
			// These conditions are appended unconditionally and begin with AND, which relies on a
			// date mode having added the WHERE above.
			pSQL += " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID=" + pVenueID;
			// The string ends after the venue test. The caller appends the status clauses and the
			// group filter after it.
			return pSQL;
		}

		/// <summary>
		/// Builds an exclusion for each status whose flag is off. Tentative reservations are exempt
		/// from every status exclusion through the appended OR, and are only removed when Tentative
		/// is off. For example, with Confirmed off and Tentative on, a tentative confirmed
		/// reservation is still listed.
		/// </summary>
		private string getStatusWhereString(ReservationByStruct pReservationByStruct)
		{
			string pSQL = "";
			// Added inside each status clause so that tentative reservations pass it.
			string pOrTentative = " OR SdReservations.IsTentative = " + DatabaseHandler.SQLBoolean(true);

			if (!pReservationByStruct.Provisional)
			{
				pSQL += " AND (SdReservations.ReservationStatusID <> " + (int)GarletorCache.Enum.ResStatusID.Provisional + pOrTentative + ")";
			}
			if (!pReservationByStruct.Tentative)
			{
				// This clause has no tentative exemption, so it removes the tentative reservations
				// that the other clauses let through.
				pSQL += " AND (SdReservations.IsTentative = " + DatabaseHandler.SQLBoolean(false) + ")";
			}
			if (!pReservationByStruct.Confirmed)
			{
				pSQL += " AND (SdReservations.ReservationStatusID <> " + (int)GarletorCache.Enum.ResStatusID.Confirmed + pOrTentative + ")";
			}
			if (!pReservationByStruct.InHouse)
			{
				pSQL += " AND (SdReservations.ReservationStatusID <> " + (int)GarletorCache.Enum.ResStatusID.InHouse + pOrTentative + ")";
			}
			if (!pReservationByStruct.ActiveOut)
			{
				pSQL += " AND (SdReservations.ReservationStatusID <> " + (int)GarletorCache.Enum.ResStatusID.ActiveOut + pOrTentative + ")";
			}
			if (!pReservationByStruct.CheckedOut)
			{
				pSQL += " AND (SdReservations.ReservationStatusID <> " + (int)GarletorCache.Enum.ResStatusID.CheckedOut + pOrTentative + ")";
			}
			if (!pReservationByStruct.Blocked)
			{
				pSQL += " AND (SdReservations.ReservationStatusID <> " + (int)GarletorCache.Enum.ResStatusID.Blocked + pOrTentative + ")";
			}
			// An empty string when every flag is on, so no status condition is added.
			return pSQL;
		}

		/// <summary>
		/// Sets the whole column's format, font size 8, alignment and width, then writes the
		/// caption at mRow and moves mCol one to the right. A null format makes the column text.
		/// </summary>
		private void addHeaderColumn(string pFormat, XLDrawingHorizontalAlignment pAlignment, int pWidth, string pCaption)
		{
			if (pFormat == null)
			{
				mExcelView.setColFormatText(mCol);
			}
			else
			{
				mExcelView.setColFormat(mCol, pFormat);
			}
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColAlignment(mCol, pAlignment);
			mExcelView.setColWidth(mCol, pWidth);
			mExcelView.setCellValue(mRow, mCol++, pCaption);
		}

		/// <summary>
		/// Writes an optional group title row, then one header cell per column. The order must
		/// match the data cells written in printReservationListData.
		/// </summary>
		private void printReportHeader(string pGroupName, dataType pDataType, ReservationByStruct pReservationByStruct)
		{
			// Every call in this class passes Reservations, so the reservation captions are the
			// ones written.
			bool pIsReservation = pDataType == dataType.Reservations;
			// The view's currency format, applied to every amount column.
			string pCurrency = mExcelView.getCurrencyFormat();

			// A blank title adds no title row, so the column headers go on the current row.
			if (pGroupName.Trim() != "")
			{
				mExcelView.setRowFontBold(mRow);
				// The group name is merged across the first three columns, and the row is advanced
				// so the column headers go on the next row.
				mExcelView.mergeAndAlign(mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
				mExcelView.setCellValue(mRow++, 1, pGroupName.Trim());
			}

			// Headers always start at column 1, whatever the previous group left in mCol.
			mCol = 1;
			// Registers this row as a column header row in the view.
			mExcelView.addRowToColumnHeadersRange(mRow);
			mExcelView.setRowFontBold(mRow);
			mExcelView.setRowWrapText(mRow);
			mExcelView.setRowHeight(mRow, 24);

			// "@" is the spreadsheet text format, so codes keep their exact characters.
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 10, pIsReservation ? "Room Code" : "");
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, pIsReservation ? "Room Description" : "");
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 11, pIsReservation ? "Room Type " : "");
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 13, pIsReservation ? "Conf / Group Name" : "");
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 17, pIsReservation ? "Booked By" : "");
			// The extra contact column only exists for BookedBy with BookedByContact set, matching
			// the extra query column.
			if (pIsReservation && mReportName == WebReportName.BookedBy && pReservationByStruct.BookedByContact)
			{
				addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 14, "Booked By Contact");
			}
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 17, pIsReservation ? "Payment Resp." : "");
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 17, pIsReservation ? "Int. Tour Operator" : "");
			// Folio holds the reservation id, formatted as a whole number.
			addHeaderColumn("0", XLDrawingHorizontalAlignment.Left, 10, pIsReservation ? "Folio" : "");
			if (mReportName == WebReportName.RevenueList)
			{
				addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, pIsReservation ? "Status" : "");
			}
			// Every report here writes Date Created, matching the three dates the row writer
			// always writes.
			if (mReportName != WebReportName.RevenueList && mReportName != WebReportName.RevenueListCMS)
			{
				addHeaderColumn("dd/MM/yyyy", XLDrawingHorizontalAlignment.Left, 11, pIsReservation ? "Date Created" : "");
			}
			addHeaderColumn("dd/MM/yyyy", XLDrawingHorizontalAlignment.Left, 10, pIsReservation ? "Arrival" : "");
			addHeaderColumn("dd/MM/yyyy", XLDrawingHorizontalAlignment.Left, 15, pIsReservation ? "Departure" : "");

			if (pIsReservation)
			{
				// Two name headers for BookedBy, matching the two name columns in its query.
				if (mReportName == WebReportName.BookedBy)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 14, "Guest First Name");
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 14, "Guest Last Name");
				}
				else
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 14, "Guest");
				}
			}
			else if (pDataType == dataType.Accounts)
			{
				mExcelView.setCellValue(mRow, mCol++, "Account");
			}
			else if (pDataType == dataType.CasualSale)
			{
				mExcelView.setCellValue(mRow, mCol++, "<Cash Sale>");
			}

			string pWorkPhoneCaption = "";
			if (mReportName == WebReportName.ReservationList)
			{
				pWorkPhoneCaption = "Booked By Work Phone";
			}
			else if (pIsReservation)
			{
				pWorkPhoneCaption = "Work Phone";
			}
			else if (pDataType == dataType.Accounts)
			{
				pWorkPhoneCaption = "Landline";
			}
			// The caption changes by layout, but the column is always written so that the
			// positions stay fixed.
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 10, pWorkPhoneCaption);

			string pCellCaption = "";
			if (mReportName == WebReportName.ReservationList)
			{
				pCellCaption = "Booked By Cell";
			}
			else if (pIsReservation || pDataType == dataType.Accounts)
			{
				pCellCaption = "Cell";
			}
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 10, pCellCaption);

			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 17, pIsReservation || pDataType == dataType.Accounts ? "Booked By Email" : "");
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 20, pIsReservation ? "Guest Email" : "");
			// Adult and Child are centred whole numbers. The group total row puts its label in the
			// column just before Adult.
			addHeaderColumn("0", XLDrawingHorizontalAlignment.Center, 6, pIsReservation ? "Adult" : "");
			addHeaderColumn("0", XLDrawingHorizontalAlignment.Center, 6, pIsReservation ? "Child" : "");
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 20, pIsReservation ? "Rate / Package sold" : "");
			// The amount headers follow the order in which the rows write the amounts. This
			// differs from the query order: package extras come third and levies come before
			// payments.
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 20, pIsReservation ? "Package Total (Excl. Levies)" : "");
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Accom");
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, pIsReservation ? "Package Extras (Excl. Levies)" : "");
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Conference Room Charges");
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Other Charges");
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Levies");
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Payments");
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Expenses");
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Refunds");
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Commission");
			// Total includes payments and refunds. Nett Revenue leaves both out.
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Total");
			addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Nett Revenue");

			if (mReportName != WebReportName.RevenueList && mReportName != WebReportName.RevenueListCMS)
			{
				// Bed and room nights. They stay blank on conference reservations.
				addHeaderColumn("0", XLDrawingHorizontalAlignment.Center, 10, pIsReservation ? "Bed Nights" : "");
				addHeaderColumn("0", XLDrawingHorizontalAlignment.Center, 10, pIsReservation ? "Room Nights" : "");
			}

			// The Username column comes before every optional column.
			addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 10, pIsReservation ? "Username" : "");

			if (pIsReservation)
			{
				// The Voucher report's own voucher column comes right after Username, matching the
				// row writer.
				if (mReportName == WebReportName.Voucher)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Voucher");
				}
				// Optional headers follow the same flag order as getExtraFiledsSQLStr. CarReg gets
				// one header for its two query columns.
				if (pReservationByStruct.Nationality)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Nationality");
				}
				if (pReservationByStruct.BusSource)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Business Source");
				}
				if (pReservationByStruct.Province)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Postal - Province / State");
				}
				if (pReservationByStruct.CarReg)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 11, "Car Registration");
				}
				if (pReservationByStruct.BookedBy)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Booked By");
				}
				if (pReservationByStruct.PayResp)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Payment Resp.");
				}
				if (pReservationByStruct.ResText1)
				{
					// The header takes the venue's label, trimmed.
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, GarletorCache.ActiveVenue.ReservationText1.Trim());
				}
				if (pReservationByStruct.ResText2)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, GarletorCache.ActiveVenue.ReservationText2.Trim());
				}
				if (pReservationByStruct.ResType)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Reser. Type");
				}
				if (pReservationByStruct.ResStatus)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Reser. Status");
				}
				if (pReservationByStruct.Remarks)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 50, "Remarks");
				}
				if (pReservationByStruct.Discount)
				{
					addHeaderColumn(pCurrency, XLDrawingHorizontalAlignment.Right, 15, "Discount");
				}
				if (pReservationByStruct.Eta)
				{
					// A null format makes the ETA and ETD columns text.
					addHeaderColumn(null, XLDrawingHorizontalAlignment.Left, 8, "ETA");
				}
				if (pReservationByStruct.Etd)
				{
					addHeaderColumn(null, XLDrawingHorizontalAlignment.Left, 8, "ETD");
				}
				if (pReservationByStruct.Town)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "City/Town");
				}
				if (pReservationByStruct.WebReference)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Web Reference");
				}
				if (pReservationByStruct.ResidentialCountry)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Residential - Country");
				}
				if (pReservationByStruct.ResidentialProvince)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Residential - Province / State");
				}
				if (pReservationByStruct.PostalCountry)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Postal - Country");
				}
				if (pReservationByStruct.ReservationReason)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Reservation Reason");
				}
				if (pReservationByStruct.NoVisits)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Center, 15, "No.of Visits");
				}
				if (pReservationByStruct.Voucher)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Left, 15, "Voucher");
				}
				if (pReservationByStruct.NoCars)
				{
					addHeaderColumn("@", XLDrawingHorizontalAlignment.Center, 15, "No.of Cars");
				}
			}

			// Leaves the cursor at column 1 of the first data row.
			mCol = 1;
			mRow++;
		}

		/// <summary>
		/// Returns the column where the "Total" label goes, which is the column just before Adult.
		/// For most reports this is 16: the 15 columns up to Guest, then the three contact columns,
		/// counted so that Adult follows the label. BookedBy adds one for the split guest name, and
		/// one more for the optional Booked By Contact column.
		/// </summary>
		private int getTotalIndex()
		{
			if (mReportName == WebReportName.OwnWebsite || mReportName == WebReportName.Room || mReportName == WebReportName.BusinessSource
				|| mReportName == WebReportName.Employee || mReportName == WebReportName.Nationality || mReportName == WebReportName.PayResponsibility
				|| mReportName == WebReportName.ProvinceState || mReportName == WebReportName.Rate || mReportName == WebReportName.ReservationReason
				|| mReportName == WebReportName.RoomType || mReportName == WebReportName.ReservationType || mReportName == WebReportName.UserDefined
				|| mReportName == WebReportName.ReservationList || mReportName == WebReportName.RevenueList || mReportName == WebReportName.ReservationStatuses)
			{
				// For Employee, Adult is column 17, after the 16 columns ending at Guest Email, so
				// the label sits at 16.
				return 16;
			}
			if (mReportName == WebReportName.BookedBy)
			{
				// For BookedBy the split guest name adds one column and Booked By Contact adds
				// another, giving 17 or 18.
				return mBookedByContact ? 18 : 17;
			}
			if (mReportName == WebReportName.RevenueListCMS)
			{
				return 15;
			}
			if (mReportName == WebReportName.RevenueListCMSCustom)
			{
				return 7;
			}
			if (mReportName == WebReportName.RevenueListCustom)
			{
				return 8;
			}
			// Voucher is not listed above, so it gets 14 here. The callers add 2 for it, which
			// puts its label at 16, just before Adult in column 17.
			return 14;
		}

		/// <summary>
		/// Writes one group: runs the composed query, emits a header only when rows come back, then
		/// one row per reservation and a bold "Total" row. Each call adds its group totals into the
		/// m-prefixed grand totals, so groups with no rows add nothing and print nothing. The
		/// column reads below follow the exact SELECT order built in whereString plus
		/// getExtraFiledsSQLStr; any change to either list must be mirrored here or every later
		/// column shifts.
		/// </summary>
		private async Task printReservationListData(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct, string pFilterSQL, string pOrderBy, string pGroupName)
		{
			// Per-row working values. Each row overwrites them as it reads its columns.
			int prodID = -1;
			int resID = -1;
			int index = 0;
			int nights = 0;
			int adults = 0;
			int children = 0;
			string confName = "";
			string bookBy = "";
			string payBy = "";
			string tourOperator = "";
			string bookedByContact = "";
			// Set to true only when the header is written. The group total row and the grand total
			// updates depend on it.
			bool headerAdded = false;
			DateTime dateCreated, dateArrival, dateDepart;
			decimal package = 0;
			decimal accom = 0;
			decimal packageExtras = 0;
			decimal conf = 0;
			decimal charges = 0;
			decimal payments = 0;
			decimal expenses = 0;
			decimal refund = 0;
			decimal levies = 0;
			decimal commissions = 0;
			// Group sums kept local to this call. They are added to the fields only after all rows
			// are written.
			decimal totPackage = 0;
			decimal totPackageExtras = 0;
			decimal totAccom = 0;
			decimal totConf = 0;
			decimal totCharges = 0;
			decimal totPayments = 0;
			decimal totExpenses = 0;
			decimal totRefund = 0;
			decimal totLevies = 0;
			decimal totCommissions = 0;
			decimal totBeds = 0;
			decimal totRooms = 0;
			int totAdults = 0;
			int totChildren = 0;
			string pQuery = "";

			try
			{
				// Stored so that other methods reading the fields later use the same range.
				mStartDate = pStartDate;
				// The end date is widened to the last second of that day so the range is
				// inclusive. For example, an end of 2024-03-10 00:00 becomes 2024-03-10 23:59:59,
				// and a reservation created at 15:00 that day is still selected.
				mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

				// The parameters are bound by name in the date WHERE and in the debtor allocation
				// SQL.
				List<DBParam> Params = new List<DBParam>();

				DBParam Param = new DBParam();
				Param.Name = "@DateArrival";
				Param.DBType = DbType.DateTime;
				Param.Value = mStartDate;
				Params.Add(Param);

				Param = new DBParam();
				Param.Name = "@DateDepart";
				Param.DBType = DbType.DateTime;
				Param.Value = mEndDate;
				Params.Add(Param);

				if (mReportName != WebReportName.ReservationStatuses)
				{
					mReservationStatus = -1;
				}

				// The order matters: the base SELECT ends in the date WHERE and venue conditions,
				// then the status clauses and the caller's filter are appended. Each of these
				// starts with " AND", so the filter text must always begin with " AND" or be
				// empty.
				pQuery = whereString(GarletorCache.ActiveVenue.VenueID, pOrderBy, pReservationByStruct) + getStatusWhereString(pReservationByStruct) + pFilterSQL;
				// The ORDER BY column is also added to the SELECT list in whereString, because
				// SELECT DISTINCT requires ORDER BY columns to appear in the select list.
				if (pOrderBy != "")
				{
					pQuery += " ORDER BY " + pOrderBy;
				}

				// Runs the composed query with both date parameters.
				DataTable reservationTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(pQuery, Params));

				// An empty result writes nothing and leaves mRow unchanged.
				if (reservationTable.Rows != null && reservationTable.Rows.Count > 0)
				{
					if (!headerAdded)
					{
						// Skipping one row leaves a blank row between groups. On the first group
						// it moves the cursor from 0 to 1.
						mRow++;
						headerAdded = true;
						printReportHeader(pGroupName, dataType.Reservations, pReservationByStruct);
					}

					// One sheet row per query row, in query order.
					foreach (DataRow ResRow in reservationTable.Rows)
					{
						// index walks the query row by position, and mCol walks the sheet row.
						mCol = 1;
						index = 0;

						mExcelView.setRowWrapText(mRow);

						// The first nine columns are fixed: id, product, group name, three account
						// ids, and three dates.
						resID = DBUtils.SQLObjectGetId(ResRow[index++]);
						// The product id is used only for the name, description and type lookups
						// below.
						prodID = DBUtils.SQLObjectGetId(ResRow[index++]);
						confName = DBUtils.SQLObjectGetString(ResRow[index++]).Trim();
						// Account names are fetched one at a time, so each reservation costs three
						// name lookups.
						bookBy = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(ResRow[index++]));
						payBy = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(ResRow[index++]));
						tourOperator = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(ResRow[index++]));
						dateCreated = DBUtils.SQLObjectGetDateTime(ResRow[index++]);
						dateArrival = DBUtils.SQLObjectGetDateTime(ResRow[index++]);
						dateDepart = DBUtils.SQLObjectGetDateTime(ResRow[index++]);

						// This extra column only exists in the SELECT when both conditions hold,
						// so it is read under the same test that adds it in whereString.
						if (mReportName == WebReportName.BookedBy && pReservationByStruct.BookedByContact)
						{
							bookedByContact = DBUtils.SQLObjectGetString(ResRow[index++]);
						}

						// Room code, description and type all come from product lookups by id.
						mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductName(prodID));
						mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductDescription(prodID));
						mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductTypeName(prodID));
						mExcelView.setCellValue(mRow, mCol++, confName);
						// An empty booking account name shows as "<Guest>".
						mExcelView.setCellValue(mRow, mCol++, bookBy == "" ? "<Guest>" : bookBy);

						// The placeholder depends on whether there is a booking account. With an
						// account but no contact the cell shows "<None>"; with no account it shows
						// "<Guest>".
						if (mReportName == WebReportName.BookedBy && pReservationByStruct.BookedByContact && bookBy != "")
						{
							mExcelView.setCellValue(mRow, mCol++, bookedByContact == "" ? "<None>" : bookedByContact);
						}
						else if (mReportName == WebReportName.BookedBy && pReservationByStruct.BookedByContact && bookBy == "")
						{
							mExcelView.setCellValue(mRow, mCol++, bookedByContact == "" ? "<Guest>" : bookedByContact);
						}

						// Empty pay and tour operator names show "<Guest>" and "<Unspecified>".
						mExcelView.setCellValue(mRow, mCol++, payBy == "" ? "<Guest>" : payBy);
						mExcelView.setCellValue(mRow, mCol++, tourOperator == "" ? "<Unspecified>" : tourOperator);
						// The folio cell holds the reservation id.
						mExcelView.setCellValue(mRow, mCol++, resID);

						// The column is formatted before each write because the values are written
						// as strings from DateTime.ToString.
						mExcelView.setColFormat(mCol, "dd/MM/yyyy");
						mExcelView.setCellValue(mRow, mCol++, dateCreated.ToString());
						mExcelView.setColFormat(mCol, "dd/MM/yyyy");
						mExcelView.setCellValue(mRow, mCol++, dateArrival.ToString());
						mExcelView.setColFormat(mCol, "dd/MM/yyyy");
						mExcelView.setCellValue(mRow, mCol++, dateDepart.ToString());

						// For BookedBy the query returns first and last name as two columns; other
						// reports get one concatenated name column.
						if (mReportName == WebReportName.BookedBy)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]));
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]));
						}
						else
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}

						// The phone columns are set to text so that leading zeros are kept.
						mExcelView.setColFormatText(mCol);
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						mExcelView.setColFormatText(mCol);
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						// Booker email and then guest email, in query order.
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());

						// Convert.ToInt16 throws on DBNull. The children value is the sum of
						// Child1 to Child3, which is NULL in SQL if any of them is NULL.
						adults = Convert.ToInt16(ResRow[index++]);
						totAdults += adults;
						children = Convert.ToInt16(ResRow[index++]);
						totChildren += children;
						// IsConference is read here and used only for the night counts below.
						bool isConference = Convert.ToBoolean(ResRow[index++]);

						mExcelView.setCellValue(mRow, mCol++, adults);
						mExcelView.setCellValue(mRow, mCol++, children);
						// The rate or custom package name from the CASE column.
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());

						package = DBUtils.SQLObjectGetDecimal(ResRow[index++]);
						accom = DBUtils.SQLObjectGetDecimal(ResRow[index++]);
						conf = DBUtils.SQLObjectGetDecimal(ResRow[index++]);
						charges = DBUtils.SQLObjectGetDecimal(ResRow[index++]);
						payments = DBUtils.SQLObjectGetDecimal(ResRow[index++]);
						expenses = DBUtils.SQLObjectGetDecimal(ResRow[index++]);
						refund = DBUtils.SQLObjectGetDecimal(ResRow[index++]);
						levies = DBUtils.SQLObjectGetDecimal(ResRow[index++]);
						commissions = DBUtils.SQLObjectGetDecimal(ResRow[index++]);
						packageExtras = DBUtils.SQLObjectGetDecimal(ResRow[index++]);

						// Adds this row into the group sums.
						totPackage += package;
						totPackageExtras += packageExtras;
						totAccom += accom;
						totConf += conf;
						totCharges += charges;
						totPayments += payments;
						totExpenses += expenses;
						totRefund += refund;
						totLevies += levies;
						totCommissions += commissions;

						// Written in header order, which differs from the read order above.
						mExcelView.setCellValue(mRow, mCol++, package);
						mExcelView.setCellValue(mRow, mCol++, accom);
						mExcelView.setCellValue(mRow, mCol++, packageExtras);
						mExcelView.setCellValue(mRow, mCol++, conf);
						mExcelView.setCellValue(mRow, mCol++, charges);
						mExcelView.setCellValue(mRow, mCol++, levies);
						mExcelView.setCellValue(mRow, mCol++, payments);
						mExcelView.setCellValue(mRow, mCol++, expenses);
						mExcelView.setCellValue(mRow, mCol++, refund);
						mExcelView.setCellValue(mRow, mCol++, commissions);
						// "Total" is the sum of everything, payments and refunds included. The
						// next cell, "Nett Revenue", leaves out payments and refunds. The package
						// total is in neither sum.
						mExcelView.setCellValue(mRow, mCol++, accom + conf + charges + payments + expenses + levies + commissions + packageExtras + refund);
						mExcelView.setCellValue(mRow, mCol++, accom + conf + commissions + charges + packageExtras + levies + expenses);

						// Bed and room nights are counted only for non-conference reservations.
						// For example, an arrival on the 1st and departure on the 4th gives 3
						// nights; with 2 adults and 1 child that is 9 bed nights and 3 room
						// nights.
						if (!isConference)
						{
							// Nights come from calendar dates only, so times of day are ignored
							// and a same-day stay gives 0.
							nights = (dateDepart.Date - dateArrival.Date).Days;
							mExcelView.setCellValue(mRow, mCol++, ((adults + children) * nights).ToString());
							mExcelView.setCellValue(mRow, mCol++, nights.ToString());
							// Only non-conference rows add to the group's bed and room nights.
							totBeds += (adults + children) * nights;
							totRooms += nights;
						}
						else
						{
							mExcelView.setCellValue(mRow, mCol++, "");
							mExcelView.setCellValue(mRow, mCol++, "");
						}

						// The username column comes next, followed by the voucher column. The
						// voucher column is always selected, so it is skipped here unless this is
						// the Voucher report; otherwise every optional column after it would be
						// read one position too early.
						mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());

						if (mReportName == WebReportName.Voucher)
						{
							string voucher = DBUtils.SQLObjectGetString(ResRow[index++]).Trim();
							mExcelView.setCellValue(mRow, mCol++, voucher);
						}
						else
						{
							// Steps over the always-selected voucher column without writing a
							// cell.
							index++;
						}

						if (pReservationByStruct.Nationality)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.BusSource)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.Province)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						// Car registration has two query columns but fills one cell: the second
						// value is appended after a comma only when it is not NULL.
						if (pReservationByStruct.CarReg)
						{
							string carRegistration = DBUtils.SQLObjectGetString(ResRow[index++]).Trim();
							// Tests the second registration before reading it. index still points
							// at it here.
							carRegistration += ResRow.IsNull(index) ? "" : ", " + DBUtils.SQLObjectGetString(ResRow[index]).Trim();
							mExcelView.setCellValue(mRow, mCol++, carRegistration);
							// Moves past the second registration column.
							index++;
						}
						// A NULL account name means there is no account on the reservation, so the
						// cell shows "Guest".
						if (pReservationByStruct.BookedBy)
						{
							mExcelView.setCellValue(mRow, mCol++, ResRow.IsNull(index) ? "Guest" : DBUtils.SQLObjectGetString(ResRow[index]).Trim());
							// Moves past the account name column, whether or not it was NULL.
							index++;
						}
						if (pReservationByStruct.PayResp)
						{
							mExcelView.setCellValue(mRow, mCol++, ResRow.IsNull(index) ? "Guest" : DBUtils.SQLObjectGetString(ResRow[index]).Trim());
							index++;
						}
						if (pReservationByStruct.ResText1)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.ResText2)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.ResType)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.ResStatus)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.Remarks)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.Discount)
						{
							// The discount sum is written as trimmed text, not as a number.
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.Eta)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.Etd)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.Town)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.WebReference)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.ResidentialCountry)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.ResidentialProvince)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.PostalCountry)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.ReservationReason)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.NoVisits)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.Voucher)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}
						if (pReservationByStruct.NoCars)
						{
							mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(ResRow[index++]).Trim());
						}

						// The next reservation goes on the next row.
						mRow++;
					}
				}

				// headerAdded is set only when rows were found, so an empty group adds neither
				// totals nor a total row.
				if (headerAdded)
				{
					// Adds the group sums into the grand totals that printGrandTotal reads.
					mTotalPackage += totPackage;
					mTotalAccom += totAccom;
					mTotalPackageExtras += totPackageExtras;
					mTotalConf += totConf;
					mTotalCharges += totCharges;
					mTotalPayments += totPayments;
					mTotalExpenses += totExpenses;
					mTotalRefund += totRefund;
					mTotalLevies += totLevies;
					mTotalCommissions += totCommissions;
					mTotalBeds += totBeds;
					mTotalRooms += totRooms;
					mTotalAdults += totAdults;
					mTotalChildren += totChildren;

					// The group total row is bold, like the header.
					mExcelView.setRowFontBold(mRow);
					// The total row starts at a fixed column so that its label lands just before
					// the Adult column. The Voucher report has an extra voucher column and shifts
					// the start by 2.
					index = getTotalIndex();
					if (mReportName == WebReportName.Voucher)
					{
						index += 2;
					}

					mExcelView.setCellValue(mRow, index++, "Total");
					// Counts are written as text in "0" format.
					mExcelView.setCellValue(mRow, index++, totAdults.ToString("0"));
					mExcelView.setCellValue(mRow, index++, totChildren.ToString("0"));
					// A blank cell under the rate column keeps the amounts aligned with their
					// headers.
					mExcelView.setCellValue(mRow, index++, "");
					mExcelView.setCellValue(mRow, index++, totPackage);
					mExcelView.setCellValue(mRow, index++, totAccom);
					mExcelView.setCellValue(mRow, index++, totPackageExtras);
					mExcelView.setCellValue(mRow, index++, totConf);
					mExcelView.setCellValue(mRow, index++, totCharges);
					mExcelView.setCellValue(mRow, index++, totLevies);
					mExcelView.setCellValue(mRow, index++, totPayments);
					mExcelView.setCellValue(mRow, index++, totExpenses);
					mExcelView.setCellValue(mRow, index++, totRefund);
					mExcelView.setCellValue(mRow, index++, totCommissions);
					// Total and Nett apply the per-row formulas to the group sums.
					mExcelView.setCellValue(mRow, index++, totAccom + totConf + totCharges + totPayments + totExpenses + totLevies + totCommissions + totPackageExtras + totRefund);
					mExcelView.setCellValue(mRow, index++, totAccom + totConf + totCharges + totCommissions + totLevies + totExpenses + totPackageExtras);
					// Bed and room nights are written for every layout in this class.
					mExcelView.setCellValue(mRow, index++, totBeds);
					mExcelView.setCellValue(mRow, index++, totRooms);
					// Leaves the cursor on the next empty row. The next group's blank-row step
					// starts from here.
					mRow++;
				}
			}
			catch (Exception ex)
			{
				// The exception is rethrown with the same message, keeping the original as the
				// inner exception.
				throw new Exception(ex.Message, ex);
			}
		}

		#region Functions
		/// <summary>
		/// A plain display item whose ToString gives the trimmed description.
		/// </summary>
		private struct myComboBoxItem
		{
			public int mID;
			public string mDesc;
			public bool mIsAcc;

			public override string ToString()
			{
				return mDesc.Trim();
			}
		}
		#endregion

		/// <summary>
		/// Id and display name for one OwnWebsite group, built from the venue service reply or from
		/// the active venue.
		/// </summary>
		private struct VenueNameID
		{
			public int VenueID;
			public string Name;
		}

		#region Enums
		/// <summary>
		/// The values select the report layout, and the grand total and total column choices in
		/// this class depend on them.
		/// </summary>
		private enum WebReportName
		{
			ReservationType = 0,
			BusinessSource = 1,
			BookedBy = 2,
			PayResponsibility = 3,
			PayPercentage = 4,
			Rate = 5,
			Employee = 6,
			Nationality = 7,
			UserDefined = 8,
			ReservationStatuses = 9,
			Room = 10,
			RoomType = 11,
			ReservationList = 12,
			RevenueList = 13,
			RevenueListCustom = 14,
			RevenueListCMS = 15,
			RevenueListCMSCustom = 16,
			ProvinceState = 17,
			ReservationReason = 18,
			Voucher = 19,
			OwnWebsite = 20
		}

		/// <summary>
		/// Selects the header captions. Every call in this class passes Reservations.
		/// </summary>
		private enum dataType
		{
			Reservations = 0,
			Accounts = 1,
			CasualSale = 2
		}
		#endregion
	}
}
