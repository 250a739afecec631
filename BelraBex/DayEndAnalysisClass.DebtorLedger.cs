/*
 * Builds the transaction detail rows shown under one parent row of the debtor ledger section of
 * the day-end accounting summary. DebtorLedgerPrintReportSubItems loads the recon's transactions
 * into the caller's ReportData when it is empty. It passes each transaction through
 * includeDebtorLedgerRow against the parent row's tag, then turns each kept transaction into a
 * DebtorLedgerRow. In some payment, cancellation and levy cases the amount's sign is flipped or
 * the amount is recalculated. Because ReportData is passed by ref, data loaded on one call is
 * reused by later calls for other parent rows of the same report.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System.Linq;
using Logging;
namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        # region DayEnds Accounting Summary Report

        /// <summary>
        /// Returns one sub-row per matching transaction, in the order the transactions appear in
        /// ReportData.Transactions. The parent's tag decides both which transactions match and how
        /// amounts are signed. The tag's ReconID is compared with pReconID to tell rows for the
        /// current recon from rows carried from an earlier one.
        /// </summary>
        public static List<DebtorLedgerRow> DebtorLedgerPrintReportSubItems(DebtorLedgerRow pItem, int pReconID, ref AccountingReconStruct ReportData)
        {
            var itemsCollection = new List<DebtorLedgerRow>();
            DebtorLedgerRow row;

            var tag = pItem.Tag;

            // Data is fetched only when the caller passes no transactions, and the ref assignment
            // hands the loaded data back so the next call skips the fetch. The LedgerMovements
            // output is not used here.
            if (GarletorCache.ListIsNullOrEmpty(ReportData.Transactions))
            {
                LedgerMovements LedgerMovements;
                ReportData = GarletorMonthEnds.GetDebtorLedgerReportData(pReconID, out LedgerMovements);
            }

            // The fetch above can still leave the list null or empty, in which case the method
            // returns an empty list.
            if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
            {

                for (int i = 0; i < ReportData.Transactions.Count; i++)
                {
                    
                    if (includeDebtorLedgerRow(ReportData, ReportData.Transactions[i], tag, pReconID))
                    {
                        // This starts as the stored amount; the branches below may negate or
                        // replace it before it is split into DR or CR.
                        decimal tranAmount = ReportData.Transactions[i].Amount;
                        
                        // The branches are tested in order, so a transaction with both a payment
                        // type and an expense type is treated as a payment.
                        if (ReportData.Transactions[i].PaymentTypeID > 0)
                        {
                            // Only for a Payments parent from an earlier recon: a refunded or
                            // cancelled payment is shown with its sign reversed, unless its
                            // payment type is 31.
                            if (tag.Description == "Payments" && tag.ReconID != pReconID)
                            {
                                if (ReportData.Transactions[i].PaymentTypeID != 31)
                                {
                                    if (ReportData.Transactions[i].RefundID > 0 || ReportData.Transactions[i].CancellationID > 0)
                                        tranAmount *= -1;
                                }
                            }
                            
                            row = new DebtorLedgerRow();
                            row.Header = "  " + ReportData.Transactions[i].Description;
                            row.Description = "  " + ReportData.Transactions[i].Description;
                            // The sub-row tag keeps the parent's ReconID and adds the transaction
                            // ID to the description. For example, parent "Payments" and
                            // transaction 1234 give "Payments - 1234".
                            row.Tag = new TagStruct()
                            {
                                Description = tag.Description + " - " + ReportData.Transactions[i].TransactionID.ToString(),
                                ReservationID = ReportData.Transactions[i].ReservationID,
                                AccountID = ReportData.Transactions[i].AccountID,
                                ReconID = tag.ReconID
                            };
                            // Folio stays empty for transactions not linked to a reservation
                            // (ReservationID of zero or less).
                            string Folio = string.Empty;
                            if (ReportData.Transactions[i].ReservationID > 0)
                            {
                                Folio = ReportData.Transactions[i].ReservationID.ToString();
                            }
                            row.Folio = Folio;
                            row.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");

                            // Zero and positive amounts go to CR and negative amounts go to DR, so
                            // a value of 150 fills CR and -150 fills DR, with the other column
                            // left empty.
                            if (tranAmount >= 0)
                            {
                                row.DR = string.Empty;
                                row.CR = formatStringForDayEnd(tranAmount);
                            }
                            else
                            {
                                row.DR = formatStringForDayEnd(tranAmount); ;
                                row.CR = string.Empty;
                            }

                            row.TransTypeID = tranType.DebtorContraRow;
                            // Each sub-row records its parent's tag description so it can be
                            // grouped under that parent.
                            row.SubRowDropDownName = pItem.Tag.Description;
                            
                            itemsCollection.Add(row);
                        }
                        else if (ReportData.Transactions[i].ExpenseTypeID > 0)
                        {
                            // Expense rows are built the same way as payment rows but keep the
                            // amount's sign unchanged and are marked as expense rows.
                            row = new DebtorLedgerRow();
                            row.Header = "  " + ReportData.Transactions[i].Description;
                            row.Description = "  " + ReportData.Transactions[i].Description;
                            row.Tag = new TagStruct()
                            {
                                Description = tag.Description + " - " + ReportData.Transactions[i].TransactionID.ToString(),
                                ReservationID = ReportData.Transactions[i].ReservationID,
                                AccountID = ReportData.Transactions[i].AccountID,
                                ReconID = tag.ReconID
                            };
                            string Folio = string.Empty;
                            if (ReportData.Transactions[i].ReservationID > 0)
                            {
                                Folio = ReportData.Transactions[i].ReservationID.ToString();
                            }
                            row.Folio = Folio;
                            row.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");

                            if (tranAmount >= 0)
                            {
                                row.DR = string.Empty;
                                row.CR = formatStringForDayEnd( tranAmount);
                            }
                            else
                            {
                                row.DR = formatStringForDayEnd( tranAmount); ;
                                row.CR = string.Empty;
                            }

                            row.TransTypeID = tranType.ExpensesRow;
                            
                            row.SubRowDropDownName = pItem.Tag.Description;
                     
                            itemsCollection.Add(row);
                        }
                        else
                        {
                            // Any transaction with neither a payment type nor an expense type is a
                            // normal row. Its sign is adjusted only when the parent belongs to an
                            // earlier recon.
                            row = new DebtorLedgerRow();
                            row.Header = "  " + ReportData.Transactions[i].Description;
                            row.Description = "  " + ReportData.Transactions[i].Description;
                            row.Tag = new TagStruct()
                            {
                                Description = tag.Description + " - " + ReportData.Transactions[i].TransactionID.ToString(),
                                ReservationID = ReportData.Transactions[i].ReservationID,
                                AccountID = ReportData.Transactions[i].AccountID,
                                ReconID = tag.ReconID
                            };
                            string Folio = string.Empty;
                            if (ReportData.Transactions[i].ReservationID > 0)
                            {
                                Folio = ReportData.Transactions[i].ReservationID.ToString();
                            }
                            row.Folio = Folio;
                            row.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                            
                            // For rows from the current recon (tag.ReconID equal to pReconID) the
                            // stored amount is used as it stands.
                            if (tag.ReconID < pReconID)
                            {
                                // Cancellations are handled first, then levies, then any other
                                // transaction that refundInHouseToAR accepts.
                                if (ReportData.Transactions[i].CancellationID > 0)
                                {
                                    if (refundInHouseToAR(ReportData.Transactions, ReportData.Transactions[i], pReconID, ReportData.PrevReconDate, ReportData.ReconDate))//if Cancelation is altered due to early departure maybe
                                    {
                                        // Amount and OrigTranAmount have opposite signs and Amount
                                        // is larger in size than the original. For example, Amount
                                        // 100 with OrigTranAmount -80 passes (100 > 80), and so
                                        // does Amount -100 with 80. Amount 50 with -80 fails and
                                        // is simply negated. A zero original never qualifies.
                                        if ((ReportData.Transactions[i].Amount > 0 && ReportData.Transactions[i].OrigTranAmount != 0 && (ReportData.Transactions[i].Amount > ReportData.Transactions[i].OrigTranAmount * -1)) ||
                                            (ReportData.Transactions[i].Amount < 0 && ReportData.Transactions[i].OrigTranAmount != 0 && (ReportData.Transactions[i].Amount < ReportData.Transactions[i].OrigTranAmount * -1)))
                                        {
                                            tranAmount = GetRefundAmount(ReportData.Transactions, ReportData.Transactions[i]);
                                        }
                                        else
                                        {
                                            tranAmount *= -1;
                                        }
                                    }
                                    else
                                    {
                                        tranAmount *= -1;
                                    }
                                }
                                else if (ReportData.Transactions[i].LevyID > 0)
                                {
                                    // A levy tied to a source transaction is judged by that
                                    // source's cancellation state, looked up by ID in the same
                                    // transaction list.
                                    if (ReportData.Transactions[i].LevySourceTranID > 0)
                                    {
                                        int levySourceID = ReportData.Transactions[i].LevySourceTranID;
                                        var levySourceTran = ReportData.Transactions.Find(T => T.TransactionID == levySourceID);
                                        
                                        if (refundInHouseToAR(ReportData.Transactions, levySourceTran, pReconID, ReportData.PrevReconDate, ReportData.ReconDate) &&//if Cancelation is altered due to early departure maybe
                                            ((levySourceTran.Amount > 0 && levySourceTran.OrigTranAmount != 0 && (levySourceTran.Amount > levySourceTran.OrigTranAmount * -1)) ||
                                             (levySourceTran.Amount < 0 && levySourceTran.OrigTranAmount != 0 && (levySourceTran.Amount < levySourceTran.OrigTranAmount * -1))))
                                        {
                                            // The test above is made on the source transaction,
                                            // but the refund amount is worked out from the levy
                                            // transaction itself.
                                            tranAmount = GetRefundAmount(ReportData.Transactions, ReportData.Transactions[i]);
                                        }
                                        else if (levySourceTran.TransactionID > 0)
                                        {
                                            // The source passed refundInHouseToAR but failed the
                                            // amount test, so the levy is only negated. If
                                            // refundInHouseToAR rejects the source, the levy keeps
                                            // its sign.
                                            if (refundInHouseToAR(ReportData.Transactions, levySourceTran, pReconID, ReportData.PrevReconDate, ReportData.ReconDate))
                                            {
                                                tranAmount *= -1;
                                            }
                                        }
                                    }
                                    else if (refundInHouseToAR(ReportData.Transactions, ReportData.Transactions[i], pReconID, ReportData.PrevReconDate, ReportData.ReconDate) && tag.ReconID < pReconID)
                                    {
                                        tranAmount *= -1;
                                    }
                                }
                                else if (refundInHouseToAR(ReportData.Transactions, ReportData.Transactions[i], pReconID, ReportData.PrevReconDate, ReportData.ReconDate) && tag.ReconID < pReconID)
                                {
                                    tranAmount *= -1;
                                }
                            }

                            if (tranAmount >= 0)
                            {
                                row.DR = string.Empty;
                                row.CR = formatStringForDayEnd(tranAmount);
                            }
                            else
                            {
                                row.DR = formatStringForDayEnd(tranAmount); 
                                row.CR = string.Empty;
                            }

                            // Normal rows use the same DR/CR split as the other row types, applied
                            // to the possibly adjusted amount.
                            row.TransTypeID = tranType.Normal;
                            row.SubRowDropDownName = pItem.Tag.Description;
                           
                            itemsCollection.Add(row);
                        }
                    }    
                }
            }
            // The list is empty when no transaction matched the tag.
            return itemsCollection;
        }

        /// <summary>
        /// The tag kinds are tested in order: sales section, expense section, payments, deposits
        /// applied, refunds. The first kind that matches decides the result, and a tag of none of
        /// these kinds returns false. For the current recon each kind accepts one section number
        /// (3, 4, 7 or 8). For an earlier recon it accepts sections 5 or 6, except deposits, which
        /// always need section 1.
        /// </summary>
        private static bool includeDebtorLedgerRow(AccountingReconStruct pReportData, AccountingTransStruct pTran, TagStruct tag, int pReconID)
        {
            if (tag.IsSalesSection)
            {
                if (tag.ReconID == pReconID)
                {
                    // Sales rows from an earlier recon must also pass transIsSales; rows from the
                    // current recon need only be in section 3.
                    return pTran.Section == 3;
                }
                else
                {
                    return transIsSales(pTran) && (pTran.Section == 5 || pTran.Section == 6);
                }
            }
            else if (tag.IsExpenseSection) //Expenses
            {
                if (tag.ReconID == pReconID)
                {
                    return pTran.Section == 4;
                }
                else
                {
                    return isExpenses(pTran) && (pTran.Section == 5 || pTran.Section == 6);
                }
            }
            else if (tag.Description == "Payments" || tag.Description == "Payments Adjustments")
            {
                // "Payments" takes only non-reversals and "Payments Adjustments" takes only
                // reversals. For example, a reversal under "Payments" compares true with true and
                // is dropped. Refunds are left to the refund tags.
                if (pTran.IsReversal == (tag.Description == "Payments")) return false;
                if (pTran.IsReFund) return false;
                // Transactions without a payment type are never payments or payment adjustments.
                if (pTran.PaymentTypeID <= 0) return false;

                if (tag.ReconID == pReconID)
                {
                    return pTran.Section == 7;
                }
                else
                {
                    return pTran.Section == 5 || pTran.Section == 6;
                }
            }
            else if (tag.DepositsApplied)
            {
                // Deposits are matched only from section 1 and only when linked to a reservation,
                // whatever the recon.
                if (pTran.Section != 1) return false;
                if (pTran.ReservationID <= 0) return false;
                // A tag whose description contains "Adjustments" keeps only positive amounts, and
                // any other deposits tag keeps only zero or negative amounts.
                if (tag.Description.Contains("Adjustments") != (pTran.Amount > 0)) return false;
				return true;
            }
            else if (tag.Description == "Refunds" || tag.Description == "Refunds Adjustments")
            {
                // This mirrors the payments rule: "Refunds" takes non-reversals, "Refunds
                // Adjustments" takes reversals, and the transaction must be a refund with a
                // payment type.
                if (pTran.IsReversal == (tag.Description == "Refunds")) return false;
                if (!pTran.IsReFund) return false;
                if (pTran.PaymentTypeID <= 0) return false;

                if (tag.ReconID == pReconID)
                {
                    return pTran.Section == 8;
                }
                else
                {
                    return pTran.Section == 5 || pTran.Section == 6;
                }
            }


            else
            {
                // A tag matching none of the kinds above produces no sub-rows at all.
                return false;
            }
        }

        /// <summary>
        /// This overload covers a single recon. It passes pReconID in both recon positions of the
        /// fuller overload and passes the other arguments unchanged.
        /// </summary>
        public static AccountingSummaryExportModel AccountingSummaryExportPrintReport(AccountingExportStruct ReportData,
                                       int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres = false)
        {
            return AccountingSummaryExportPrintReport(ReportData, pReconID, pReconID, AccountingType, pDisplayRevCentres);
        }
        #endregion
    }
}
