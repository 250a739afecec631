/*
 * Turns a list of transaction models into the invoice display lines held in mTransactions, grouped
 * according to mTransView and the active venue's conference invoice settings. Unsaved rows first
 * get distinct negative IDs, because every later step identifies rows and groups by TransactionID.
 * The no-summary view gives each row its own line. The full summary view runs ordered passes for
 * packages, point-of-sale groups, conference, accommodation and non-accommodation products,
 * leftover levies, and then payments and expenses. The package view groups package rows before
 * everything else. Each pass appends to mTransactions and checks rows with alreadyPacked,
 * transactionExist and the productExist family before placing them, and the finished list is
 * sorted only when mDoSort is set.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class ConfTransactionLayout
    {

        #region Conference
        /// <summary>
        /// Builds mTransactions, the list of invoice display lines, from pTranArr according to
        /// mTransView and the active venue's invoice summary settings. A null or empty list returns
        /// at once and leaves mTransactions as it was, so the previous view survives.
        /// </summary>
        public async Task setupInvoiceTransactions(List<SdhTransactionModel> pTranArr, bool pIsQuote)
        {

            // Everything, the final sort included, sits inside this test. A null or empty list
            // therefore neither clears nor reorders the lines left by the previous call.
            if ((pTranArr != null) && (pTranArr.Count > 0))
            {

                // One display-line variable serves every pass. Each group gives it a fresh
                // mTransacts list and fills that list, then packDispInfo returns the finished line
                // through its out parameter before the line is added to mTransactions.
                sTransDispInfo aTransDispInfo = new sTransDispInfo();

                // Placeholder IDs count down from -2, or from below any placeholder already in the
                // list, so they never clash with the -1 and 0 markers being replaced, nor with each
                // other. With three unsaved transactions the IDs become -2, -3 and -4.
                int aNewTranID = -2;
                // Finds a starting placeholder below every ID already in use. With IDs 10, -2, -5
                // and 0, the -2 row moves the candidate to -3 and the -5 row moves it to -6, so
                // new placeholders start at -6.
                foreach (var aTran in pTranArr)
                {
                    // The test is <= rather than <, so a row that already holds the current
                    // candidate also pushes it down. Whatever the order of the rows, the result is
                    // the smaller of -2 and the lowest ID minus one.
                    if (aTran.TransactionID <= aNewTranID)
                        aNewTranID = aTran.TransactionID - 1;
                }

                // Only -1 and 0 count as unsaved. Rows that already carry a placeholder below -1
                // keep it, which is why the scan above had to start below those values.
                for (int ix = 0; ix < pTranArr.Count; ix++)
                {
                    // Every transaction needs a distinct ID before grouping, because alreadyPacked
                    // and transactionExist look lines up by TransactionID. Two unsaved rows left
                    // at 0 would be treated as one, and the second would be skipped as already
                    // packed.
                    if ((pTranArr[ix].TransactionID == -1) || (pTranArr[ix].TransactionID == 0))
                    {
                        // This writes into the caller's models, so the caller sees the negative
                        // IDs after the call returns.
                        pTranArr[ix].TransactionID = aNewTranID;
                        // Each replacement takes the next lower value, so three unsaved rows,
                        // starting from -6, become -6, -7 and -8 in list order.
                        aNewTranID = aNewTranID - 1;
                    }
                }

                // The list is replaced rather than cleared, so a reference taken to the old list
                // keeps its previous contents.
                mTransactions = new List<sTransDispInfo>();

                // The view decides the whole layout. Only three labels are handled by name, and
                // any other value falls into the no-summary branch through the default label.
                switch (mTransView)
                {

                    // Each transaction becomes a line of its own. Unknown view values also land
                    // here through the default label.
                    case TransactionViewConsts.TRANSVIEW_NO_SUMMARY:
                    default:
                        // This view does no filtering. Products, levies, payments, expenses and
                        // point-of-sale rows all become lines, in the order of pTranArr until the
                        // optional sort at the end.
                        foreach (var aTrans in pTranArr)
                        {
                            // A new list for each row keeps each line's members separate. Without
                            // it, every line built in this loop would hold one list that keeps
                            // growing.
                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                            aTransDispInfo.mTransacts.Add(aTrans);
                            // packDispInfo hands back aTransDispInfo through an out parameter, so
                            // the list set on the line above has to be passed in explicitly as the
                            // third argument.
                            packDispInfo(out aTransDispInfo, aTrans, aTransDispInfo.mTransacts);
                            // One Add per transaction, so in this view mTransactions ends with
                            // exactly as many lines as pTranArr has rows.
                            mTransactions.Add(aTransDispInfo);
                        }
                        // Leaves the view switch. The sort after the switch still runs when
                        // mDoSort is set.
                        break;
                    // The order of the passes matters. Each pass skips transactions already packed
                    // by an earlier one, so an item that matches more than one pass is shown only
                    // where it is first placed. The order is packages, accommodation packages,
                    // point-of-sale groups, conference items, accommodation, non-accommodation,
                    // levies, then payments and expenses.
                    case TransactionViewConsts.TRANSVIEW_ALL_SUMMARY:

                        // The first call and the second call differ only in the boolean flag. Both
                        // run before any other grouping so that package lines claim their
                        // transactions first.
                        doInvoiceSetupSummaryPackages(pTranArr, true, pIsQuote);  // Setup of Package and By Package should be the same thing.
                        doInvoiceSetupSummaryPackages(pTranArr, false, pIsQuote);

                        // The accommodation package passes follow, again with the true call before
                        // the false one. They also run before the point-of-sale and product
                        // passes, so they claim their rows ahead of those passes.
                        doInvoiceSetupSummaryAccom(pTranArr, true, pIsQuote);
                        doInvoiceSetupSummaryAccom(pTranArr, false, pIsQuote);

                        // These accumulators are shared by every product section below.
                        // getTotalLevies receives them by ref, so each starting row zeroes them
                        // before its group is collected, and the totals belong to one line only.
                        decimal aLevies;
                        decimal aTaxes;
                        // aProdLoop is the outer index of every product section and of the package
                        // view's second loop. Each for statement resets it, so its value never
                        // carries from one section into the next.
                        int aProdLoop;

                        // When point-of-sale summarising is on, each unpacked point-of-sale
                        // transaction starts a group. Later matching point-of-sale rows for the
                        // same reservation join that group. The inner scan starts at ix, so the
                        // starting row is always included in its own group.
                        for (int ix = 0; ix < pTranArr.Count; ix++)
                        {
                            // All three conditions must hold for a row to start a group: the venue
                            // setting is on, the row counts as point-of-sale, and it has not been
                            // placed yet. With the setting off, this loop makes no lines and
                            // point-of-sale rows are left to the product passes.
                            if ((SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) && (isPosTransaction(pTranArr[ix])) && (!alreadyPacked(pTranArr[ix].TransactionID)))
                            {
                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                // Rows before ix are never scanned, so a later starting row cannot
                                // pull an earlier unplaced row into its group.
                                for (int iy = ix; iy < pTranArr.Count; iy++)
                                {
                                    // Membership is judged against the starting row:
                                    // matchingPOSTrans compares each candidate with it, and
                                    // checkReservationID tests the candidate against its
                                    // reservation. Account and contact are not compared here,
                                    // unlike in the point-of-sale grouping of the package view.
                                    if ((!alreadyPacked(pTranArr[iy].TransactionID)) && (matchingPOSTrans(pTranArr[iy], pTranArr[ix])) && (checkReservationID(pTranArr[iy], pTranArr[ix].ReservationID)))
                                    {
                                        aTransDispInfo.mTransacts.Add(pTranArr[iy]);
                                    }
                                }
                                // Point-of-sale lines are packed with the three-argument call, so
                                // no levy or tax totals are gathered for them, unlike the product
                                // lines below.
                                packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts);
                                // The line is appended at once, so the product passes that follow
                                // see these point-of-sale rows when they ask whether a row is
                                // already packed.
                                mTransactions.Add(aTransDispInfo);
                            }
                        }

                        aLevies = 0;
                        aTaxes = 0;

                        // Conference items are grouped by ConfSummariseBy. Every branch that
                        // follows keeps only rows with ProductID > 0 whose product is a conference
                        // item. It also leaves out point-of-sale rows whenever point-of-sale
                        // summarising is on, because those rows were already placed above.
                        switch (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfSummariseBy)
                        {
                            // By package, rows join the starting row's line only when product,
                            // effective date (day only), reservation, account, contact and unit
                            // price all match.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_PACKAGE:

                                // Each row is tried in turn as the start of a group. A row that
                                // already joined an earlier group fails the alreadyPacked test and
                                // starts nothing.
                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    // A starting row must be unplaced, must not be a point-of-sale
                                    // row while that summarising is on, and must carry a positive
                                    // ProductID that SdhProduct.IsConference accepts. The
                                    // ProductID > 0 test comes first in the && chain, so
                                    // IsConference is never asked about 0 or a negative ID.
                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && 
                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsConference(pTranArr[aProdLoop].ProductID))))
                                    {

                                        // Levies and taxes are reset for each new starting row, so
                                        // amounts from one line never carry over into the next.
                                        aLevies = 0;
                                        aTaxes = 0;

                                        // A product that may not be summarised always gets its own
                                        // line, whatever the summary setting says.
                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // productExist decides whether this product already
                                            // has a line. That check keeps a second line for the
                                            // same group from being created when a later member of
                                            // the group is reached as a starting row.
                                            if (!await productExist(pTranArr[aProdLoop].ProductID, pTranArr[aProdLoop].PackageID,
                                                                   pTranArr[aProdLoop].DateEffective, pTranArr[aProdLoop].ReservationID,
                                                                   pTranArr[aProdLoop].AccountID, pTranArr[aProdLoop].ContactID,
                                                                   pTranArr[aProdLoop].UnitPrice, pTranArr[aProdLoop].OriginalReservationID,
                                                                   pTranArr[aProdLoop].IsQoute))
                                            {
                                                // PackageID, OriginalReservationID and IsQoute go to
                                                // productExist, but the inner test below does not
                                                // compare them. Rows that differ only in these
                                                // fields still join the same line.
                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                                // The inner scan starts at the starting row itself,
                                                // so the line always contains that row, and rows
                                                // before it are never pulled in.
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // Example: two conference rows for product 7, at
                                                    // 09:00 and 17:30 on the same day, with the same
                                                    // reservation, account, contact and unit price 100,
                                                    // share one line. A third row at price 120, or on
                                                    // the next day, fails this test and starts its own
                                                    // line when the outer loop reaches it.
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && 
                                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (pTranArr[aPayLoop].ProductID == pTranArr[aProdLoop].ProductID) && 
                                                        (pTranArr[aPayLoop].DateEffective.Date == pTranArr[aProdLoop].DateEffective.Date) && 
                                                        (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) && 
                                                        (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) && 
                                                        (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID) && 
                                                        (pTranArr[aPayLoop].UnitPrice == pTranArr[aProdLoop].UnitPrice))
                                                    {
                                                        // Levies and taxes are added up across every member
                                                        // of the group, and the totals are passed to
                                                        // packDispInfo together with the group.
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                // The false fourth argument is the same flag that
                                                // the package view sets to true, so this is packed
                                                // as an ordinary product line. The starting row is
                                                // passed as the line's reference row, together with
                                                // the summed levies and taxes of the group.
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            // A product that may not be summarised is packed
                                            // alone. The totals were zeroed for this starting row,
                                            // so they receive only this row's levies and taxes.
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                // Leaves the by-package branch. The start-row filter is the same
                                // in every conference branch, and only the grouping test inside
                                // differs.
                                break;

                            // Case 5 is handled the same way as grouping by transaction.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_TRANS:
                            case 5:

                                // By transaction, the effective date is not compared. Products are
                                // compared with compareProductIDs rather than ==, and unit price
                                // must still match.
                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    // Same start-row filter as the by-package branch: an unplaced,
                                    // non-point-of-sale row with a positive conference ProductID.
                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && 
                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) && 
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsConference(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        // Products that may not be summarised take the else branch
                                        // and get single lines, even under this grouping.
                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // This productExist overload receives no date, which
                                            // matches the inner test, since that test ignores the
                                            // date as well.
                                            if (!await productExist(pTranArr[aProdLoop].ProductID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].ReservationID,
                                                                    pTranArr[aProdLoop].AccountID, pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].UnitPrice, 
                                                                    pTranArr[aProdLoop].OriginalReservationID, pTranArr[aProdLoop].IsQoute))
                                            {
                                                // Unlike the by-package branch, rows from different
                                                // days can land on the same line here. Example:
                                                // product 7 at price 100 on the 1st and on the 5th,
                                                // with the same reservation, account and contact,
                                                // forms one line of two members.
                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // Product equality is decided by compareProductIDs
                                                    // rather than ==. Whatever rule it applies, the
                                                    // candidate must also match the starting row's
                                                    // reservation, account, contact and unit price.
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && 
                                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (compareProductIDs(pTranArr[aPayLoop].ProductID, pTranArr[aProdLoop].ProductID)) && 
                                                        (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) && 
                                                        (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) && 
                                                        (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID) && 
                                                        (pTranArr[aPayLoop].UnitPrice == pTranArr[aProdLoop].UnitPrice))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                // The starting row, not the last member added, is
                                                // handed to packDispInfo as the line's reference
                                                // row.
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            // A single unsummarisable row still gets its own levy
                                            // and tax totals before it is packed.
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;

                            // By date, neither the date nor the unit price is compared. Rows with
                            // the same product, reservation, account and contact are merged
                            // whatever their price is.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_DATE:

                                // By date, the start-row filter is unchanged. Only the keys
                                // compared for members are fewer.
                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && 
                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) && 
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsConference(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // This productExist overload gets neither the date nor
                                            // the unit price, in line with the inner test. Product
                                            // 7 at 100 and at 120, for one reservation, account
                                            // and contact, therefore ends up on one line.
                                            if (!await productExist(pTranArr[aProdLoop].ProductID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].ReservationID,
                                                                    pTranArr[aProdLoop].AccountID, pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].OriginalReservationID,
                                                                    pTranArr[aProdLoop].IsQoute))
                                            {

                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();

                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // The unit price test is dropped here. Levies and
                                                    // taxes are still summed over every member, so a
                                                    // merged line may carry rows at several prices
                                                    // together with their combined totals.
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) &&
                                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans || !isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (compareProductIDs(pTranArr[aPayLoop].ProductID, pTranArr[aProdLoop].ProductID)) &&
                                                        (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) && (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) &&
                                                        (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                // Every line in this branch is packed from the
                                                // earliest row of its group, because the scan only
                                                // moves forward from the starting row.
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;

                            // Case 3 puts every summarisable conference row for a starting row's
                            // reservation, account and contact onto one single line. Each
                            // unpacked summarisable starting row builds the line for its own
                            // reservation, account and contact.
                            case 3:

                                // This flag records whether a combined conference line has been
                                // built in this call.
                                bool aConfPacked = false;

                                // Example: conference rows A (product 1) and B (product 2) for
                                // reservation 10, and C (product 1) for reservation 11, all with
                                // the same account and contact. Starting at A, the inner scan
                                // takes A and B onto one line. C starts its own line when reached,
                                // if checkReservationID rejects it against reservation 10.
                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) &&
                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsConference(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        // A starting row whose product may not be summarised skips
                                        // the combined line and is packed alone in the else
                                        // branch.
                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // For the first summarisable starting row, the flag is
                                            // still false, so a line is built. After that, a
                                            // starting row gets through only when alreadyPacked
                                            // reports it unplaced.
                                            if ((!aConfPacked) || (!alreadyPacked(pTranArr[aProdLoop].TransactionID)))
                                            {
                                                aConfPacked = true;

                                                // The combined line collects across products, so no
                                                // productExist check guards it. The alreadyPacked
                                                // tests on the starting row and on each candidate
                                                // are what keep one row off two lines.
                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                                // The scan runs forward from the starting row.
                                                // Summarisable rows of the same reservation, account
                                                // and contact that sit before it are never added
                                                // here.
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // The product type and mayBeSummarised are checked
                                                    // again on each inner row, because the combined line
                                                    // collects across products and must exclude rows
                                                    // that get lines of their own.
                                                    if ((pTranArr[aPayLoop].ProductID > 0) && (SdhProduct.IsConference(pTranArr[aPayLoop].ProductID)) && (!alreadyPacked(pTranArr[aPayLoop].TransactionID)) &&
                                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (mayBeSummarised(pTranArr[aPayLoop].ProductID)) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) &&
                                                        (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                // The line is packed from the starting row and
                                                // carries the summed levies and taxes of every
                                                // conference row it gathered.
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            // An unsummarisable conference row gets a single line,
                                            // even while the combined line for its reservation is
                                            // being built.
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;

                            // With no summarising, rows that have no product are also accepted.
                            // Those rows must still have no payment type and no expense type. Each
                            // row becomes a line of its own together with its levy totals.
                            case InvoiceSetup.SummariseBy.SUMMARISE_NONE:

                                for (int ix = 0; ix < pTranArr.Count; ix++)
                                {
                                    // Example: a levy row with ProductID 0, LevyID 4 and no
                                    // payment or expense type passes this test. It gets a line
                                    // here rather than waiting for the levy pass further down.
                                    if ((!alreadyPacked(pTranArr[ix].TransactionID)) && 
                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[ix]))) && 
                                        ((pTranArr[ix].PaymentTypeID <= 0) && (pTranArr[ix].ExpenseTypeID <= 0)) && ((pTranArr[ix].ProductID <= 0) || (SdhProduct.IsConference(pTranArr[ix].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        // getTotalLevies gets the row's ID and the whole list. The
                                        // totals it leaves in aLevies and aTaxes go to
                                        // packDispInfo with the single row.
                                        getTotalLevies(pTranArr[ix].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                        aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                        aTransDispInfo.mTransacts.Add(pTranArr[ix]);
                                        packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                        mTransactions.Add(aTransDispInfo);
                                    }
                                }

                                // Leaves the conference switch. It has no default label, so a
                                // ConfSummariseBy value that matches none of the labels builds no
                                // conference lines.
                                break;
                        }

                        aLevies = 0;
                        aTaxes = 0;

                        // Accommodation follows the same set of cases as conference items, but
                        // filters on SdhProduct.IsAccommodation.
                        switch (SdlCache.ActiveVenue.ConfInvoiceSetup.AccomSummariseBy)
                        {
                            // Accommodation by package uses the same keys as the conference
                            // branch: product, effective day, reservation, account, contact and
                            // unit price.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_PACKAGE:

                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    // Only rows with a positive ProductID that
                                    // SdhProduct.IsAccommodation accepts can start an
                                    // accommodation group. The ID test runs first, so
                                    // IsAccommodation is never asked about 0 or a negative ID.
                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsAccommodation(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // Same productExist overload as in the conference
                                            // by-package branch, with date and unit price, so an
                                            // accommodation group that already has a line is not
                                            // built twice.
                                            if (!await productExist(pTranArr[aProdLoop].ProductID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].DateEffective, pTranArr[aProdLoop].ReservationID,
                                                                    pTranArr[aProdLoop].AccountID, pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].UnitPrice, pTranArr[aProdLoop].OriginalReservationID,
                                                                    pTranArr[aProdLoop].IsQoute))
                                            {

                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // Here the point-of-sale test is made on the
                                                    // starting row aProdLoop, not on aPayLoop.
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                                        (pTranArr[aPayLoop].ProductID == pTranArr[aProdLoop].ProductID) && (pTranArr[aPayLoop].DateEffective.Date == pTranArr[aProdLoop].DateEffective.Date) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) && (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) &&
                                                        (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[aProdLoop].UnitPrice))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                // The line carries the levies and taxes summed over
                                                // every accommodation row in the group.
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            // An accommodation product that may not be summarised
                                            // is packed alone, with only its own levy and tax
                                            // totals.
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;

                            // As in the conference section, the literal 5 shares the
                            // by-transaction branch.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_TRANS:
                            case 5:

                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsAccommodation(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // No date is passed here, which matches the inner
                                            // test: it ignores the effective date but still
                                            // compares the unit price.
                                            if (!await productExist(pTranArr[aProdLoop].ProductID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].ReservationID, pTranArr[aProdLoop].AccountID,
                                                                    pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].UnitPrice, pTranArr[aProdLoop].OriginalReservationID,
                                                                    pTranArr[aProdLoop].IsQoute))
                                            {

                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // Example: a room product at 850 on three nights,
                                                    // for one reservation, account and contact, becomes
                                                    // one line with three members. A night at 900 forms
                                                    // a second line.
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (compareProductIDs(pTranArr[aPayLoop].ProductID, pTranArr[aProdLoop].ProductID)) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) && (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) &&
                                                        (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[aProdLoop].UnitPrice))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            // Single-row lines in every branch use the same
                                            // pattern: zeroed totals, getTotalLevies for the row,
                                            // a one-row list, then packDispInfo.
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;

                            // By date, accommodation rows merge regardless of effective date and
                            // unit price, so the 850 and 900 nights of the earlier example would
                            // share one line.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_DATE:

                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsAccommodation(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // Neither date nor unit price is passed, matching the
                                            // inner test below, which compares neither.
                                            if (!await productExist(pTranArr[aProdLoop].ProductID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].ReservationID, pTranArr[aProdLoop].AccountID,
                                                                    pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].OriginalReservationID, pTranArr[aProdLoop].IsQoute))
                                            {

                                                // The initial capacity of 1 is only a starting size.
                                                // The list still grows to hold every row in the
                                                // group.
                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (compareProductIDs(pTranArr[aPayLoop].ProductID, pTranArr[aProdLoop].ProductID)) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) && (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) &&
                                                        (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;

                            // Case 3 builds one combined accommodation line for each reservation,
                            // account and contact, in the same way as the conference case 3.
                            case 3:

                                // This flag records whether a combined accommodation line has been
                                // built in this call.
                                bool aAccomPacked = false;

                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsAccommodation(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // The flag is tested together with alreadyPacked. Once
                                            // it is set, only starting rows that alreadyPacked
                                            // still reports as unplaced build another combined
                                            // line.
                                            if ((!aAccomPacked) || (!alreadyPacked(pTranArr[aProdLoop].TransactionID)))
                                            {
                                                aAccomPacked = true;

                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // Every candidate must itself be an accommodation
                                                    // product that may be summarised. Rows of other
                                                    // product kinds, and rooms that may not be
                                                    // summarised, stay out even when they share the
                                                    // reservation.
                                                    if ((pTranArr[aPayLoop].ProductID > 0) && (SdhProduct.IsAccommodation(pTranArr[aPayLoop].ProductID)) && (!alreadyPacked(pTranArr[aPayLoop].TransactionID)) &&
                                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (mayBeSummarised(pTranArr[aPayLoop].ProductID)) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) &&
                                                        (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            // An unsummarisable accommodation row becomes its own
                                            // line, apart from the combined line of its
                                            // reservation.
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;

                            // Rows with ProductID <= 0 that are not payments or expenses can reach
                            // this point too. That happens when the conference pass above was not
                            // set to no summarising.
                            case InvoiceSetup.SummariseBy.SUMMARISE_NONE:

                                for (int ix = 0; ix < pTranArr.Count; ix++)
                                {
                                    // Accepted rows have no payment or expense type, and either no
                                    // product or an accommodation product. Each becomes one line
                                    // with its own levy and tax totals.
                                    if ((!alreadyPacked(pTranArr[ix].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[ix]))) &&
                                        ((pTranArr[ix].PaymentTypeID <= 0) && (pTranArr[ix].ExpenseTypeID <= 0) && ((pTranArr[ix].ProductID <= 0) || (SdhProduct.IsAccommodation(pTranArr[ix].ProductID)))))
                                    {
                                        aLevies = 0;
                                        aTaxes = 0;

                                        getTotalLevies(pTranArr[ix].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                        aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                        aTransDispInfo.mTransacts.Add(pTranArr[ix]);
                                        packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                        mTransactions.Add(aTransDispInfo);
                                    }
                                }

                                // Leaves the accommodation switch. With no default label, an
                                // AccomSummariseBy value that matches no label builds no
                                // accommodation lines.
                                break;
                        }


                        aLevies = 0;
                        aTaxes = 0;

                        // Non-accommodation products follow the same set of cases, but filter on
                        // SdhProduct.IsNonAccommodation.
                        switch (SdlCache.ActiveVenue.ConfInvoiceSetup.NonAccomSummariseBy)
                        {
                            // Non-accommodation by package uses the same keys as the other
                            // by-package branches: product, effective day, reservation, account,
                            // contact and unit price.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_PACKAGE:

                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    // IsNonAccommodation is asked only about positive product IDs,
                                    // because the ProductID > 0 test comes first in the && chain.
                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsNonAccommodation(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            if (!await productExist(pTranArr[aProdLoop].ProductID, pTranArr[aProdLoop].PackageID, 
                                                                    pTranArr[aProdLoop].DateEffective, pTranArr[aProdLoop].ReservationID, 
                                                                    pTranArr[aProdLoop].AccountID, pTranArr[aProdLoop].ContactID, 
                                                                    pTranArr[aProdLoop].UnitPrice, pTranArr[aProdLoop].OriginalReservationID,
                                                                    pTranArr[aProdLoop].IsQoute))
                                            {
                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // Example: two non-accommodation rows of product 12
                                                    // at 35, on the same day, for one reservation,
                                                    // account and contact, share a line. The same
                                                    // product on another day starts a second line.
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (pTranArr[aPayLoop].ProductID == pTranArr[aProdLoop].ProductID) && (pTranArr[aPayLoop].DateEffective.Date == pTranArr[aProdLoop].DateEffective.Date) &&
                                                        (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) && (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) &&
                                                        (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[aProdLoop].UnitPrice))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            // A product that may not be summarised is packed
                                            // alone, with only its own levies and taxes.
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;

                            // The literal 5 again shares the by-transaction branch.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_TRANS:
                            case 5:

                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsNonAccommodation(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // Unit price but no date is passed, consistent with
                                            // the inner test that follows.
                                            if (!await productExist(pTranArr[aProdLoop].ProductID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].ReservationID,
                                                    pTranArr[aProdLoop].AccountID, pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].UnitPrice,
                                                    pTranArr[aProdLoop].OriginalReservationID, pTranArr[aProdLoop].IsQoute))
                                            {
                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // Candidates may come from any day, but must match
                                                    // the starting row's product rule, reservation,
                                                    // account, contact and unit price.
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (compareProductIDs(pTranArr[aPayLoop].ProductID, pTranArr[aProdLoop].ProductID)) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) && (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) &&
                                                        (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[aProdLoop].UnitPrice))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;

                            // By date, non-accommodation rows of any effective date and any unit
                            // price merge for one reservation, account and contact.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_DATE:

                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsNonAccommodation(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // This productExist overload drops date and unit
                                            // price, matching the reduced inner test.
                                            if (!await productExist(pTranArr[aProdLoop].ProductID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].ReservationID,
                                                pTranArr[aProdLoop].AccountID, pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].OriginalReservationID,
                                                pTranArr[aProdLoop].IsQoute))
                                            {

                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (compareProductIDs(pTranArr[aPayLoop].ProductID, pTranArr[aProdLoop].ProductID)) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) && (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) &&
                                                        (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            // These two resets repeat the resets at the top of the
                                            // loop body, so they do not change the totals.
                                            aLevies = 0;
                                            aTaxes = 0;

                                            // The single row's levies and taxes are collected
                                            // after the resets, so the line carries only its own
                                            // totals.
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;

                            // Case 3 builds one combined non-accommodation line for each
                            // reservation, account and contact, as in the two sections above.
                            case 3:

                                // This flag records whether a combined non-accommodation line has
                                // been built in this call.
                                bool aNonAccomPacked = false;

                                for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                                {

                                    if ((!alreadyPacked(pTranArr[aProdLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aProdLoop]))) &&
                                        ((pTranArr[aProdLoop].ProductID > 0) && (SdhProduct.IsNonAccommodation(pTranArr[aProdLoop].ProductID))))
                                    {

                                        aLevies = 0;
                                        aTaxes = 0;

                                        if (mayBeSummarised(pTranArr[aProdLoop].ProductID))
                                        {
                                            // The first summarisable starting row always builds a
                                            // line. Later ones build one only while alreadyPacked
                                            // reports them unplaced.
                                            if ((!aNonAccomPacked) || (!alreadyPacked(pTranArr[aProdLoop].TransactionID)))
                                            {
                                                aNonAccomPacked = true;

                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                                for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // Candidates are filtered one by one through
                                                    // IsNonAccommodation and mayBeSummarised. A product
                                                    // in the same reservation that may not be summarised
                                                    // is left for its own single line.
                                                    if ((pTranArr[aPayLoop].ProductID > 0) && (SdhProduct.IsNonAccommodation(pTranArr[aPayLoop].ProductID)) && (!alreadyPacked(pTranArr[aPayLoop].TransactionID)) &&
                                                        ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))) &&
                                                        (mayBeSummarised(pTranArr[aPayLoop].ProductID)) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) &&
                                                        (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID))
                                                    {
                                                        getTotalLevies(pTranArr[aPayLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                                packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                        else
                                        {
                                            // Unsummarisable non-accommodation rows are packed
                                            // alone, whatever the combined lines hold.
                                            getTotalLevies(pTranArr[aProdLoop].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                            aTransDispInfo.mTransacts.Add(pTranArr[aProdLoop]);
                                            packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                    }
                                }

                                break;


                            case InvoiceSetup.SummariseBy.SUMMARISE_NONE:

                                for (int ix = 0; ix < pTranArr.Count; ix++)
                                {
                                    // This branch additionally requires ProductID > 0 and no levy,
                                    // so product-less rows are not picked up here. That makes the
                                    // later ProductID <= 0 alternative unreachable.
                                    if ((!alreadyPacked(pTranArr[ix].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[ix]))) &&
                                        ((pTranArr[ix].PaymentTypeID <= 0) && (pTranArr[ix].ExpenseTypeID <= 0) && (pTranArr[ix].ProductID > 0) && (pTranArr[ix].LevyID <= 0) &&
                                        ((pTranArr[ix].ProductID <= 0) || (SdhProduct.IsNonAccommodation(pTranArr[ix].ProductID)))))
                                    {
                                        // The totals cover only this row. They are zeroed first,
                                        // so nothing carries over from the previous line.
                                        aLevies = 0;
                                        aTaxes = 0;

                                        getTotalLevies(pTranArr[ix].TransactionID, pTranArr, ref aLevies, ref aTaxes);
                                        aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                        aTransDispInfo.mTransacts.Add(pTranArr[ix]);
                                        packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts, false, aLevies, aTaxes);
                                        mTransactions.Add(aTransDispInfo);
                                    }
                                }

                                // Leaves the non-accommodation switch. A NonAccomSummariseBy value
                                // with no label builds no lines here either.
                                break;
                        }

                        // Levy rows that are not already part of any line are shown on lines of
                        // their own. The test uses transactionExist rather than alreadyPacked, and
                        // that is what this pass relies on to find levies not yet placed.
                        for (int ix = 0; ix < pTranArr.Count; ix++)
                        {
                            // Only rows with a positive LevyID qualify, and no point-of-sale or
                            // alreadyPacked test is made. A levy row is placed here only when
                            // transactionExist does not find its ID on any line built so far.
                            if (((pTranArr[ix].LevyID > 0) && (!transactionExist(pTranArr[ix].TransactionID))))
                            {
                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                aTransDispInfo.mTransacts.Add(pTranArr[ix]);
                                // Leftover levies are packed with the three-argument call, so they
                                // carry no summed levy or tax totals of their own.
                                packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts);
                                mTransactions.Add(aTransDispInfo);
                            }
                        }

                        aLevies = 0;
                        aTaxes = 0;

                        // Payments and expenses are grouped by PayExpSummariseBy. With
                        // point-of-sale summarising on, a point-of-sale payment is still accepted
                        // here as long as its transaction has not yet appeared on any line.
                        switch (SdlCache.ActiveVenue.ConfInvoiceSetup.PayExpSummariseBy)
                        {
                            // The labels in this switch are by package, by transaction, by date
                            // and none. Unlike the product switches, it has no label for 3 or 5,
                            // so those values build no payment or expense lines in this pass.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_PACKAGE:

                                for (int ix = 0; ix < pTranArr.Count; ix++)
                                {
                                    // A row qualifies as a start when it is unplaced and
                                    // point-of-sale summarising is off, or the row is not
                                    // point-of-sale, or it is a payment whose ID transactionExist
                                    // does not find on a line. With summarising on, a
                                    // point-of-sale payment left out of the point-of-sale groups
                                    // therefore still reaches this pass.
                                    if ((!alreadyPacked(pTranArr[ix].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[ix])) ||
                                        ((pTranArr[ix].PaymentTypeID > 0) && !transactionExist(pTranArr[ix].TransactionID))))
                                    {

                                        // Payments are grouped by payment type, bank date (day
                                        // only), reservation, account, contact and unit price. The
                                        // paymentExist check stops a second line from being built
                                        // for the same group.
                                        if (((pTranArr[ix].PaymentTypeID > 0) && !paymentExist(pTranArr[ix].PaymentTypeID, pTranArr[ix].PackageID, pTranArr[ix].BankDate,
                                            pTranArr[ix].ReservationID, pTranArr[ix].AccountID, pTranArr[ix].ContactID, pTranArr[ix].UnitPrice)))
                                        {
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                            for (int aPayLoop = ix; aPayLoop < pTranArr.Count; aPayLoop++)
                                            {
                                                // Candidates pass the same point-of-sale exemption
                                                // as the starting row before the grouping keys are
                                                // compared.
                                                if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) ||
                                                    (!isPosTransaction(pTranArr[aPayLoop])) || ((pTranArr[aPayLoop].PaymentTypeID > 0) && !transactionExist(pTranArr[aPayLoop].TransactionID))))
                                                {
                                                    // Example: two payments of type 4 with bank dates at
                                                    // 10:00 and 16:00 on one day, and the same
                                                    // reservation, account, contact and unit price,
                                                    // share a line. A type 4 payment with a bank date on
                                                    // the next day forms another line.
                                                    if ((pTranArr[aPayLoop].PaymentTypeID == pTranArr[ix].PaymentTypeID) && (pTranArr[aPayLoop].BankDate.Date == pTranArr[ix].BankDate.Date) &&
                                                        (checkReservationID(pTranArr[aPayLoop], pTranArr[ix].ReservationID)) && (pTranArr[aPayLoop].AccountID == pTranArr[ix].AccountID) &&
                                                        (pTranArr[aPayLoop].ContactID == pTranArr[ix].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[ix].UnitPrice))
                                                    {
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                            }
                                            // Payment lines are packed with the three-argument
                                            // call. No levy or tax totals are gathered for
                                            // payments or expenses.
                                            packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                        // Expenses are grouped by expense type, creation date (day
                                        // only), reservation, account, contact and unit price.
                                        // Unlike payments, a point-of-sale expense is never
                                        // exempted here.
                                        if ((pTranArr[ix].ExpenseTypeID > 0) && !expenseExist(pTranArr[ix].ExpenseTypeID, pTranArr[ix].PackageID, pTranArr[ix].DateCreated,
                                              pTranArr[ix].ReservationID, pTranArr[ix].AccountID, pTranArr[ix].ContactID, pTranArr[ix].UnitPrice))
                                        {
                                            // An expense of type 2 with an amount of zero is never
                                            // shown.
                                            if ((pTranArr[ix].ExpenseTypeID != 2) || (pTranArr[ix].Amount != 0))
                                            {
                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                                for (int aPayLoop = ix; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    // Expense candidates get no transactionExist
                                                    // exemption. With point-of-sale summarising on, a
                                                    // point-of-sale expense never joins this line.
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))))
                                                    {
                                                        // Expenses are keyed on DateCreated rather than
                                                        // BankDate, compared by day only.
                                                        if ((pTranArr[aPayLoop].ExpenseTypeID == pTranArr[ix].ExpenseTypeID) && (pTranArr[aPayLoop].DateCreated.Date == pTranArr[ix].DateCreated.Date) &&
                                                            (checkReservationID(pTranArr[aPayLoop], pTranArr[ix].ReservationID)) && (pTranArr[aPayLoop].AccountID == pTranArr[ix].AccountID) &&
                                                            (pTranArr[aPayLoop].ContactID == pTranArr[ix].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[ix].UnitPrice))
                                                        {
                                                            aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                        }
                                                    }
                                                }
                                                // The same row can start both a payment line and an
                                                // expense line, because the two tests above are
                                                // separate ifs.
                                                packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                    }
                                }

                                break;

                            // By transaction, payment and expense groups ignore the date but still
                            // require the unit price to match.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_TRANS:

                                for (int ix = 0; ix < pTranArr.Count; ix++)
                                {
                                    if ((!alreadyPacked(pTranArr[ix].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[ix])) ||
                                        ((pTranArr[ix].PaymentTypeID > 0) && !transactionExist(pTranArr[ix].TransactionID))))
                                    {

                                        // This paymentExist overload drops the bank date but keeps
                                        // the unit price, matching the inner test.
                                        if ((pTranArr[ix].PaymentTypeID > 0) && !paymentExist(pTranArr[ix].PaymentTypeID, pTranArr[ix].PackageID, pTranArr[ix].ReservationID, pTranArr[ix].AccountID,
                                                pTranArr[ix].ContactID, pTranArr[ix].UnitPrice))
                                        {
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                            for (int aPayLoop = ix; aPayLoop < pTranArr.Count; aPayLoop++)
                                            {
                                                if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop])) ||
                                                    ((pTranArr[aPayLoop].PaymentTypeID > 0) && !transactionExist(pTranArr[aPayLoop].TransactionID))))
                                                {
                                                    // Example: payments of type 4 at unit price 500 on
                                                    // the 1st and on the 9th share one line, since the
                                                    // date is ignored. A type 4 payment at 250 starts
                                                    // another line.
                                                    if ((pTranArr[aPayLoop].PaymentTypeID == pTranArr[ix].PaymentTypeID) && (checkReservationID(pTranArr[aPayLoop], pTranArr[ix].ReservationID)) &&
                                                       (pTranArr[aPayLoop].AccountID == pTranArr[ix].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[ix].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[ix].UnitPrice))
                                                    {
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                            }
                                            packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                        // expenseExist without a date matches the inner test,
                                        // which ignores DateCreated but keeps the unit price.
                                        if ((pTranArr[ix].ExpenseTypeID > 0) && !expenseExist(pTranArr[ix].ExpenseTypeID, pTranArr[ix].PackageID, pTranArr[ix].ReservationID, pTranArr[ix].AccountID,
                                                pTranArr[ix].ContactID, pTranArr[ix].UnitPrice))
                                        {
                                            if ((pTranArr[ix].ExpenseTypeID != 2) || (pTranArr[ix].Amount != 0))
                                            {
                                                // The list starts with room for one row and grows as
                                                // more matching expenses are added.
                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                                for (int aPayLoop = ix; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))))
                                                    {
                                                        if ((pTranArr[aPayLoop].ExpenseTypeID == pTranArr[ix].ExpenseTypeID) && (checkReservationID(pTranArr[aPayLoop], pTranArr[ix].ReservationID)) &&
                                                            (pTranArr[aPayLoop].AccountID == pTranArr[ix].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[ix].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[ix].UnitPrice))
                                                        {
                                                            aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                        }
                                                    }
                                                }
                                                packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                    }
                                }

                                break;

                            // By date, payment and expense groups ignore both the date and the
                            // unit price.
                            case InvoiceSetup.SummariseBy.SUMMARISE_BY_DATE:

                                for (int ix = 0; ix < pTranArr.Count; ix++)
                                {
                                    if ((!alreadyPacked(pTranArr[ix].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[ix])) ||
                                        ((pTranArr[ix].PaymentTypeID > 0) && !transactionExist(pTranArr[ix].TransactionID))))
                                    {

                                        // Neither bank date nor unit price is passed to
                                        // paymentExist, because the inner test below compares
                                        // neither.
                                        if ((pTranArr[ix].PaymentTypeID > 0) && !paymentExist(pTranArr[ix].PaymentTypeID, pTranArr[ix].PackageID, pTranArr[ix].ReservationID, 
                                                pTranArr[ix].AccountID, pTranArr[ix].ContactID))
                                        {
                                            aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                            for (int aPayLoop = ix; aPayLoop < pTranArr.Count; aPayLoop++)
                                            {
                                                if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop])) || 
                                                    ((pTranArr[aPayLoop].PaymentTypeID > 0) && !transactionExist(pTranArr[aPayLoop].TransactionID))))
                                                {
                                                    // Example: payments of type 4 at 500 and at 250 on
                                                    // different days, with the same reservation, account
                                                    // and contact, all end up on one line.
                                                    if ((pTranArr[aPayLoop].PaymentTypeID == pTranArr[ix].PaymentTypeID) && (checkReservationID(pTranArr[aPayLoop], pTranArr[ix].ReservationID)) &&
                                                       (pTranArr[aPayLoop].AccountID == pTranArr[ix].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[ix].ContactID))
                                                    {
                                                        aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                    }
                                                }
                                            }
                                            packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts);
                                            mTransactions.Add(aTransDispInfo);
                                        }
                                        // expenseExist gets the same reduced keys as the payment
                                        // check above.
                                        if ((pTranArr[ix].ExpenseTypeID > 0) && !expenseExist(pTranArr[ix].ExpenseTypeID, pTranArr[ix].PackageID, pTranArr[ix].ReservationID, 
                                              pTranArr[ix].AccountID, pTranArr[ix].ContactID))
                                        {
                                            // Zero-amount expenses of type 2 are skipped here too,
                                            // before any list is built.
                                            if ((pTranArr[ix].ExpenseTypeID != 2) || (pTranArr[ix].Amount != 0))
                                            {
                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                                for (int aPayLoop = ix; aPayLoop < pTranArr.Count; aPayLoop++)
                                                {
                                                    if ((!alreadyPacked(pTranArr[aPayLoop].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[aPayLoop]))))
                                                    {
                                                        if ((pTranArr[aPayLoop].ExpenseTypeID == pTranArr[ix].ExpenseTypeID) && (checkReservationID(pTranArr[aPayLoop], pTranArr[ix].ReservationID)) &&
                                                            (pTranArr[aPayLoop].AccountID == pTranArr[ix].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[ix].ContactID))
                                                        {
                                                            aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                        }
                                                    }
                                                }
                                                packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                    }
                                }

                                break;

                            case InvoiceSetup.SummariseBy.SUMMARISE_NONE:

                                // Unlike the other payment cases, the point-of-sale exemption here
                                // needs only a positive PaymentTypeID. transactionExist is not
                                // consulted.
                                for (int ix = 0; ix < pTranArr.Count; ix++)
                                {
                                    // With no summarising, each row that has no product and no
                                    // levy gets a line of its own. That covers payments, expenses
                                    // and rows of any other kind without a product. The
                                    // zero-amount type-2 expense rule still applies.
                                    if ((!alreadyPacked(pTranArr[ix].TransactionID)) && ((!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) || (!isPosTransaction(pTranArr[ix])) ||
                                                                                    (pTranArr[ix].PaymentTypeID > 0)))
                                    {

                                        if ((pTranArr[ix].ProductID <= 0) && (pTranArr[ix].LevyID <= 0))
                                        {
                                            if ((pTranArr[ix].ExpenseTypeID != 2) || (pTranArr[ix].Amount != 0))
                                            {
                                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                                aTransDispInfo.mTransacts.Add(pTranArr[ix]);
                                                packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts);
                                                mTransactions.Add(aTransDispInfo);
                                            }
                                        }
                                    }
                                }

                                break;
                        }

                        // Ends the full summary view. The sort step after the switch is shared by
                        // all views.
                        break;
                    // In the package view, package rows are grouped first by package, reservation,
                    // account and contact. After that come the point-of-sale groups, and then
                    // product, levy, payment and expense groups for rows outside any package.
                    case TransactionViewConsts.TRANSVIEW_PACKAGE_SUMMARY:

                        // In this first loop each row either starts a package line, starts a
                        // point-of-sale group, or does nothing. Because of the else, no row does
                        // both.
                        for (int ix = 0; ix < pTranArr.Count; ix++)
                        {
                            // A package line takes every row of that package for the same
                            // reservation, account and contact, regardless of product, price or
                            // date.
                            if (SdhRateName.IsPackage(pTranArr[ix].PackageID) && (!alreadyPacked(pTranArr[ix].TransactionID)))
                            {
                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                for (int iy = ix; iy < pTranArr.Count; iy++)
                                {
                                    // Members need no alreadyPacked or point-of-sale test.
                                    // Example: three rows of package 8 for reservation 10 become
                                    // one line, while a row of package 8 for reservation 11 starts
                                    // its own line when it is reached.
                                    if ((pTranArr[iy].PackageID == pTranArr[ix].PackageID) && checkReservationID(pTranArr[iy], pTranArr[ix].ReservationID) && (pTranArr[iy].AccountID == pTranArr[ix].AccountID) && (pTranArr[iy].ContactID == pTranArr[ix].ContactID))
                                    {
                                        aTransDispInfo.mTransacts.Add(pTranArr[iy]);
                                    }
                                }
                                // The true argument marks this line as a package line for
                                // packDispInfo.
                                packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts, true);
                                // Package lines are appended before any product line of this view,
                                // so the second loop below works with them already in
                                // mTransactions.
                                mTransactions.Add(aTransDispInfo);
                            }

                            else if (SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans && isPosTransaction(pTranArr[ix]) && (!alreadyPacked(pTranArr[ix].TransactionID)) && (!SdhRateName.IsPackage(pTranArr[ix].PackageID)) &&
                                  !((pTranArr[ix].PaymentTypeID > 0) && pTranArr.Exists(items => (items.TransactionID != pTranArr[ix].TransactionID) && (items.PaymentTypeID == pTranArr[ix].PaymentTypeID))))
                            {

                                // A point-of-sale row starts a group only when it lies outside any
                                // package and is not a payment whose payment type appears on
                                // another transaction in the list. Example: if two rows both carry
                                // payment type 3, neither starts a point-of-sale group here.
                                aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                for (int iy = ix; iy < pTranArr.Count; iy++)
                                {
                                    // Members must match the starting row by matchingPOSTrans,
                                    // reservation, account and contact, and must lie outside any
                                    // package. No alreadyPacked test is made on them.
                                    if ((!SdhRateName.IsPackage(pTranArr[iy].PackageID)) && (matchingPOSTrans(pTranArr[iy], pTranArr[ix])) && (checkReservationID(pTranArr[iy], pTranArr[ix].ReservationID)) &&
                                        (pTranArr[iy].AccountID == pTranArr[ix].AccountID) && (pTranArr[iy].ContactID == pTranArr[ix].ContactID))
                                    {
                                        aTransDispInfo.mTransacts.Add(pTranArr[iy]);
                                    }
                                }
                                packDispInfo(out aTransDispInfo, pTranArr[ix], aTransDispInfo.mTransacts);
                                mTransactions.Add(aTransDispInfo);
                            }
                        }

                        // The product, levy, payment and expense checks on the same row are
                        // independent of one another, so a single row that carries more than one
                        // of these IDs can start more than one line.
                        for (aProdLoop = 0; aProdLoop < pTranArr.Count; aProdLoop++)
                        {
                            // The second loop covers rows outside any package and, when
                            // point-of-sale summarising is on, rows that are not point-of-sale,
                            // since the first loop handles those.
                            if ((!SdhRateName.IsPackage(pTranArr[aProdLoop].PackageID)) && (!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans || !isPosTransaction(pTranArr[aProdLoop])))
                            {

                                if (pTranArr[aProdLoop].ProductID > 0)
                                {
                                    // Product groups require the same product, reservation,
                                    // account, contact and unit price. The date is ignored.
                                    if (!await productExist(pTranArr[aProdLoop].ProductID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].ReservationID,
                                                            pTranArr[aProdLoop].AccountID, pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].UnitPrice,
                                                            pTranArr[aProdLoop].OriginalReservationID, pTranArr[aProdLoop].IsQoute))
                                    {
                                        // Grouping here uses == on ProductID and ignores the date.
                                        // A product at one unit price, for one reservation,
                                        // account and contact, collapses into one line across all
                                        // days.
                                        aTransDispInfo.mTransacts = new List<SdhTransactionModel>();
                                        for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                        {
                                            if ((!SdhRateName.IsPackage(pTranArr[aPayLoop].PackageID)) && (!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans || !isPosTransaction(pTranArr[aPayLoop])))
                                            {
                                                if ((pTranArr[aPayLoop].ProductID == pTranArr[aProdLoop].ProductID) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) &&
                                                    (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[aProdLoop].UnitPrice))
                                                {
                                                    aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                }
                                            }
                                        }
                                        // Product lines in this view are packed without levy or
                                        // tax totals, unlike in the full summary view.
                                        packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts);
                                        mTransactions.Add(aTransDispInfo);
                                    }
                                }

                                if (pTranArr[aProdLoop].LevyID > 0)
                                {
                                    // levyExist is awaited just as productExist is. It keeps a
                                    // second line from being built for the same levy group.
                                    if (!await levyExist(pTranArr[aProdLoop].LevyID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].ReservationID, pTranArr[aProdLoop].AccountID,
                                            pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].UnitPrice, pTranArr[aProdLoop].OriginalReservationID,
                                            pTranArr[aProdLoop].IsQoute))
                                    {
                                        // A levy group takes rows with the same levy, reservation,
                                        // account, contact and unit price, from this row onward.
                                        aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                        for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                        {
                                            if ((!SdhRateName.IsPackage(pTranArr[aPayLoop].PackageID)) && (!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans || !isPosTransaction(pTranArr[aPayLoop])))
                                            {
                                                if ((pTranArr[aPayLoop].LevyID == pTranArr[aProdLoop].LevyID) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) &&
                                                    (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[aProdLoop].UnitPrice))
                                                {
                                                    aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                                }
                                            }
                                        }
                                        packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts);
                                        mTransactions.Add(aTransDispInfo);
                                    }
                                }

                                // Payment and expense groups in this view match on type,
                                // reservation, account, contact and unit price.
                                if ((pTranArr[aProdLoop].PaymentTypeID > 0) && !paymentExist(pTranArr[aProdLoop].PaymentTypeID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].ReservationID, pTranArr[aProdLoop].AccountID,
                                    pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].UnitPrice))
                                {
                                    // paymentExist is called without await, unlike productExist
                                    // and levyExist. It decides whether this payment group already
                                    // has a line.
                                    aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                    for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                    {
                                        if ((!SdhRateName.IsPackage(pTranArr[aPayLoop].PackageID)) && (!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans || !isPosTransaction(pTranArr[aPayLoop])))
                                        {
                                            // Example: two payments of type 4 at unit price 500
                                            // for one reservation, account and contact share a
                                            // line on any dates. One at 250 starts its own line.
                                            if ((pTranArr[aPayLoop].PaymentTypeID == pTranArr[aProdLoop].PaymentTypeID) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) &&
                                                (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[aProdLoop].UnitPrice))
                                            {
                                                aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                            }
                                        }
                                    }
                                    packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts);
                                    mTransactions.Add(aTransDispInfo);
                                }

                                if ((pTranArr[aProdLoop].ExpenseTypeID > 0) && !expenseExist(pTranArr[aProdLoop].ExpenseTypeID, pTranArr[aProdLoop].PackageID, pTranArr[aProdLoop].ReservationID,
                                    pTranArr[aProdLoop].AccountID, pTranArr[aProdLoop].ContactID, pTranArr[aProdLoop].UnitPrice))
                                {
                                    // This view makes no zero-amount check on type 2 expenses, so
                                    // such an expense still starts a line here.
                                    aTransDispInfo.mTransacts = new List<SdhTransactionModel>(1);
                                    for (int aPayLoop = aProdLoop; aPayLoop < pTranArr.Count; aPayLoop++)
                                    {
                                        if ((!SdhRateName.IsPackage(pTranArr[aPayLoop].PackageID)) && (!SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans || !isPosTransaction(pTranArr[aPayLoop])))
                                        {
                                            // Expenses match on type, reservation, account,
                                            // contact and unit price. DateCreated is not compared
                                            // in this view.
                                            if ((pTranArr[aPayLoop].ExpenseTypeID == pTranArr[aProdLoop].ExpenseTypeID) && (checkReservationID(pTranArr[aPayLoop], pTranArr[aProdLoop].ReservationID)) &&
                                                (pTranArr[aPayLoop].AccountID == pTranArr[aProdLoop].AccountID) && (pTranArr[aPayLoop].ContactID == pTranArr[aProdLoop].ContactID) && (pTranArr[aPayLoop].UnitPrice == pTranArr[aProdLoop].UnitPrice))
                                            {
                                                aTransDispInfo.mTransacts.Add(pTranArr[aPayLoop]);
                                            }
                                        }
                                    }
                                    packDispInfo(out aTransDispInfo, pTranArr[aProdLoop], aTransDispInfo.mTransacts);
                                    mTransactions.Add(aTransDispInfo);
                                }
                            }
                        }

                        // Ends the package view. The sort below runs next when mDoSort is set.
                        break;
                }

                // If doing total summary no point in sorting the resultant array.
                if (mDoSort)
                {
                    // Sorting happens last, once every pass has placed its lines. It reorders
                    // mTransactions in place through the ref parameter.
                    SdhTransactionLayoutSorter sorter = new SdhTransactionLayoutSorter();
                    sorter.DoSorting(ref mTransactions);
                }
            }
        }
        #endregion
    }
}
