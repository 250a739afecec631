/*
 * Builds an Excel ageing sheet of debtor balances and converts it into a ReportModel.
 * PatronAccountsCustomReport first writes a bold header row. It then gets the ageing analysis as
 * of pStartDate from SdhDebtor and keeps only nonzero balances whose cached account has type ID 2.
 * Each kept debtor becomes one row while the buckets are summed; the data rows are sorted and a
 * bold totals row is appended. The worksheet and the row and column cursors are instance fields,
 * so overlapping calls on one instance would share them.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteBex.Debtors
{
    public class PatronAccountsCustom
    {
        /// <summary>
        /// Worksheet under construction; replaced at the start of each report call and passed to
        /// Converter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor, reset before each row and advanced after every cell written.
        /// </summary>
        int col;
        /// <summary>
        /// Row cursor; after the data loop it points one past the last data row, which is where
        /// totals go.
        /// </summary>
        int mRow;
        decimal mTotalUnInvTax;
        decimal mTotalUnInvAmount;

        #region Reports

        public async Task<ReportModel> PatronAccountsCustomReport(DateTime pStartDate)
        {
            List<string> description = new List<string>();
            string header = "Debtor Credit Balance Report";

            description.Add("Analysis of patron accounts. Includes ageing for current, 7 Days, 30 Days, 60 Days, 90 Days, 120 Days.");

            // Report excel view
            mExcelView = new ClosedXML("DebtorCreditBalanceReport");

            // Header
            mRow = 1;
            col = 1;

            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setCellValue(mRow, col, "Debtor Name");
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);

            // Columns 2 to 7 hold 120, 90, 60, 30, 7 days and current, and column 8 holds the
            // total; the data and totals rows write values in this same order, so all three blocks
            // must change together.
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "120 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);

            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "90 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);

            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "60 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);

            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "30 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);

            col++;
            mExcelView.setCellValue(mRow, col, "7 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);

            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Current");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);

            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Total Due");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);

            col++;

            // The header sits on row 1; this moves to row 2 and the next statement moves again, so
            // data starts on row 3 and row 2 stays blank.
            mRow++;


            // Ageing

            int dataStart = mRow = mRow + 1;
            // Running sums for the totals row; only debtors that pass both filters below are
            // added.
            decimal totBalance = 0, totDays120 = 0, totDays90 = 0, totDays60 = 0, totDays30 = 0, totDays7 = 0, totCurrent = 0;

            bool isCompany = false;

            List<DebtorAgeing> ageing = await SdhDebtor.GetDebtorAgeingAnalysis(true, pStartDate, false, false, true, false);

            for (int n = 0; n < ageing.Count; n++)
            {
                // Reset per debtor so a match from the previous iteration does not carry over.
                isCompany = false;

                DebtorAgeing data = ageing[n];

                // Zero balances are dropped before the account lookup.
                if (SdlCache.IsZero(data.Balance)) continue;

                // Linear search of the cached accounts that stops at the first matching ID. If the
                // cache is null or no ID matches, isCompany stays false and the debtor is skipped.
                if (SdlCache.Accounts != null)
                {
                    for (int a = 0; a < SdlCache.Accounts.Count; a++)
                    {
                        if (SdlCache.Accounts[a].mAccountID == data.AccountID)
                        {
                            if (SdlCache.Accounts[a].mAccountTypeID == 2)
                            {
                                isCompany = true;
                                break;
                            }
                            else break;
                        }
                    }
                }

                if (!isCompany) continue;

                tagStruct tag = initTag();

                // A positive AccountID keys the tag by account; otherwise it is keyed by
                // reservation.
                if (data.AccountID > 0)
                {
                    tag.mID = data.AccountID;
                    tag.mType = debtorType.Debtor;
                }
                else
                {
                    tag.mID = data.ReservationID;
                    tag.mType = debtorType.GuestDebtor;
                }

                totCurrent += data.Current;
                totDays7 += data.Days7;
                totDays30 += data.Days30;
                totDays60 += data.Days60;
                totDays90 += data.Days90;
                totDays120 += data.Days120;

                totBalance += data.Balance;

                col = 1;

                // Rows with a reservation but no account get the reservation ID appended, so
                // reservation 15 shows as "Name (15)".
                if (data.ReservationID > 0 && data.AccountID <= 0)
                    mExcelView.setCellValue(mRow, col, data.DebtorName.Trim() + " (" + data.ReservationID + ")");
                else mExcelView.setCellValue(mRow, col, data.DebtorName.Trim());

                mExcelView.setRowFontSize(mRow, 10);
                col++;
                mExcelView.setCellValue(mRow, col, data.Days120);
                col++;
                mExcelView.setCellValue(mRow, col, data.Days90);
                col++;
                mExcelView.setCellValue(mRow, col, data.Days60);
                col++;
                mExcelView.setCellValue(mRow, col, data.Days30);
                col++;
                mExcelView.setCellValue(mRow, col, data.Days7);
                col++;
                mExcelView.setCellValue(mRow, col, data.Current);
                col++;
                mExcelView.setCellValue(mRow, col, data.Balance);
                col++;
                // Comment text goes into column 9, which has no header label; a null comment
                // becomes an empty string.
                mExcelView.setCellValue(mRow, col, data.Comments != null ? data.Comments.ToString().Trim() : "");
                col++;
                // Currency format is applied to the whole row after the values are set.
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());

                mRow++;
            }

            // Sorts rows dataStart through mRow - 1 and columns 1 through col - 1 (9 after a data
            // row). It runs before the totals row is written, so the totals stay below the sorted
            // block.
            mExcelView.Sort(dataStart, 1, mRow - 1, col - 1, 1, true);

            // total
            col = 2;
            // Totals start in column 2, leaving the name column empty.
            mExcelView.setCellValue(mRow, col, totDays120);
            col++;
            mExcelView.setCellValue(mRow, col, totDays90);
            col++;
            mExcelView.setCellValue(mRow, col, totDays60);
            col++;
            mExcelView.setCellValue(mRow, col, totDays30);
            col++;
            mExcelView.setCellValue(mRow, col, totDays7);
            col++;
            mExcelView.setCellValue(mRow, col, totCurrent);
            col++;
            mExcelView.setCellValue(mRow, col, totBalance);
            col++;
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            // pStartDate is passed as both the start and the end of the reported period.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }

        #endregion

        #region enums

        /// <summary>
        /// Kind of ID held in a tag: Debtor for an account ID, GuestDebtor for a reservation ID,
        /// Unspecified until set.
        /// </summary>
        enum debtorType
        {
            Unspecified,
            Debtor,
            GuestDebtor
        }

        #endregion

        #region structs

        private struct tagStruct
        {
            public int mID;
            public debtorType mType;
        };

        /// <summary>
        /// Returns a tag with ID -1 and type Unspecified; both fields are assigned because the
        /// local struct must be fully assigned before it is returned.
        /// </summary>
        private tagStruct initTag()
        {
            tagStruct tag;
            tag.mID = -1;
            tag.mType = debtorType.Unspecified;
            return tag;
        }

        #endregion
    }
}
