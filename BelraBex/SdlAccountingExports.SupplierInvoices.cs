/*
 * Turns goods-received records into supplier invoice JSON and goods-returned records into
 * credit-note JSON, then posts either list to "SupplierInvoice/Save" via getWebResponse.
 * SupplierInvoices and SupplierCreditNotes run a header query, then a grouped detail query per
 * order number, and fill the caller's list with one object per header row holding a "Lines" array.
 * The two Post methods send each object in turn and hand the returned "ID" to addLink, whose
 * mapping rows the header queries join on. All four methods read settings from
 * SdlCache.ActiveVenue, and the two builders also set the static mIsPost.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CurrencyCodes;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Infrastructure.Common;
using System.Net.Http;
using System.Web;

using Logging;


namespace BelraBex
{
    using Utils;

    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Builds one invoice object per goods-received header in the export ID range (getIDString
        /// on GH). When pAccountID is above 0 only that supplier is included; the default -1 means
        /// all suppliers. Returns true when the queries complete and false after logging any
        /// exception. pObjList is replaced with a new list at the start, so objects added before a
        /// failure stay in it, and pMessage is set to empty and not changed here.
        /// </summary>
        public static bool SupplierInvoices(bool pDoPost, ref List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            // Records the mode in the static mIsPost, shared across the partial class, before any
            // query runs.
            mIsPost = pDoPost;
            pMessage = "";
            var lObj = new JObject();
            var lZeroObj = new JObject();
            var lLinesObj = new JArray();
            pObjList = new List<JObject>();
            string lSQL = "";


            try
            {
                string lSharedContactsTable = SdlCache.GetSharedTableName("SdContacts");
                // The shared accounts table supplies A.AccountNumber and A.Name for each supplier.
                string lSharedAccountsTable = SdlCache.GetSharedTableName("SdAccounts");

                // The TM CTE selects the mapping for the venue's PastelSupplierTaxID and is joined
                // ON 1=1, so its value rides along on every header row, or is null when no such
                // mapping exists. AM is the supplier's mapping and OM is the order's invoice
                // mapping. With AccountingSystem 2 a mapping must have an InternalGuid; otherwise
                // the numeric ID column must be set. OM.GRV_CreditNoteID IS NULL keeps credit-note
                // mappings for the same order out of the invoice match. The reader below depends
                // on column positions 0 to 18, where 10 and 15 are both GH.SupplierID.
                lSQL =
" " +
" WITH TM AS (SELECT SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=" + SdlCache.ActiveVenue.PastelSupplierTaxID.ToString() + ") " +
"SELECT GH.OrderNumber,DateTimeReceived,InvoiceNumber,AM.Pastel_Supplier_InternalID,OM.Pastel_InternalID,InvoiceAmount,InvTaxTotal,InvoiceTaxPerc " +
",TM.Pastel_InternalID,A.AccountNumber,GH.SupplierID,DeliveryCost,DiscountAmount,AM.InternalGuid,OM.InternalGuid,GH.SupplierID,A.Name" +
",DeliveryCostTaxAmount,DiscountIncTax FROM SdlGoodsReceivedHeader GH WITH (NOLOCK) LEFT JOIN TM WITH (NOLOCK) ON 1=1 LEFT JOIN " + lSharedAccountsTable + " A WITH (NOLOCK) ON A.AccountID = GH.SupplierID " +
"LEFT JOIN SdlPastelMappings AM WITH (NOLOCK) ON AM." + (SdlCache.ActiveVenue.AccountingSystem == 2 ? "InternalGuid" : "Pastel_Supplier_InternalID") + " IS NOT NULL AND AM.AccountID=GH.SupplierID LEFT JOIN SdlPastelMappings OM WITH (NOLOCK) ON OM." + (SdlCache.ActiveVenue.AccountingSystem == 2 ? "InternalGuid" : "Pastel_InternalID") + " IS NOT NULL " +
"AND OM.OrderNumber=GH.OrderNumber AND OM.GRV_CreditNoteID IS NULL WHERE GH.SupplierID IS NOT NULL AND GH.SupplierID <> " + SdlCache.ActiveVenue.AccountID.ToString() + (pAccountID > 0 ? " AND GH.SupplierID=" + pAccountID.ToString() : "") + " AND " + getIDString("GH", pStartExportID, pExportID);

                // Already-uploaded orders are filtered out only when posting, so a preview
                // (pDoPost false) returns every header in range. Here the last argument is the
                // literal NULL, while the credit-note query passes D.CreditNoteID, mirroring the
                // two OM join conditions.
                if (pDoPost)
                {
                    lSQL += exludeUploaded("OrderNumber", "GH.OrderNumber", "GRV_CreditNoteID", "NULL");
                }

                // One handler serves both the header reader and every detail query that runs while
                // that reader is still open.
                using (IDatabase lDB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    lDB.CreateCommand(lSQL, null);
                    lDB.SetCommandTimeout(0);
                    // .Result blocks until the reader is ready, which keeps the method
                    // synchronous.
                    using (DbDataReader lDR = lDB.ExecuteReader(true).Result)
                    {
                        while (lDR.Read())
                        {
                            // Rows whose supplier is the venue's own account are skipped, which is
                            // the same condition the SQL WHERE clause applies.
                            if (lDB.SQLGetId(lDR, 10).Result != SdlCache.ActiveVenue.AccountID)
                            {
                                lObj = new JObject();
                                string lOrderNumber = lDB.SQLGetString(lDR, 0).Result;

                                // A header with a null or empty order number produces no object,
                                // because the order number keys both the detail query and the
                                // later mapping.
                                if (!string.IsNullOrEmpty(lOrderNumber))
                                {
                                    lObj["OrderNumber"] = lOrderNumber;
                                    lObj["Date"] = lDB.SQLGetDateTime(lDR, 1).Result;
                                    // DueDate copies the receipt date and Reference copies the
                                    // order number, because the query supplies no separate values
                                    // for them.
                                    lObj["DueDate"] = lObj["Date"];
                                    lObj["Reference"] = lObj["OrderNumber"];
                                    lObj["InvoiceNumber"] = lDB.SQLGetString(lDR, 2).Result;
                                    // SupplierId is the AM mapping ID (column 3), while AccID is
                                    // the local supplier account ID (column 15).
                                    lObj["SupplierId"] = lDB.SQLGetLongId(lDR, 3).Result;
                                    lObj["AccID"] = lDB.SQLGetId(lDR, 15).Result;
                                    lObj["SupplierName"] = lDB.SQLGetString(lDR, 16).Result;
                                    lObj["AccountNumber"] = lDB.SQLGetString(lDR, 9).Result;
                                    // When the supplier account has an account number, that number
                                    // replaces the name. For example, Name "Fresh Foods" with
                                    // AccountNumber "FF01" sends "FF01" as SupplierName.
                                    if (!string.IsNullOrEmpty(lObj["AccountNumber"].ToString()))
                                    {
                                        lObj["SupplierName"] = lObj["AccountNumber"];
                                    }
                                    lObj["DeliveryFee"] = lDB.SQLGetDecimal(lDR, 11).Result;
                                    // DiscountAmount is stored negated, so a discount of 20
                                    // becomes -20 and later yields a negative line.
                                    lObj["Discount"] = lDB.SQLGetDecimal(lDR, 12).Result * -1;
                                    long lPastelID = lDB.SQLGetLongId(lDR, 4).Result;
                                    // Any non-positive mapping ID becomes 0, so "ID" is 0 whenever
                                    // OM found no numeric invoice mapping.
                                    lObj["ID"] = lPastelID > 0 ? lPastelID : 0;
                                    lObj["SupplierGuid"] = lDB.SQLGetGuid(lDR, 13).Result;
                                    lObj["InternalGuid"] = lDB.SQLGetGuid(lDR, 14).Result;
                                    lObj["DeliveryFeeTax"] = lDB.SQLGetDecimal(lDR, 17).Result;
                                    lObj["DiscountIncTax"] = lDB.SQLGetBoolean(lDR, 18).Result;
                                    lObj["InvoiceTaxPerc"] = lDB.SQLGetDecimal(lDR, 7).Result;
                                    // Marks the object's amounts as tax-inclusive; each line below
                                    // still carries both the inclusive and the exclusive figure.
                                    lObj["Inclusive"] = true;

                                    lLinesObj = new JArray();

                                    // Returns one row per group of GL account, description, tax
                                    // rate and product mapping. The exclusive amount is summed as
                                    // UnitPrice × NumUnitsReceived + Discount, with nulls counted
                                    // as 0. For example, two details in one group, 2 × 10 + 0 and
                                    // 1 × 5 + (−1), sum to 24. Quotes in the order number are
                                    // doubled so it stays one SQL string literal. Mapping rows
                                    // that have a CloseID are ignored.
                                    lSQL = "SELECT D.OrderNumber,G.GLAccount,G.GLAccountDescription, D.TaxPerc, SUM((ISNULL(D.UnitPrice,0) * (ISNULL(D.NumUnitsReceived,0))) + ISNULL(D.Discount,0)),M.Pastel_InternalID,M.InternalGuid FROM SdlGoodsReceivedDetail D WITH (NOLOCK) LEFT OUTER JOIN SdlGLCodes G WITH (NOLOCK) ON G.Purchase_ProductID = D.ProductID LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON M.Purchase_ProductID=G.Purchase_ProductID AND M.CloseID IS NULL " +
                        "WHERE D.OrderNumber IS NOT NULL AND D.OrderNumber = '" + lOrderNumber.Replace("'", "''") + "' GROUP BY D.OrderNumber, G.GLAccount, G.GLAccountDescription, D.TaxPerc,M.Pastel_InternalID,M.InternalGuid";
                                    // Reusing lDB replaces the header command while the outer
                                    // reader stays open.
                                    lDB.CreateCommand(lSQL, null);
                                    lDB.SetCommandTimeout(0);
                                    using (DbDataReader _lDR = lDB.ExecuteReader(true).Result)
                                    {

                                        while (_lDR.Read())
                                        {
                                            lZeroObj = new JObject();
                                            lZeroObj["LineType"] = 1;
                                            lZeroObj["Code"] = lDB.SQLGetString(_lDR, 1).Result;
                                            lZeroObj["Description"] = lDB.SQLGetString(_lDR, 2).Result;
                                            // Quantity stays 1, so the unit price fields below
                                            // equal the group totals.
                                            lZeroObj["Quantity"] = 1;
                                            lZeroObj["SelectionId"] = lDB.SQLGetLongId(_lDR, 5).Result;
                                            lZeroObj["SelectionGuid"] = lDB.SQLGetGuid(_lDR, 6).Result;
                                            // The sum (column 4) and the tax rate (column 3) are
                                            // read as doubles through DBUtils, and the sum is then
                                            // converted to decimal.
                                            decimal lExTot = Convert.ToDecimal(DBUtils.SQLGetDouble(_lDR[4]));
                                            double lTaxPerc = DBUtils.SQLGetDouble(_lDR[3]);
                                            // The inclusive total is the exclusive total × (100 +
                                            // rate) / 100, with the factor computed in double
                                            // before the cast. For example, 24 at a rate of 15
                                            // gives 27.60.
                                            decimal lIncTot = (lExTot * (decimal)((100 + lTaxPerc) / 100));
                                            // Both totals round to 2 places with midpoints away
                                            // from zero (10.005 becomes 10.01). Tax is the
                                            // difference of the rounded values, so Total equals
                                            // Exclusive plus Tax exactly, e.g. 27.60 − 24.00 =
                                            // 3.60.
                                            lIncTot = Math.Round(lIncTot, 2, MidpointRounding.AwayFromZero);
                                            lExTot = Math.Round(lExTot, 2, MidpointRounding.AwayFromZero);
                                            lZeroObj["Total"] = lIncTot;
                                            lZeroObj["UnitPriceInclusive"] = lZeroObj["Total"];
                                            lZeroObj["Exclusive"] = lExTot;
                                            lZeroObj["UnitPriceExclusive"] = lZeroObj["Exclusive"];
                                            lZeroObj["Tax"] = lIncTot - lExTot;
                                            // These defaults describe a zero-tax line and are
                                            // replaced only when the rounded Tax is positive. For
                                            // example, 0.01 at 15 gives 0.0115, which rounds to
                                            // 0.01, so Tax is 0 and the line stays "NONE" although
                                            // the rate is non-zero. A negative group sum also
                                            // keeps the defaults.
                                            lZeroObj["TaxPercentageNonDivided"] = 0;
                                            lZeroObj["TaxPercentage"] = 0;
                                            lZeroObj["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                            lZeroObj["TaxTypeCode"] = "NONE";
                                            if ((decimal)lZeroObj["Tax"] > 0)
                                            {
                                                // TaxPercentageNonDivided keeps the rate as read
                                                // (15) and TaxPercentage holds the fraction (0.15).
                                                // getTaxTypeID receives the venue's purchases tax
                                                // item ID and the rate.
                                                lZeroObj["TaxPercentageNonDivided"] = lTaxPerc;
                                                lZeroObj["TaxPercentage"] = lTaxPerc / 100d;
                                                lZeroObj["TaxTypeId"] = getTaxTypeID(SdlCache.ActiveVenue.PastelPurchasesTaxItemID, Convert.ToDouble(lZeroObj["TaxPercentageNonDivided"]));
                                                lZeroObj["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;
                                            }
                                            lLinesObj.Add(lZeroObj);
                                        }
                                    }

                                    //delivery fee                        
                                    decimal lDeliveryFee = Math.Round(((JToken)lObj["DeliveryFee"]).GetValue<decimal>(), 2, MidpointRounding.AwayFromZero);
                                    // A delivery line is added only when the fee rounds to
                                    // something other than 0, so a fee of 0.004 adds no line. The
                                    // fee is treated as the inclusive amount.
                                    if (lDeliveryFee != 0)
                                    {
                                        // DeliveryCostTaxAmount is the tax within the fee, so
                                        // Exclusive is fee − tax; a fee of 115 with tax 15 gives
                                        // Exclusive 100.
                                        decimal lDelTaxTot = Math.Round(((JToken)lObj["DeliveryFeeTax"]).GetValue<decimal>(), 2, MidpointRounding.AwayFromZero);

                                        lZeroObj = new JObject();
                                        lZeroObj["LineType"] = 1;
                                        // The delivery line's product, GL code and description all
                                        // come from venue settings, not from detail rows.
                                        lZeroObj["Description"] = SdlCache.ActiveVenue.PastelDeliveryDescription;
                                        lZeroObj["Quantity"] = 1;
                                        lZeroObj["SelectionId"] = SdlCache.ActiveVenue.PastelDeliveryID;
                                        lZeroObj["SelectionGuid"] = SdlCache.ActiveVenue.PastelDeliveryGuid;
                                        lZeroObj["GLAccount"] = SdlCache.ActiveVenue.PastelDeliveryCode;
                                        lZeroObj["Total"] = lDeliveryFee;
                                        lZeroObj["UnitPriceInclusive"] = lZeroObj["Total"];
                                        lZeroObj["Exclusive"] = lDeliveryFee - lDelTaxTot;
                                        lZeroObj["UnitPriceExclusive"] = lZeroObj["Exclusive"];
                                        lZeroObj["Tax"] = lDelTaxTot;
                                        lZeroObj["TaxPercentageNonDivided"] = 0;
                                        lZeroObj["TaxPercentage"] = 0;
                                        lZeroObj["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                        lZeroObj["TaxTypeCode"] = "NONE";
                                        // TaxID stays -1 for an untaxed delivery line and becomes
                                        // PastelSupplierTaxID only when the line's tax is
                                        // positive.
                                        lZeroObj["TaxID"] = -1;
                                        if ((decimal)lZeroObj["Tax"] > 0)
                                        {
                                            // The rate comes from the delivery tax and fee through
                                            // SdhTransaction.calcTaxPercentage rather than from
                                            // InvoiceTaxPerc. The tax type is looked up with the
                                            // result of getSupplierTaxTypeID, whose task is waited
                                            // on with .Result.
                                            double lTaxPerc = SdhTransaction.calcTaxPercentage(lDelTaxTot, lDeliveryFee);
                                            lZeroObj["TaxPercentageNonDivided"] = lTaxPerc;
                                            lZeroObj["TaxPercentage"] = lTaxPerc / 100d;
                                            lZeroObj["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
                                            lZeroObj["TaxTypeId"] = getTaxTypeID(getSupplierTaxTypeID().Result, Convert.ToDouble(lZeroObj["TaxPercentageNonDivided"]));
                                            lZeroObj["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;

                                        }
                                        lLinesObj.Add(lZeroObj);
                                    }

                                    //Discount
                                    decimal lDiscountTot = Math.Round(((JToken)lObj["Discount"]).GetValue<decimal>(), 2, MidpointRounding.AwayFromZero);
                                    // A discount line is added only when the negated discount
                                    // rounds to a non-zero value, and the line uses the header's
                                    // InvoiceTaxPerc as its rate.
                                    if (lDiscountTot != 0)
                                    {
                                        decimal lDisTaxPercentage = ((JToken)lObj["InvoiceTaxPerc"]).GetValue<decimal>();
                                        decimal lDisIncTot = lDiscountTot;
                                        // When DiscountIncTax is true, the amount is inclusive and
                                        // SdhTaxes.CalcTax of it is removed to give the exclusive
                                        // figure. When it is false, the inclusive and exclusive
                                        // figures are both the discount and the line carries no
                                        // tax.
                                        decimal lDisExTot = ((JToken)lObj["DiscountIncTax"]).GetValue<bool>() ? lDiscountTot - SdhTaxes.CalcTax(lDiscountTot, lDisTaxPercentage) : lDiscountTot;
                                        decimal lTotTax = lDisIncTot - lDisExTot;

                                        lZeroObj = new JObject();
                                        lZeroObj["LineType"] = 1;
                                        lZeroObj["Description"] = SdlCache.ActiveVenue.PastelSupDiscDescription;
                                        lZeroObj["Quantity"] = 1;
                                        lZeroObj["SelectionId"] = SdlCache.ActiveVenue.PastelSupDiscID;
                                        lZeroObj["SelectionGuid"] = SdlCache.ActiveVenue.PastelSupDiscGuid;
                                        lZeroObj["GLAccount"] = SdlCache.ActiveVenue.PastelSupDiscCode;
                                        lZeroObj["Total"] = lDisIncTot;
                                        lZeroObj["UnitPriceInclusive"] = lZeroObj["Total"];
                                        lZeroObj["Exclusive"] = lDisExTot;
                                        lZeroObj["UnitPriceExclusive"] = lZeroObj["Exclusive"];
                                        lZeroObj["Tax"] = lTotTax;
                                        lZeroObj["TaxID"] = -1;
                                        lZeroObj["TaxPercentageNonDivided"] = 0;
                                        lZeroObj["TaxPercentage"] = 0;
                                        lZeroObj["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                        lZeroObj["TaxTypeCode"] = "NONE";
                                        // The test is != 0 rather than > 0 because a discount
                                        // line's tax comes from a negative amount, and a negative
                                        // Tax must still get the rate and tax type.
                                        if ((decimal)lZeroObj["Tax"] != 0)
                                        {
                                            lZeroObj["TaxPercentageNonDivided"] = lDisTaxPercentage;
                                            // lDisTaxPercentage is a decimal, so dividing by 100
                                            // gives the fraction; for example, 15 becomes 0.15.
                                            lZeroObj["TaxPercentage"] = lDisTaxPercentage / 100; ;
                                            lZeroObj["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
                                            lZeroObj["TaxTypeId"] = getTaxTypeID(getSupplierTaxTypeID().Result, Convert.ToDouble(lZeroObj["TaxPercentageNonDivided"]));
                                            lZeroObj["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;

                                        }
                                        lLinesObj.Add(lZeroObj);
                                    }
                                    // Lines are ordered as the grouped detail lines, then
                                    // delivery, then discount. The object joins the list only
                                    // after all its lines are attached.
                                    lObj["Lines"] = lLinesObj;
                                    pObjList.Add(lObj);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from a .Result wait or a JSON conversion, is logged
                // against the active venue and turned into a false return.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
                                     Infrastructure.Common.Enums.LordaliaLogType.ERROR,
                                     "", ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.SDK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Posts each invoice object in list order. On the first failed post or link it returns
        /// false with pMessage set, and objects earlier in the list have already been posted and
        /// linked.
        /// </summary>
        public static bool PostSupplierInvoices(List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            pMessage = "";
            JObject lObj = new JObject();
            JObject lRetObj = new JObject();

            try
            {
                foreach (JObject lObj2 in pObjList)
                {
                    string lResponse = "";
                    // What gets sent is the result of fixSageQTYBug applied to the object, and
                    // pExportID travels with the request. When the call reports failure, the
                    // response text becomes pMessage.
                    if (!getWebResponse("SupplierInvoice/Save", fixSageQTYBug(lObj2), ref lResponse, pExportID, false))
                    {
                        pMessage = lResponse;
                        return false;
                    }

                    // A successful response must be JSON with an "ID" that converts to long; a
                    // missing or non-numeric ID throws, is caught below, and the method returns
                    // false.
                    lRetObj = JObject.Parse(lResponse);

                    // The returned ID is recorded in the Pastel_InternalID field for this order
                    // number. No credit-note ID is set here, unlike in the credit-note post.
                    AddLinkStruct lAddStruct = initStruct();
                    lAddStruct.UpdateFieldName = "Pastel_InternalID";
                    lAddStruct.Pastel_InternalID = (long)lRetObj["ID"];
                    lAddStruct.OrderNumber = lObj2["OrderNumber"].ToString();

                    if (!addLink(lAddStruct))
                    {
                        pMessage = "Could not map object";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged for the active venue, and pMessage stays empty on this
                // path.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
                                     Infrastructure.Common.Enums.LordaliaLogType.ERROR,
                                     "", ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.SDK);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Builds one credit-note object per pair of order number and credit-note ID in the
        /// goods-returned detail within the export range. The matching goods-received header
        /// supplies supplier, date and fee fields. The list, message and return rules are the same
        /// as in SupplierInvoices.
        /// </summary>
        public static bool SupplierCreditNotes(bool pDoPost, ref List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            mIsPost = pDoPost;
            pMessage = "";
            var lObj = new JObject();
            var lZeroObj = new JObject();
            var lLinesObj = new JArray();
            pObjList = new List<JObject>();
            string lSQL = "";


            try
            {
                string lSharedContactsTable = SdlCache.GetSharedTableName("SdContacts");
                string lSharedAccountsTable = SdlCache.GetSharedTableName("SdAccounts");

                // The Returns CTE groups returned-detail rows by order number and credit note. It
                // applies the export range and, when posting, exludeUploaded with D.CreditNoteID.
                // The INNER JOIN keeps only headers that have returns and repeats a header once
                // per credit note. OM matches the mapping for that exact credit note, and column
                // 19 carries R.CreditNoteID.
                lSQL =
" " +
"WITH TM AS (SELECT SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TaxID=" + SdlCache.ActiveVenue.PastelSupplierTaxID.ToString() + "), " +
"Returns AS (SELECT OrderNumber,CreditNoteID FROM SdlGoodsReturnedDetail D WITH (NOLOCK) WHERE " + getIDString("D", pStartExportID, pExportID) + (pDoPost ? exludeUploaded("OrderNumber", "D.OrderNumber", "GRV_CreditNoteID", "D.CreditNoteID") : "") + " GROUP BY OrderNumber,CreditNoteID) " +
"SELECT GH.OrderNumber,DateTimeReceived,InvoiceNumber,AM.Pastel_Supplier_InternalID,OM.Pastel_InternalID,InvoiceAmount,InvTaxTotal,InvoiceTaxPerc " +
",TM.Pastel_InternalID,A.AccountNumber,GH.SupplierID,DeliveryCost,DiscountAmount,AM.InternalGuid,OM.InternalGuid,GH.SupplierID,A.Name" +
",DeliveryCostTaxAmount,DiscountIncTax,R.CreditNoteID FROM SdlGoodsReceivedHeader GH WITH (NOLOCK) LEFT JOIN TM WITH (NOLOCK) ON 1=1 INNER JOIN Returns R ON R.OrderNumber=GH.OrderNumber " +
"LEFT JOIN " + lSharedAccountsTable + " A WITH (NOLOCK) ON A.AccountID = GH.SupplierID " +
"LEFT JOIN SdlPastelMappings AM WITH (NOLOCK) ON AM." + (SdlCache.ActiveVenue.AccountingSystem == 2 ? "InternalGuid" : "Pastel_Supplier_InternalID") + " IS NOT NULL AND AM.AccountID=GH.SupplierID LEFT JOIN SdlPastelMappings OM WITH (NOLOCK) ON OM." + (SdlCache.ActiveVenue.AccountingSystem == 2 ? "InternalGuid" : "Pastel_InternalID") + " IS NOT NULL " +
"AND OM.OrderNumber=GH.OrderNumber AND OM.GRV_CreditNoteID=R.CreditNoteID WHERE GH.SupplierID IS NOT NULL AND GH.SupplierID <> " + SdlCache.ActiveVenue.AccountID.ToString() + (pAccountID > 0 ? " AND GH.SupplierID=" + pAccountID.ToString() : "");


                using (IDatabase lDB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    lDB.CreateCommand(lSQL, null);
                    lDB.SetCommandTimeout(0);
                    using (DbDataReader lDR = lDB.ExecuteReader(true).Result)
                    {
                        while (lDR.Read())
                        {
                            if (lDB.SQLGetId(lDR, 10).Result != SdlCache.ActiveVenue.AccountID)
                            {
                                lObj = new JObject();
                                string lOrderNumber = lDB.SQLGetString(lDR, 0).Result;

                                if (!string.IsNullOrEmpty(lOrderNumber))
                                {
                                    lObj["OrderNumber"] = lOrderNumber;
                                    lObj["Date"] = lDB.SQLGetDateTime(lDR, 1).Result;
                                    lObj["DueDate"] = lObj["Date"];
                                    lObj["Reference"] = lObj["OrderNumber"];
                                    lObj["InvoiceNumber"] = lDB.SQLGetString(lDR, 2).Result;
                                    lObj["SupplierId"] = lDB.SQLGetLongId(lDR, 3).Result;
                                    lObj["AccID"] = lDB.SQLGetId(lDR, 15).Result;
                                    lObj["SupplierName"] = lDB.SQLGetString(lDR, 16).Result;
                                    lObj["AccountNumber"] = lDB.SQLGetString(lDR, 9).Result;
                                    if (!string.IsNullOrEmpty(lObj["AccountNumber"].ToString()))
                                    {
                                        lObj["SupplierName"] = lObj["AccountNumber"];
                                    }
                                    lObj["DeliveryFee"] = lDB.SQLGetDecimal(lDR, 11).Result;
                                    // Delivery and discount values are copied into the object, but
                                    // no delivery or discount lines are built from them here.
                                    lObj["Discount"] = lDB.SQLGetDecimal(lDR, 12).Result * -1;
                                    long lPastelID = lDB.SQLGetLongId(lDR, 4).Result;
                                    lObj["ID"] = lPastelID > 0 ? lPastelID : 0;
                                    lObj["SupplierGuid"] = lDB.SQLGetGuid(lDR, 13).Result;
                                    lObj["InternalGuid"] = lDB.SQLGetGuid(lDR, 14).Result;
                                    lObj["DeliveryFeeTax"] = lDB.SQLGetDecimal(lDR, 17).Result;
                                    lObj["DiscountIncTax"] = lDB.SQLGetBoolean(lDR, 18).Result;
                                    // CreditNoteID keys both the detail query and the link made
                                    // after posting.
                                    lObj["CreditNoteID"] = lDB.SQLGetId(lDR, 19).Result;
                                    lObj["Inclusive"] = true;

                                    lLinesObj = new JArray();

                                    // Unlike the invoice detail query, the sum leaves out the
                                    // discount and counts NumUnitsReturned. OUTER APPLY TOP 1
                                    // picks at most one GL code and one open mapping per detail
                                    // row, so several matching rows cannot multiply the amounts.
                                    // Because of ISNULL, a detail row with a null credit note
                                    // compares as 0. The export range is applied again on D.
                                    lSQL = "SELECT D.OrderNumber,G.GLAccount,G.GLAccountDescription, D.TaxPerc, SUM((ISNULL(D.UnitPrice,0) * (ISNULL(D.NumUnitsReturned,0))))" +
                                           ",M.Pastel_InternalID,M.InternalGuid FROM SdlGoodsReturnedDetail D WITH (NOLOCK) OUTER APPLY(SELECT TOP 1 *" +
                                           " FROM SdlGLCodes G WITH (NOLOCK) WHERE G.Purchase_ProductID = D.ProductID) G OUTER APPLY(SELECT TOP 1 * FROM SdlPastelMappings M WITH (NOLOCK) " +
                                           "WHERE M.Purchase_ProductID=G.Purchase_ProductID AND M.CloseID IS NULL) M" +
                                           " WHERE D.OrderNumber IS NOT NULL AND D.OrderNumber = '" + lOrderNumber.Replace("'", "''") + "' AND ISNULL(D.CreditNoteID,0) = " + ((int)lObj["CreditNoteID"]).ToString() + " AND " + getIDString("D", pStartExportID, pExportID) + " GROUP BY D.OrderNumber, G.GLAccount, G.GLAccountDescription, D.TaxPerc,M.Pastel_InternalID,M.InternalGuid";

                                    lDB.CreateCommand(lSQL, null);
                                    lDB.SetCommandTimeout(0);
                                    using (DbDataReader _lDR = lDB.ExecuteReader(true).Result)
                                    {
                                        while (_lDR.Read())
                                        {
                                            lZeroObj = new JObject();
                                            lZeroObj["LineType"] = 1;
                                            lZeroObj["Code"] = lDB.SQLGetString(_lDR, 1).Result;
                                            lZeroObj["Description"] = lDB.SQLGetString(_lDR, 2).Result;
                                            lZeroObj["Quantity"] = 1; 
                                            lZeroObj["SelectionId"] = lDB.SQLGetLongId(_lDR, 5).Result;
                                            lZeroObj["SelectionGuid"] = lDB.SQLGetGuid(_lDR, 6).Result;
                                            decimal lExTot = Convert.ToDecimal(DBUtils.SQLGetDouble(_lDR[4]));
                                            double lTaxPerc = DBUtils.SQLGetDouble(_lDR[3]);
                                            decimal lIncTot = (lExTot * (decimal)((100 + lTaxPerc) / 100));
                                            lIncTot = Math.Round(lIncTot, 2, MidpointRounding.AwayFromZero);
                                            lExTot = Math.Round(lExTot, 2, MidpointRounding.AwayFromZero);
                                            // All three amounts are negated so the credit reverses
                                            // the invoice. For example, 100 exclusive at 15 gives
                                            // Total -115.00, Exclusive -100.00 and Tax -15.00.
                                            lZeroObj["Total"] = -lIncTot;
                                            lZeroObj["UnitPriceInclusive"] = lZeroObj["Total"];
                                            lZeroObj["Exclusive"] = -lExTot;
                                            lZeroObj["UnitPriceExclusive"] = lZeroObj["Exclusive"];
                                            lZeroObj["Tax"] = -(lIncTot - lExTot);
                                            lZeroObj["TaxPercentageNonDivided"] = 0;
                                            lZeroObj["TaxPercentage"] = 0;
                                            lZeroObj["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                            lZeroObj["TaxTypeCode"] = "NONE";
                                            // The test is != 0 so that negative credit-note tax
                                            // still gets the rate and tax type, while a zero-rate
                                            // line keeps "NONE".
                                            if ((decimal)lZeroObj["Tax"] != 0)
                                            {
                                                lZeroObj["TaxPercentageNonDivided"] = lTaxPerc;
                                                lZeroObj["TaxPercentage"] = lTaxPerc / 100d;
                                                lZeroObj["TaxTypeId"] = getTaxTypeID(SdlCache.ActiveVenue.PastelPurchasesTaxItemID, Convert.ToDouble(lZeroObj["TaxPercentageNonDivided"]));
                                                lZeroObj["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;
                                            }
                                            lLinesObj.Add(lZeroObj);
                                        }
                                    }

                                    // A credit note holds only the grouped returned lines.
                                    lObj["Lines"] = lLinesObj;
                                    pObjList.Add(lObj);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged against the active venue and the method returns false,
                // keeping the objects already added to pObjList.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
                                     Infrastructure.Common.Enums.LordaliaLogType.ERROR,
                                     "", ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.SDK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same "SupplierInvoice/Save" endpoint, list order and failure handling as
        /// PostSupplierInvoices, but it also records the credit-note ID in each link.
        /// </summary>
        public static bool PostSupplierCreditNotes(List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            pMessage = "";
            JObject lObj = new JObject();
            JObject lRetObj = new JObject();

            try
            {
                foreach (JObject lObj2 in pObjList)
                {
                    string lResponse = "";
                    // The adjusted object is sent with pExportID, and on failure the response text
                    // is returned as pMessage.
                    if (!getWebResponse("SupplierInvoice/Save", fixSageQTYBug(lObj2), ref lResponse, pExportID, false))
                    {
                        pMessage = lResponse;
                        return false;
                    }

                    // A response without a numeric "ID" throws, is caught below, and the method
                    // returns false.
                    lRetObj = JObject.Parse(lResponse);

                    AddLinkStruct lAddStruct = initStruct();
                    lAddStruct.UpdateFieldName = "Pastel_InternalID";
                    lAddStruct.Pastel_InternalID = (long)lRetObj["ID"];
                    lAddStruct.OrderNumber = lObj2["OrderNumber"].ToString();
                    // Setting GRV_CreditNoteID alongside OrderNumber gives each credit note its
                    // own link, and the credit-note header query joins OM on both values.
                    lAddStruct.GRV_CreditNoteID = (int)lObj2["CreditNoteID"];

                    if (!addLink(lAddStruct))
                    {
                        pMessage = "Could not map object";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged for the active venue and the method returns false with
                // pMessage still empty.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
                                     Infrastructure.Common.Enums.LordaliaLogType.ERROR,
                                     "", ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.SDK);
                return false;
            }

            return true;
        }

    }
}
