/*
 * Builds the set of tax types an accounting export works with, in two shapes: JSON rows for the
 * export payload, and TaxMapping objects. Both shapes draw on the same sources. The first is four
 * rows derived from the venue's default tax, whose remote IDs and codes are held on
 * SdlCache.ActiveVenue. The second is rows read from SdlTaxes, where a tax with a long-stay rule
 * gets a second row keyed by its negated TaxID. Taxes can also save each row through the
 * TaxType/Save web call and write the returned IDs back to the venue or to SdlPastelMappings
 * links. GetTaxes reads the remote tax types back instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Infrastructure.Common;
using System.Data.Common;
using System.Net.Http;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Appends one JObject per tax type to pObjList and returns false on any failure. The rows
        /// are appended in this order: legacy or zero-tax rows, the four default-tax rows, then one
        /// or two rows per SdlTaxes record. Percentages are stored as fractions, so a 15 percent
        /// tax is written as 0.15. Each row carries six boolean flags. The four flags set on the
        /// default-tax rows later decide where a saved remote ID is written back.
        /// </summary>
        private static bool Taxes(ref JArray pObjList, ref string pMessage, bool pDoPost = true)
        {
            // Only PASTEL_DIRECT, SAGE_LIVE and XERO venues get tax rows; for any other accounting
            // system the list is left untouched and the call counts as a success.
            if (SdlCache.ActiveVenue.AccountingSystem != AccountingSystemType.PASTEL_DIRECT && SdlCache.ActiveVenue.AccountingSystem != AccountingSystemType.SAGE_LIVE && SdlCache.ActiveVenue.AccountingSystem != AccountingSystemType.XERO) { return true; }
            pDoPost = false;
            bool mResult = true;
            var mObjItem = new JObject();
            List<JObject> mTaxList = new List<JObject>();
            string mSQL = "";
            try
            {
                // PASTEL_DIRECT and XERO venues get three fixed rows with TaxIDs -1, -2 and -3.
                // Their remote IDs and internal codes are looked up per TaxID through getSageTaxID
                // and getInternalCode, and .Result blocks until each lookup finishes.
                if (SdlCache.ActiveVenue.AccountingSystem != AccountingSystemType.SAGE_LIVE)
                {
                    mObjItem = new JObject();
                    mObjItem["ID"] = getSageTaxID(-1).Result;
                    mObjItem["TaxID"] = -1;
                    mObjItem["Name"] = "Old Standard Accommodation";
                    mObjItem["IsDefault"] = false;
                    mObjItem["IsManualTax"] = false;
                    // These fixed rates are written directly as fractions, with no division by 100
                    // as on the computed rows below.
                    mObjItem["Percentage"] = 0.14;
                    mObjItem["ZeroTaxItem"] = false;
                    mObjItem["PurchasesTaxItem"] = false;
                    mObjItem["AccommodationTaxItem"] = false;
                    mObjItem["ExpensesTaxItem"] = false;
                    mObjItem["LongStayTaxItem"] = false;
                    mObjItem["InternalCode"] = getInternalCode(-1, "TaxID").Result;
                    mTaxList.Add(mObjItem);

                    mObjItem = new JObject();
                    mObjItem["ID"] = getSageTaxID(-2).Result;
                    mObjItem["TaxID"] = -2;
                    mObjItem["Name"] = "Old VAT";
                    mObjItem["IsDefault"] = false;
                    mObjItem["IsManualTax"] = false;
                    mObjItem["Percentage"] = 0.14;
                    mObjItem["ZeroTaxItem"] = false;
                    mObjItem["PurchasesTaxItem"] = false;
                    mObjItem["AccommodationTaxItem"] = false;
                    mObjItem["ExpensesTaxItem"] = false;
                    mObjItem["LongStayTaxItem"] = false;
                    mObjItem["InternalCode"] = getInternalCode(-2, "TaxID").Result;
                    mTaxList.Add(mObjItem);

                    mObjItem = new JObject();
                    mObjItem["ID"] = getSageTaxID(-3).Result;
                    mObjItem["TaxID"] = -3;
                    mObjItem["Name"] = "Old VAT - Long Stay";
                    mObjItem["IsDefault"] = false;
                    mObjItem["IsManualTax"] = false;
                    // This is the only fixed row with a rate other than 0.14, and like the other
                    // two it sets none of the six flags.
                    mObjItem["Percentage"] = 0.084;
                    mObjItem["ZeroTaxItem"] = false;
                    mObjItem["PurchasesTaxItem"] = false;
                    mObjItem["AccommodationTaxItem"] = false;
                    mObjItem["ExpensesTaxItem"] = false;
                    mObjItem["LongStayTaxItem"] = false;
                    mObjItem["InternalCode"] = getInternalCode(-3, "TaxID").Result;
                    mTaxList.Add(mObjItem);
                }

                // Sage Live venues get a single zero-rated row instead. ZeroTaxItem is set so a
                // saved remote ID is stored on PastelZeroTaxItemID.
                if (SdlCache.ActiveVenue.AccountingSystem == AccountingSystemType.SAGE_LIVE)
                {
                    mObjItem = new JObject();
                    mObjItem["Name"] = "Zero Tax";
                    mObjItem["Percentage"] = 0.00;
                    mObjItem["IsDefault"] = false;
                    mObjItem["IsManualTax"] = false;
                    mObjItem["ZeroTaxItem"] = true;
                    mObjItem["PurchasesTaxItem"] = false;
                    mObjItem["AccommodationTaxItem"] = false;
                    mObjItem["ExpensesTaxItem"] = false;
                    mObjItem["LongStayTaxItem"] = false;
                    // A stored ID that is zero or negative is sent as 0. The same clamp is applied
                    // to every venue-held ID below.
                    mObjItem["ID"] = SdlCache.ActiveVenue.PastelZeroTaxItemID > 0 ? SdlCache.ActiveVenue.PastelZeroTaxItemID : 0;
                    mObjItem["InternalCode"] = "NONE";
                    mTaxList.Add(mObjItem);
                }

                // The four rows that follow all take their rate from the venue's default tax. Only
                // the accommodation and long-stay rows carry its TaxID.
                var mCurrentTaxID = SdhTaxes.GetDefaultTaxID();
                var mTaxInfo = SdhTaxes.GetTaxInfo(mCurrentTaxID);
                var mPercentage = mTaxInfo.mPercentage;
                // Any default tax with a non-positive rate falls back to 15, and a non-positive
                // long-stay rule rate to 9, so the purchase, expense, accommodation and long-stay
                // rows never carry a zero rate.
                if (mPercentage <= 0) { mPercentage = 15; }
                var mRulePercentage = mTaxInfo.mRulePercentage;
                if (mRulePercentage <= 0) { mRulePercentage = 9; }

                // Worked example: with a default tax at 15, this row is named "Purchases Tax - 15"
                // with Percentage 0.15. With a stored rate of 0, the fallback still yields those
                // same values.
                mObjItem = new JObject();
                mObjItem["Name"] = "Purchases Tax - " + mPercentage.ToString();
                mObjItem["Percentage"] = mPercentage / 100;
                mObjItem["IsDefault"] = false;
                mObjItem["IsManualTax"] = false;
                mObjItem["ZeroTaxItem"] = false;
                mObjItem["PurchasesTaxItem"] = true;
                mObjItem["AccommodationTaxItem"] = false;
                mObjItem["ExpensesTaxItem"] = false;
                mObjItem["LongStayTaxItem"] = false;
                mObjItem["ID"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemID > 0 ? SdlCache.ActiveVenue.PastelPurchasesTaxItemID : 0;
                // A null or empty stored code is sent as an empty string, so InternalCode is never
                // null on these rows.
                mObjItem["InternalCode"] = !String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelPurchasesTaxItemCode) ? SdlCache.ActiveVenue.PastelPurchasesTaxItemCode : "";
                mTaxList.Add(mObjItem);

                mObjItem = new JObject();
                mObjItem["Name"] = "Expenses Tax - " + mPercentage.ToString();
                mObjItem["Percentage"] = mPercentage / 100;
                mObjItem["IsDefault"] = false;
                mObjItem["IsManualTax"] = false;
                mObjItem["ZeroTaxItem"] = false;
                mObjItem["PurchasesTaxItem"] = false;
                mObjItem["AccommodationTaxItem"] = false;
                mObjItem["ExpensesTaxItem"] = true;
                mObjItem["LongStayTaxItem"] = false;
                mObjItem["ID"] = SdlCache.ActiveVenue.PastelExpensesTaxItemID > 0 ? SdlCache.ActiveVenue.PastelExpensesTaxItemID : 0;
                mObjItem["InternalCode"] = !String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelExpensesTaxItemCode) ? SdlCache.ActiveVenue.PastelExpensesTaxItemCode : "";
                mTaxList.Add(mObjItem);

                // The accommodation and long-stay rows share the default TaxID and differ only in
                // rate and flag. With rule rate 9, the long-stay row becomes "Standard Long Stay -
                // 9" at 0.09.
                mObjItem = new JObject();
                mObjItem["TaxID"] = mCurrentTaxID;
                mObjItem["Percentage"] = mPercentage / 100;
                mObjItem["Name"] = "Standard Accommodation - " + mPercentage.ToString();
                mObjItem["IsDefault"] = false;
                mObjItem["IsManualTax"] = false;
                mObjItem["ZeroTaxItem"] = false;
                mObjItem["PurchasesTaxItem"] = false;
                mObjItem["AccommodationTaxItem"] = true;
                mObjItem["ExpensesTaxItem"] = false;
                mObjItem["LongStayTaxItem"] = false;
                mObjItem["ID"] = SdlCache.ActiveVenue.PastelAccommodationTaxItemID > 0 ? SdlCache.ActiveVenue.PastelAccommodationTaxItemID : 0;
                mObjItem["InternalCode"] = !String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelAccommodationTaxItemCode) ? SdlCache.ActiveVenue.PastelAccommodationTaxItemCode : "";
                mTaxList.Add(mObjItem);

                mObjItem = new JObject();
                mObjItem["TaxID"] = mCurrentTaxID;
                mObjItem["Percentage"] = mRulePercentage / 100;
                mObjItem["Name"] = "Standard Long Stay - " + mRulePercentage.ToString();
                mObjItem["IsDefault"] = false;
                mObjItem["IsManualTax"] = false;
                mObjItem["ZeroTaxItem"] = false;
                mObjItem["PurchasesTaxItem"] = false;
                mObjItem["AccommodationTaxItem"] = false;
                mObjItem["ExpensesTaxItem"] = false;
                mObjItem["LongStayTaxItem"] = true;
                mObjItem["ID"] = SdlCache.ActiveVenue.PastelLongStayTaxItemID > 0 ? SdlCache.ActiveVenue.PastelLongStayTaxItemID : 0;
                mObjItem["InternalCode"] = !String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelLongStayTaxItemCode) ? SdlCache.ActiveVenue.PastelLongStayTaxItemCode : "";
                mTaxList.Add(mObjItem);

                // The column ordinals read below are: 0 TaxID, 1 Percentage, 2 Name, 4 RuleActive
                // and 5 RulePercentage. Ordinals 3 and 7 are the mapped remote ID and code for the
                // tax. Ordinals 6 and 8 are the mapped ID and code for its long-stay counterpart,
                // whose mapping is stored under the negated TaxID. Each subquery takes TOP 1, so a
                // TaxID with several mappings yields one of them.
                mSQL = "SELECT TaxID,Percentage,Name,(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=SdlTaxes.TaxID),RuleActive,RulePercentage,(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=(SdlTaxes.TaxID * -1)),(SELECT TOP 1 SdlPastelMappings.InternalCode FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=SdlTaxes.TaxID),(SELECT TOP 1 SdlPastelMappings.InternalCode FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=(SdlTaxes.TaxID * -1))" +
                                " FROM SdlTaxes WITH (NOLOCK) WHERE (IsActive=" + DatabaseHandler.SQLBoolean(true);

                // Sage Live also includes inactive taxes that still appear as Tax1 on a
                // transaction tied to a sales recon, a month end or an accounting export.
                if (SdlCache.ActiveVenue.AccountingSystem == AccountingSystemType.SAGE_LIVE)
                {
                    mSQL += " OR ((IsActive=" + DatabaseHandler.SQLBoolean(false) + ") AND ((SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) WHERE Tax1_TaxID=SdlTaxes.TaxID AND (SalesReconID IS NOT NULL OR MonthEndID IS NOT NULL OR Pastel_ExportID IS NOT NULL)) > 0))";
                }

                // This closes the parenthesis opened after WHERE, which is needed whether or not
                // the Sage Live clause was added.
                mSQL += ")";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(mSQL, null);
                    DB.SetCommandTimeout(0);
                    // The reader is taken synchronously through .Result, and both the reader and
                    // the database handle are disposed when their using blocks end.
                    using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
                    {
                        while (SQLdta.Read())
                        {
                            mObjItem = new JObject();
                            // Worked example: a record with TaxID 4, Percentage 15 and Name "VAT"
                            // becomes "VAT - 15" at 0.15. If its rule is active with
                            // RulePercentage 9, a second row follows with TaxID -4, named "VAT -
                            // Long Stay - 9" at 0.09.
                            mObjItem["TaxID"] = DB.SQLGetId(SQLdta,0).Result;
                            double mPercent = SQLdta.GetDouble(1);
                            mObjItem["Percentage"] = mPercent / 100;
                            mObjItem["Name"] = DB.SQLGetString(SQLdta, 2).Result + " - " + mPercent.ToString();
                            mObjItem["IsDefault"] = false;
                            mObjItem["IsManualTax"] = false;
                            mObjItem["ZeroTaxItem"] = false;
                            mObjItem["PurchasesTaxItem"] = false;
                            mObjItem["AccommodationTaxItem"] = false;
                            mObjItem["ExpensesTaxItem"] = false;
                            mObjItem["LongStayTaxItem"] = false;
                            // A missing or non-positive mapped ID is sent as 0.
                            long mID = DB.SQLGetLongId(SQLdta, 3).Result;
                            mObjItem["ID"] = mID > 0 ? mID : 0;
                            string mInternalCode = DB.SQLGetString(SQLdta, 7).Result;
                            mObjItem["InternalCode"] = String.IsNullOrEmpty(mInternalCode) ? "" : DB.SQLGetString(SQLdta, 7).Result;
                            mTaxList.Add(mObjItem);

                            // The long-stay row is added only while RuleActive is set. Its ID and
                            // code come from the mapping stored under the negated TaxID.
                            if (SQLdta.GetBoolean(4))
                            {
                                mObjItem = new JObject();
                                mObjItem["TaxID"] = DB.SQLGetId(SQLdta,0).Result * -1;
                                mPercent = SQLdta.GetDouble(5);
                                mObjItem["Percentage"] = mPercent / 100;
                                mObjItem["Name"] = DB.SQLGetString(SQLdta, 2).Result + " - Long Stay - " + mPercent.ToString();
                                mObjItem["IsDefault"] = false;
                                mObjItem["IsManualTax"] = false;
                                mObjItem["ZeroTaxItem"] = false;
                                mObjItem["PurchasesTaxItem"] = false;
                                mObjItem["AccommodationTaxItem"] = false;
                                mObjItem["ExpensesTaxItem"] = false;
                                mObjItem["LongStayTaxItem"] = false;
                                mID = DB.SQLGetLongId(SQLdta, 6).Result;
                                mObjItem["ID"] = mID > 0 ? mID : 0;
                                mInternalCode = DB.SQLGetString(SQLdta, 8).Result;
                                mObjItem["InternalCode"] = String.IsNullOrEmpty(mInternalCode) ? "" : DB.SQLGetString(SQLdta, 8).Result;
                                mTaxList.Add(mObjItem);
                            }
                        }//while loop
                    }//using dta
                }//using db


                // Rows are added to the caller's list only after the whole query has been read. An
                // exception before this point therefore leaves pObjList unchanged.
                foreach (JObject mTax in mTaxList)
                {
                    pObjList.Add(mTax);
                }

                // No web call is made for Sage Live or when posting is off. The result is true,
                // since nothing failed while the rows were built.
                if (!pDoPost || SdlCache.ActiveVenue.AccountingSystem == AccountingSystemType.SAGE_LIVE)
                {
                    mResult = true;
                }
                else
                {
                    // This list starts as null and is passed by reference to getWebResponse. It is
                    // only extended when that call has filled it.
                    List<JObject> mTaxTypeList = null;
                    foreach (JObject mTax in mTaxList)
                    {

                        string mJson = "";
                        // If a save fails, the row is skipped without any write-back, and mResult
                        // becomes false while the remaining rows are still attempted.
                        if (!getWebResponse("TaxType/Save", mTax, ref mJson, 0, ref mTaxTypeList, true))
                        {
                            mResult = false;
                            if (!pMessage.Contains(mJson))
                            {
                                pMessage = (String.IsNullOrEmpty(pMessage) ? "" : "\n") + mJson;
                            }
                            continue;
                        }

                        // The response JSON is expected to carry the remote ID. That ID is used
                        // both for de-duplicating the type list and for the write-back below.
                        var mResultList = JObject.Parse(mJson);
                        if (mTaxTypeList != null)
                        {
                            // The returned type is added only when no entry with the same ID is
                            // already listed, so saving the same remote type twice does not
                            // duplicate it.
                            if (!mTaxTypeList.Any(C => (long)C["ID"] == (long)mResultList["ID"]))
                                mTaxTypeList.Add(mResultList);
                        }

                        // The flag checks run in a fixed order. A flagged row stores its remote ID
                        // on the matching venue field, persists the venue and skips the link step.
                        // Each save waits synchronously.
                        if ((bool)mTax["ZeroTaxItem"])
                        {
                            SdlCache.ActiveVenue.PastelZeroTaxItemID = (long)mResultList["ID"];
                            saveVenueDetail().Wait();
                            continue;
                        }

                        if ((bool)mTax["AccommodationTaxItem"])
                        {
                            SdlCache.ActiveVenue.PastelAccommodationTaxItemID = (long)mResultList["ID"];
                            saveVenueDetail().Wait();
                            continue;
                        }



                        if ((bool)mTax["PurchasesTaxItem"])
                        {
                            SdlCache.ActiveVenue.PastelPurchasesTaxItemID = (long)mResultList["ID"];
                            saveVenueDetail().Wait();
                            continue;

                        }
                        if ((bool)mTax["ExpensesTaxItem"])
                        {
                            SdlCache.ActiveVenue.PastelExpensesTaxItemID = (long)mResultList["ID"];
                            saveVenueDetail().Wait();
                            continue;
                        }
                        if ((bool)mTax["LongStayTaxItem"])
                        {
                            SdlCache.ActiveVenue.PastelLongStayTaxItemID = (long)mResultList["ID"];
                            saveVenueDetail().Wait();
                            continue;
                        }

                        // Rows with no flag reach this point: the fixed legacy rows and every row
                        // read from SdlTaxes. They are linked by storing the remote ID in
                        // Pastel_InternalID against their TaxID, which is negative for long-stay
                        // rows.
                        var pLinkStruct = initStruct();
                        pLinkStruct.IsTax = true;
                        pLinkStruct.UpdateFieldName = "Pastel_InternalID";
                        pLinkStruct.Pastel_InternalID = (long)mResultList["ID"];
                        pLinkStruct.TaxID = (int)mTax["TaxID"];
                        // A failed link marks the whole run as failed but does not stop the loop.
                        if (!addLink(pLinkStruct))
                        {
                            mResult = false;
                        }
                    }//for each tax

                }//do post

            }
            catch (Exception ex)
            {
                // Any exception is logged under the accounting log type and turns the result
                // false. Rows already appended to pObjList stay there.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ACCOUNTING, "", ex, false, LordaliaLogCategory.BACKOFFICE_ERROR);
                mResult = false;
            }

            // These three class fields are refreshed from getSageTaxID for TaxIDs -1, -2 and -3 on
            // every non-skipped call, including one that failed above.
            mOldAccTaxTypeID = getSageTaxID(-1).Result;
            mOldTaxTypeID = getSageTaxID(-2).Result;
            mOldLongTaxTypeID = getSageTaxID(-3).Result;
            return mResult;
        }

        /// <summary>
        /// Reads remote tax types and returns each one with a non-negative ID as a TaxMapping. Only
        /// PASTEL_DIRECT venues get any entries; other venues get an empty list.
        /// </summary>
        public static List<TaxMapping> GetTaxes(ref string pMessage)
        {
            List<TaxMapping> mTaxes = new List<TaxMapping>();
            if (SdlCache.ActiveVenue.AccountingSystem != AccountingSystemType.PASTEL_DIRECT) { return mTaxes; }

            try
            {
                foreach (JObject mTax in getAllCodes("TaxType/Save"))
                {
                    // GetValue<int> is applied to the ID, so IDs are treated as 32-bit here.
                    if (mTax["ID"].GetValue<int>() >= 0)
                    {
                        mTaxes.Add(new TaxMapping()
                        {
                            InternalID = mTax["ID"].GetValue<int>(),
                            Name = mTax["Name"].GetValue<string>(),
                            Percentage = Math.Round(mTax["Percentage"].GetValue<double>() * 100, 2, MidpointRounding.AwayFromZero)
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                // On failure, the exception message replaces pMessage, and the entries collected
                // before the failure are still returned.
                pMessage = ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ACCOUNTING, "", ex, false, LordaliaLogCategory.BACKOFFICE_ERROR);
            }

            return mTaxes;
        }

        /// <summary>
        /// Returns every tax and long-stay variant relevant to the export, with the mapped remote
        /// ID and code for each, followed by four default-tax entries from the venue. Unlike Taxes,
        /// these percentages stay as whole percents and are not divided by 100.
        /// </summary>
        public static async Task<List<TaxMapping>> GetTaxMappings()
        {
            List<TaxMapping> mTaxes = new List<TaxMapping>();
            TaxMapping mTax = new TaxMapping();

            bool mDoCloseFromMonthEnds;
            bool mReConsFromSalesRecon;
            bool mExportFromAccountingHolding;
            // The three flags report which export source is in use. They decide below which
            // transaction sources make an inactive tax count as still in use.
            SdlGLCode.CheckAccountingExported(out mDoCloseFromMonthEnds, out mReConsFromSalesRecon, out mExportFromAccountingHolding);

            // For XERO, INNLEDGER_XERO and INTERNAL, the DateExported IS NULL filter is dropped.
            // Transactions already exported then still keep their inactive taxes in the result.
            bool mDoSynchAllTrans = SdlCache.ActiveVenue.AccountingSystem == AccountingSystemType.XERO || SdlCache.ActiveVenue.AccountingSystem == AccountingSystemType.INNLEDGER_XERO || SdlCache.ActiveVenue.AccountingSystem == AccountingSystemType.INTERNAL;

            string mSalesReconWhere = "(SdTransactions.SalesReconID IS NOT NULL" + (mDoSynchAllTrans ? "" : " AND D.DateExported IS NULL") + ")";
            string mMonthEndWhere = "(SdTransactions.MonthEndID IS NOT NULL" + (mDoSynchAllTrans ? "" : " AND M.DateExported IS NULL") + ")";
            string mAccExportsWhere = "(SdTransactions.Pastel_ExportID IS NOT NULL" + (mDoSynchAllTrans ? "" : " AND A.DateExported IS NULL") + ")";

            string mWHERE = string.Empty;
            string mJoin = string.Empty;
            // Each transaction source is joined and ORed into the filter only when neither of the
            // other two flags is set. Worked example: with all three flags false, the filter
            // becomes "((recon)) OR ((month end)) OR ((export))". With only mReConsFromSalesRecon
            // set, only the month-end source is kept.
            if (!mReConsFromSalesRecon && !mExportFromAccountingHolding)
            {
                mJoin += " FULL OUTER JOIN SdSalesRecon D WITH (NOLOCK) ON D.SalesReconID=SdTransactions.SalesReconID";
                mWHERE += "(" + mSalesReconWhere + ")";
            }

            if (!mDoCloseFromMonthEnds && !mExportFromAccountingHolding)
            {
                mJoin += " FULL OUTER JOIN SdlMonthEnds M WITH (NOLOCK) ON M.MonthEndID=SdTransactions.MonthEndID";
                mWHERE += (!String.IsNullOrEmpty(mWHERE) ? " OR " : "") + "(" + mMonthEndWhere + ")";
            }

            if (!mDoCloseFromMonthEnds && !mReConsFromSalesRecon)
            {
                mJoin += " FULL OUTER JOIN SdlAccountingExports A WITH (NOLOCK) ON A.AccountingExportID=SdTransactions.Pastel_ExportID";
                mWHERE += (!String.IsNullOrEmpty(mWHERE) ? " OR " : "") + "(" + mAccExportsWhere + ")";
            }

            // A temporary table lets the tax rows and their long-stay variants be collected first.
            // The mappings are then filled in with one update and the result returned in one
            // batch.
            string mSQL = "CREATE TABLE #TempTaxes (TaxID INT, TaxPerc FLOAT, Name NVARCHAR(50), InternalCode NVARCHAR(50), Pastel_InternalID BIGINT, IsActive BIT, RuleActive BIT);";

            // This insert takes active taxes, plus inactive ones whose TaxID appears as Tax1 on a
            // transaction that passes the source filter built above.
            mSQL += " INSERT INTO #TempTaxes (TaxID , TaxPerc, Name, IsActive, RuleActive) " +
                    " SELECT TaxID,Percentage,Name,IsActive,RuleActive FROM SdlTaxes WITH (NOLOCK) WHERE (IsActive=" + DatabaseHandler.SQLBoolean(true) + " OR ((IsActive=" + DatabaseHandler.SQLBoolean(false) + ") AND (EXISTS(SELECT Tax1_TaxID FROM SdTransactions WITH (NOLOCK) " + mJoin + " WHERE Tax1_TaxID=SdlTaxes.TaxID AND (" + mWHERE + ")))));";

            // The long-stay variants are stored under the negated TaxID with RulePercentage. They
            // are included when the rule is active, or when a long-stay transaction in the
            // filtered sources still uses the tax.
            mSQL += " INSERT INTO #TempTaxes (TaxID , TaxPerc, Name, IsActive, RuleActive) " +
                    " SELECT (-1)*TaxID,RulePercentage,Name,IsActive,RuleActive FROM SdlTaxes WITH (NOLOCK) WHERE (RuleActive=" + DatabaseHandler.SQLBoolean(true) + " OR ((RuleActive=" + DatabaseHandler.SQLBoolean(false) + ") AND (EXISTS(SELECT TransactionID FROM SdTransactions WITH (NOLOCK) " + mJoin + " WHERE SdTransactions.IsLongStay=" + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.Tax1_TaxID=SdlTaxes.TaxID AND (" + mWHERE + ")))));";

            // The update fills in code and remote ID from SdlPastelMappings rows that have no
            // CloseID and carry at least one of the two values. It touches only temp rows where
            // both are still null.
            mSQL += " UPDATE #TempTaxes SET  InternalCode=M.InternalCode ,Pastel_InternalID=M.Pastel_InternalID " +
                    " FROM (SELECT T.TaxID,M.InternalCode,M.Pastel_InternalID FROM #TempTaxes T INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TaxID", "M.TaxID", false, false) + " WHERE T.TaxID IS NOT NULL AND M.CloseID IS NULL AND T.InternalCode IS NULL AND T.Pastel_InternalID IS NULL AND (M.InternalCode IS NOT NULL OR M.Pastel_InternalID IS NOT NULL)) M WHERE #TempTaxes.TaxID=M.TaxID;";

            // The rows are returned and the temp table dropped in the same batch. IsActive comes
            // from the tax itself, including for its long-stay variant.
            mSQL += " SELECT TaxID,TaxPerc,Name,InternalCode,Pastel_InternalID,IsActive FROM #TempTaxes; DROP TABLE #TempTaxes;";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(mSQL, null);
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {

                        mTax = new TaxMapping();
                        int mTmpID = await DB.SQLGetId(SQLdta, 0);
                        mTax.TaxID = mTmpID;
                        mTax.Percentage = SQLdta.GetDouble(1);
                        string mTmpName = await DB.SQLGetString(SQLdta, 2);
                        mTax.Name = mTmpName;
                        // A negative TaxID marks a long-stay variant. Worked example: TaxID -4,
                        // named "VAT" at 9, becomes "VAT - Long Stay - 9" with IsLongStay set,
                        // while TaxID 4 at 15 becomes "VAT - 15".
                        if (mTax.TaxID < 0)
                        {
                            mTax.Name += " - Long Stay";
                            mTax.IsLongStay = true;
                        }
                        else
                        {
                            mTax.IsLongStay = false;
                        }
                        mTax.Name += " - " + mTax.Percentage.ToString();
                        string mTmpPasteInternalCode = await DB.SQLGetString(SQLdta, 3);
                        mTax.InternalCode = String.IsNullOrEmpty(mTmpPasteInternalCode) ? "" : mTmpPasteInternalCode;
                        long mTmpInternalID = await DB.SQLGetLongId(SQLdta, 4);
                        // A missing or non-positive remote ID is reported as 0, and a null code as
                        // an empty string.
                        mTax.InternalID = mTmpInternalID > 0 ? mTmpInternalID : 0;
                        bool mTmpActive = await DB.SQLGetBoolean(SQLdta, 5);
                        mTax.IsActive = mTmpActive;
                        mTaxes.Add(mTax);
                    }
                }//using dta
            }//using db


            // The fallback rates match those in Taxes: a non-positive default rate becomes 15 and
            // a non-positive rule rate becomes 9.
            int mCurrentTaxID = SdhTaxes.GetDefaultTaxID();
            var mTaxInfo = SdhTaxes.GetTaxInfo(mCurrentTaxID);
            double mPercentage = mTaxInfo.mPercentage;
            if (mPercentage <= 0) { mPercentage = 15; }
            double mRulePercentage = mTaxInfo.mRulePercentage;
            if (mRulePercentage <= 0) { mRulePercentage = 9; }

            var mVenue = SdlCache.ActiveVenueFromDB;

            // All four entries carry the default TaxID and are always marked active. Their codes
            // and IDs are copied from the venue without the 0 and empty-string substitution used
            // in Taxes.
            mTaxes.Add(new TaxMapping() { TaxID = mCurrentTaxID, IsPurchases = true, Percentage = mPercentage, Name = "Purchases Tax - " + mPercentage.ToString(), InternalCode = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode, InternalID = SdlCache.ActiveVenue.PastelPurchasesTaxItemID, IsActive = true });
            mTaxes.Add(new TaxMapping() { TaxID = mCurrentTaxID, IsAccommodation = true, Percentage = mPercentage, Name = "Accommodation Tax - " + mPercentage.ToString(), InternalCode = SdlCache.ActiveVenue.PastelAccommodationTaxItemCode, InternalID = SdlCache.ActiveVenue.PastelAccommodationTaxItemID, IsActive = true });
            // The long-stay entry sets both IsAccommodation and IsLongStay and uses the rule rate,
            // which separates it from the accommodation entry above.
            mTaxes.Add(new TaxMapping() { TaxID = mCurrentTaxID, IsAccommodation = true, IsLongStay = true, Percentage = mRulePercentage, Name = "Long Stay Tax - " + mRulePercentage.ToString(), InternalCode = SdlCache.ActiveVenue.PastelLongStayTaxItemCode, InternalID = SdlCache.ActiveVenue.PastelLongStayTaxItemID, IsActive = true });
            mTaxes.Add(new TaxMapping() { TaxID = mCurrentTaxID, IsExpenses = true, Percentage = mPercentage, Name = "Expenses Tax - " + mPercentage.ToString(), InternalCode = SdlCache.ActiveVenue.PastelExpensesTaxItemCode, InternalID = SdlCache.ActiveVenue.PastelExpensesTaxItemID, IsActive = true });

            return mTaxes;
        }

        /// <summary>
        /// Returns the class's stored API key field as it is, with no lookup or check.
        /// </summary>
        private static string getAPIKey()
        {
            return mApikey;
        }

        /// <summary>
        /// Returns the class's stored base URL field as it is, with no lookup or check.
        /// </summary>
        private static string getURL()
        {
            return mBaseUrl;
        }
    }
}
