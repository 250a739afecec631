/*
 * Sends debtor and supplier records to an external accounting service and records the IDs and tax
 * codes it returns against the active venue. Posting a debtor or supplier saves it through the
 * service, parses the reply, and stores the returned ID in one of two places. Control-account IDs
 * go onto fields of GarletorCache.ActiveVenue, which is then persisted with saveVenueDetail().
 * Other IDs become mapping rows through initStruct() and addLink(). Tax mappings follow the same
 * split. For Sage, a mapping is keyed by an internal code string; for Syspro, by a numeric
 * internal ID. Every venue change is saved straight away and blocks on Wait(), so an earlier save
 * stays committed when a later step fails.
 */
namespace BelraBex
{
    using AutoMapper;
    using DatabaseHandlers.DatabaseInterface;
    using Infrastructure.Common;
    using Infrastructure.Common.Enums;
    using Enums = Infrastructure.Common.Enums;
    using Infrastructure.Common.Structs;
    using Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class SdlAccountingExports
    {
		/// <summary>
		/// Posts each debtor in order and stops at the first failure, returning false, so debtors
		/// posted before it stay saved in the service.
		/// </summary>
		public static bool PostDebtors(List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage)
        {
			string lResponse = string.Empty;
			JObject lClass = new JObject();
			pMessage = string.Empty;

			try
			{
				// Stays null unless getWebResponse fills it through the ref parameter; when
				// filled, each reply is added only if no entry with the same ID is already
				// present.
				List<JObject> lClasses = null;
				foreach (JObject lInvoice in pObjList)
				{
					lResponse = string.Empty;
					// On a failed call, pMessage carries the raw response text rather than a fixed
					// message.
					if (!getWebResponse("Customer/Save", lInvoice, ref lResponse, pExportID, ref lClasses, true)) { pMessage = lResponse; return false; }

					lClass = JObject.Parse(lResponse);
					if (lClasses != null) { if (!lClasses.Any(C => (long)C["ID"] == (long)lClass["ID"])) { lClasses.Add(lClass); } }

					// The flags are checked in a fixed order: guest control, deposit control, cash
					// sale, then AccountID and ReservationID. An object with a control flag set
					// never gets a mapping row, even if it also has an AccountID. A missing flag
					// key makes the bool cast throw, which ends in the catch block.
					if ((bool)lInvoice["GuestControl"])
					{
						GarletorCache.ActiveVenue.PastelGuestControlID = (long)lClass["ID"];
						// The venue is saved right after each control ID changes, so it is
						// persisted even if a later debtor fails.
						saveVenueDetail().Wait();
					}
					else if ((bool)lInvoice["DepositControl"])
					{
						GarletorCache.ActiveVenue.PastelDepositID = (long)lClass["ID"];
						saveVenueDetail().Wait();
					}
					else if ((bool)lInvoice["CashSale"])
					{
						GarletorCache.ActiveVenue.PastelCashSaleID = (long)lClass["ID"];
						saveVenueDetail().Wait();
					}
					else if ((int)lInvoice["AccountID"] > 0)
					{
						// An account debtor is mapped by AccountID alone.
						AddLinkStruct lStruct = initStruct();
						lStruct.UpdateFieldName = "Pastel_InternalID";
						lStruct.Pastel_InternalID = (long)lClass["ID"];
						lStruct.AccountID = (int)lInvoice["AccountID"];
						if (!addLink(lStruct)) { pMessage = "Could not map object"; return false; }
					}
					else if ((int)lInvoice["ReservationID"] > 0)
					{
						// A reservation debtor is mapped by both ContactID and ReservationID. An
						// object with no flag and neither ID above zero is posted but never
						// mapped.
						AddLinkStruct lStruct = initStruct();
						lStruct.UpdateFieldName = "Pastel_InternalID";
						lStruct.Pastel_InternalID = (long)lClass["ID"];
						lStruct.ContactID = (int)lInvoice["ContactID"];
						lStruct.ReservationID = (int)lInvoice["ReservationID"];
						if (!addLink(lStruct)) { pMessage = "Could not map object"; return false; }
					}
				}

				var lUpdateVenue = GarletorCache.ActiveVenueFromDB; // Very important to update the same instance on save!
			}
			catch (Exception ex)
			{
				// The last raw response is logged ahead of the exception. pMessage stays empty on
				// this path.
				if (!string.IsNullOrEmpty(lResponse)) { CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.SupplierPostResponse, lResponse); }
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.SupplierPostResponse, string.Empty, ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false with an empty message for any system other than Sage or Syspro. The
		/// category checks run in order: purchases, non-long-stay accommodation, expenses,
		/// long-stay accommodation. Anything else falls through to a per-tax mapping row.
		/// </summary>
		public static bool SaveTaxMappings(List<TaxMapping> pTaxMapping, int pAccountingSystem, out string pMessage)
        {
			pMessage = string.Empty;
			if (pAccountingSystem != (int)AccountingSystem.Sage && pAccountingSystem != (int)AccountingSystem.Syspro) { return false; }

			for (int i = 0; i < pTaxMapping.Count; i++)
			{
				if (pTaxMapping[i].IsPurchases)
				{
					if (pAccountingSystem == (int)AccountingSystem.Sage)
					{
						// An unchanged code skips the save. For example, a stored "T1" and an
						// incoming "T1" reach continue. When the stored code is empty, the
						// incoming code is always written and saved.
						if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode)) { if (GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode == pTaxMapping[i].InternalCode) { continue; } }
						GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode = pTaxMapping[i].InternalCode;
					}
					else if (pAccountingSystem == (int)AccountingSystem.Syspro)
					{
						// A stored ID of 0 counts as unset, so the incoming ID is always written
						// and saved in that case.
						if (GarletorCache.ActiveVenue.PastelPurchasesTaxItemID != 0) { if (GarletorCache.ActiveVenue.PastelPurchasesTaxItemID == pTaxMapping[i].InternalID) { continue; } }
						GarletorCache.ActiveVenue.PastelPurchasesTaxItemID = pTaxMapping[i].InternalID;
					}
					saveVenueDetail().Wait();
				}
				else if (pTaxMapping[i].IsAccommodation && !pTaxMapping[i].IsLongStay)
				{
					if (pAccountingSystem == (int)AccountingSystem.Sage)
					{
						if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelAccommodationTaxItemCode)) { if (GarletorCache.ActiveVenue.PastelAccommodationTaxItemCode == pTaxMapping[i].InternalCode) { continue; } }
						GarletorCache.ActiveVenue.PastelAccommodationTaxItemCode = pTaxMapping[i].InternalCode;
					}
					else if (pAccountingSystem == (int)AccountingSystem.Syspro)
					{
						if (GarletorCache.ActiveVenue.PastelAccommodationTaxItemID != 0) { if (GarletorCache.ActiveVenue.PastelAccommodationTaxItemID == pTaxMapping[i].InternalID) { continue; } }
						GarletorCache.ActiveVenue.PastelAccommodationTaxItemID = pTaxMapping[i].InternalID;
					}
					saveVenueDetail().Wait();
				}
				else if (pTaxMapping[i].IsExpenses)
				{
					if (pAccountingSystem == (int)AccountingSystem.Sage)
					{
						if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelExpensesTaxItemCode)) { if (GarletorCache.ActiveVenue.PastelExpensesTaxItemCode == pTaxMapping[i].InternalCode) { continue; } }
						GarletorCache.ActiveVenue.PastelExpensesTaxItemCode = pTaxMapping[i].InternalCode;
					}
					else if (pAccountingSystem == (int)AccountingSystem.Syspro)
					{
						if (GarletorCache.ActiveVenue.PastelExpensesTaxItemID != 0) { if (GarletorCache.ActiveVenue.PastelExpensesTaxItemID == pTaxMapping[i].InternalID) { continue; } }
						GarletorCache.ActiveVenue.PastelExpensesTaxItemID = pTaxMapping[i].InternalID;
					}
					saveVenueDetail().Wait();
				}
				else if (pTaxMapping[i].IsAccommodation && pTaxMapping[i].IsLongStay)
				{
					if (pAccountingSystem == (int)AccountingSystem.Sage)
					{
						if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelLongStayTaxItemCode)) { if (GarletorCache.ActiveVenue.PastelLongStayTaxItemCode == pTaxMapping[i].InternalCode) { continue; } }
						GarletorCache.ActiveVenue.PastelLongStayTaxItemCode = pTaxMapping[i].InternalCode;
					}
					else if (pAccountingSystem == (int)AccountingSystem.Syspro)
					{
						if (GarletorCache.ActiveVenue.PastelLongStayTaxItemID != 0) { if (GarletorCache.ActiveVenue.PastelLongStayTaxItemID == pTaxMapping[i].InternalID) { continue; } }
						GarletorCache.ActiveVenue.PastelLongStayTaxItemID = pTaxMapping[i].InternalID;
					}
					saveVenueDetail().Wait();
				}
				else
				{
					// Entries with no category flag are mapped per TaxID. IsTax marks the row as a
					// tax mapping.
					AddLinkStruct lStruct = initStruct();
					lStruct.TaxID = pTaxMapping[i].TaxID;
					lStruct.IsTax = true;

					switch (pAccountingSystem)
					{
						case AccountingSystem.Syspro:

							// A nonzero internal ID is written through addLink. A zero ID clears
							// the mapping: any existing row for this TaxID is removed, no link is
							// added, and the loop moves on.
							if (pTaxMapping[i].InternalID != 0)
							{
								lStruct.UpdateFieldName = "Pastel_InternalID";
								lStruct.Pastel_InternalID = pTaxMapping[i].InternalID;
							}
							else
							{
								// The existence check keeps removeTaxLink from running when no row
								// exists for this TaxID.
								if (DBUtils.Exists("GarletorPastelMappings", " WHERE TaxID=" + pTaxMapping[i].TaxID.ToString()).Result)
								{
									removeTaxLink(pTaxMapping[i].TaxID).Wait();
								}

								continue;
							}

							break;
						case AccountingSystem.Sage:

							// Sage follows the same rule as Syspro, but uses the code string,
							// where empty means cleared.
							if (!string.IsNullOrEmpty(pTaxMapping[i].InternalCode))
							{
								lStruct.UpdateFieldName = "InternalCode";
								lStruct.InternalCode = pTaxMapping[i].InternalCode;
							}
							else
							{
								if (DBUtils.Exists("GarletorPastelMappings", " WHERE TaxID=" + pTaxMapping[i].TaxID.ToString()).Result)
								{
									removeTaxLink(pTaxMapping[i].TaxID).Wait();
								}

								continue;
							}

							break;
						// The system check at the top of the method already returns for every
						// other value, so this branch is never reached.
						default:
							continue;
					}

					// The first failed link stops the loop. Venue saves and links made before it
					// remain.
					if (!addLink(lStruct)) { pMessage = "Could not map Taxes object"; return false; }
				}
			}

			return true;
        }

		/// <summary>
		/// Builds a placeholder "Misc" supplier with AccountID -1 and empty contact fields. If an
		/// ID was stored earlier, it is sent back so the service can match the existing record.
		/// </summary>
		private static bool miscSupplier(bool pDoPost, int pExportID, out string pMessage, out JObject objClass)
		{
			pMessage = string.Empty;
			objClass = new JObject();

			try
			{
				objClass["AccountID"] = -1;
				objClass["TaxReference"] = "";
				objClass["Email"] = "";
				objClass["WebAddress"] = "";
				objClass["Mobile"] = "";
				objClass["Telephone"] = "";
				objClass["Fax"] = "";
				objClass["PostalAddress01"] = "";
				objClass["PostalAddress02"] = "";
				objClass["PostalAddress03"] = "";
				objClass["PostalAddress04"] = "";
				objClass["PostalAddress05"] = "";
				objClass["AccountNumber"] = "Misc";
				objClass["Name"] = objClass["AccountNumber"];
				objClass["ContactName"] = "Misc";
				objClass["ID"] = GarletorCache.ActiveVenue.PastelPayoutSuppAccountID > 0 ? GarletorCache.ActiveVenue.PastelPayoutSuppAccountID : 0;
				objClass["Active"] = true;
				objClass["AutoAllocateToOldestInvoice"] = false;
				// Email is set to empty just above, so this always picks XMLEDIOnly.
				if (string.IsNullOrEmpty(objClass["Email"].ToString())) { objClass["CommunicationMethod"] = (int)Enums.SupplierCommunicationMethod.XMLEDIOnly; } else { objClass["CommunicationMethod"] = (int)Enums.SupplierCommunicationMethod.Email; }

				// Under Sage, or when pDoPost is false, the built object is returned without
				// posting and the venue is left unchanged.
				if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystem.Sage)
				{
					string lResponse = string.Empty;
					if (!getWebResponse("Supplier/Save", objClass, ref lResponse, pExportID, true)) { pMessage = lResponse; return false; }
					objClass = JObject.Parse(lResponse);
					// The returned ID is saved on the venue, so the next call sends it in the ID
					// field.
					GarletorCache.ActiveVenue.PastelPayoutSuppAccountID = (long)objClass["ID"];
					saveVenueDetail().Wait();
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.SupplierPostResponse, string.Empty, ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// mIsPost is set before the exclusion check, so it reflects pDoPost even when the method
		/// returns early.
		/// </summary>
		public static bool Suppliers(bool pDoPost, ref List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, ReportAccountingType pReportAccountingType = ReportAccountingType.Period)
		{
			mIsPost = pDoPost;
			pMessage = "";
			// This early return leaves the caller's pObjList untouched. Every other path replaces
			// it with a new list.
			if (GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs) { return true; } // GRV's are the only transactions that require suppliers (except Misc Supplier) and this flag is used to exclude them
			JObject lClass = new JObject();
			pObjList = new List<JObject>();

			string lSql = "";

			try
			{
				string lSharedContactsName = GarletorCache.GetSharedTableName("SdContacts");
				string lSharedAccountsName = GarletorCache.GetSharedTableName("SdAccounts");

				// The join to goods-received headers limits suppliers to those with receipts in
				// the selected range; one supplier with several receipts yields several rows, of
				// which only the first is kept in the list.
				lSql = "SELECT A.AccountID,A.Name,A.VATRegNo,A.Email,A.AddrWebURL,A.TelNumberCell,A.TelNumberWork,A.FaxNumberWork,A.AddressPostalAddress,A.AddressPostalCity,A.AddressPostalCode,A.AddressPostalProv,A.AddressPostalCntryID,A.AccountNumber,(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')),AM.Pastel_Supplier_InternalID,AM.InternalGuid" +
						$@" FROM {lSharedAccountsName} A WITH (NOLOCK)
							LEFT JOIN GarletorGoodsReceivedHeader GH WITH (NOLOCK) ON GH.SupplierID=A.AccountID
							LEFT JOIN {lSharedContactsName} C WITH (NOLOCK) ON C.ContactID=A.ContactID
							LEFT JOIN GarletorPastelMappings AM WITH (NOLOCK) ON AM.Pastel_Supplier_InternalID IS NOT NULL AND AM.AccountID=A.AccountID
						WHERE GH.SupplierID <> {GarletorCache.ActiveVenue.AccountID}";
				// Only Period, SalesRecon and MonthEnd add a range filter; any other type keeps
				// only the base WHERE condition. The base condition compares GH.SupplierID, so an
				// account with no goods-received header gets a null there and is filtered out.
				switch (pReportAccountingType)
				{
					case ReportAccountingType.Period: lSql += " AND " + getIDString("GH", pStartExportID, pExportID); break;
					case ReportAccountingType.SalesRecon: lSql += " AND GH.SalesReconID = " + pExportID.ToString(); break;
					case ReportAccountingType.MonthEnd: lSql += " AND GH.MonthEndID = " + pExportID.ToString(); break;
				}

				using (IDatabase lDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
				{
					lDB.CreateCommand(lSql);
					lDB.SetCommandTimeout(0);
					using (System.Data.Common.DbDataReader lData = lDB.ExecuteReader(true).Result)
					{
						while (lData.Read())
						{
							lClass = new JObject();
							lClass["AccountID"] = lDB.SQLGetId(lData, 0).Result;
							lClass["Name"] = lDB.SQLGetString(lData, 1).Result;
							lClass["TaxReference"] = lDB.SQLGetString(lData, 2).Result;
							lClass["Email"] = DBUtils.VerifyEmail(lDB.SQLGetString(lData, 3).Result);
							lClass["WebAddress"] = lDB.SQLGetString(lData, 4).Result;
							lClass["Mobile"] = lDB.SQLGetString(lData, 5).Result;
							lClass["Telephone"] = lDB.SQLGetString(lData, 6).Result;
							lClass["Fax"] = lDB.SQLGetString(lData, 7).Result;
							lClass["PostalAddress01"] = lDB.SQLGetStringMax(lData, 8, 99).Result;
							lClass["PostalAddress02"] = lDB.SQLGetStringMax(lData, 9, 99).Result;
							lClass["PostalAddress03"] = lDB.SQLGetStringMax(lData, 10, 99).Result;
							lClass["PostalAddress04"] = lDB.SQLGetStringMax(lData, 11, 99).Result;
							lClass["PostalAddress05"] = GarletorCountry.GetCountryString(lDB.SQLGetId(lData, 12).Result);
							// The "<Unspecified>" country text is sent as an empty string.
							if (lClass["PostalAddress05"].ToString().Trim() == "<Unspecified>") { lClass["PostalAddress05"] = string.Empty; }
							lClass["AccountNumber"] = lDB.SQLGetString(lData, 13).Result;
							// A non-empty account number replaces the name. For example, Name
							// "Acme" with AccountNumber "SUP01" is sent as Name "SUP01".
							if (!string.IsNullOrEmpty(lClass["AccountNumber"].ToString())) { lClass["Name"] = lClass["AccountNumber"]; }
							lClass["ContactName"] = lDB.SQLGetString(lData, 14).Result;
							long lSuppId = lDB.SQLGetLongId(lData, 15).Result;
							// A supplier with no mapped ID is sent with ID 0.
							lClass["ID"] = lSuppId > 0 ? lSuppId : 0;
							lClass["InternalGuid"] = lDB.SQLGetGuid(lData, 16).Result;
							lClass["Active"] = true;
							lClass["AutoAllocateToOldestInvoice"] = false;
							if (string.IsNullOrEmpty(lClass["Email"].ToString())) { lClass["CommunicationMethod"] = (int)Enums.SupplierCommunicationMethod.XMLEDIOnly; } else { lClass["CommunicationMethod"] = (int)Enums.SupplierCommunicationMethod.Email; }
							// Keeps the first row per AccountID and leaves out the venue's own
							// account, so a supplier with three receipts is added once.
							if ((int)lClass["AccountID"] != GarletorCache.ActiveVenue.AccountID && !pObjList.Any(O => (int)O["AccountID"] == (int)lClass["AccountID"])) { pObjList.Add(lClass); }
						}
					}
				}

				// Under Sage, the list is built and returned to the caller but not posted.
				if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystem.Sage)
				{
					List<JObject> lClasses = null;

					foreach (JObject lSupplier in pObjList)
					{
						string lResponse = string.Empty;
						if (!getWebResponse("Supplier/Save", lSupplier, ref lResponse, pExportID, ref lClasses, true)) { pMessage = lResponse; return false; }

						lClass = JObject.Parse(lResponse);
						if (lClasses != null) { if (!lClasses.Any(C => (long)C["ID"] == (long)lClass["ID"])) { lClasses.Add(lClass); } }

						// The returned ID is written back into the caller's list object, so later
						// steps see the service ID.
						if ((long)lSupplier["ID"] != (long)lClass["ID"]) { lSupplier["ID"] = (long)lClass["ID"]; }
						AddLinkStruct lStruct = initStruct();
						lStruct.Pastel_InternalID = (long)lClass["ID"];
						lStruct.UpdateFieldName = "Pastel_Supplier_InternalID";
						lStruct.AccountID = (int)lSupplier["AccountID"];
						// The mapping is stored under Pastel_Supplier_InternalID for this
						// AccountID.
						if (!addLink(lStruct)) { pMessage = "Could not map object"; return false; }
					}
				}
			}
			catch (Exception ex)
			{
				// Unlike PostDebtors, the exception message is passed back through pMessage.
				pMessage = ex.Message;
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.SupplierPostResponse, string.Empty, ex);
				return false;
			}

			return true;
		}
	}
}
