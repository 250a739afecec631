/*
 * Builds the booking cash-up report as a ReportModel. It creates a sheet named "Cashup" and hands
 * it to Converter.ConvertFromExcel under the title "Booking Cashup", with a fixed four-line
 * description.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ClosedXML.Excel;
using BelraBex;
using TorteBex.ReportConverter;

namespace TorteBex.Cashup
{
    public partial class CashUpNewReport
    {
        public async Task<ReportModel> GetBookingCashUpReport(int pOutletId)
        {
            ClosedXML x = new ClosedXML("Cashup");
            List<string> description = new List<string>
            {
                "This report is a detailed breakdown of the Cashup Report.",
                "Each type of charge/payment will be broken down by the quantity, description, sales point and payment type (for payments) for that type.",
                "A total amount is also given at the end of each section.",
                "The report displays the new cashup that haven't been dumped nor been included in a month-end yet."
            };

            // The two-argument form passes only the sheet, the title and the description lines,
            // with no sub-headers or date range.
            ReportModel report = Converter.ConvertFromExcel(x, "Booking Cashup", description);
            return report;
        }
    }
}
