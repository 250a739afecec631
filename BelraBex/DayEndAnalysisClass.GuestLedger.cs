/*
 * Builds the guest ledger day-end report as rows of labels and signed debit/credit strings, and
 * builds the detail rows shown under a chosen summary row. GuestLedgerPrintReport walks the
 * transactions of an AccountingReconStruct once per section. It sums each section by Section code
 * and amount sign, then adds a total, a movement and a closing balance. The same sums are returned
 * through LedgerMovements. GuestLedgerPrintReportSubItems reads the Tag that the summary put on a
 * row to choose the matching transactions. It uses the predicate helpers below rather than Section
 * codes, and links each detail row back to its parent through SubRowDropDownName.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Returns the summary rows and also fills pMovements with a (debit, credit) pair for each
        /// section, plus the net movement. Amounts keep their sign: the debit column collects
        /// negative sums and the credit column collects non-negative ones, except the debtor
        /// transfer row, which is split by Section code. The Tag set on each row is what
        /// GuestLedgerPrintReportSubItems later matches on, so its Description text and flags must
        /// stay in step with that method.
        /// </summary>
        public static GuestLedgerModel GuestLedgerPrintReport(AccountingReconStruct pReportData, int pReconID, out LedgerMovements pMovements, bool pCheckMinReconID = true)
        {
            pMovements = new LedgerMovements();
            List<GuestLedgerRow> _mWorkList = new List<GuestLedgerRow>();
            GuestLedgerLabel _mLabels = new GuestLedgerLabel();
            _mLabels.Date = pReportData.ReconDate.ToString("dd/MM/yyyy");
            // A recon id of -2 is shown as 0 in the label; any other id is shown as given.
            _mLabels.GuestLabel = (pReconID == -2 ? 0 : pReconID).ToString();
            // Running signed sums of every amount put in the DR and CR columns; Movement is their
            // plain sum, not a difference, because debits arrive already negative.
            decimal _totalDr = 0, _totalCr = 0;
            GuestLedgerRow _mWorkRow = new GuestLedgerRow();

            // 1. Opening Row
            _mWorkRow.Header = "Opening Balance";
            _mWorkRow.Description = "Opening Balance";
            // RowNumber marks a fixed layout slot rather than a position in the list: spacer rows
            // take 2, 4, 8, 14, 16 and 18, and every payment type reuses 10 and 11.
            _mWorkRow.RowNumber = 1;
            TagStruct _mTag = new TagStruct();
            _mTag.Description = "Opening Balance";
            _mWorkRow.Tag = _mTag;
            _mWorkRow.FontBold = true;
            _mWorkRow.Folio = string.Empty;
            _mWorkRow.EffectiveDate = string.Empty;
            // A positive opening balance goes to CR; zero or negative goes to DR, so an opening of
            // -250 shows -250 under DR and an opening of 0 shows a formatted zero under DR.
            if (pReportData.InHouseLedgerOpening > 0)
            {
                _mWorkRow.DR = string.Empty;
                _mWorkRow.CR = formatStringForDayEnd(pReportData.InHouseLedgerOpening);
            }
            else
            {
                _mWorkRow.DR = formatStringForDayEnd(pReportData.InHouseLedgerOpening);
                _mWorkRow.CR = string.Empty;
            }
            _mWorkList.Add(_mWorkRow);

            // Spacer row: only RowNumber and FontBold are set, and it carries no Tag description
            // or amounts.
            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.RowNumber = 2;
            _mWorkRow.FontBold = true;
            _mWorkList.Add(_mWorkRow);

            // 2. Transfer to debtors
            decimal _workingGross = 0, _workingTax = 0;
            if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    // transTransfToDebtorsAR matches Section 5 or 6 only. Section 5 amounts go to
                    // the CR sum and Section 6 amounts to the DR sum, whatever their sign. For
                    // example, Section 6 amounts of -120 and -80 with a Section 5 amount of 30
                    // give DR -200 and CR 30.
                    if (transTransfToDebtorsAR(pReportData.Transactions, pReportData.Transactions[i], pReconID, pReportData.PrevReconDate, pReportData.ReconDate))
                    {
                        if (pReportData.Transactions[i].Section == 5)
                        {
                            _workingTax += pReportData.Transactions[i].Amount;
                        }
                        else
                        {
                            _workingGross += pReportData.Transactions[i].Amount;
                        }
                    }
                }
            }
            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.Header = "Transfered to Debtors (AR)";
            _mWorkRow.Description = "Transfered to Debtors (AR)";
            _mWorkRow.RowNumber = 3;
            _mTag = new TagStruct();
            _mTag.Description = "Transfered to Debtors (AR)";
            _mWorkRow.Tag = _mTag;
            _mWorkRow.Folio = string.Empty;
            _mWorkRow.EffectiveDate = string.Empty;
            _mWorkRow.FontBold = false;
            _mWorkRow.DR = formatStringForDayEnd(_workingGross);
            _mWorkRow.CR = formatStringForDayEnd(_workingTax);
            _mWorkList.Add(_mWorkRow);
            // Like the other movement pairs, Key holds the DR figure and Value holds the CR
            // figure.
            pMovements.TransfToDebtors = new KeyValuePair<decimal, decimal>(_workingGross, _workingTax);
            _totalDr += _workingGross;
            _totalCr += _workingTax;

            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.RowNumber = 4;
            _mWorkRow.FontBold = true;
            _mWorkList.Add(_mWorkRow);

            #region Sales
            decimal _sectOneGross = 0, _sectOneTax = 0;
            if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    // Section 3 is split by sign: non-negative amounts go to CR and negative ones
                    // to DR. Amounts of 300, 150 and -40 give CR 450 and DR -40, which add 450 to
                    // _totalCr and -40 to _totalDr.
                    if (pReportData.Transactions[i].Section == 3)
                    {
                        if (pReportData.Transactions[i].Amount >= 0)
                        {
                            _sectOneGross += pReportData.Transactions[i].Amount;
                        }
                        else
                        {
                            _sectOneTax += pReportData.Transactions[i].Amount;
                        }
                    }
                }
            }
            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.Header = "Sales";
            _mWorkRow.Description = "Sales";
            _mWorkRow.RowNumber = 5;
            _mTag = new TagStruct();
            _mTag.Description = "Sales";
            _mWorkRow.FontBold = false;
            _mWorkRow.Tag = _mTag;
            _mWorkRow.Folio = string.Empty;
            _mWorkRow.EffectiveDate = string.Empty;
            _mWorkRow.DR = formatStringForDayEnd(_sectOneTax);
            _mWorkRow.CR = formatStringForDayEnd(_sectOneGross);
            _mWorkList.Add(_mWorkRow);
            pMovements.Sales = new KeyValuePair<decimal, decimal>(_sectOneTax, _sectOneGross);
            _totalDr += _sectOneTax;
            _totalCr += _sectOneGross;
            #endregion Sales

            #region Expenses
            decimal _sectFourGross = 0, _sectFourTax = 0;
            if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    // Section 4 is split by sign in the same way as the sales section.
                    if (pReportData.Transactions[i].Section == 4)
                    {
                        if (pReportData.Transactions[i].Amount >= 0)
                        {
                            _sectFourGross += pReportData.Transactions[i].Amount;
                        }
                        else
                        {
                            _sectFourTax += pReportData.Transactions[i].Amount;
                        }
                    }
                }
            }
            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.Header = "Expenses";
            _mWorkRow.Description = "Expenses";
            _mWorkRow.FontBold = false;
            _mWorkRow.RowNumber = 6;
            _mTag = new TagStruct();
            _mTag.Description = "Expenses";
            // IsExpense is set on this tag, but the drill-down picks expense transactions by the
            // "Expenses" description.
            _mTag.IsExpense = true;
            _mWorkRow.Tag = _mTag;
            _mWorkRow.Folio = string.Empty;
            _mWorkRow.EffectiveDate = string.Empty;
            _mWorkRow.DR = formatStringForDayEnd(_sectFourTax);
            // CR is assigned only when the credit sum is non-zero; otherwise it keeps whatever
            // value a new GuestLedgerRow starts with, whereas DR is always formatted, even for
            // zero.
            if (_sectFourGross != 0)
            {
                _mWorkRow.CR = formatStringForDayEnd(_sectFourGross);
            }
            _mWorkList.Add(_mWorkRow);
            pMovements.Expenses = new KeyValuePair<decimal, decimal>(_sectFourTax, _sectFourGross);
            _totalDr += _sectFourTax;
            _totalCr += _sectFourGross;
            #endregion Expenses

            #region Deposits Applied
            // The _sectOne* variables are reused for deposits, then per payment type, then for
            // refunds. The Rev pair stays zero until the payments loop adds to it.
            decimal _sectOneCrAmount = 0, _sectOneDrAmount = 0;
            decimal _sectOneRevCrAmount = 0, _sectOneRevDrAmount = 0;

            if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    // Section 1 amounts split by sign: non-negative to CR, negative to DR.
                    if (pReportData.Transactions[i].Section == 1)
                    {
                        if (pReportData.Transactions[i].Amount >= 0)
                        {
                            _sectOneCrAmount += pReportData.Transactions[i].Amount;
                        }
                        else
                        {
                            _sectOneDrAmount += pReportData.Transactions[i].Amount;
                        }
                    }
                }
            }

            pMovements.DepositsApplied = new KeyValuePair<decimal, decimal>(_sectOneDrAmount, _sectOneCrAmount);

            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.Header = "Deposits Applied";
            _mWorkRow.Description = "Deposits Applied";
            _mWorkRow.FontBold = false;
            _mWorkRow.RowNumber = 7;
            _mTag = new TagStruct();
            _mTag.Description = "Deposits Applied";
            // With IsPayment and IsDeposit both true, the drill-down selects this row's
            // transactions through TransIsDepositApplied instead of CheckPayment.
            _mTag.IsDeposit = true;
            _mTag.IsPayment = true;
            _mTag.IsReversal = false;
            _mWorkRow.Tag = _mTag;
            _mWorkRow.Folio = string.Empty;
            _mWorkRow.EffectiveDate = string.Empty;
            _mWorkRow.DR = formatStringForDayEnd(_sectOneDrAmount);
            if (_sectOneCrAmount != 0)
            {
                _mWorkRow.CR = formatStringForDayEnd(_sectOneCrAmount);
            }

            _mWorkList.Add(_mWorkRow);
            _totalCr += _sectOneCrAmount;
            _totalDr += _sectOneDrAmount;

            #endregion Deposits Applied

            // The blank row and the Payments header, and the per-type rows, appear only when at
            // least one transaction passes isInHousePayment. The refunds region after this block
            // runs in either case.
            if (dayEndContainsPayments(pReportData, pReconID))
            {
                _mWorkRow = new GuestLedgerRow();
                _mWorkRow.RowNumber = 8;
                _mWorkRow.FontBold = true;
                _mWorkList.Add(_mWorkRow);

                # region Payments
                _mWorkRow = new GuestLedgerRow();
                _mWorkRow.Header = "Payments";
                _mWorkRow.Description = "Payments";
                _mWorkRow.FontBold = true;
                _mWorkRow.RowNumber = 9;
                _mTag = new TagStruct();
                _mTag.Description = "Payments";
                _mWorkRow.Tag = _mTag;
                _mWorkList.Add(_mWorkRow);
                // Holds the payment types already summarised, so each type gets at most one pair
                // of rows. Its label comes from the first Section 7 transaction of that type.
                List<int> _paymentTypes = new List<int>();
                _sectOneCrAmount = 0; _sectOneDrAmount = 0; _sectOneRevCrAmount = 0; _sectOneRevDrAmount = 0;
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // A transaction whose type is already listed is skipped before its Section
                        // is checked. This matters little, since getPaymentTypeBalance sums across
                        // the whole list anyway.
                        if (!_paymentTypes.Contains(pReportData.Transactions[i].PaymentTypeID))
                        {
                            if (pReportData.Transactions[i].Section == 7)
                            {
                                _paymentTypes.Add(pReportData.Transactions[i].PaymentTypeID);
                                #region get reversals first
                                _sectOneCrAmount = 0; _sectOneDrAmount = 0;
                                // Sums every Section 7 transaction of this type. Amounts of -100,
                                // -50 and 20 give a CR total of 20 and a DR total of -150.
                                getPaymentTypeBalance(pReportData, pReconID, pReportData.Transactions[i].PaymentTypeID, false, out _sectOneCrAmount, out _sectOneDrAmount);
                                // A non-zero positive total is shown as "<type> Adjustments" in CR
                                // and tagged IsReversal, while a negative total below is shown
                                // under the plain type name in DR. Either row may be absent.
                                if (_sectOneCrAmount != 0)
                                {
                                    _mWorkRow = new GuestLedgerRow();
                                    _mWorkRow.RowNumber = 10;
                                    _mWorkRow.Header = pReportData.Transactions[i].PaymentTypeDescription + " Adjustments";
                                    _mWorkRow.Description = pReportData.Transactions[i].PaymentTypeDescription + " Adjustments";
                                    _mTag = new TagStruct();
                                    _mTag.Description = pReportData.Transactions[i].PaymentTypeDescription;
                                    // Carrying PaymentTypeID on the tag lets the drill-down keep
                                    // only transactions of this type.
                                    _mTag.PaymentTypeID = pReportData.Transactions[i].PaymentTypeID;
                                    _mTag.IsReversal = true;
                                    _mTag.IsPayment = true;
                                    _mTag.IsDeposit = false;
                                    _mWorkRow.FontBold = false;
                                    _mWorkRow.Tag = _mTag;
                                    _mWorkRow.Folio = string.Empty;
                                    _mWorkRow.EffectiveDate = string.Empty;
                                    _mWorkRow.DR = string.Empty;
                                    _mWorkRow.CR = formatStringForDayEnd(_sectOneCrAmount);
                                    _mWorkList.Add(_mWorkRow);
                                    _totalCr += _sectOneCrAmount;
                                }
                                if (_sectOneDrAmount != 0)
                                {
                                    _mWorkRow = new GuestLedgerRow();
                                    _mWorkRow.RowNumber = 11;
                                    _mWorkRow.Header = pReportData.Transactions[i].PaymentTypeDescription;
                                    _mWorkRow.Description = pReportData.Transactions[i].PaymentTypeDescription;
                                    _mTag = new TagStruct();
                                    _mTag.Description = pReportData.Transactions[i].PaymentTypeDescription;
                                    _mTag.PaymentTypeID = pReportData.Transactions[i].PaymentTypeID;
                                    _mTag.IsReversal = false;
                                    _mTag.IsPayment = true;
                                    _mTag.IsDeposit = false;
                                    _mWorkRow.FontBold = false;
                                    _mWorkRow.Tag = _mTag;
                                    _mWorkRow.Folio = string.Empty;
                                    _mWorkRow.EffectiveDate = string.Empty;
                                    _mWorkRow.DR = formatStringForDayEnd(_sectOneDrAmount);
                                    _mWorkRow.CR = string.Empty;
                                    _mWorkList.Add(_mWorkRow);
                                    _totalDr += _sectOneDrAmount;
                                }
                                // Both totals are added to the running sums across all types, so
                                // pMovements.Payments can report every payment type together with
                                // refunds.
                                _sectOneRevCrAmount += _sectOneCrAmount; _sectOneRevDrAmount += _sectOneDrAmount;
                                #endregion get reversals first
                            }
                        }
                    }
                }
            }
            #endregion Payments
            #region Refunds
            // Reset here because the deposit or last payment-type sums would otherwise leak into
            // the refund totals.
            _sectOneCrAmount = 0; _sectOneDrAmount = 0;
            if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    if (pReportData.Transactions[i].Section == 8)
                    {
                        // Section 8 amounts below zero go to the adjustments (DR) sum; zero or
                        // above goes to the refunds (CR) sum.
                        if (pReportData.Transactions[i].Amount < 0)
                        {
                            _sectOneDrAmount += pReportData.Transactions[i].Amount;
                        }
                        else
                        {
                            _sectOneCrAmount += pReportData.Transactions[i].Amount;
                        }
                    }
                }
            }
            // The Refunds row is added only for a non-zero credit sum, and the Refunds Adjustments
            // row only for a non-zero debit sum. Their tag descriptions are matched literally in
            // the drill-down.
            if (_sectOneCrAmount != 0)
            {
                _mWorkRow = new GuestLedgerRow();
                _mWorkRow.RowNumber = 12;
                _mWorkRow.Header = "Refunds";
                _mWorkRow.Description = "Refunds";
                _mTag = new TagStruct();
                _mTag.Description = "Refunds";
                _mTag.IsExpense = true;
                _mTag.IsReversal = false;
                _mWorkRow.Tag = _mTag;
                _mWorkRow.Folio = string.Empty;
                _mWorkRow.EffectiveDate = string.Empty;
                _mWorkRow.FontBold = false;
                _mWorkRow.DR = string.Empty;
                _mWorkRow.CR = formatStringForDayEnd(_sectOneCrAmount);
                _mWorkList.Add(_mWorkRow);
                _totalCr += _sectOneCrAmount;
            }

            if (_sectOneDrAmount != 0)
            {
                _mWorkRow = new GuestLedgerRow();
                _mWorkRow.RowNumber = 13;
                _mWorkRow.Header = "Refunds Adjustments";
                _mWorkRow.Description = "Refunds Adjustments";
                _mWorkRow.FontBold = false;
                _mTag = new TagStruct();
                _mTag.Description = "Refunds Adjustments";
                _mTag.IsExpense = true;
                _mTag.IsReversal = true;
                _mWorkRow.Tag = _mTag;
                _mWorkRow.Folio = string.Empty;
                _mWorkRow.EffectiveDate = string.Empty;
                _mWorkRow.DR = formatStringForDayEnd(_sectOneDrAmount);
                _mWorkRow.CR = string.Empty;
                _mWorkList.Add(_mWorkRow);
                _totalDr += _sectOneDrAmount;
            }
            #endregion Refunds
            // Combines refunds with the payment-type totals. For refunds DR -30 / CR 10 and
            // payments DR -150 / CR 20, the pair is (-180, 30). With no payments section, the
            // payment parts stay zero.
            pMovements.Payments = new KeyValuePair<decimal, decimal>(_sectOneDrAmount + _sectOneRevDrAmount, _sectOneCrAmount + _sectOneRevCrAmount);

            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.FontBold = true;
            _mWorkRow.RowNumber = 14;
            _mWorkList.Add(_mWorkRow);

            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.RowNumber = 15;
            _mWorkRow.Header = "Total";
            _mWorkRow.Description = "Total";
            _mWorkRow.FontBold = true;
            _mTag = new TagStruct();
            _mTag.Description = "Total";
            _mWorkRow.Tag = _mTag;
            _mWorkRow.Folio = string.Empty;
            _mWorkRow.EffectiveDate = string.Empty;
            _mWorkRow.DR = formatStringForDayEnd(_totalDr);
            _mWorkRow.CR = formatStringForDayEnd(_totalCr);
            _mWorkList.Add(_mWorkRow);

            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.FontBold = true;
            _mWorkRow.RowNumber = 16;
            _mWorkList.Add(_mWorkRow);

            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.RowNumber = 17;
            _mWorkRow.Header = "Movement";
            _mWorkRow.Description = "Movement";
            _mTag = new TagStruct();
            _mTag.Description = "Movement";
            _mWorkRow.Tag = _mTag;
            _mWorkRow.FontBold = true;
            _mWorkRow.Folio = string.Empty;
            _mWorkRow.EffectiveDate = string.Empty;
            // The net movement picks its column by sign. DR -200 plus CR 450 is 250, which goes to
            // CR; a net of -70 goes to DR; zero goes to CR.
            if (_totalDr + _totalCr >= 0)
            {
                _mWorkRow.DR = string.Empty;
                _mWorkRow.CR = formatStringForDayEnd(_totalDr + _totalCr);
            }
            else
            {
                _mWorkRow.DR = formatStringForDayEnd(_totalDr + _totalCr);
                _mWorkRow.CR = string.Empty;
            }
            _mWorkList.Add(_mWorkRow);

            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.FontBold = true;
            _mWorkRow.RowNumber = 18;
            _mWorkList.Add(_mWorkRow);

            _mWorkRow = new GuestLedgerRow();
            _mWorkRow.RowNumber = 19;
            _mWorkRow.Header = "Closing Balance";
            _mWorkRow.Description = "Closing Balance";
            _mTag = new TagStruct();
            _mTag.Description = "Closing Balance";
            _mWorkRow.Tag = _mTag;
            _mWorkRow.FontBold = true;
            _mWorkRow.Folio = string.Empty;
            _mWorkRow.EffectiveDate = string.Empty;
            // Closing balance is opening plus net movement. An opening of -250 with a movement of
            // 250 gives 0, which is shown in CR. Note that opening zero goes to DR, but closing
            // zero goes to CR.
            if (pReportData.InHouseLedgerOpening + _totalDr + _totalCr >= 0)
            {
                _mWorkRow.DR = string.Empty;
                _mWorkRow.CR = formatStringForDayEnd(pReportData.InHouseLedgerOpening + _totalDr + _totalCr);
            }
            else
            {
                _mWorkRow.DR = formatStringForDayEnd(pReportData.InHouseLedgerOpening + _totalDr + _totalCr);
                _mWorkRow.CR = string.Empty;
            }
            // Movement is the unsigned-column net, the same figure shown on the Movement row.
            pMovements.Movement = _totalDr + _totalCr;
            _mWorkList.Add(_mWorkRow);
            // ErrorMessage is always empty on this path.
            return new GuestLedgerModel { Labels = _mLabels, Rows = _mWorkList, ErrorMessage = string.Empty };
        }

        /// <summary>
        /// Passes a newly constructed report object, so the other overload reloads the data through
        /// GarletorMonthEnds.GetGuestLedgerReportData whenever that object's ReconID differs from
        /// pReconID.
        /// </summary>
        public static List<GuestLedgerRow> GuestLedgerPrintReportSubItems(GuestLedgerRow pItem, int pReconID)
        {
            return GuestLedgerPrintReportSubItems(new AccountingReconStruct(), pItem, pReconID);
        }

        /// <summary>
        /// Returns one detail row for each transaction that belongs to the summary row pItem.
        /// Membership is decided by pItem.Tag's Description and flags, and then narrowed by payment
        /// type when the tag carries one. Each row is signed into DR or CR by its own amount rules.
        /// </summary>
        public static List<GuestLedgerRow> GuestLedgerPrintReportSubItems(AccountingReconStruct pReportData, GuestLedgerRow pItem, int pReconID)
        {
            // When the supplied data belongs to another recon, it is replaced with freshly loaded
            // data for pReconID; the movements from that load are discarded.
            if (pReportData.ReconID != pReconID)
            {
                LedgerMovements _mw;
                pReportData = GarletorMonthEnds.GetGuestLedgerReportData(pReconID, out _mw);
            }
            List<GuestLedgerRow> _mWorkList = new List<GuestLedgerRow>();
            GuestLedgerRow _mWorkRow = new GuestLedgerRow();

            TagStruct _mTag = pItem.Tag;
            if (pItem.Tag.Description == _mTag.Description)
            {
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // Only the first branch whose condition holds decides inclusion. The
                        // description tests come first, so a payment or deposit tag is reached
                        // only when its description is not one of the fixed section names.
                        bool _include = false;
                        if ((_mTag.Description == "Transfered to Debtors (AR)") && transTransfToDebtorsAR(pReportData.Transactions, pReportData.Transactions[i], pReconID, pReportData.PrevReconDate, pReportData.ReconDate))
                        {
                            _include = true;
                        }
                        else if ((_mTag.Description == "Sales") && transIsSales(pReportData.Transactions[i]) && TransIsInHouse(pReportData.Transactions[i], pReconID))
                        {
                            _include = true;
                        }
                        else if ((_mTag.Description == "Expenses") && isExpenses(pReportData.Transactions[i]) && !TransIsRefund(pReportData.Transactions[i], pReconID) && TransIsInHouse(pReportData.Transactions[i], pReconID))
                        {
                            _include = true;
                        }
                        else if ((pItem.Tag.IsPayment) && (!pItem.Tag.IsDeposit) && CheckPayment(pReportData.Transactions, pReportData.Transactions[i], pItem.Tag.IsDeposit, pReconID, pReportData.ReconDate, pReportData.PrevReconDate))
                        {
                            _include = true;
                        }
                        else if ((pItem.Tag.IsPayment) && (pItem.Tag.IsDeposit) && TransIsDepositApplied(pReportData.Transactions, pReportData.Transactions[i], pReconID))
                        {
                            _include = true;
                        }
                        else if ((_mTag.Description == "Refunds") && TransIsRefund(pReportData.Transactions[i], pReconID) && !pReportData.Transactions[i].IsReversal)
                        {
                            _include = true;
                        }
                        else if ((_mTag.Description == "Refunds Adjustments") && TransIsRefund(pReportData.Transactions[i], pReconID) && pReportData.Transactions[i].IsReversal)
                        {
                            _include = true;
                        }
                        if (!_include)
                        {
                            continue;
                        }

                        // The type filter applies only when both the transaction and the tag have
                        // a positive PaymentTypeID. Tags without one, such as Refunds, accept
                        // every type.
                        if (pReportData.Transactions[i].PaymentTypeID > 0)
                        {
                            if (pItem.Tag.PaymentTypeID > 0)
                            {
                                if (pItem.Tag.PaymentTypeID != pReportData.Transactions[i].PaymentTypeID)
                                {
                                    continue;
                                }
                            }
                        }

                        _mWorkRow = new GuestLedgerRow();
                        _mWorkRow.Header = pReportData.Transactions[i].Description;
                        _mWorkRow.Description = pReportData.Transactions[i].Description;
                        TagStruct tag = new TagStruct();
                        // A detail tag's description is "<parent description> - <TransactionID>".
                        // Because of that it can never equal a fixed section name, so it does not
                        // match the section branches above.
                        tag.Description = _mTag.Description + " - " + pReportData.Transactions[i].TransactionID.ToString();
                        tag.ReservationID = pReportData.Transactions[i].ReservationID;
                        tag.AccountID = pReportData.Transactions[i].AccountID;
                        _mWorkRow.Tag = tag;
                        string folio = string.Empty;
                        // Folio stays empty for transactions without a positive ReservationID.
                        if (pReportData.Transactions[i].ReservationID > 0)
                        {
                            folio = pReportData.Transactions[i].ReservationID.ToString();
                        }
                        _mWorkRow.Folio = folio;
                        _mWorkRow.EffectiveDate = pReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");

                        // Payment rows take their amount from getPaymentAmount rather than the raw
                        // Amount. A result above zero goes to CR; zero or below goes to DR.
                        if (pReportData.Transactions[i].PaymentTypeID > 0)
                        {
                            decimal _amount = getPaymentAmount(pReportData.Transactions, pReportData.Transactions[i], pReconID, pReportData.PrevReconDate, pReportData.ReconDate);
                            if (_amount > 0)
                            {
                                _mWorkRow.DR = string.Empty;
                                _mWorkRow.CR = formatStringForDayEnd(_amount);
                            }
                            else
                            {
                                _mWorkRow.DR = formatStringForDayEnd(_amount);
                                _mWorkRow.CR = string.Empty;
                            }
                            _mWorkRow.TransTypeID = tranType.ftPayment;
                        }
                        else if (pReportData.Transactions[i].ExpenseTypeID > 0)
                        {
                            if (pReportData.Transactions[i].Amount > 0)
                            {
                                _mWorkRow.DR = string.Empty;
                                _mWorkRow.CR = formatStringForDayEnd(pReportData.Transactions[i].Amount);
                            }
                            else
                            {
                                _mWorkRow.DR = formatStringForDayEnd(pReportData.Transactions[i].Amount);
                                _mWorkRow.CR = string.Empty;
                            }
                            _mWorkRow.TransTypeID = tranType.ftExpense;
                        }
                        else
                        {
                            bool _refundApplied = false;
                            // A sales line refunded from in-house to the debtor ledger may be
                            // shown with GetRefundAmount instead of its own amount. Otherwise it
                            // falls back to the raw amount below.
                            if (refundInHouseToAR(pReportData.Transactions, pReportData.Transactions[i], pReconID, pReportData.PrevReconDate, pReportData.ReconDate))
                            {
                                // With && binding tighter than ||, this is three alternatives. The
                                // first is a positive amount larger than the negated original, for
                                // example Amount 50 with OrigTranAmount -30, since 50 > 30. The
                                // second is a negative amount below the negated original. The
                                // third is any levy line with a source transaction.
                                if (pReportData.Transactions[i].Amount > 0 && pReportData.Transactions[i].OrigTranAmount != 0 && pReportData.Transactions[i].Amount > -1 * pReportData.Transactions[i].OrigTranAmount || pReportData.Transactions[i].Amount < 0 && pReportData.Transactions[i].OrigTranAmount != 0 && pReportData.Transactions[i].Amount < -1 * pReportData.Transactions[i].OrigTranAmount || pReportData.Transactions[i].LevySourceTranID > 0)
                                {
                                    decimal _refundamt = GetRefundAmount(pReportData.Transactions, pReportData.Transactions[i]);
                                    _mWorkRow.DR = string.Empty;
                                    // The refund amount is negated and always placed in CR,
                                    // whatever its sign.
                                    _mWorkRow.CR = formatStringForDayEnd(_refundamt * -1);
                                    _refundApplied = true;
                                }
                            }
                            if (!_refundApplied)
                            {
                                if (pReportData.Transactions[i].Amount > 0)
                                {
                                    _mWorkRow.DR = string.Empty;
                                    _mWorkRow.CR = formatStringForDayEnd(pReportData.Transactions[i].Amount);
                                }
                                else
                                {
                                    _mWorkRow.DR = formatStringForDayEnd(pReportData.Transactions[i].Amount);
                                    _mWorkRow.CR = string.Empty;
                                }
                            }
                            _mWorkRow.TransTypeID = tranType.ftSales;
                        }
                        // Ties the detail row to its parent summary row by the parent's tag
                        // description.
                        _mWorkRow.SubRowDropDownName = pItem.Tag.Description;
                        _mWorkList.Add(_mWorkRow);
                    }
                }
            }
            return _mWorkList;
        }
        /// <summary>
        /// True only for debtor-ledger (LedgerTypeID 2) transactions that move into or out of sales
        /// in pReconID. It checks whether the relevant recon id matches pReconID equals
        /// pFromCurrentDayEnd. For example, with FromSalesReconID 10 and ReconID 10 at pReconID 10,
        /// it returns true for pFromCurrentDayEnd true and false for false.
        /// </summary>
        public static bool TransIsDebtor(AccountingTransStruct pTran, bool pFromCurrentDayEnd, int pReconID)
        {
            if (pTran.LedgerTypeID == 2)
            {
                // The FromSalesReconID test wins when both the From and To ids equal pReconID; on
                // this side ReconID is compared, and on the To side ReverseReconID is compared.
                if (pTran.FromSalesReconID == pReconID)
                {
                    return pFromCurrentDayEnd == (pTran.ReconID == pReconID);
                }
                else if (pTran.ToSalesReconID == pReconID)
                {
                    return pFromCurrentDayEnd == (pTran.ReverseReconID == pReconID);
                }
            }
            return false;
        }

        /// <summary>
        /// The result depends on pTran.Section alone: true for Section 5 or 6.
        /// </summary>
        private static bool transTransfToDebtorsAR(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID, DateTime pPrevReconDate, DateTime pReconDate)
        {
            return pTran.Section == 5 || pTran.Section == 6;
        }

        /// <summary>
        /// True for an in-house (LedgerTypeID 1) transaction that has a reservation and leaves
        /// sales in pReconID, and that has a debtor-ledger counterpart entering sales in the same
        /// recon. A levy line qualifies when its source transaction does.
        /// </summary>
        private static bool refundInHouseToAR(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID, DateTime pPrevReconDate, DateTime pReconDate)
        {
            if (pTran.ReservationID <= 0)
            {
                return false;
            }
            if (pTran.LedgerTypeID == 1 && pTran.ToSalesReconID == pReconID)
            {
                // Refunds and ProductID 3 lines are matched directly to a LedgerTypeID 2 row with
                // the same TransactionID and FromSalesReconID equal to pReconID.
                if (pTran.IsReFund || pTran.ProductID == 3)
                {
                    AccountingTransStruct _debtorTran = pTrans.Find(T => T.TransactionID == pTran.TransactionID && T.LedgerTypeID == 2 && T.FromSalesReconID == pReconID);
                    // A match is recognised by a positive TransactionID on Find's result, so a
                    // not-found result must not carry one.
                    if (_debtorTran.TransactionID > 0)
                    {
                        return true;
                    }
                }
                else if (pTran.LevyID > 0 && pTran.LevySourceTranID > 0)
                {
                    // A levy line is judged by its parent transaction, found by LevySourceTranID,
                    // and recursion follows any chain of levy sources.
                    AccountingTransStruct _parentTran = pTrans.Find(T => T.TransactionID == pTran.LevySourceTranID);
                    if (_parentTran.TransactionID > 0)
                    {
                        if (refundInHouseToAR(pTrans, _parentTran, pReconID, pPrevReconDate, pReconDate))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any product or levy line counts as a sale; the Section code is not consulted.
        /// </summary>
        private static bool transIsSales(AccountingTransStruct pTran)
        {
            return pTran.ProductID > 0 || pTran.LevyID > 0;
        }

        /// <summary>
        /// A refund counts only when it is in-house for pReconID and is not a debtor entry moving
        /// from the current day end.
        /// </summary>
        public static bool TransIsRefund(AccountingTransStruct pTran, int pReconID)
        {
            return pTran.IsReFund && TransIsInHouse(pTran, pReconID) && !TransIsDebtor(pTran, true, pReconID);
        }

        /// <summary>
        /// In-house means LedgerTypeID 1 and either entering sales in pReconID, or both leaving
        /// sales and being reversed in pReconID. For example, ToSalesReconID 10 with ReverseReconID
        /// 9 at pReconID 10 is not in-house.
        /// </summary>
        public static bool TransIsInHouse(AccountingTransStruct pTran, int pReconID)
        {
            return pTran.LedgerTypeID == 1 && (pTran.FromSalesReconID == pReconID || (pTran.ToSalesReconID == pReconID && pTran.ReverseReconID == pReconID));
        }

        private static bool isExpenses(AccountingTransStruct pTran)
        {
            return pTran.ExpenseTypeID > 0;
        }

        /// <summary>
        /// True when at least one transaction passes isInHousePayment. A null or empty list gives
        /// false.
        /// </summary>
        private static bool dayEndContainsPayments(AccountingReconStruct pReportData, int pReconID)
        {
            return pReportData.Transactions != null && pReportData.Transactions.Count > 0 &&
                pReportData.Transactions.Any(T => isInHousePayment(pReportData.Transactions, T, pReconID));
        }

        /// <summary>
        /// Decides whether a payment-type transaction belongs to this day end. Transactions without
        /// a positive PaymentTypeID always fail. Deposits must come from an earlier recon and fall
        /// in the period ending at pReconDate. Non-deposit reversals must be effective no later
        /// than pPrevReconDate and not be deposits applied. Other payments must belong to pReconID
        /// and be effective by pReconDate.
        /// </summary>
        public static bool CheckPayment(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, bool pIsDeposit, int pReconID, DateTime pReconDate, DateTime pPrevReconDate)
        {
            if (pTran.PaymentTypeID > 0)
            {
                if (pIsDeposit)
                {
                    // A deposit is rejected if it was posted in this recon or a later one, or is
                    // dated after the recon. It is also rejected if it is dated on or before the
                    // previous recon date, unless it is a reversal.
                    if (pTran.ReconID >= pReconID)
                    {
                        return false;
                    }
                    if (pTran.EffectiveDate > pReconDate)
                    {
                        return false;
                    }
                    if (pTran.EffectiveDate <= pPrevReconDate && !pTran.IsReversal)
                    {
                        return false;
                    }
                }
                else
                {
                    // Reversals dated after the previous recon date are left out, as are reversals
                    // that count as deposits applied.
                    if (pTran.IsReversal)
                    {
                        if (pTran.EffectiveDate > pPrevReconDate)
                        {
                            return false;
                        }
                        if (TransIsDepositApplied(pTrans, pTran, pReconID))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (pTran.ReconID != pReconID)
                        {
                            return false;
                        }
                        if (pTran.EffectiveDate > pReconDate)
                        {
                            return false;
                        }
                        // A fully refunded payment, such as Amount -200 with RefundedAmount 200,
                        // is kept only if one of its refunds (RefundID equal to its TransactionID)
                        // passes refundInHouseToAR. A zero amount with zero refunded also takes
                        // this path, and it is dropped when no such refund exists.
                        if (pTran.RefundedAmount == (-1 * pTran.Amount))
                        {
                            List<AccountingTransStruct> _refunds = pTrans.FindAll(T => T.RefundID == pTran.TransactionID);
                            for (int i = 0; i < _refunds.Count; i++)
                            {
                                if (refundInHouseToAR(pTrans, _refunds[i], pReconID, pPrevReconDate, pReconDate))
                                {
                                    return true;
                                }
                            }
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sums Section 7 transactions of the given payment type into a non-negative credit total
        /// and a negative debit total, starting from zero. Zero amounts go to the credit side
        /// without changing it, and pIsRefund does not affect the result.
        /// </summary>
        private static void getPaymentTypeBalance(AccountingReconStruct pReportData, int pReconID, int pPaymentTypeID, bool pIsRefund, out decimal pCrAmount, out decimal pDrAmount)
        {
            pCrAmount = 0; pDrAmount = 0;
            if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
            {
                decimal _tranAmt;
                for (int j = 0; j < pReportData.Transactions.Count; j++)
                {
                    if (pReportData.Transactions[j].PaymentTypeID == pPaymentTypeID)
                    {
                        if (pReportData.Transactions[j].Section == 7)
                        {
                            _tranAmt = pReportData.Transactions[j].Amount;
                            if (_tranAmt >= 0)
                            {
                                pCrAmount += _tranAmt;
                            }
                            else
                            {
                                pDrAmount += _tranAmt;
                            }
                        }
                    }
                }
            }
        }
    }
}
