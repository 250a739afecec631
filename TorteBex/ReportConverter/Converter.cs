/*
 * Static entry points between the spreadsheet built by a report and a ReportModel. Two methods
 * turn a ReportModel into file bytes through ToExcelReport or PdfReport. Three ConvertFromExcel
 * overloads wrap the sheet, header, descriptions, sub-headers and date range in a FromExcelReport
 * and return its GetReportViewer result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
namespace TorteBex.ReportConverter
{
    public class Converter
    {
        public static byte[] ConvertToExcel(ReportModel pReport)
        {
            var to = new ToExcelReport(pReport);
            return to.GetBytes();
        }
        public static byte[] ConvertToPDF(ReportModel pReport)
        {
            var pdf = new PdfReport(pReport);
            return pdf.GetBytes();
        }
        /// <summary>
        /// The short overload passes an empty sub-header list and false for the exclude flag; the
        /// dates default when left out.
        /// </summary>
        public static ReportModel ConvertFromExcel(ClosedXML pExcelView, string pHeader, List<string> pDescription, DateTime pStartDate = default, DateTime pEndDate = default)
        {
            var from = new FromExcelReport(pExcelView, pHeader,new List<string>(),  pDescription, pStartDate, pEndDate,false);
            return from.GetReportViewer();
        }
        /// <summary>
        /// Takes sub-headers after the dates.
        /// </summary>
        public static ReportModel ConvertFromExcel(ClosedXML pExcelView, string pHeader, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate,List<string> pSubHeaders, bool pExcludeGeneratedForText = false)
        {
            var from = new FromExcelReport(pExcelView, pHeader, pSubHeaders, pDescriptions, pStartDate, pEndDate,pExcludeGeneratedForText);
            return from.GetReportViewer();
        }
        /// <summary>
        /// Does the same as the overload above but takes sub-headers before the descriptions; calls
        /// resolve to an overload by the order of their arguments.
        /// </summary>
        public static ReportModel ConvertFromExcel(ClosedXML pExcelView, string pHeader, List<string> pSubHeaders, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate, bool pExcludeGeneratedForText = false)
        {
            var from = new FromExcelReport(pExcelView, pHeader,pSubHeaders, pDescriptions, pStartDate, pEndDate, pExcludeGeneratedForText);
            return from.GetReportViewer();
        }
    }
}
