/*
 * Builds supplier-invoice JSON objects from goods-received (GRV) invoice data and, when posting,
 * sends each one to the accounting web service and records the returned ID. SupplierInvoicesNew
 * checks a venue exclusion flag and exports products if matching GRV detail rows exist. It then
 * builds, for each invoice with details, a header plus one line per detail and optional
 * delivery-fee and supplier-discount lines. The string overload of getSageID looks up an existing
 * mapping so that already-mapped Pastel invoices are left out when posting. All work reads shared
 * venue settings from SdlCache.ActiveVenue, and nothing is posted until every invoice object has
 * been built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseInterface = DatabaseHandlers.DatabaseInterface;
using AutoMapper;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns the first Pastel_InternalID in SdlPastelMappings whose pFieldName column equals
        /// any of the given ids and whose CloseID equals pCloseID. It returns 0 when no row
        /// matches, on an exception, or when the venue uses None, Sage, QBO or Xero.
        /// </summary>
        private static async Task<long> getSageID(List<int> pTransactions, string pFieldName, int pCloseID)
        {
            // Starts at 0 so every early return and the not-found case both yield 0.
            long sageID = 0;

            #region No accounting system selected
            // For these four accounting systems no query is run at all.
            if (SdlCache.ActiveVenue.AccountingSystem == (int)LordaliaAccountingType.None
                || SdlCache.ActiveVenue.AccountingSystem == (int)LordaliaAccountingType.Sage
                || SdlCache.ActiveVenue.AccountingSystem == (int)LordaliaAccountingType.QBO
                || SdlCache.ActiveVenue.AccountingSystem == (int)LordaliaAccountingType.Xero)
            {
                return sageID;
            }
            #endregion

            try
            {
                #region Build transaction string
                string transactionString = string.Empty;
                // Joins the ids with " , ", so [4, 9, 12] becomes "4 , 9 , 12" and the query reads
                // IN (4 , 9 , 12).
                for (int i = 0; i < pTransactions.Count; i++)
                {
                    if (!string.IsNullOrEmpty(transactionString))
                    {
                        transactionString += " , ";
                    }
                    transactionString += pTransactions[i];
                }

                // An empty list would produce "IN ()", which SQL Server rejects, so 0 is returned
                // before any query is built.
                if (string.IsNullOrEmpty(transactionString))
                {
                    return sageID;
                }
                #endregion

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string sql = "SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) ";
                    // pFieldName is inserted as a column name, so callers must pass an existing
                    // column of SdlPastelMappings.
                    sql += "WHERE SdlPastelMappings." + pFieldName + " IN (" + transactionString + ") ";
                    sql += "AND CloseID=" + pCloseID;
                    DB.CreateCommand(sql);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first row is read; TOP 1 already limits the result to one row.
                        if (await SQLdta.ReadAsync())
                        {
                            sageID = await DB.SQLGetLongId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Errors are logged and swallowed, so the caller receives whatever value sageID
                // held at that point.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SageIntegration, "", err);
            }

            // Negative stored IDs are reported as 0, so callers can treat any value of 0 or less
            // as "no mapping".
            return sageID < 0 ? 0 : sageID;
        }

        /// <summary>
        /// Looks up the Pastel_InternalID whose pFieldName column equals pValue, restricted by
        /// credit-note ID. It returns -1 when the accounting system is None, Sage, QBO or Xero,
        /// because that early return skips the clamp at the end. It returns 0 when no row matches
        /// or an error occurs, and the mapped ID otherwise.
        /// </summary>
        private static async Task<long> getSageID(string pValue, string pFieldName, int pGRVCreditNoteID = -1)
        {
            // -1 marks "not looked up or not found"; the final clamp turns the not-found case into
            // 0.
            long sageID = -1;

            #region No accounting system selected
            if (SdlCache.ActiveVenue.AccountingSystem == (int)LordaliaAccountingType.None
                || SdlCache.ActiveVenue.AccountingSystem == (int)LordaliaAccountingType.Sage
                || SdlCache.ActiveVenue.AccountingSystem == (int)LordaliaAccountingType.QBO
                || SdlCache.ActiveVenue.AccountingSystem == (int)LordaliaAccountingType.Xero)
            {
                return sageID;
            }
            #endregion

            try
            {
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    //It is possible to have an invoice and a credit note with the same Invoice number, need to handle this situation
                    string sql = "SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings." + pFieldName + " = '" + (pValue ?? "").Replace("'", "''") + "' AND GRV_CreditNoteID" + (pGRVCreditNoteID > 0 ? string.Format("={0}",pGRVCreditNoteID) : " IS NULL");
                    // Single quotes in pValue are doubled, so O'Brien becomes 'O''Brien', and null
                    // becomes ''. A pGRVCreditNoteID above 0 adds "GRV_CreditNoteID=<id>"; the
                    // default -1 adds "IS NULL", so only mappings without a credit note are
                    // matched.
                    DB.CreateCommand(sql);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // Only the first row is read.
                            sageID = await DB.SQLGetLongId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Errors are logged and swallowed; sageID is still -1 or the value read, and the
                // clamp below applies.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SageIntegration, "", err);
            }

            // A -1 left over from a failed or empty query becomes 0.
            return sageID < 0 ? 0 : sageID;
        }

        /// <summary>
        /// Returns true on success or when GRVs are excluded, and false with pMessage set on
        /// failure. pObjList is replaced with the invoices built. With pDoPost false, no products
        /// are exported, nothing is posted, and every invoice with details is built, whether or not
        /// it is already mapped.
        /// </summary>
        public static bool SupplierInvoicesNew(AccountingPostData pData, List<PastelMapping> pMappings, AccountingExportStruct pReportData, ref List<JObject> pObjList, out string pMessage, bool pDoPost = true)
        {
            pMessage = "";
            
            // Returns before pObjList is reassigned, so in this case the caller's list is left as
            // it was.
            if (SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
            {
                return true;
            }
            
            JObject dataObject = new JObject();
            JObject returnObject = new JObject();
            // A fresh list is created, so anything the caller passed in is discarded.
            pObjList = new List<JObject>();

            try
            {
                string productMapString = "";
                string GLMapString = "";

                //PastelMapping query string only works because we export each GR individually
                #region Build query string
                productMapString += "((SdlGLCodes.Purchase_ProductID IS NOT NULL) AND (SdlGLCodes.Purchase_ProductID = SdlGoodsReceivedDetail.ProductID))";
                // GLMapString is the condition used inside the NOT IN subquery below;
                // productMapString joins GL codes to detail rows by product.
                GLMapString += "((SdlGLCodes.Purchase_ProductID IS NULL) AND (SdlPastelMappings.Purchase_ProductID = SdlGLCodes.Purchase_ProductID))";

                // This fragment follows the table name passed to DBUtils.Exists. It drops detail
                // rows with no supplier, rows whose supplier is the venue's own account, and rows
                // whose GL account is the one returned by the subquery.
                string sqlQuery = " LEFT OUTER JOIN SdlGLCodes WITH (NOLOCK) ON " + productMapString +
                                  " INNER JOIN SdlGoodsReceivedHeader WITH (NOLOCK) ON SdlGoodsReceivedHeader.OrderNumber = SdlGoodsReceivedDetail.OrderNumber " +
                                  "WHERE SupplierID IS NOT NULL AND SupplierID <> " + SdlCache.ActiveVenue.AccountID + " AND SdlGLCodes.GLAccount NOT IN " +
                                  "(SELECT TOP 1 GLAccount FROM SdlPastelMappings WITH (NOLOCK) WHERE (" + GLMapString +
                                  ") AND CloseID IS NOT NULL ORDER BY SdlPastelMappings.CategoryID,SdlPastelMappings.SubCategoryID) AND SdlGoodsReceivedHeader.OrderNumber IS NOT NULL";

                // Picks the header column that ties a GRV to this export: Sales uses
                // Pastel_ExportID, Void uses MonthEndID and SalesRecon uses SalesReconID. Any
                // other type adds no export filter.
                switch (pData.ReportAccountingType)
                {
                    case ReportAccountingType.Sales:
                        sqlQuery = sqlQuery + " AND SdlGoodsReceivedHeader.Pastel_ExportID = " + pData.ExportID;
                        break;

                    case ReportAccountingType.Void:
                        sqlQuery = sqlQuery + " AND SdlGoodsReceivedHeader.MonthEndID = " + pData.ExportID;
                        break;

                    case ReportAccountingType.SalesRecon:
                        sqlQuery = sqlQuery + " AND SdlGoodsReceivedHeader.SalesReconID = " + pData.ExportID;
                        break;
                }
                #endregion

                if (pDoPost)
                {
                    // .Result blocks on the asynchronous check, so this method runs synchronously.
                    if (DBUtils.Exists("SdlGoodsReceivedDetail", sqlQuery).Result)
                    {
                        //Export product to active venue
                        JArray objArray = new JArray();
                        // Products are exported first; if that fails, no invoice is built or
                        // posted.
                        if (!Products(ref objArray, ref pMessage, true))
                        {
                            // Products' own message is kept when it set one; otherwise a default
                            // message is used.
                            if (string.IsNullOrEmpty(pMessage))
                            {
                                pMessage = "Could not map GRV products";
                            }
                            return false; // Couldn't map product... Nothing should export until products are mapped on accounting system, okay?
                        }
                    }
                }

                #region Build Pastel Request
                // Invoices whose Details list is null or empty produce no object.
                for (int i = 0; i < pReportData.GRVInvoices.Count; i++)
                {
                    if (!SdlCache.ListIsNullOrEmpty(pReportData.GRVInvoices[i].Details))
                    {
                        //Build Dota Object
                        returnObject = new JObject();
                        // The GRV Reference fills both "OrderNumber" and "Reference", while the
                        // GRV OrderNumber fills "InvoiceNumber".
                        returnObject["OrderNumber"] = pReportData.GRVInvoices[i].Reference;
                        returnObject["Date"] = pReportData.GRVInvoices[i].InvoiceDate;
                        // The due date is the invoice date.
                        returnObject["DueDate"] = returnObject["Date"];
                        returnObject["Reference"] = returnObject["OrderNumber"];
                        returnObject["InvoiceNumber"] = pReportData.GRVInvoices[i].OrderNumber;
                        // Supplier ID and GUID lookups are awaited synchronously through .Result.
                        returnObject["SupplierId"] = getSupplierInternalID(pReportData.GRVInvoices[i].SupplierID, pReportData.GRVInvoices[i].AccID).Result;
                        returnObject["SupplierGuid"] = getInternalGUID("AccountID", pReportData.GRVInvoices[i].AccID.ToString(), true).Result;
                        returnObject["SupplierName"] = pReportData.GRVInvoices[i].SupplierName;
                        returnObject["AccountNumber"] = pReportData.GRVInvoices[i].SupplierCode;
                        //We don't need the below if use changes it in Sage
                        if (!string.IsNullOrEmpty(returnObject["AccountNumber"].ToString()))
                        {
                            // When a supplier code exists, it replaces the supplier name.
                            returnObject["SupplierName"] = returnObject["AccountNumber"];
                        }
                        returnObject["DeliveryFee"] = pReportData.GRVInvoices[i].DeliveryFee;
                        returnObject["Discount"] = pReportData.GRVInvoices[i].Discount;

                        // Uses the default credit-note ID, so only the invoice mapping
                        // (GRV_CreditNoteID IS NULL) is found. The result is -1 for None, Sage,
                        // QBO or Xero, 0 when not mapped, and the mapped ID otherwise.
                        long orderNum = getSageID(pReportData.GRVInvoices[i].Reference, "OrderNumber").Result;

                        //Check if the data has already been mapped somewhere
                        if (!pDoPost || SdlCache.ActiveVenue.AccountingSystem != (int)LordaliaAccountingType.Pastel || orderNum <= 0) //If sage ID return > 0... it already exists
                        {
                            // The invoice is built when only building, when the system is not
                            // Pastel, or when no mapping exists. ID carries any positive existing
                            // mapping; 0 and -1 both become 0.
                            returnObject["ID"] = Convert.ToInt64(orderNum > 0 ? orderNum : 0);
                            returnObject["InternalGuid"] = getInternalGuid(pReportData.GRVInvoices[i].Reference, "OrderNumber").Result;
                            // Line totals below are sent tax-inclusive.
                            returnObject["Inclusive"] = true;

                            JArray lineArray = new JArray();
                            for (int x = 0; x < pReportData.GRVInvoices[i].Details.Count; x++)
                            {
                                // Mappings are matched only by Purchase_ProductID; a detail with
                                // ProductID 0 or below never matches.
                                List<PastelMapping> pastelJob = pMappings.Where(M => {
                                    if (pReportData.GRVInvoices[i].Details[x].ProductID > 0)
                                    {
                                        //Is mapped to a product on Accounting System
                                        if (M.Purchase_ProductID == pReportData.GRVInvoices[i].Details[x].ProductID)
                                        {
                                            return true;
                                        }
                                    }
                                    return false;
                                }).ToList();

                                // One unmatched detail aborts the whole export. Invoices already
                                // added stay in pObjList, but nothing is posted.
                                if (SdlCache.ListIsNullOrEmpty(pastelJob))
                                {
                                    pMessage = "Could not post data, GlAccount not mapped to accounting system";
                                    return false;
                                }

                                // Net quantity is units received minus units returned on the GRV
                                // itself.
                                decimal QTY = pReportData.GRVInvoices[i].Details[x].UnitsReceived - pReportData.GRVInvoices[i].Details[x].UnitsReturned;

                                if (pReportData.GRVCreditNotes != null && pReportData.GRVCreditNotes.Count > 0)
                                {
                                    //Obviously the credit notes and GRV have the data coming from the SdlGoodsReceivedHeader
                                    for (int b = 0; b < pReportData.GRVCreditNotes.Count; b++)
                                    {
                                        // Only the first credit note with the same OrderNumber is
                                        // used, because of the break below. Its returned units for
                                        // the same GoodsID are added back; for example, received
                                        // 10 and returned 2 with a matching credit note for 2
                                        // gives 8 + 2 = 10.
                                        if (pReportData.GRVCreditNotes[b].OrderNumber == pReportData.GRVInvoices[i].OrderNumber) //The GRV and the credit note have the same accounting Invoice number
                                        {
                                            for (int c = 0; c < pReportData.GRVCreditNotes[b].Details.Count; c++)
                                            {
                                                if (pReportData.GRVCreditNotes[b].Details[c].GoodsID == pReportData.GRVInvoices[i].Details[x].GoodsID)
                                                {
                                                    QTY += pReportData.GRVCreditNotes[b].Details[c].UnitsReturned;
                                                }
                                            }

                                            break;
                                        }
                                    }
                                }
                                // Example: UnitPrice 12.50, QTY 10 and Discount -5 give exc 120;
                                // with TaxPercentage 15, inc = 120 × 1.15 = 138.00 and Tax is
                                // 18.00.
                                decimal exc = pReportData.GRVInvoices[i].Details[x].UnitPrice * QTY + pReportData.GRVInvoices[i].Details[x].Discount;
                                decimal inc = exc * (decimal)((100.0 + pReportData.GRVInvoices[i].Details[x].TaxPercentage) / 100.0);
                                // inc is computed from the unrounded exc, then both are rounded,
                                // so Tax is the difference of rounded values. For example, exc
                                // 10.005 gives inc 11.50575, which rounds to 11.51; exc rounds to
                                // 10.01 and Tax becomes 1.50.
                                inc = Math.Round(inc, 2, MidpointRounding.AwayFromZero);
                                exc = Math.Round(exc, 2, MidpointRounding.AwayFromZero);

                                dataObject = new JObject();
                                dataObject["LineType"] = (int)SdlDotaLineType.StockItem;
                                dataObject["Description"] = pastelJob[0].GLAccountDescription;
                                // The whole line amount is sent as one unit, so unit prices equal
                                // the line totals.
                                dataObject["Quantity"] = 1;
                                dataObject["SelectionId"] = pastelJob[0].Pastel_InternalID;
                                dataObject["SelectionGuid"] = pastelJob[0].InternalGuid;
                                dataObject["GLAccount"] = pastelJob[0].GLAccount;
                                dataObject["Total"] = inc;
                                dataObject["UnitPriceInclusive"] = dataObject["Total"];
                                dataObject["Exclusive"] = exc;
                                dataObject["UnitPriceExclusive"] = dataObject["Exclusive"];
                                dataObject["Tax"] = inc - exc;
                                // Zero-tax defaults, replaced below only when Tax is positive.
                                dataObject["TaxPercentageNonDivided"] = 0;
                                dataObject["TaxPercentage"] = 0;
                                dataObject["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                dataObject["TaxTypeCode"] = "NONE";
                                dataObject["TaxID"] = -1;

                                // Lines with zero or negative tax keep the zero-tax settings.
                                if ((decimal)dataObject["Tax"] > 0)//if there is tax on the POSLine
                                {
                                    dataObject["TaxPercentageNonDivided"] = pReportData.GRVInvoices[i].Details[x].TaxPercentage;
                                    // Stored as a fraction: 15 becomes 0.15.
                                    dataObject["TaxPercentage"] = pReportData.GRVInvoices[i].Details[x].TaxPercentage / 100.0;
                                    dataObject["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
                                    // The tax type is resolved from the supplier tax type and the
                                    // percentage.
                                    dataObject["TaxTypeId"] = getTaxTypeID(getSupplierTaxTypeID().Result, Convert.ToDouble(dataObject["TaxPercentageNonDivided"]));
                                    dataObject["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;
                                }

                                lineArray.Add(dataObject);
                            }
                            // A delivery line is added only when the rounded fee is non-zero. The
                            // fee is treated as tax-inclusive: a fee of 115.00 with tax of 15.00
                            // gives Exclusive 100.00.
                            decimal delFee = Math.Round(pReportData.GRVInvoices[i].DeliveryFee, 2, MidpointRounding.AwayFromZero);
                            if (delFee != 0)
                            {
                                decimal delTax = Math.Round(pReportData.GRVInvoices[i].DeliveryFeeTax, 2, MidpointRounding.AwayFromZero);
                                dataObject = new JObject();
                                dataObject["LineType"] = (int)SdlDotaLineType.StockItem;
                                dataObject["Description"] = SdlCache.ActiveVenue.PastelDeliveryDescription;
                                dataObject["Quantity"] = 1;
                                dataObject["SelectionId"] = SdlCache.ActiveVenue.PastelDeliveryID;
                                dataObject["SelectionGuid"] = SdlCache.ActiveVenue.PastelDeliveryGuid;
                                dataObject["GLAccount"] = SdlCache.ActiveVenue.PastelDeliveryCode;
                                dataObject["Total"] = delFee;
                                dataObject["UnitPriceInclusive"] = dataObject["Total"];
                                dataObject["Exclusive"] = delFee - delTax;
                                dataObject["UnitPriceExclusive"] = dataObject["Exclusive"];
                                dataObject["Tax"] = delTax;
                                dataObject["TaxPercentageNonDivided"] = 0;
                                dataObject["TaxPercentage"] = 0;
                                dataObject["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                dataObject["TaxTypeCode"] = "NONE";
                                dataObject["TaxID"] = -1;

                                if ((decimal)dataObject["Tax"] > 0)//if there is tax on the POSLine
                                {
                                    // The rate is derived from the delivery tax and fee amounts
                                    // rather than read from the invoice.
                                    double tax = SdhTransaction.calcTaxPercentage(delTax, delFee);

                                    dataObject["TaxPercentageNonDivided"] = tax;
                                    dataObject["TaxPercentage"] = tax / 100;
                                    dataObject["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
                                    dataObject["TaxTypeId"] = getTaxTypeID(getSupplierTaxTypeID().Result, Convert.ToDouble(dataObject["TaxPercentageNonDivided"]));
                                    dataObject["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;
                                }

                                lineArray.Add(dataObject);
                            }
                            decimal supDisc = Math.Round(pReportData.GRVInvoices[i].Discount, 2, MidpointRounding.AwayFromZero);
                            if (supDisc != 0)
                            {
                                decimal taxPerc = pReportData.GRVInvoices[i].TaxPerc;
                                decimal exclusive = supDisc;
                                // When DiscountIncTax is set, "inclusive" holds the discount minus
                                // its tax; otherwise it equals the discount and tax is 0. The full
                                // discount goes to Total and the net amount goes to Exclusive.
                                decimal inclusive = pReportData.GRVInvoices[i].DiscountIncTax ? supDisc - SdhTaxes.CalcTax(supDisc, taxPerc) : supDisc;
                                decimal tax = exclusive - inclusive;

                                dataObject = new JObject();
                                dataObject["LineType"] = (int)SdlDotaLineType.StockItem;
                                dataObject["Description"] = SdlCache.ActiveVenue.PastelSupDiscDescription;
                                dataObject["Quantity"] = 1;
                                dataObject["SelectionId"] = SdlCache.ActiveVenue.PastelSupDiscID;
                                dataObject["SelectionGuid"] = SdlCache.ActiveVenue.PastelSupDiscGuid;
                                dataObject["GLAccount"] = SdlCache.ActiveVenue.PastelSupDiscCode;
                                dataObject["Total"] = exclusive;
                                dataObject["UnitPriceInclusive"] = dataObject["Total"];
                                dataObject["Exclusive"] = inclusive;
                                dataObject["UnitPriceExclusive"] = dataObject["Exclusive"];
                                dataObject["Tax"] = tax;
                                dataObject["TaxID"] = -1;
                                dataObject["TaxPercentageNonDivided"] = 0;
                                dataObject["TaxPercentage"] = 0;
                                dataObject["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                dataObject["TaxTypeCode"] = "NONE";

                                // Unlike the other two line types, this uses != 0, so negative tax
                                // on a negative discount still gets the tax fields.
                                if ((decimal)dataObject["Tax"] != 0)
                                {
                                    dataObject["TaxPercentageNonDivided"] = taxPerc;
                                    dataObject["TaxPercentage"] = taxPerc / 100;
                                    dataObject["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
                                    dataObject["TaxTypeId"] = getTaxTypeID(getSupplierTaxTypeID().Result, Convert.ToDouble(dataObject["TaxPercentageNonDivided"]));
                                    dataObject["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;
                                }

                                lineArray.Add(dataObject);
                            }
                            // Lines are attached, and the invoice is added even when it has no
                            // delivery or discount line.
                            returnObject["Lines"] = lineArray;

                            pObjList.Add(returnObject);
                        }
                    }
                }
                #endregion

                // For Sage, the objects are returned in pObjList but not posted here.
                if (pDoPost && SdlCache.ActiveVenue.AccountingSystem != (int)LordaliaAccountingType.Sage)
                {
                    foreach (JObject invObj in pObjList)
                    {
                        string reponseMessage = "";

                        //Posts the data, returns the result in the reponseMessage
                        if (!getWebResponse("SupplierInvoice/Save", fixSageQTYBug(invObj), ref reponseMessage, pData.ExportID, false))
                        {
                            // The first failed post stops the loop; invoices posted earlier in
                            // this loop remain posted and linked.
                            pMessage = reponseMessage;
                            return false;
                        }

                        //Save Link
                        returnObject = JObject.Parse(reponseMessage);
                        // The response is parsed as JSON. Its ID is linked to the object's
                        // OrderNumber, which holds the GRV Reference, by updating
                        // Pastel_InternalID.
                        AddLinkStruct link = initStruct();
                        link.Pastel_InternalID = (long)returnObject["ID"];
                        link.UpdateFieldName = "Pastel_InternalID";
                        link.OrderNumber = invObj["OrderNumber"].ToString();
                        
                        if (!addLink(link)) { pMessage = "Could not map object"; return false; }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including failures inside .Result calls, is logged and reported
                // through pMessage with a false result.
                pMessage = ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SageIntegration, "", ex);
                return false;
            }

            return true;
        }
    }
}
