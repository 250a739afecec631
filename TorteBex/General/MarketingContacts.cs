/*
 * Builds a one-sheet "Marketing" spreadsheet from a list of contacts. The constructor writes a
 * bold header row and then one row per contact, and GetBytes returns the finished workbook as
 * bytes. The mRow and mCol fields hold the position of the next cell to write. All writing happens
 * in the constructor, so GetBytes can be called any time after it.
 */
using Infrastructure.Common.Structs;
using ClosedXML.Excel;
using System.Collections.Generic;

namespace TorteBex.General
{
    public class MarketingContacts
    {
        public ClosedXML mExcelView;

        public MarketingContacts(List<MarketingContact> pMarketingContacts)
        {
            mExcelView = new ClosedXML("Marketing");

            // Rows and columns start at 1, and each setCellValue call with mCol++ writes a cell
            // and then moves one column right.
            mCol = 1;
            mRow = 1;
            mExcelView.setCellValue(mRow, mCol++, "Title");
            mExcelView.setCellValue(mRow, mCol++, "Firstname");
            mExcelView.setCellValue(mRow, mCol++, "Lastname");
            mExcelView.setCellValue(mRow, mCol++, "Email");
            // mCol is 5 here, so the Mobile column is formatted as text before its header is
            // written.
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Mobile");
            mExcelView.setCellValue(mRow, mCol++, "Visits");
            // mCol is 6 here, so the Visits column is centred.
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Nationality");
            mExcelView.setCellValue(mRow, mCol++, "Province");
            mExcelView.setCellValue(mRow, mCol++, "City/Town");
            mExcelView.setCellValue(mRow, mCol++, "Code");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mRow++;

            foreach (var contact in pMarketingContacts)
            {
                // The column resets for each contact so its ten values line up under the ten
                // headers.
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol++, getString(contact.TitleName));
                mExcelView.setCellValue(mRow, mCol++, getString(contact.FirstName));
                mExcelView.setCellValue(mRow, mCol++, getString(contact.LastName));
                mExcelView.setCellValue(mRow, mCol++, getString(contact.EmailAddress));
                mExcelView.setCellValue(mRow, mCol++, getString(contact.CellNumber));
                mExcelView.setCellValue(mRow, mCol++, getString(contact.NumberOfVisits.ToString()));
                mExcelView.setCellValue(mRow, mCol++, getString(contact.AddressCountryName));
                mExcelView.setCellValue(mRow, mCol++, getString(contact.AddressPostalProv));
                mExcelView.setCellValue(mRow, mCol++, getString(contact.AddressPostalCity));
                mExcelView.setCellValue(mRow, mCol++, getString(contact.AddressPostalCode));

                mRow++;
            }

            // Column widths are fitted once, after every row has been written.
            mExcelView.adjustToContents();
        }

        int mCol = 1;
        int mRow = 1;

        /// <summary>
        /// Turns null into an empty string so no cell receives null; any other string passes
        /// through unchanged.
        /// </summary>
        private string getString(string pString)
        {
            if (string.IsNullOrEmpty(pString))
            {
                pString = "";
            }
            return pString;
        }

        public byte[] GetBytes()
        {
            var xResult = mExcelView.GetAsStreamBytes();

            return xResult;
        }
    }
}
