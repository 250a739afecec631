/*
 * Builds the customer records for an accounting export and, when posting is asked for, sends each
 * one to the accounting web service and stores the IDs it returns. When posting to a system other
 * than Cabernet, any missing customer categories are created first. It then collects a cash-sale
 * customer, deposit and guest control customers, one customer per account with activity in the
 * export range, and, without PostSummary, one customer per reservation contact. Category and
 * control-customer IDs live on SdlCache.ActiveVenue and are saved with saveVenueDetail as soon as
 * they come back, so later records and later runs use them. Account and reservation customers are
 * mapped through addLink instead.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Web;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Data.Common;
using CurrencyCodes;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Newtonsoft.Json.Serialization;
using PrintingService;
using QRCoder;
using Twilio;
using Twilio.Types;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using Newtonsoft.Json.Schema;
using NightsbridgePosApi;
using Renci.SshNet;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Serializers;
using System.Transactions;

namespace BelraBex
{
	public partial class SdlAccountingExports
	{
		/// <summary>
		/// Fills pObjList with the customer JObjects and, when pDoPost is true and the system is
		/// not Cabernet, posts them. The list passed in is replaced, never appended to. It returns
		/// false for CloudBooks, on a failed web call or mapping (pMessage then holds the reply
		/// text or "Could not map object"), and on any exception (pMessage stays empty).
		/// </summary>
		public static bool Debtors(bool pDoPost, ref List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage)
		{
			mIsPost = pDoPost;
			pMessage = "";
			string response = "";
			JObject obj = new JObject();
			// The list is replaced before the CloudBooks check, so a CloudBooks caller gets an
			// empty list along with false.
			pObjList = new List<JObject>();
			if (SdlCache.ActiveVenue.AccountingSystem == (int) AccountingSystemsType.CloudBooks)
			{
				return false;
			}
			string xSql = "";
			try
			{
				string contactsTable = SdlCache.GetSharedTableName("SdContacts");
				string accountsTable = SdlCache.GetSharedTableName("SdAccounts");
				// Categories must exist before any customer is built, because every customer below
				// takes its Category ID from these venue fields. When not posting, or for
				// Cabernet, the stored values are used as they are, including values of 0 or
				// below.
				if (pDoPost && (SdlCache.ActiveVenue.AccountingSystem != (int) AccountingSystemsType.Cabernet))
				{
					if (SdlCache.ActiveVenue.PastelCustomerCatCash <= 0)
					{
						response = "";
						obj = new JObject();
						obj["ID"] = SdlCache.ActiveVenue.PastelCustomerCatCash;
						obj["Description"] = "Cash Sale";
						// On a failed call the reply text becomes the message, and nothing after
						// this point runs.
						if (!(getWebResponse("CustomerCategory/Save", obj, ref response, pExportID, true)))
						{
							pMessage = response;
							return false;
						}
						// If the reply has no ID, the cast throws and the catch block logs this
						// reply.
						obj = JObject.Parse(response);
						SdlCache.ActiveVenue.PastelCustomerCatCash = (long)obj["ID"];
						// Saving after each category keeps categories that were already created on
						// record if a later one fails.
						saveVenueDetail().Wait();
					}
					if (SdlCache.ActiveVenue.PastelCustomerCatGuest <= 0)
					{
						response = "";
						obj = new JObject();
						obj["ID"] = SdlCache.ActiveVenue.PastelCustomerCatGuest;
						obj["Description"] = "Guest";
						if (!(getWebResponse("CustomerCategory/Save", obj, ref response, pExportID, true)))
						{
							pMessage = response;
							return false;
						}
						obj = JObject.Parse(response);
						SdlCache.ActiveVenue.PastelCustomerCatGuest = (long)obj["ID"];
						saveVenueDetail().Wait();
					}
					// The deposit category is created only for Pastel.
					if ((SdlCache.ActiveVenue.PastelCatDeposit <= 0) && (SdlCache.ActiveVenue.AccountingSystem == (int) AccountingSystemsType.Pastel))
					{
						response = "";
						obj = new JObject();
						obj["ID"] = SdlCache.ActiveVenue.PastelCatDeposit;
						obj["Description"] = "Deposit";
						if (!(getWebResponse("CustomerCategory/Save", obj, ref response, pExportID, true)))
						{
							pMessage = response;
							return false;
						}
						obj = JObject.Parse(response);
						SdlCache.ActiveVenue.PastelCatDeposit = (long)obj["ID"];
						saveVenueDetail().Wait();
					}
					if (SdlCache.ActiveVenue.PastelCustomerCatCompany <= 0)
					{
						response = "";
						obj = new JObject();
						obj["ID"] = SdlCache.ActiveVenue.PastelCustomerCatCompany;
						obj["Description"] = "Company";
						if (!(getWebResponse("CustomerCategory/Save", obj, ref response, pExportID, true)))
						{
							pMessage = response;
							return false;
						}
						obj = JObject.Parse(response);
						SdlCache.ActiveVenue.PastelCustomerCatCompany = (long)obj["ID"];
						saveVenueDetail().Wait();
					}
				}
				// For systems other than Cabernet, the cash-sale customer is sent only until an ID
				// is stored, so it is not re-created on later runs. Cabernet always gets it. Its
				// -1 account and reservation IDs keep it out of the mapping branch of the posting
				// loop.
				if ((SdlCache.ActiveVenue.PastelCashSaleID <= 0)
					 || (SdlCache.ActiveVenue.AccountingSystem == (int) AccountingSystemsType.Cabernet))
				{
					obj = new JObject();
					obj["CashSale"] = true;
					obj["DepositControl"] = false;
					obj["GuestControl"] = false;
					obj["AccountID"] = -1;
					obj["ReservationID"] = -1;
					obj["Active"] = true;
					obj["Name"] = "Cash Sales";
					obj["ID"] = SdlCache.ActiveVenue.PastelCashSaleID;
					obj["InternalGuid"] = SdlCache.ActiveVenue.PastelCashSaleGuid;
					obj["CommunicationMethod"] = 0;
					obj["EnableCustomerZone"] = false;
					obj["AutoAllocateToOldestInvoice"] = false;
					obj["AccountNumber"] = "";
					obj["TaxReference"] = "";
					obj["Email"] = "";
					obj["Mobile"] = "";
					obj["Telephone"] = "";
					obj["Fax"] = "";
					obj["PostalAddress01"] = "";
					obj["PostalAddress02"] = "";
					obj["PostalAddress03"] = "";
					obj["PostalAddress04"] = "";
					obj["PostalAddress05"] = "";
					obj["Category"] = new JObject(new JProperty("ID", SdlCache.ActiveVenue.PastelCustomerCatCash));
					pObjList.Add(obj);
				}
				// For Pastel with PostSummary off, this deposit control customer is added. With
				// PostSummary on, one with the same name and ID, but in the guest category, is
				// added later instead. It posts to PastelDepositID.
				if ((SdlCache.ActiveVenue.AccountingSystem == (int) AccountingSystemsType.Pastel) && !SdlCache.ActiveVenue.PostSummary)
				{
					obj = new JObject();
					obj["CashSale"] = false;
					obj["GuestControl"] = false;
					obj["DepositControl"] = true;
					obj["AccountID"] = -1;
					obj["ReservationID"] = -1;
					obj["ContactID"] = -1;
					obj["ContactName"] = SdlCache.ActiveVenue.PastelGLDepositCode;
					obj["Category"] = new JObject(new JProperty("ID",	SdlCache.ActiveVenue.PastelCatDeposit));
					// A stored ID is reused. Without one, 0 is sent.
					obj["ID"] = (SdlCache.ActiveVenue.PastelDepositID > 0) ? SdlCache.ActiveVenue.PastelDepositID : 0;
					obj["Active"] = true;
					obj["EnableCustomerZone"] = false;
					obj["AutoAllocateToOldestInvoice"] = false;
					obj["CommunicationMethod"] = 1;
					obj["Name"] = SdlCache.ActiveVenue.PastelGLDepositCode;
					obj["AccountNumber"] = "";
					obj["TaxReference"] = "";
					obj["Email"] = "";
					obj["Mobile"] = "";
					obj["Telephone"] = "";
					obj["Fax"] = "";
					obj["PostalAddress01"] = "";
					obj["PostalAddress02"] = "";
					obj["PostalAddress03"] = "";
					obj["PostalAddress04"] = "";
					obj["PostalAddress05"] = "";
					pObjList.Add(obj);
				}
				// Both queries below share this handler, which is disposed when the block ends.
				using (IDatabase xDB = DatabaseHandler.GetDatabaseHandler(""))
				{
					string contactsTableName = SdlCache.GetSharedTableName("SdContacts");
					string accountsTableName = SdlCache.GetSharedTableName("SdAccounts");
					// Account 1 is always included, along with every account that has an invoice
					// or transaction in the export range. The two lookups on contacts, and the
					// two on mappings, each keep at most one row, so each account comes back
					// once.
					xSql =	"SELECT "
							+		"A.AccountID, "
							+		"A.Name, "
							+		"A.VATRegNo, "
							+		"A.Email, "
							+		"A.AddrWebURL, "
							+		"A.TelNumberCell, "
							+		"A.TelNumberWork, "
							+		"A.FaxNumberWork, "
							+		"A.AddressPostalAddress, "
							+		"A.AddressPostalCity, "
							+		"A.AddressPostalCode, "
							+		"A.AddressPostalProv, "
							+		"A.AddressPostalCntryID, "
							+		"A.AccountNumber, "
							+		"ISNULL(C1.FirstName + ' ' + C1.LastName, ISNULL(C2.FirstName + ' ' + C2.LastName, NULL)) AS ContactName, "
							+		"PM1.Pastel_InternalID, "
							+		"PM2.InternalGuid "
							+ "FROM "
							+		accountsTableName + " A WITH (NOLOCK) "
							+ "OUTER APPLY (SELECT TOP 1 * FROM " + contactsTableName + " C1 WITH (NOLOCK) WHERE C1.ContactID = A.ContactID) C1 "
							+ "OUTER APPLY (SELECT TOP 1 * FROM " + contactsTableName + " C2 WITH (NOLOCK) WHERE C2.AccountID = A.AccountID) C2 "
							+ "OUTER APPLY (SELECT TOP 1 * FROM SdlPastelMappings PM1 WITH (NOLOCK) WHERE PM1.AccountID = A.AccountID AND PM1.Pastel_InternalID IS NOT NULL ORDER BY PM1.Pastel_InternalID DESC) PM1 "
							+ "OUTER APPLY (SELECT TOP 1 * FROM SdlPastelMappings PM2 WITH (NOLOCK) WHERE PM2.AccountID = A.AccountID AND PM2.InternalGuid IS NOT NULL ORDER BY PM2.InternalGuid DESC) PM2 "
							+ "WHERE "
							+		"A.AccountID = 1 OR A.AccountID IN ("
							+			"SELECT AccountID FROM ("
							+				"SELECT AccountID FROM SdInvoices WITH (NOLOCK) "
							+				"WHERE " + getIDString(pStartExportID, pExportID) + " AND AccountID IS NOT NULL "
							+				"UNION "
							+				"SELECT AccountID FROM SdTransactions WITH (NOLOCK) "
							+				"WHERE " + getIDString(pStartExportID, pExportID)	+ " AND AccountID IS NOT NULL"
							+			") AS UnionedAccounts"
							+		");";
					xDB.CreateCommand(xSql, null);
					xDB.SetCommandTimeout(0);
					using (DbDataReader xResult = xDB.ExecuteReader(true).Result)
					{
						while (xResult.Read())
						{
							obj = new JObject();
							obj["CashSale"] = false;
							obj["DepositControl"] = false;
							obj["GuestControl"] = false;
							obj["ReservationID"] = -1;
							// The column indexes follow the SELECT order exactly. AccountID is 0,
							// ContactName is 14, Pastel_InternalID is 15 and InternalGuid is 16,
							// so reordering the SELECT breaks these reads.
							obj["AccountID"] = xDB.SQLGetId(xResult, 0).Result;
							obj["Name"] = xDB.SQLGetString(xResult,	1).Result;
							obj["TaxReference"] = xDB.SQLGetString(xResult,	2).Result;
							obj["Email"] = DBUtils.VerifyEmail(xDB.SQLGetString(xResult, 3).Result);
							obj["WebAddress"] = xDB.SQLGetString(xResult, 4).Result;
							obj["Mobile"] = xDB.SQLGetString(xResult, 5).Result;
							obj["Telephone"] = xDB.SQLGetString(xResult, 6).Result;
							obj["Fax"] = xDB.SQLGetString(xResult, 7).Result;
							obj["PostalAddress01"] = xDB.SQLGetStringMax(xResult, 8, 99).Result;
							obj["PostalAddress02"] = xDB.SQLGetStringMax(xResult, 9, 99).Result;
							obj["PostalAddress03"] = xDB.SQLGetStringMax(xResult, 10, 99).Result;
							obj["PostalAddress04"] = xDB.SQLGetStringMax(xResult, 11, 99).Result;
							// The fifth address line holds the country name, which SdlCountry
							// looks up from the country ID.
							obj["PostalAddress05"] = SdlCountry.GetCountryString(xDB.SQLGetId(xResult, 12).Result);
							obj["AccountNumber"] = xDB.SQLGetString(xResult, 13).Result;
							obj["ContactName"] = xDB.SQLGetString(xResult, 14).Result;
							// Every account customer is placed in the Company category.
							obj["Category"] = new JObject(new JProperty("ID", SdlCache.ActiveVenue.PastelCustomerCatCompany));
							long xPastelId = xDB.SQLGetLongId(xResult, 15).Result;
							// A mapped ID of 5120 is sent as 5120. A missing or non-positive
							// mapping is sent as 0.
							obj["ID"] = ((xPastelId > 0) ? xPastelId : 0);
							obj["InternalGuid"] = xDB.SQLGetGuid(xResult, 16).Result;
							obj["Active"] = true;
							obj["EnableCustomerZone"] = false;
							obj["AutoAllocateToOldestInvoice"] = false;
							// The check runs on the email after VerifyEmail. An empty result gives
							// method 1, anything else gives 3.
							if (String.IsNullOrEmpty(obj["Email"].ToString()))
							{
								obj["CommunicationMethod"] = 1;
							}
							else
							{
								obj["CommunicationMethod"] = 3;
							}
							pObjList.Add(obj);
						}
					}
					// With PostSummary, this single guest control customer stands in for the
					// per-reservation customers built in the else branch.
					if (SdlCache.ActiveVenue.PostSummary)
					{
						obj = new JObject();
						obj["CashSale"] = false;
						obj["GuestControl"] = true;
						obj["DepositControl"] = false;
						obj["AccountID"] = -1;
						obj["ReservationID"] = -1;
						obj["ContactID"] = -1;
						obj["ContactName"] = SdlCache.ActiveVenue.PastelGuestControlAccount;
						obj["Category"] = new JObject(new JProperty("ID", SdlCache.ActiveVenue.PastelCustomerCatGuest));
						obj["ID"] = (SdlCache.ActiveVenue.PastelGuestControlID > 0) ? SdlCache.ActiveVenue.PastelGuestControlID : 0;
						obj["Active"] = true;
						obj["EnableCustomerZone"] = false;
						obj["AutoAllocateToOldestInvoice"] = false;
						obj["CommunicationMethod"] = 1;
						obj["Name"] = SdlCache.ActiveVenue.PastelGuestControlAccount;
						obj["AccountNumber"] = "";
						obj["TaxReference"] = "";
						obj["Email"] = "";
						obj["Mobile"] = "";
						obj["Telephone"] = "";
						obj["Fax"] = "";
						obj["PostalAddress01"] = "";
						obj["PostalAddress02"] = "";
						obj["PostalAddress03"] = "";
						obj["PostalAddress04"] = "";
						obj["PostalAddress05"] = "";
						pObjList.Add(obj);
						// For Pastel, this deposit control customer goes into the guest category.
						if (SdlCache.ActiveVenue.AccountingSystem == (int) AccountingSystemsType.Pastel)
						{
							obj = new JObject();
							obj["CashSale"] = false;
							obj["GuestControl"] = false;
							obj["DepositControl"] = true;
							obj["AccountID"] = -1;
							obj["ReservationID"] = -1;
							obj["ContactID"] = -1;
							obj["ContactName"] = SdlCache.ActiveVenue.PastelGLDepositCode;
							obj["Category"] = new JObject(new JProperty("ID",	SdlCache.ActiveVenue.PastelCustomerCatGuest));
							obj["ID"] = (SdlCache.ActiveVenue.PastelDepositID > 0) ? SdlCache.ActiveVenue.PastelDepositID : 0;
							obj["Active"] = true;
							obj["EnableCustomerZone"] = false;
							obj["AutoAllocateToOldestInvoice"] = false;
							obj["CommunicationMethod"] = 1;
							obj["Name"] = SdlCache.ActiveVenue.PastelGLDepositCode;
							obj["AccountNumber"] = "";
							obj["TaxReference"] = "";
							obj["Email"] = "";
							obj["Mobile"] = "";
							obj["Telephone"] = "";
							obj["Fax"] = "";
							obj["PostalAddress01"] = "";
							obj["PostalAddress02"] = "";
							obj["PostalAddress03"] = "";
							obj["PostalAddress04"] = "";
							obj["PostalAddress05"] = "";
							pObjList.Add(obj);
						}
					}
					else
					{
						// Selects reservations that have an invoice or transaction in the range
						// without an account, giving one row per reservation contact. Mappings are
						// grouped per reservation and contact, with MAX picking the highest ID and
						// GUID, so each pair joins at most one mapping row. ISNULL on each name
						// part always yields a string: a NULL first name with last name Smith
						// gives " Smith".
						xSql =	"SELECT " +
										"R.ReservationID, " +
										"CT.ContactID, " +
										"CT.EmailAddress, " +
										"CT.TelNumberCell, " +
										"CT.TelNumberHome, " +
										"CT.FaxNumberHome, " +
										"CT.AddressPostalAddress, " +
										"CT.AddressPostalCity, " +
										"CT.AddressPostalCode, " +
										"CT.AddressPostalProv, " +
										"CT.AddressPostalCntryID, " +
										"ISNULL(CT.FirstName, '') + ' ' + ISNULL(CT.LastName, '') AS FullName, " +
										"PM.Pastel_InternalID, " +
										"PM.InternalGuid " +
									"FROM " +
										"SdReservations R WITH (NOLOCK) " +
									"INNER JOIN SxReservationContacts C WITH (NOLOCK) " +
										"ON R.ReservationID = C.ReservationID " +
									"OUTER APPLY " +
										"(SELECT TOP 1 * FROM " + contactsTable + " CT WITH (NOLOCK) WHERE CT.ContactID = C.ContactID) CT " +
									"LEFT JOIN " +
										"(" +
											"SELECT " +
												"ReservationID, " +
												"ContactID, " +
												"MAX(Pastel_InternalID) AS Pastel_InternalID, " +
												"MAX(InternalGuid) AS InternalGuid " +
											"FROM " +
												"SdlPastelMappings WITH (NOLOCK) " +
											"WHERE " +
												"Pastel_InternalID IS NOT NULL " +
												"OR InternalGuid IS NOT NULL " +
											"GROUP BY ReservationID, ContactID " +
										") PM ON R.ReservationID = PM.ReservationID AND C.ContactID = PM.ContactID " +
									"WHERE " +
										"R.ReservationID IN ( " +
											"SELECT ReservationID " +
											"FROM ( " +
												"SELECT ReservationID " +
												"FROM SdInvoices WITH (NOLOCK) " +
												"WHERE AccountID IS NULL AND " + getIDString(pStartExportID, pExportID) + " " +
												"UNION " +
												"SELECT ReservationID " +
												"FROM SdTransactions WITH (NOLOCK) " +
												"WHERE AccountID IS NULL AND " + getIDString(pStartExportID, pExportID) + " " +
											") AS UnionedReservations " +
										");";
						xDB.CreateCommand(xSql, null);
						xDB.SetCommandTimeout(0);
						using (DbDataReader xResult = xDB.ExecuteReader(true).Result)
						{
							while (xResult.Read())
							{
								obj = new JObject();
								obj["CashSale"] = false;
								obj["GuestControl"] = false;
								obj["DepositControl"] = false;
								obj["AccountID"] = -1;
								// Indexes 0 to 13 match the SELECT order. ReservationID and
								// ContactID are kept so that addLink can map this pair later.
								obj["ReservationID"] = xDB.SQLGetId(xResult, 0).Result;
								obj["ContactID"] = xDB.SQLGetId(xResult, 1).Result;
								obj["Email"] = DBUtils.VerifyEmail(xDB.SQLGetString(xResult, 2).Result);
								obj["Mobile"] = xDB.SQLGetString(xResult, 3).Result;
								obj["Telephone"] = xDB.SQLGetString(xResult, 4).Result;
								obj["Fax"] = xDB.SQLGetString(xResult, 5).Result;
								obj["PostalAddress01"] = xDB.SQLGetStringMax(xResult, 6, 99).Result;
								obj["PostalAddress02"] = xDB.SQLGetStringMax(xResult, 7, 99).Result;
								obj["PostalAddress03"] = xDB.SQLGetStringMax(xResult, 8, 99).Result;
								obj["PostalAddress04"] = xDB.SQLGetStringMax(xResult, 9, 99).Result;
								obj["PostalAddress05"] = SdlCountry.GetCountryString(xDB.SQLGetId(xResult, 10).Result);
								obj["ContactName"] = xDB.SQLGetString(xResult, 11).Result;
								// Every reservation contact is placed in the Guest category.
								obj["Category"] = new JObject(new JProperty("ID", SdlCache.ActiveVenue.PastelCustomerCatGuest));
								long xPastelId = xDB.SQLGetLongId(xResult, 12).Result;
								obj["ID"] = ((xPastelId > 0) ? xPastelId : 0);
								obj["InternalGuid"] = xDB.SQLGetGuid(xResult, 13).Result;
								obj["Active"] = true;
								obj["EnableCustomerZone"] = false;
								obj["AutoAllocateToOldestInvoice"] = false;
								if (String.IsNullOrEmpty(obj["Email"].ToString()))
								{
									obj["CommunicationMethod"] = 1;
								}
								else
								{
									obj["CommunicationMethod"] = 3;
								}
								// The name joins the reservation and the contact: reservation 1234
								// with contact "Guest One" gives "1234/Guest One".
								obj["Name"] = obj["ReservationID"]?.ToString() + "/" + obj["ContactName"]?.ToString();
								obj["AccountNumber"] = "";
								obj["TaxReference"] = "";
								pObjList.Add(obj);
							}
						}
					}
				}
				// Customers are posted in list order: cash sale, deposit control, accounts, then
				// guest customers or the guest control and deposit pair. A failure part-way
				// returns with the earlier customers already saved and mapped.
				if (pDoPost && (SdlCache.ActiveVenue.AccountingSystem != (int)AccountingSystemsType.Cabernet))
				{
					// The list starts as null and is passed by reference to getWebResponse.
					// Whenever it comes back non-null, each saved reply is appended unless its ID
					// is already present, so the list holds at most one entry per ID.
					List<JObject> xCustomerCheck = null;
					foreach (JObject xObj in pObjList)
					{
						response = "";
						if (!(getWebResponse("Customer/Save", xObj, ref response, pExportID, ref xCustomerCheck, true)))
						{
							pMessage = response;
							return false;
						}
						obj = JObject.Parse(response);
						if (xCustomerCheck != null)
						{
							// Duplicates are matched only by the numeric ID in the reply.
							if (!(xCustomerCheck.Any(delegate (JObject C) { return ((long)C["ID"] == (long)obj["ID"]); })))
							{
								xCustomerCheck.Add(obj);
							}
						}
						// Control flags are checked before the mapping branch. The returned ID is
						// written to the venue and saved at once, so the next run reuses that
						// customer.
						if ((bool)xObj["GuestControl"])
						{
							SdlCache.ActiveVenue.PastelGuestControlID = (long)obj["ID"];
							saveVenueDetail().Wait();
						}
						else if ((bool)xObj["DepositControl"])
						{
							SdlCache.ActiveVenue.PastelDepositID = (long)obj["ID"];
							saveVenueDetail().Wait();
						}
						else if ((bool)xObj["CashSale"])
						{
							SdlCache.ActiveVenue.PastelCashSaleID = (long)obj["ID"];
							saveVenueDetail().Wait();
						}
						else
						{
							// Account customers are linked by AccountID. Account rows carry
							// ReservationID -1, so only guest rows can reach the reservation
							// branch below.
							if ((int)xObj["AccountID"] > 0)
							{
								AddLinkStruct xStruct = initStruct();
								xStruct.UpdateFieldName = "Pastel_InternalID";
								xStruct.Pastel_InternalID = (long)obj["ID"];
								xStruct.AccountID = (int)xObj["AccountID"];
								// A failed link stops the export, but the customer just saved is
								// not mapped.
								if (!(addLink(xStruct)))
								{
									pMessage = "Could not map object";
									return false;
								}
							}
							else if ((int)xObj["ReservationID"] > 0)
							{
								// Guest customers are linked by the reservation and contact pair
								// that the guest query returned.
								AddLinkStruct xStruct = initStruct();
								xStruct.UpdateFieldName = "Pastel_InternalID";
								xStruct.Pastel_InternalID = (long)obj["ID"];
								xStruct.ContactID = (int)xObj["ContactID"];
								xStruct.ReservationID = (int)xObj["ReservationID"];
								if (!(addLink(xStruct)))
								{
									pMessage = "Could not map object";
									return false;
								}
							}
						}
					}
				}
				// The venue is read back through ActiveVenueFromDB only after every
				// saveVenueDetail call has run.
				var xReloadedVenue = SdlCache.ActiveVenueFromDB;
			}
			catch (Exception xEx)
			{
				// The last web reply is logged first, if there is one, so a reply that failed to
				// parse or had no ID is recorded next to the exception.
				if (!(String.IsNullOrEmpty(response)))
				{
					CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SdlAccountingRecordExceptionError, response);
				}
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SdlAccountingRecordExceptionError, "", xEx);
				return false;
			}
			// Reaching here means every category, customer and mapping step succeeded, or nothing
			// was posted.
			return true;
		}
	}
}
