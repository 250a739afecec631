/*
 * Builds a spreadsheet report of transactions over a date range, either as one row per transaction
 * with running totals or as a per-category summary with tax split out. GetUsersSelectedReport
 * stores the selections, the date mode and the user and account filter in fields. On the detailed
 * path it writes the column header and calls setupReport once, or once per room type or location;
 * setupReport builds a SQL filter per item and calls getDetailsAmount, which runs the query and
 * hands the rows to printDetailedInfo. On the summary path it writes a five-column header and
 * calls one print method, which calls getTaxAmount per item and writes a row for each non-empty
 * result, then a total row. All of these share the mRow and mCol cursor, the filter strings, the
 * date-mode flags and the running totals held in fields, so they depend on being called in this
 * order on one instance.
 */
namespace TorteBex.Transactions
{
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Models.SdlReportModels;
    using Infrastructure.Common.Structs;

    using TorteBex.ReportConverter;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;

    using XLDrawingHorizontalAlignment = global::ClosedXML.Excel.XLDrawingHorizontalAlignment;

    /// <summary>
    /// Holds one report build at a time: the sheet being written, a row and column cursor, the SQL
    /// filter fragments and the running totals all live in fields that the private methods read and
    /// change in turn.
    /// </summary>
    public class UserSelected
    {
        /// <summary>
        /// 1-based column of the next cell to write. Writers advance it per cell and reset it to 1
        /// at the start of each row.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// 1-based row of the next row to write. It starts at 1 on construction and is not reset by
        /// GetUsersSelectedReport, so rows keep counting from wherever the cursor last stopped.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// The sheet being filled. A new one is created per report call and handed to Converter at
        /// the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column index of the Tax column in the detailed layout. The value 11 is replaced once
        /// printTransDetailsHeader runs and again by every detail row. Total rows write the label
        /// at mTotalColNum - 1, the tax at mTotalColNum and usually the amount at mTotalColNum + 1.
        /// </summary>
        private int mTotalColNum = 11;
        /// <summary>
        /// Running totals for the detailed layout. printDetailedInfo adds each row's amount to all
        /// four, and setupReport writes only the one that matches the category into the bold total
        /// row.
        /// </summary>
        private decimal mTotalLevies;
        private decimal mTotalProducts;
        private decimal mTotalPayments;
       
        private decimal mTotalExpenses;
        /// <summary>
        /// Running tax total for the detailed layout, written into the Tax cell of every total row.
        /// </summary>
        private decimal mTotalTax;
        /// <summary>
        /// SQL condition fragment appended to a query's WHERE. Each fragment starts with " AND" so
        /// it can follow the date condition. setupReport rebuilds it per item; on the summary path
        /// it holds the user and account conditions.
        /// </summary>
        private string mWhereStr;
        /// <summary>
        /// User and account conditions, empty when neither id is above zero. It is appended to
        /// every per-item filter.
        /// </summary>
        private string mUserWhereStr;
        /// <summary>
        /// Room-type filter in two parts: a subquery that yields the transaction's room type, and
        /// the comparison that follows it. Both are empty unless room-type splitting is chosen.
        /// </summary>
        private string mRoomTypeWhereStr;
        private string mRoomTypeWhereStrP2;
        /// <summary>
        /// Location filter in the same two-part form as the room-type filter.
        /// </summary>
        private string mLocationWhereStr;
        private string mLocationWhereStrP2;
        /// <summary>
        /// The caller's selections: category, item id, date mode, filters and which optional
        /// columns to show.
        /// </summary>
        private UserSelectedStruct mUserInfo;

        /// <summary>
        /// Start of the range at midnight and end of the range at the last second of the end day,
        /// as set by GetUsersSelectedReport.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        
        /// <summary>
        /// Date-mode flags that pick which transaction date the queries compare against the range.
        /// GetUsersSelectedReport sets them from ByDateRadio; the two tax-amount wrappers switch
        /// them for a single query and restore them afterwards.
        /// </summary>
        private bool mIsByEffectiveDate = true;
        private bool mIsByCaptureDate;
        private bool mIsByBankDate;

        /// <summary>
        /// Room types and locations loaded for each report, used only when the detailed report is
        /// split over every room type or every location.
        /// </summary>
        private List<TypeStruct> mRoomTypes;
        private List<Location> mLocations;

        /// <summary>
        /// Values 0, 1 and 2, compared against ByDateRadio.
        /// </summary>
        private enum ByDate { EffectiveDate, CaptureDate, BankDate }
        /// <summary>
        /// Ordinals run from Products = 0 to Modifiers = 5. They are compared with
        /// CategoryTypeSelection, and the literal 2 and 5 used elsewhere match PaymentTypes and
        /// Modifiers.
        /// </summary>
        private enum CategoryType {Products, ProductType, PaymentTypes, ExpenseTypes, Levies,Modifiers}
        /// <summary>
        /// Values 0, 1 and 2, compared against FilterBySelection to choose whether detail blocks
        /// are split.
        /// </summary>
        private enum FilterBy { None, RoomType, Location }

        /// <summary>
        /// Resets the per-report fields, loads the room types and locations, builds the user and
        /// account filter, and then writes either the detailed layout or the summary layout into a
        /// new sheet. The sheet is converted into the returned model together with the description
        /// lines and the dates as passed in.
        /// </summary>
        public async Task<ReportModel> GetUsersSelectedReport(DateTime pStartDate, DateTime pEndDate, UserSelectedStruct pUserInfo)
        {
            // The string is the sheet title. Each call replaces any view created by an earlier
            // call.
            mExcelView = new ClosedXML("Transaction Selections");
            mUserInfo = pUserInfo;
            // Only the date part is kept, for example 5 Jan 14:30 becomes 5 Jan 00:00, so the
            // range starts at midnight.
            mStartDate = pStartDate.Date;
            // The end date covers the whole chosen day, for example a 5 Jan end becomes 5 Jan
            // 23:59:59.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Each flag compares ByDateRadio with one enum value. A value outside 0 to 2 leaves
            // all three false, and the queries then get no date condition.
            mIsByEffectiveDate = mUserInfo.ByDateRadio == (int)ByDate.EffectiveDate;
            mIsByCaptureDate = mUserInfo.ByDateRadio == (int)ByDate.CaptureDate;
            mIsByBankDate = mUserInfo.ByDateRadio == (int)ByDate.BankDate;
            // These two sentences are passed to Converter as the report's description.
            var description = new List<string>
                               {
                                   "Enables the user to define what transaction information he or she would like to view.",
                                   "Use the option buttons and dropdown box to make a selection."
                               };

            // Filters are cleared so that values from an earlier call on the same instance do not
            // reach the SQL of this one.
            mWhereStr = "";
            mUserWhereStr = "";
            mRoomTypeWhereStr = "";
            mRoomTypeWhereStrP2 = "";
            mLocationWhereStr = "";
            mLocationWhereStrP2 = "";
            // mTotalTax is not reset here, unlike the other totals.
            mTotalLevies = mTotalProducts = mTotalPayments = mTotalExpenses = decimal.Zero;
            // Both lists are read on every call, although only the all-room-types and
            // all-locations splits iterate them.
            mRoomTypes = BelraBex.CalendarClass.LoadAllRoomTypes();
            mLocations = await BelraBex.Housekeeping.GetLocations();

            // Which user
            if (mUserInfo.UserID > 0)
            {
                // Ids are concatenated as integers. With user 3 and account 7 the result is " AND
                // SdTransactions.UserID = 3 AND SdTransactions.AccountID = 7".
                mUserWhereStr = " AND SdTransactions.UserID = " + mUserInfo.UserID;
            }

            // Which account
            if (mUserInfo.AccountID > 0)
            {
                // Appended with +=, so the account condition follows the user condition when both
                // are set, or stands alone when no user is chosen.
                mUserWhereStr += " AND SdTransactions.AccountID = " + mUserInfo.AccountID;
            }

            // DetailedTrans chooses the per-transaction layout; otherwise the tax summary layout
            // is used.
            if (mUserInfo.DetailedTrans)
            {
                // detailed report shows the user a detailed report
                printTransDetailsHeader(mUserInfo);

                // When every room type is chosen, the detail query runs once per type and then
                // once for reservations with no type, so each group gets its own block and total
                // row.
                if (mUserInfo.FilterBySelection == (int)FilterBy.RoomType)
                {
                    // The subquery walks from the transaction to its reservation, then to the
                    // reserved product and its type. mRoomTypeWhereStrP2 supplies the comparison
                    // that completes the condition.
                    mRoomTypeWhereStr = " AND (SELECT WP.ProductTypeID FROM SdlProducts WP WITH (NOLOCK) WHERE WP.ProductID = (SELECT WR.ProductID FROM SdReservations WR WITH (NOLOCK) WHERE WR.ReservationID = SdTransactions.ReservationID)) ";
                    // -1 means all room types. Other negative values produce no output.
                    if (mUserInfo.RoomTypeSelection == -1)
                    {
                        // Each pass writes one block of detail rows and its total row through
                        // setupReport.
                        foreach (var item in mRoomTypes)
                        {
                            // Each pass replaces only the comparison part; the subquery part set
                            // above is reused.
                            mRoomTypeWhereStrP2 = " = " + item.TypeID;
                            await setupReport();
                            // setupReport leaves mRow on the total row it just wrote. This step
                            // moves below it so the next block does not overwrite that total.
                            mRow++;
                        }

                        // Cater for transactions without a room type
                        mRoomTypeWhereStrP2 = " IS NULL ";
                        // The last block has no increment after it, since nothing else is written
                        // on this path.
                        await setupReport();
                    }
                    else if (mUserInfo.RoomTypeSelection >= 0)
                    {
                        // A single room type id gives one block and one total row.
                        mRoomTypeWhereStrP2 = " = " + mUserInfo.RoomTypeSelection;
                        await setupReport();
                    }
                }
                else if (mUserInfo.FilterBySelection == (int)FilterBy.Location)
                {
                    // The subquery walks from the transaction to its reservation and then to the
                    // reserved product's location; mLocationWhereStrP2 completes the comparison.
                    mLocationWhereStr = " AND (SELECT WLP.LocationID FROM SdlProducts WLP WITH (NOLOCK) WHERE WLP.ProductID = (SELECT WLR.ProductID FROM SdReservations WLR WITH (NOLOCK) WHERE WLR.ReservationID = SdTransactions.ReservationID)) ";
                    // -1 means all locations, followed by one pass for transactions with no
                    // location. Other negative values produce no output.
                    if (mUserInfo.LocationSelection == -1)
                    {
                        foreach (var item in mLocations)
                        {
                            mLocationWhereStrP2 = " = " + item.LocationID;
                            // Each pass writes one block of rows and a total row for that
                            // location.
                            await setupReport();
                            // Moves below the total row just written, for the same reason as in
                            // the room-type loop.
                            mRow++;
                        }

                        // Cater for transactions without a location
                        mLocationWhereStrP2 = " IS NULL ";
                        // Rows whose reservation product has no location, or that have no
                        // reservation, fall into this final block.
                        await setupReport();
                    }
                    else if (mUserInfo.LocationSelection >= 0)
                    {
                        // A single location id gives one block and one total row.
                        mLocationWhereStrP2 = " = " + mUserInfo.LocationSelection;
                        await setupReport();
                    }
                }
                else
                {
                    // With no split, the room-type and location fragments stay empty and one block
                    // is written.
                    await setupReport();
                }
            }
            else
            {
                // report shows taxes with products, etc.
                printTaxHeader();

                // mWhereStr is reset to empty above, so the summary filter is just the user and
                // account conditions.
                mWhereStr += mUserWhereStr;
                // Which Categorie
                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Products)
                {
                    // Unless inactive products are included, rows are limited to active products
                    // through the SdlProducts join.
                    printProducts(mWhereStr + (mUserInfo.InActiveProds? "" : " AND SdlProducts.IsActive =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)));
                }

                // Only one of these tests can match, since each compares the same value with a
                // different category. Modifiers has no summary branch, so that choice writes only
                // the header row.
                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.ProductType)
                {
                    // The same active-product condition as the products summary is appended, so
                    // inactive products drop out unless they are included.
                    printProductTypes(mWhereStr + (mUserInfo.InActiveProds ? "" : " AND SdlProducts.IsActive =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)));
                }

                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.PaymentTypes)
                {
                    // true makes the payment summary use the chosen date mode instead of forcing
                    // the bank date.
                    printPaymentTypes(mWhereStr, true);
                }

                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.ExpenseTypes)
                {
                    // true makes the expense summary use the chosen date mode instead of forcing
                    // the effective date.
                    printExpenses(mWhereStr, true);
                }

                if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Levies)
                {
                    // Levies get no active check here; only the user and account conditions apply.
                    printLevies(mWhereStr);
                }
            }

            // The original dates are passed on, not the end-of-day value, so the stated range is
            // the one the user picked.
            return Converter.ConvertFromExcel(mExcelView, "User Selected", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes detail rows for one category, then a bold total row. Totals accumulate across
        /// calls, so with room-type or location splitting each total row is a running sum of all
        /// blocks before it.
        /// </summary>
        private async Task setupReport()
        {
            // Which Categorie
            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Products)
            {
                // TransOptionsID -1 means every item in the category. Any other value selects a
                // single id.
                if (mUserInfo.TransOptionsID == -1)
                {
                    // When the cache list is null, nothing is written for this category, not even
                    // a total row.
                    if (BelraBex.SdlCache.Products != null)
                    {
                        // The cache list is filtered in memory; ToList takes a snapshot before the
                        // queries run.
                        var products = mUserInfo.InActiveProds ? BelraBex.SdlCache.Products : BelraBex.SdlCache.Products.Where(P => P.IsActive).ToList();
                        mCol = 1;
                        // Each product runs its own query, and its rows are appended below those
                        // of the products before it in cache order.
                        foreach (var item in products)
                        {
                            // When inactive items are excluded, the cache is filtered and the SQL
                            // also checks the product's current IsActive flag.
                            mWhereStr = " AND SdTransactions.ProductID = " + item.ProductID + (mUserInfo.InActiveProds ? "" : " AND (SELECT IsActive FROM SdlProducts WITH (NOLOCK) WHERE ProductID=SdTransactions.ProductID) =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)) + mUserWhereStr;
                            // getDetailsAmount writes the rows and leaves mRow on the first empty
                            // row after them, where the total row goes.
                            await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                        }

                        mCol = 1;
                        // The total row is written on the row after the last detail row, with
                        // "Total" one column to the left of the Tax cell.
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                        mCol++;
                        // The amount total cell depends on which of Arrival and Departure are
                        // shown. With both shown it uses mTotalColNum + 1, the column after the
                        // Tax column found from the last row written.
                        if (mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                        }
                        else if (mUserInfo.ArrivalChecked && !mUserInfo.DepartureChecked)
                        {
                            // With neither date shown, the header puts Folio, Inv Nr, Effective,
                            // Created, Bank, Name, Transaction Desc, Qty, Tax and Amount in
                            // columns 1 to 10. Each shown date column moves Amount one place
                            // right, so one date gives 11 and none gives 10.
                            mExcelView.setCellValue(mRow, 11, mTotalProducts);
                        }
                        else if (!mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, 11, mTotalProducts);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, 10, mTotalProducts);
                        }
                    }
                }
                else
                {
                    // A single chosen product is queried with only the user and account
                    // conditions, without the active-product check that the all-products loop
                    // adds.
                    mWhereStr = " AND SdTransactions.ProductID = " + mUserInfo.TransOptionsID + mUserWhereStr;
                    await getDetailsAmount(mStartDate, mEndDate, mWhereStr);

                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                    mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                    mCol++;

                    // Here the amount goes into mTotalColNum + 1, the column after Tax that the
                    // last row written recorded.
                    mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);


                }
            }

            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.PaymentTypes)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    if (BelraBex.SdlCache.PaymentTypes != null)
                    {
                        // Only the cache list is filtered by IsActive. The SQL for payment types
                        // has no active check, so the inactive option affects which types are
                        // queried, not which rows match.
                        var paymentTypes = mUserInfo.InActiveProds ? BelraBex.SdlCache.PaymentTypes : BelraBex.SdlCache.PaymentTypes.Where(P => P.IsActive).ToList();
                        mCol = 1;
                        foreach (var item in paymentTypes)
                        {
                            // One query per payment type, with the rows of each type following the
                            // previous type's rows.
                            mWhereStr = " AND SdTransactions.PaymentTypeID = " + item.PaymentTypeID + mUserWhereStr;
                            await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                        }

                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                        mCol++;

                        // mTotalPayments holds the sum of every amount written since the totals
                        // were last reset.
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalPayments);
                    }
                }
                else
                {
                    // A single payment type is queried with only the user and account conditions.
                    mWhereStr = " AND SdTransactions.PaymentTypeID = " + mUserInfo.TransOptionsID + mUserWhereStr;
                    await getDetailsAmount(mStartDate, mEndDate, mWhereStr);

                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                    mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                    mCol++;

                    mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalPayments);
                }
            }

            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.ProductType)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    if (BelraBex.SdlCache.ProductTypes != null)
                    {
                        // Product types and products are both limited to active ones unless
                        // inactive items are included. Each product is queried under its own type,
                        // so a product whose type is filtered out is skipped.
                        var products = mUserInfo.InActiveProds ? BelraBex.SdlCache.Products : BelraBex.SdlCache.Products.Where(P => P.IsActive).ToList();
                        var productTypes = mUserInfo.InActiveProds ? BelraBex.SdlCache.ProductTypes : BelraBex.SdlCache.ProductTypes.Where(P => P.IsActive).ToList();
                        mCol = 1;
                        // Products are visited grouped by type in the cache order of types. With
                        // types A then B, a product of type B listed first is still queried after
                        // every product of type A.
                        foreach (var ProdT in productTypes)
                        {
                            foreach (var item in products)
                            {
                                if (ProdT.ProductTypeID == item.ProductTypeID)
                                {
                                    // The same filter as the all-products branch; only the order
                                    // of the queries differs.
                                    mWhereStr = " AND SdTransactions.ProductID = " + item.ProductID + (mUserInfo.InActiveProds ? "" : " AND (SELECT SdlProducts.IsActive FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID=SdTransactions.ProductID) =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)) + mUserWhereStr;
                                    await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                                }
                            }
                        }
                        // One total row follows all product-type blocks; there is no subtotal per
                        // type.
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                        mCol++;
                        
                        if (mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                        }
                        else if (mUserInfo.ArrivalChecked && !mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, 11, mTotalProducts);
                        }
                        else if (!mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                        {
                            mExcelView.setCellValue(mRow, 11, mTotalProducts);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, 10, mTotalProducts);
                        }
                    }
                }
                else
                {
                    // A single category still loops over every cached product. Each query adds a
                    // check that the product belongs to the chosen main category, or that the
                    // transaction carries the chosen sub-category id.
                    foreach (var item in BelraBex.SdlCache.Products)
                    {
                        // A new filter is built for each cached product. Products with no
                        // transactions matching the category test add no rows.
                        mWhereStr = " AND SdTransactions.ProductID = " + item.ProductID;
                        if (mUserInfo.MainCategory)
                        {
                            // category
                            mWhereStr += " AND " + mUserInfo.TransOptionsID + " IN (SELECT ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE ProductID = " + item.ProductID + ")";
                        }
                        else
                        {
                            //sub category
                            mWhereStr += " AND (((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + mUserInfo.TransOptionsID + ")))";
                        }
                        // The user and account conditions are appended after the category test.
                        mWhereStr = mWhereStr + mUserWhereStr;
                        await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                    }

                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                    mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                    mCol++;

                    if (mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                    {
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                    }
                    else if (mUserInfo.ArrivalChecked && !mUserInfo.DepartureChecked)
                    {
                        mExcelView.setCellValue(mRow, 11, mTotalProducts);
                    }
                    else if (!mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                    {
                        mExcelView.setCellValue(mRow, 11, mTotalProducts);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 10, mTotalProducts);
                    }
                }
            }

            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.ExpenseTypes)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    if (BelraBex.SdlCache.ExpenseTypes != null)
                    {
                        mCol = 1;
                        // Expense types are not filtered by IsActive in this branch, whatever the
                        // inactive option says.
                        foreach (var item in BelraBex.SdlCache.ExpenseTypes)
                        {
                            mWhereStr = " AND SdTransactions.ExpenseTypeID = " + item.ExpenseTypeID + mUserWhereStr;
                            await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                        }

                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                        mCol++;
                        // The amount is written in the column after Tax, from mTotalExpenses.
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalExpenses);
                    }
                }
                else
                {
                    // For a single expense type, the SQL checks the expense type's own IsActive
                    // flag unless inactive items are included.
                    mWhereStr = " AND SdTransactions.ExpenseTypeID = " + mUserInfo.TransOptionsID + (mUserInfo.InActiveProds ? "" : " AND (SELECT IsActive FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID=SdTransactions.ExpenseTypeID) =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)) + mUserWhereStr;
                    await getDetailsAmount(mStartDate, mEndDate, mWhereStr);

                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                    mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                    mCol++;
                    mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalExpenses);
                }
            }

            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Levies)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    if (BelraBex.SdlCache.Levies != null)
                    {
                        mCol = 1;
                        foreach (var item in BelraBex.SdlCache.Levies)
                        {
                            // Every cached levy is queried; when inactive items are excluded the
                            // SQL drops rows whose levy is marked inactive.
                            mWhereStr = " AND SdTransactions.LevyID = " + item.mLevyID + (mUserInfo.InActiveProds ? "" : " AND (SELECT IsActive FROM SdlLevies WITH (NOLOCK) WHERE LevyID=SdTransactions.LevyID) =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)) + mUserWhereStr;
                            await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                        }

                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                        mCol++;
                        // The amount is written in the column after Tax, from mTotalLevies.
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalLevies);
                    }
                }
                else
                {
                    // A single levy is queried with only the user and account conditions.
                    mWhereStr = " AND SdTransactions.LevyID = " + mUserInfo.TransOptionsID + mUserWhereStr;
                    await getDetailsAmount(mStartDate, mEndDate, mWhereStr);

                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                    mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                    mCol++;
                    mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalLevies);
                }
            }

            if (mUserInfo.CategoryTypeSelection == (int)CategoryType.Modifiers)
            {
                if (mUserInfo.TransOptionsID == -1)
                {
                    // Modifiers cover two blocks. The first covers modifier lines tied to a POS
                    // tab that hang off products with selling options. The second covers POS
                    // comments on a tab. Each block gets its own total row, and the second
                    // continues the running total of the first.
                    if (BelraBex.SdlCache.SellingOptions != null && BelraBex.SdlCache.Products!=null)
                    {
                        mCol = 1;
                        // Only products with at least one selling option are queried. Each query
                        // looks for modifier lines whose parent transaction sold that product.
                        foreach (var item in BelraBex.SdlCache.Products)
                        {
                            if (item.SellingOptions != null && item.SellingOptions.Count > 0) 
                            {
                                // The inner SELECT collects the transaction ids of every sale of
                                // this product; a row matches when its Modifier_TransactionID is
                                // one of those ids and it belongs to a POS tab.
                                mWhereStr = " AND SdTransactions.Modifier_TransactionID IN (SELECT TransactionID FROM SdTransactions SO WITH (NOLOCK) WHERE SO.ProductID = " + item.ProductID + ") AND Modifier_TransactionID IS NOT NULL AND PosTabID IS NOT NULL" + mUserWhereStr;
                                await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                            }                         
                        }
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                        mCol++;
                        // Modifier blocks are totalled with mTotalProducts, which
                        // printDetailedInfo also adds to.
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);

                        // Moves below the first total row so the comment block starts on a new
                        // row.
                        mRow++;
                        mCol = 1;
                        // The second block takes every POS comment on a tab within the date range,
                        // not only comments tied to products.
                        mWhereStr = " AND SdTransactions.POSComment IS NOT NULL AND PosTabID IS NOT NULL" + mUserWhereStr;
                        // Rows of the comment block are appended under the first block's total
                        // row.
                        await getDetailsAmount(mStartDate, mEndDate, mWhereStr);
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                        mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                        mCol++;
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                    }
                }
                else
                {
                    // SellingOptions is not null-checked here, unlike the all-items branch. The
                    // first matching option decides the filter.
                    var sellingOptions = BelraBex.SdlCache.SellingOptions.Where(SO => SO.CommentID == mUserInfo.TransOptionsID).ToList();
                    // An empty list means no selling option has that CommentID, and then nothing
                    // is written, not even a total row.
                    if (sellingOptions != null && sellingOptions.Count > 0) 
                    {
                        // Single quotes are doubled because the comment is placed inside a SQL
                        // string literal for LIKE.
                        string comment = (sellingOptions[0].Comment ?? "").Replace("'", "''");
                        // An option tied to a product matches modifier lines by their Comments.
                        // Otherwise POS comments are matched.
                        if (sellingOptions[0].ProductID > 0)
                        {
                            // LIKE with % on both sides matches the comment anywhere in the text.
                            // For example, the option "No ice" matches a line whose Comments reads
                            // "No ice, lemon".
                            mWhereStr = " AND SdTransactions.Comments LIKE '%" + comment + "%' AND Modifier_TransactionID IS NOT NULL AND PosTabID IS NOT NULL" + mUserWhereStr;
                        }
                        else
                        {
                            // Options with no product are matched against POSComment instead of
                            // Comments.
                            mWhereStr = " AND SdTransactions.POSComment LIKE '%" + comment + "%' AND PosTabID IS NOT NULL" + mUserWhereStr;
                        }
                        // Rows found by either test are written and followed by one total row.
                        await getDetailsAmount(mStartDate, mEndDate, mWhereStr);

                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);

                        if (sellingOptions[0].ProductID > 0)
                        {
                            mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                            mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mTotalColNum - 1, "Total");
                            mExcelView.setCellValue(mRow, mTotalColNum, mTotalTax);
                        }
                        mCol++;
                        mExcelView.setCellValue(mRow, mTotalColNum + 1, mTotalProducts);
                    }                                      
                }
            }
        }

        /// <summary>
        /// Builds the detail header in the order printDetailedInfo writes cells. Optional columns
        /// appear only when their option is checked. mTotalColNum is set to the Tax column.
        /// </summary>
        private void printTransDetailsHeader(UserSelectedStruct mUserInfo)
        {
            // The parameter has the same name as the field and hides it inside this method. The
            // caller passes the field, so both hold the same selections.
            mExcelView.setPageOrientation(true);

            // The first twelve columns are shrunk. Optional columns beyond twelve get their size
            // only where set explicitly.
            for (int e = 1; e <= 12; e++)
            {
                // The first twelve columns get font size 8 before any cell is written.
                mExcelView.setColFontSize(e, 8);
            }

            mCol = 1;

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 13);
            // "@" is the spreadsheet text format, so values in this column are kept as entered
            // rather than read as numbers or dates.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            // The Table column sits right after Folio for Modifiers; printDetailedInfo writes the
            // POS tab name there from result column 24.
            if (mUserInfo.CategoryTypeSelection == 5)
            {
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setCellValue(mRow, mCol++, "Table");
            }

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Inv Nr");

            // Effective and Bank use a date-only format; Created also shows the time.
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank");

            // Arrival and Departure are optional. Each one that is shown moves every later column
            // one place right, which is why total rows choose the amount column by these two
            // options.
            if (mUserInfo.ArrivalChecked)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Arrival");
            }

            if (mUserInfo.DepartureChecked)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Departure");
            }

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The Name column gets the first non-empty name among product, payment type, expense
            // type and levy.
            mExcelView.setCellValue(mRow, mCol++, "Name");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Transaction Desc gets the trimmed transaction comment.
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Qty");

            mExcelView.setColWidth(mCol, 16);
            // Tax and Amount use the view's currency format, and their header cells are aligned
            // right to match the values below.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            // Tax was written at mCol - 1 after the increment, so this records the Tax column
            // index. Total rows use it to place "Total" one column to its left.
            mTotalColNum = mCol - 1;

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            // The optional columns below are written in this order, and printDetailedInfo fills
            // them in the same order under the same conditions.
            if (mUserInfo.AccountChecked)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Account");
            }

            if (mUserInfo.BookedByChecked)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Booked By");
            }

            if (mUserInfo.GuestChecked)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Guest");
            }

            if (mUserInfo.UserChecked)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "User");
            }

            if (mUserInfo.NoShowChecked)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "No Show");
            }

            if (mUserInfo.NationalityChecked)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Nationality");
            }

            // credit card reference
            if (mUserInfo.CategoryTypeSelection == 2)
            {
                mExcelView.setColWidth(mCol, 18);
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Credit Card Reference");

                // Payout Reasons is shown only when TransOptionsID is -1 or 20, the same test
                // printDetailedInfo uses, so header and data stay aligned.
                if (mUserInfo.TransOptionsID == -1 || mUserInfo.TransOptionsID == 20)
                {
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setColFormat(mCol, "@");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Payout Reasons");
                }
            }

            if (mUserInfo.RoomTypeChecked)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Room Type");
            }

            if (mUserInfo.LocationChecked)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Location");
            }


            // Close Number and Invoice Date are shown on every detailed report, as the last two
            // columns.
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Close Number");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy"); ;
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Invoice Date");
           
            // The cursor moves to column 1 of the first data row.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Runs the detail query for one filter and writes its rows. setupReport calls it once per
        /// item, so a block can be made of many calls, each appending below the last.
        /// </summary>
        private async Task getDetailsAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            string stSQL;
            // The end is widened to 23:59:59 of its day so that inclusive <= comparisons take in
            // the whole last day.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            try
            {
                // Later code reads result columns by position, for example 12 tax, 13 amount, 21
                // IsActive, 24 table, 25 export id, 26 invoice date, 27 country, 28 room type and
                // 29 location. Adding or reordering select items breaks printDetailedInfo.
                stSQL = "SELECT  SdTransactions.ReservationID, (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.BankDate," + (mUserInfo.CategoryTypeSelection == (int)CategoryType.Modifiers ? "(CASE WHEN SdTransactions.Modifier_TransactionID IS NOT NULL THEN" + "(SELECT SdlProducts.Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID = (SELECT ISNULL(ProductID,SdTransactions.ProductID) FROM SdTransactions SO WITH (NOLOCK) WHERE SO.TransactionID = SdTransactions.Modifier_TransactionID))" + "ELSE (SdTransactions.POSComment) END)," : " (SELECT SdlProducts.Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID = SdTransactions.ProductID),") +
                       " (SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = SdTransactions.PaymentTypeID), (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID = SdTransactions.ExpenseTypeID), SdTransactions.Comments, SdTransactions.AccountID, (SELECT Other_AccountID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID), SdTransactions.IsCashSale, (SdTransactions.Tax1), " +
                       " SdTransactions.Amount, SdTransactions.UserID, (SELECT SdlLevies.Name FROM SdlLevies WITH (NOLOCK) WHERE LevyID = SdTransactions.LevyID), (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID), (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID), (SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID), SdTransactions.Quantity, (SELECT NoShow FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID = SdTransactions.ReservationID) AS NoShow, CASE WHEN SdlProducts.IsActive IS NOT NULL THEN SdlProducts.IsActive ELSE " +
                       " CASE WHEN SdTransactions.Cancel_TransactionID IS NULL THEN " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " ELSE " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " END " +
                       " END AS IsActive , CreditCardReference, PayoutReason,(SELECT SdPosTabs.Name FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID = SdTransactions.PosTabID),SdTransactions.Pastel_ExportID,(SELECT TOP 1 (IssueDate) FROM SdInvoices WITH (NOLOCK) " +
                       " WHERE SdInvoices.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdInvoices.InvoiceID IN (SELECT InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=SdTransactions.TransactionID AND X.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")) " +
                       " ,(SELECT TOP 1 " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID = (CASE WHEN SdTransactions.ContactID IS NULL THEN(SELECT SdReservations.ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) ELSE SdTransactions.ContactID END))) AS Country, " +
                       " (SELECT SDPT.[Name] FROM SdlProductTypes SDPT WITH (NOLOCK) WHERE SDPT.ProductTypeID = (SELECT SDP.ProductTypeID FROM SdlProducts SDP WITH (NOLOCK) WHERE SDP.ProductID = " +
                       " (SELECT SDR.ProductID FROM SdReservations SDR WITH (NOLOCK) WHERE SDR.ReservationID = SdTransactions.ReservationID))), " +
                       " (SELECT HKL.[Name] FROM SdlHousekeepingLocations HKL WITH (NOLOCK) WHERE HKL.LocationID = (SELECT P.LocationID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = " +
                       " (SELECT R.ProductID FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID = SdTransactions.ReservationID))) " +
                       "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID WHERE";

                // Exactly one date mode is expected. If ByDateRadio matches none, the WHERE has no
                // first condition and the SQL starts with " AND".
                if (mIsByEffectiveDate)
                {
                    // Both bounds are inclusive: a transaction dated exactly at @EndDate, the end
                    // day's last second, is still included.
                    stSQL += " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                }
                else if (mIsByCaptureDate)
                {
                    stSQL += " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";
                }
                else if (mIsByBankDate)
                {
                    stSQL += " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate";
                }

                // The room-type and location filters are empty unless that filter was chosen. When
                // chosen, part one is the subquery and part two the comparison, so both parts must
                // be set together.
                stSQL = stSQL + mRoomTypeWhereStr + mRoomTypeWhereStrP2;
                // Both filter pairs are appended even when empty; an empty pair adds nothing to
                // the SQL.
                stSQL = stSQL + mLocationWhereStr + mLocationWhereStrP2;

                // The same cancellation and venue rules as the summary query apply, so detailed
                // rows and summary totals cover the same transactions.
                stSQL = stSQL + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + BelraBex.SdlCache.ActiveVenue.VenueID + " " + pWhereStr;

                // Dates are passed as parameters rather than concatenated, so their format is left
                // to the data provider.
                List<DBParam> Params = new List<DBParam>();
                // Only effective-date mode truncates the start to midnight. Capture and bank modes
                // pass the start unchanged, but the caller has already set it to its date.
                if (mIsByEffectiveDate)
                {
                    Params.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
                }
                else
                {
                    Params.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate });
                }
                // The end bound passed here is the end-of-day value computed at the top of the
                // method.
                Params.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate});

                // The query is awaited, then the first table of the result set is taken.
                var ds = await HelperClass.GetDataSet2(stSQL, Params);
                var dt = HelperClass.GetDataSetTable(ds);
                // printDetailedInfo appends the rows at mRow and advances the cursor past them.
                await printDetailedInfo(dt);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Summary header with five columns: name, quantity, excluding tax, tax, amount. mCol
        /// starts wherever earlier code left it, normally 1.
        /// </summary>
        private void printTaxHeader()
        {
            // Only the five summary columns are set to font size 8.
            for (int e = 1; e <= 5; e++)
            {
                mExcelView.setColFontSize(e, 8);
            }

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            // The first column gets width and alignment but no header text; item names and total
            // labels are written there.
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 25);

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Quantity");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Excluding Tax");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // Amount is the last column, so mCol is not advanced; it is reset to 1 below.
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Writes one summary row per cached product with a positive net quantity, then a bold
        /// total row and a blank row. Totals here are local, so they do not mix with the
        /// detailed-report fields.
        /// </summary>
        private void printProducts(string pWhereStr)
        {
            string stSQL = "";
            int quantity = 0;
            int totalQuantity = 0;
            decimal amountExcl = 0;
            decimal tax = 0;
            decimal amountInc = 0;
            decimal totalAmountExcl = 0;
            decimal totalTax = 0;
            decimal totalAmountInc = 0;

            // The null check is on ProductTypes, but Products is the list iterated.
            if (BelraBex.SdlCache.ProductTypes != null)
            {
                mCol = 1;
                // One aggregate query runs for each cached product. pWhereStr already holds the
                // user and account conditions and, when inactive products are excluded, the
                // active-product check.
                foreach (var item in BelraBex.SdlCache.Products)
                {
                    stSQL = pWhereStr;
                    // The product condition is added after the caller's conditions, so the filter
                    // reads: user filter, active check, then the product id.
                    stSQL = stSQL + " AND SdTransactions.ProductID = " + item.ProductID;
                    getTaxAmount(mStartDate, mEndDate, stSQL, out quantity, out amountExcl, out tax, out amountInc);

                    // Products with zero or negative net quantity are left out. The other
                    // summaries use != 0 and keep negatives.
                    if (quantity > 0)
                    {
                        // Accommodation products show the description too, to tell apart rooms
                        // with the same name.
                        if (BelraBex.SdhProduct.IsAccommodation(item.ProductID))
                        {
                            // The name and description are joined with " - ", for example "Room 1
                            // - Sea view".
                            mExcelView.setCellValue(mRow, mCol++, item.Name + " - " + item.Description);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++, item.Name);
                        }
                        
                        // Cells run Name, Quantity, Excluding Tax, Tax, Amount, matching the
                        // summary header.
                        mExcelView.setCellValue(mRow, mCol++, quantity);
                        mExcelView.setCellValue(mRow, mCol++, amountExcl);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, amountInc);
                        // Only rows that were written are added to the totals, so the total row
                        // equals the sum of the rows above it.
                        totalAmountExcl += amountExcl;
                        totalTax += tax;
                        totalAmountInc += amountInc;
                        totalQuantity += quantity;

                        mCol = 1;
                        mRow++;
                    }
                }

                // The total row goes on the row after the last item row, starting at column 1.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total of Products");
                mExcelView.setCellValue(mRow, mCol++, totalQuantity);
                mExcelView.setCellValue(mRow, mCol++, totalAmountExcl);
                mExcelView.setCellValue(mRow, mCol++, totalTax);
                mExcelView.setCellValue(mRow, mCol++, totalAmountInc);
                mRow++;
                mRow++; // add extra space at the end of the report

            }
        }

        /// <summary>
        /// Writes a summary row per product type, or per sales category, with non-zero quantity,
        /// then a bold total row and a blank row.
        /// </summary>
        private void printProductTypes(string pWhereStr)
        {
            string stSQL = "";
            int quantity = 0;
            int totalQuantity = 0;
            decimal amountExcl = 0;
            decimal tax = 0;
            decimal amountInc = 0;
            decimal totalAmountExcl = 0;
            decimal totalTax = 0;
            decimal totalAmountInc = 0;

            if (BelraBex.SdlCache.ProductTypes != null)
            {
                mCol = 1;

                // Main category sums by the product's type. Sub-category sums by the transaction's
                // CategoryID. TransOptionsID <= 0 means all.
                if (mUserInfo.MainCategory)
                {
                    foreach (var item in BelraBex.SdlCache.ProductTypes)
                    {
                        // Here any TransOptionsID of 0 or less means every type; setupReport
                        // treats only -1 as every item.
                        if (mUserInfo.TransOptionsID <= 0 || item.ProductTypeID == mUserInfo.TransOptionsID)
                        {
                            stSQL = pWhereStr;
                            // This condition reads the joined product's type, so rows without a
                            // product never match it.
                            stSQL = stSQL + " AND SdlProducts.ProductTypeID = " + item.ProductTypeID;
                            getTaxAmount(mStartDate, mEndDate, stSQL, out quantity, out amountExcl, out tax, out amountInc);

                            // Any non-zero quantity is kept, including negatives from refunds or
                            // reversals that outweigh the sales.
                            if (quantity != 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, item.Name);
                                // The Quantity cell is aligned left here, overriding the centred
                                // column alignment.
                                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                                mExcelView.setCellValue(mRow, mCol++, quantity);
                                mExcelView.setCellValue(mRow, mCol++, amountExcl);
                                mExcelView.setCellValue(mRow, mCol++, tax);
                                mExcelView.setCellValue(mRow, mCol++, amountInc);
                                totalAmountExcl += amountExcl;
                                totalTax += tax;
                                totalAmountInc += amountInc;
                                totalQuantity += quantity;

                                mCol = 1;
                                mRow++;
                            }
                        }
                    }
                }
                else
                {
                    // With all sub-categories chosen, accommodation product types are listed
                    // first. The sales categories follow.
                    if (mUserInfo.TransOptionsID < 0)
                    {
                        foreach (var item in BelraBex.SdlCache.ProductTypes)
                        {
                            // These rows group by the product's own type, while the loop below
                            // groups by the transaction's CategoryID.
                            if (!BelraBex.SdhProductType.IsTypeNonAccommodation(item.ProductTypeID))
                            {
                                stSQL = pWhereStr;
                                stSQL = stSQL + " AND SdlProducts.ProductTypeID = " + item.ProductTypeID;
                                getTaxAmount(mStartDate, mEndDate, stSQL, out quantity, out amountExcl, out tax, out amountInc);

                                if (quantity != 0)
                                {
                                    mExcelView.setCellValue(mRow, mCol++, item.Name);
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                                    mExcelView.setCellValue(mRow, mCol++, quantity);
                                    mExcelView.setCellValue(mRow, mCol++, amountExcl);
                                    mExcelView.setCellValue(mRow, mCol++, tax);
                                    mExcelView.setCellValue(mRow, mCol++, amountInc);
                                    totalAmountExcl += amountExcl;
                                    totalTax += tax;
                                    totalAmountInc += amountInc;
                                    totalQuantity += quantity;

                                    mCol = 1;
                                    mRow++;
                                }
                            }
                        }
                    }

                    // With TransOptionsID 0, the accommodation loop above is skipped because 0 is
                    // not below 0, but this loop still lists every sales category.
                    foreach (var item in BelraBex.SdlCache.SalesProductTypes)
                    {
                        if (mUserInfo.TransOptionsID <= 0 || item.SalesProductTypeID == mUserInfo.TransOptionsID)
                        {
                            stSQL = pWhereStr;
                            // CategoryID is compared directly, so transactions with no CategoryID
                            // match no sales category.
                            stSQL = stSQL + " AND SdTransactions.CategoryID = " + item.SalesProductTypeID;
                            getTaxAmount(mStartDate, mEndDate, stSQL, out quantity, out amountExcl, out tax, out amountInc);

                            if (quantity != 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, item.Name);
                                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                                mExcelView.setCellValue(mRow, mCol++, quantity);
                                mExcelView.setCellValue(mRow, mCol++, amountExcl);
                                mExcelView.setCellValue(mRow, mCol++, tax);
                                mExcelView.setCellValue(mRow, mCol++, amountInc);
                                totalAmountExcl += amountExcl;
                                totalTax += tax;
                                totalAmountInc += amountInc;
                                totalQuantity += quantity;

                                mCol = 1;
                                mRow++;
                            }
                        }
                    }
                }

                // One total row covers the accommodation rows and the sales category rows
                // together.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total of Products");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, totalQuantity);
                mExcelView.setCellValue(mRow, mCol++, totalAmountExcl);
                mExcelView.setCellValue(mRow, mCol++, totalTax);
                mExcelView.setCellValue(mRow, mCol++, totalAmountInc);
                mRow++;
                mRow++; // add extra space at the end of the report
            }
        }

        /// <summary>
        /// Writes a summary row per cached levy with non-zero quantity, then a bold total row and a
        /// blank row.
        /// </summary>
        private void printLevies(string pWhereStr)
        {
            string stSQL = "";
            int quantity = 0;
            int totalQuantity = 0;
            decimal amountExcl = 0;
            decimal tax = 0;
            decimal amountInc = 0;
            decimal totalAmountExcl = 0;
            decimal totalTax = 0;
            decimal totalAmountInc = 0;

            if (BelraBex.SdlCache.Levies != null)
            {
                mCol = 1;
                foreach (var item in BelraBex.SdlCache.Levies)
                {
                    stSQL = pWhereStr;
                    // The levy's id and name are read from its mLevyID and mName members.
                    stSQL = stSQL + " AND SdTransactions.LevyID = " + item.mLevyID;
                    getTaxAmount(mStartDate, mEndDate, stSQL, out quantity, out amountExcl, out tax, out amountInc);

                    if (quantity != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, item.mName);
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, quantity);
                        mExcelView.setCellValue(mRow, mCol++, amountExcl);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, amountInc);
                        totalAmountExcl += amountExcl;
                        totalTax += tax;
                        totalAmountInc += amountInc;
                        totalQuantity += quantity;

                        mCol = 1;
                        mRow++;
                    }
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total Levies");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, totalQuantity);
                mExcelView.setCellValue(mRow, mCol++, totalAmountExcl);
                mExcelView.setCellValue(mRow, mCol++, totalTax);
                mExcelView.setCellValue(mRow, mCol++, totalAmountInc);
                mRow++;
                mRow++; // add extra space at the end of the report
            }
        }

        /// <summary>
        /// The one-argument overload sums by bank date rather than the chosen date mode.
        /// </summary>
        private void printPaymentTypes(string pWhereStr)
        {
            printPaymentTypes(pWhereStr, false);
        }

        /// <summary>
        /// useSelectedDate chooses between the report's date mode and a forced bank-date query for
        /// each payment type.
        /// </summary>
        private void printPaymentTypes(string pWhereStr, bool useSelectedDate)
        {
            string stSQL = "";
            int quantity = 0;
            int totalQuantity = 0;
            decimal amountExcl = 0;
            decimal tax = 0;
            decimal amountInc = 0;
            decimal totalAmountExcl = 0;
            decimal totalTax = 0;
            decimal totalAmountInc = 0;

            if (BelraBex.SdlCache.PaymentTypes != null)
            {
                mCol = 1;
                // Every cached payment type is queried, active or not.
                foreach (var item in BelraBex.SdlCache.PaymentTypes)
                {
                    stSQL = pWhereStr;
                    stSQL = stSQL + " AND SdTransactions.PaymentTypeID = " + item.PaymentTypeID;
                    if (useSelectedDate)
                    {
                        getTaxAmount(mStartDate, mEndDate, stSQL, out quantity, out amountExcl, out tax, out amountInc);
                    }
                    else
                    {
                        // Bank-date mode is forced for this query only; getBankDateTaxAmount
                        // restores the user's mode afterwards.
                        getBankDateTaxAmount(mStartDate, mEndDate, stSQL, out quantity, out amountExcl, out tax, out amountInc);
                    }


                    if (quantity != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, item.Name);
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, quantity);
                        mExcelView.setCellValue(mRow, mCol++, amountExcl);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, amountInc);
                        totalAmountExcl += amountExcl;
                        totalTax += tax;
                        totalAmountInc += amountInc;
                        totalQuantity += quantity;
                        mCol = 1;
                        mRow++;
                    }
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total Payments");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, totalQuantity);
                mExcelView.setCellValue(mRow, mCol++, totalAmountExcl);
                mExcelView.setCellValue(mRow, mCol++, totalTax);
                mExcelView.setCellValue(mRow, mCol++, totalAmountInc);
                mRow++;
                mRow++; // add extra space at the end of the report
            }
        }

        /// <summary>
        /// Writes a summary row per cached expense type with a non-zero amount, then a bold total
        /// row and a blank row. useSelectedDate false forces effective dates instead of the chosen
        /// mode.
        /// </summary>
        private void printExpenses(string pWhereStr, bool useSelectedDate)
        {
            string stSQL = "";
            int quantity = 0;
            int totalQuantity = 0;
            decimal amountExcl = 0;
            decimal tax = 0;
            decimal amountInc = 0;
            decimal totalAmountExcl = 0;
            decimal totalTax = 0;
            decimal totalAmountInc = 0;

            if (BelraBex.SdlCache.ExpenseTypes != null)
            {
                mCol = 1;
                // Every cached expense type is queried, active or not.
                foreach (var item in BelraBex.SdlCache.ExpenseTypes)
                {
                    stSQL = pWhereStr;
                    stSQL = stSQL + " AND SdTransactions.ExpenseTypeID = " + item.ExpenseTypeID;
                    if (useSelectedDate)
                    {
                        getTaxAmount(mStartDate, mEndDate, stSQL, out quantity, out amountExcl, out tax, out amountInc);
                    }
                    else
                    {
                        // Effective-date mode is forced for this query only.
                        getDateEffectiveTaxAmount(mStartDate, mEndDate, stSQL, out quantity, out amountExcl, out tax, out amountInc);
                    }

                    // Expenses are kept when they have a non-zero amount rather than a quantity,
                    // so expense lines without a quantity still show.
                    if (amountInc != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, item.Name);
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, quantity);
                        mExcelView.setCellValue(mRow, mCol++, amountExcl);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, amountInc);
                        totalAmountExcl += amountExcl;
                        totalTax += tax;
                        totalAmountInc += amountInc;
                        totalQuantity += quantity;

                        mCol = 1;
                        mRow++;
                    }
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total Expenses ");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, totalQuantity);
                mExcelView.setCellValue(mRow, mCol++, totalAmountExcl);
                mExcelView.setCellValue(mRow, mCol++, totalTax);
                mExcelView.setCellValue(mRow, mCol++, totalAmountInc);
                mRow++;
                mRow++; // add extra space at the end of the report
            }
        }

        /// <summary>
        /// Sums amount, five tax columns and quantity for the date range under the current date
        /// mode and the given filter, and returns them through out parameters. The outputs are
        /// zeroed first, so they stay zero when the query yields no row.
        /// </summary>
        private void getTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr, out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            string stSQL;
            // The end is widened to the last second of its day, for example 2 Mar 00:00 becomes 2
            // Mar 23:59:59. This is applied again to a value that is already at end of day, which
            // gives the same result.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            quantity = 0;
            amountExcl = tax = amountInc = decimal.Zero;

            try
            {
                // The seven sums come back in one row, in the order read below: amount, Tax1 to
                // Tax5, quantity.
                stSQL = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5),SUM(SdTransactions.Quantity) FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID WHERE";
                if (mIsByEffectiveDate)
                {
                    // The condition depends on which date flag is set when the call runs, which is
                    // how the bank-date and effective-date wrappers take effect.
                    stSQL += " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                }
                else if (mIsByCaptureDate)
                {
                    stSQL += " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";
                }
                else if (mIsByBankDate)
                {
                    stSQL += " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate";
                }

               // Cancelled transactions (Cancel_TransactionID set) are excluded, and results are
               // limited to the active venue. The caller's filter is appended last and must start
               // with " AND".
               stSQL = stSQL + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + BelraBex.SdlCache.ActiveVenue.VenueID + " " + pWhereStr;

                List<DBParam> Params = new List<DBParam>();
                // The start is truncated to midnight for every date mode, unlike getDetailsAmount,
                // which keeps the time except in effective mode.
                Params.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
                // The end bound is the end-of-day value computed at the top of the method.
                Params.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });

                // This blocks on the async query through .Result. The method stays synchronous so
                // the out parameters can be returned.
                var ds = HelperClass.GetDataSet2(stSQL, Params);
                // Only the first table of the result is read.
                var dt = HelperClass.GetDataSetTable(ds.Result);

                // The aggregate query yields one row. With no matches every SUM is NULL, and the
                // outputs are assumed to stay zero through the SQLObject helpers.
                foreach (DataRow row in dt.Rows)
                {
                    // Column 0 is the summed Amount, used as the tax-inclusive figure.
                    amountInc = BelraBex.DBUtils.SQLObjectGetDecimal(row[0]);
                    // Tax is the sum of the five tax columns, for example 10 + 5 + 0 + 0 + 0 gives
                    // 15.
                    tax = BelraBex.DBUtils.SQLObjectGetDecimal(row[1]);
                    tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(row[2]);
                    tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(row[3]);
                    tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(row[4]);
                    tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(row[5]);
                    // Amount is stored tax-inclusive, so exclusive = amount minus the sum of
                    // Tax1..Tax5. For example 115 with tax 15 gives 100.
                    amountExcl = amountInc - tax;
                    // A NULL quantity sum maps to an id of -1 and is reported as 0.
                    quantity = BelraBex.DBUtils.SQLObjectGetId(row[6]) == -1 ? 0 : Convert.ToInt32(row[6]);
                }
            }
            catch (Exception ex)
            {
                // The exception is wrapped again with the same message, so the original stays
                // reachable as InnerException.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs getTaxAmount with bank dates for one query. The one-argument printPaymentTypes
        /// reaches it through useSelectedDate false.
        /// </summary>
        private void getBankDateTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr, out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            // The three date-mode flags are fields read by getTaxAmount. They are saved, forced to
            // bank date for this one query, then put back. If getTaxAmount throws, the restore is
            // skipped and the flags stay forced.
            bool mIHISEff = mIsByEffectiveDate;
            bool mIHISCap = mIsByCaptureDate;
            bool mIHISBank = mIsByBankDate;
            mIsByEffectiveDate = false;
            mIsByCaptureDate = false;
            mIsByBankDate = true;

            // The out values come straight from getTaxAmount; this wrapper only changes which date
            // column the query compares.
            getTaxAmount(pStartDate, pEndDate, pWhereStr, out quantity, out amountExcl, out tax, out amountInc);
            mIsByEffectiveDate = mIHISEff;
            mIsByCaptureDate = mIHISCap;
            mIsByBankDate = mIHISBank;
        }

        /// <summary>
        /// Runs getTaxAmount with effective dates for one query; printExpenses calls it when
        /// useSelectedDate is false.
        /// </summary>
        private void getDateEffectiveTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr, out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            // The same save, force and restore as the bank-date variant, here forcing the
            // effective date. An exception leaves the flags changed.
            bool mIHISEff = mIsByEffectiveDate;
            bool mIHISCap = mIsByCaptureDate;
            bool mIHISBank = mIsByBankDate;
            mIsByEffectiveDate = true;
            mIsByCaptureDate = false;
            mIsByBankDate = false;
            getTaxAmount(pStartDate, pEndDate, pWhereStr, out quantity, out amountExcl, out tax, out amountInc);
            mIsByEffectiveDate = mIHISEff;
            mIsByCaptureDate = mIHISCap;
            mIsByBankDate = mIHISBank;
        }

        /// <summary>
        /// Writes one sheet row per result row, filling each header column in turn and adding the
        /// amount and tax to the running totals. Some columns need extra lookups, such as account
        /// names, guest names and the reservation load, which are awaited in row order.
        /// </summary>
        private async Task printDetailedInfo(DataTable dt)
        {
            // Row layout must stay in step with printTransDetailsHeader. Every optional column
            // either writes a value or advances mCol, so a header and its data share one index.
            foreach (DataRow D in dt.Rows)
            {
                // Each data row is set to regular font first, since rows share the sheet with bold
                // header and total rows.
                mExcelView.setRowFontRegular(mRow);
                // Column 21 is the computed IsActive: the product's own flag when it has one,
                // otherwise true only for uncancelled transactions. Inactive rows are kept but
                // drawn in red.
                if (!Convert.ToBoolean(D[21]))
                {
                    mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
                }

                // The Folio cell is left blank when there is no reservation id, but mCol still
                // advances so the columns stay aligned.
                if (BelraBex.DBUtils.SQLObjectGetId(D[0]) > 0)
                {
                    // Folio holds the reservation id as a number.
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetId(D[0]));
                    mCol++;
                }
                else
                {
                    mCol++;
                }

                // Category value 5 is Modifiers. It adds the Table column at index 24, matching
                // the extra header written in printTransDetailsHeader.
                if (mUserInfo.CategoryTypeSelection == 5)
                {
                    // The Table column is filled only for Modifiers, matching the header.
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(D[24]));
                }

                // Column 1 is the first active invoice id linked to the transaction; without one
                // the Inv Nr cell is left blank.
                if (BelraBex.DBUtils.SQLObjectGetId(D[1]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetId(D[1]));
                    mCol++;
                }
                else
                {
                    mCol++;
                }

                // The three dates are written as text from DateTime.ToString in the current
                // culture.
                mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(D[2]).ToString()); mCol++;
                mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(D[3]).ToString()); mCol++;
                mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(D[4]).ToString()); mCol++;

                // if accommodation then include ( Arrival, Departure)
                if (BelraBex.DBUtils.SQLObjectGetId(D[0]) <= 0)
                {
                    if (mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                    {
                        // don't populate values
                        mCol++;
                        mCol++;
                    }
                    else if (mUserInfo.ArrivalChecked && !mUserInfo.DepartureChecked)
                    {
                        // don't populate values
                        mCol++;
                    }
                    else if (!mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                    {
                        // don't populate values
                        mCol++;
                    }
                }
                else
                {
                    // The reservation is loaded before its arrival and departure are read from the
                    // row. This keeps the await order the same for every row.
                    await BelraBex.SdhReservation.Load(BelraBex.DBUtils.SQLObjectGetId(D[0]));
                    if (mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                    {
                        // Columns 16 and 17 hold the reservation's arrival and departure dates
                        // from the query.
                        mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(D[16]).ToString()); mCol++;
                        mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(D[17]).ToString()); mCol++;
                    }
                    else if (mUserInfo.ArrivalChecked && !mUserInfo.DepartureChecked)
                    {
                        mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(D[16]).ToString()); mCol++;
                    }
                    else if (!mUserInfo.ArrivalChecked && mUserInfo.DepartureChecked)
                    {
                        mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(D[17]).ToString()); mCol++;
                    }
                }

                // Only the first non-empty name among product, payment type, expense type and levy
                // is written. If all four are empty the Name cell is not skipped, so the rest of
                // the row shifts one column left.
                if (!string.IsNullOrEmpty(BelraBex.DBUtils.SQLObjectGetString(D[5])))
                {
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(D[5])); mCol++;
                }
                else if (!string.IsNullOrEmpty(BelraBex.DBUtils.SQLObjectGetString(D[6])))
                {
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(D[6])); mCol++;
                }
                else if (!string.IsNullOrEmpty(BelraBex.DBUtils.SQLObjectGetString(D[7])))
                {
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(D[7])); mCol++;
                }
                else if (!string.IsNullOrEmpty(BelraBex.DBUtils.SQLObjectGetString(D[15])))
                {
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(D[15])); mCol++;
                }

                // Column 8 is the transaction's Comments, trimmed of surrounding spaces, under
                // Transaction Desc.
                mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(D[8]).Trim()); mCol++;
                // Column 19 is the quantity, under Qty.
                mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetId(D[19])); mCol++;
                // Tax accumulates in mTotalTax, which every total row writes, so like the amount
                // totals it runs on across blocks.
                mTotalTax += BelraBex.DBUtils.SQLObjectGetDecimal(D[12]);
                mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDecimal(D[12])); mCol++; // Tax
                decimal amount = BelraBex.DBUtils.SQLObjectGetDecimal(D[13]);
                // Every amount is added to all four running totals whatever the category. Only the
                // total that matches the selected category is ever written, so the others are
                // ignored.
                mTotalProducts += amount;
                mTotalExpenses += amount;
                mTotalPayments += amount;
                mTotalLevies += amount;
                // The total column is recomputed from each row so that the bold total row written
                // after the loop lands its tax under the Tax cell. mTotalColNum is the Tax column
                // and mTotalColNum + 1 is the Amount column. This only holds if this cell layout
                // matches the header built in printTransDetailsHeader.
                mTotalColNum = mCol - 1;
                mExcelView.setCellValue(mRow, mCol, amount); mCol++; // Amount

                if (mUserInfo.AccountChecked)
                {
                    // Column 9 is the transaction's account. With an account the account name is
                    // shown; with only a reservation "Guest" is shown; otherwise the cell is
                    // skipped.
                    if (BelraBex.DBUtils.SQLObjectGetId(D[9]) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, await BelraBex.SdlAccount.GetName(BelraBex.DBUtils.SQLObjectGetId(D[9])));
                    }
                    else if (BelraBex.DBUtils.SQLObjectGetId(D[0]) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Guest");
                    }
                    else
                    {
                        mCol++;
                    }
                }

                if (mUserInfo.BookedByChecked)
                {
                    // The -1 test is already covered by <= 0. Both mean the reservation has no
                    // other booking account.
                    if (BelraBex.DBUtils.SQLObjectGetId(D[10]) == -1 || BelraBex.DBUtils.SQLObjectGetId(D[10]) <= 0)
                    {
                        // Column 10 is the reservation's other account. Without one, rows with a
                        // reservation show "Guest" and other rows leave the cell blank.
                        if (BelraBex.DBUtils.SQLObjectGetId(D[0]) > 0)
                        {
                            mExcelView.setCellValue(mRow, mCol++, "Guest");
                        }
                        else
                        {
                            mCol++;
                        }
                    }
                    else
                    {
                        if (BelraBex.DBUtils.SQLObjectGetId(D[10]) > 0)
                        {
                            // With an other account set, its name is looked up and shown.
                            mExcelView.setCellValue(mRow, mCol++, await BelraBex.SdlAccount.GetName(BelraBex.DBUtils.SQLObjectGetId(D[10])));
                        }
                        else
                        {
                            mCol++;
                        }
                    }
                }

                if (mUserInfo.GuestChecked)
                {
                    // cash sales show as casual sales in the guest column
                    if (Convert.ToBoolean(D[11]))
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Casual Sales");
                    }
                    else
                    {
                        // A missing reservation id yields -1, so this is true for every id from 0
                        // upward. Guest name lookup uses the contact column at index 18.
                        if (BelraBex.DBUtils.SQLObjectGetId(D[0]) >= 0)
                        {
                            // The guest name is looked up from column 18, the reservation's
                            // contact.
                            mExcelView.setCellValue(mRow, mCol++, await BelraBex.SdlContact.GetTitleNameSurname(BelraBex.DBUtils.SQLObjectGetId(D[18])));
                        }
                        else
                        {
                            mCol++;
                        }
                    }
                }

                if (mUserInfo.UserChecked)
                {
                    // Column 14 is the user id that captured the transaction, shown by display
                    // name.
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlUser.UserDisplayName(BelraBex.DBUtils.SQLObjectGetId(D[14])));
                }

                if (mUserInfo.NoShowChecked)
                {
                    // Column 20 is the reservation's NoShow flag, shown as "Yes" or "No".
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLGetObjectBoolean(D[20]) ? "Yes" : "No");
                }

                if (mUserInfo.NationalityChecked)
                {
                    // Column 27 is the country of the transaction's contact, or of the
                    // reservation's contact when the transaction has none.
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(D[27]));
                }

                // Credit Card Reference
                if (mUserInfo.CategoryTypeSelection == 2)
                {
                    // Column 22 is the credit card reference and column 23 the payout reason,
                    // under the same conditions as their headers.
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(D[22]));

                    if (mUserInfo.TransOptionsID == -1 || mUserInfo.TransOptionsID == 20)
                    {
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(D[23]));
                    }
                }

                if (mUserInfo.RoomTypeChecked)
                {
                    // Columns 28 and 29 are the reservation product's type name and location name.
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(D[28]));
                }

                if (mUserInfo.LocationChecked)
                {
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(D[29]));
                }

                // A close number of zero or less is shown as an empty cell.
                int closeNumber = BelraBex.DBUtils.SQLObjectGetId(D[25]);
                // Column 25 fills the Close Number column.
                mExcelView.setCellValue(mRow, mCol++, closeNumber > 0 ? closeNumber.ToString() : "");
                // Column 26 is the issue date of the first uncancelled invoice linked to the
                // transaction.
                DateTime exportDate = BelraBex.DBUtils.SQLObjectGetDateTime(D[26]);
                // SQLObjectGetDateTime appears to return SqlDateTime.MinValue for a missing value.
                // Without an invoice date the cell is neither written nor skipped. It is the last
                // column, so nothing shifts after it.
                if (exportDate != System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                {
                    mExcelView.setCellValue(mRow, mCol++, exportDate.ToString());
                }

                // The cursor moves to column 1 of the next row, where the next data row or the
                // block's total row goes.
                mRow++;
                mCol = 1;
            }
        }
    }
}
