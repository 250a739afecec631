/*
 * Builds a Time & Attendance workbook for a date range and turns it into a report model.
 * TimeAndAttendanceReport stores the range in fields, creates the sheet wrapper and then awaits
 * BuildReport, which reads those fields, so BuildReport needs that setup first. BuildReport loads
 * the clock records, sorts them by user and clock-in time, and writes one row per record. It keeps
 * running hour, minute and wage totals for each user and writes a bold subtotal row whenever the
 * user changes and after the last record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlTypes;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.SystemReports
{
    public class TimeAndAttendance
    {
        /// <summary>
        /// Sheet the rows are written into; it is created anew on each TimeAndAttendanceReport call
        /// before BuildReport uses it.
        /// </summary>
        ClosedXML mExcelView;

        DateTime mStartDate;
        /// <summary>
        /// Inclusive end of the range, always the last second of the requested end day.
        /// </summary>
        DateTime mEndDate;

        public async System.Threading.Tasks.Task<ReportModel> TimeAndAttendanceReport(DateTime pStartDate, DateTime pEndDate)
        {

            // Pushing the end to 23:59:59 of the end day means records from anywhere on that day
            // are loaded, whatever time pEndDate carried.
            mStartDate = pStartDate; mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            List<string> description = new List<string>();
            string header = "Time & Attendance Management";
            description.Add("Time & Attendance Management");
            description.Add("This report lists all clocked in/out info for users within the selected dates.");

            mExcelView = new ClosedXML("Time & Attendance Management");

            await BuildReport();

            // The converter gets the dates as the caller passed them, not the widened end date
            // held in mEndDate.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Uses mStartDate, mEndDate and mExcelView, so TimeAndAttendanceReport must have set them
        /// first. If no records come back, nothing is written, not even the header row.
        /// </summary>
        public async System.Threading.Tasks.Task BuildReport()
        {
            //list all clocked in users
            List<TimeAndAttendanceModel> _ClockedInUsers = await BelraBex.TimeAndAttendance.LoadAllClockedInUsers(mStartDate, mEndDate);

            GarletorUserModel _user = new GarletorUserModel();
            decimal _CurrentWage = 0;
            int _col = 1;
            int _row = 1;

            if (_ClockedInUsers != null && _ClockedInUsers.Count > 0)
            {
                // Row 1 is a bold header over 11 columns. The formats and widths set here apply to
                // whole columns, so they also cover the data rows below.
                mExcelView.setRowFontBold(_row);
                mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Left); mExcelView.setCellValue(_row, _col, "Employee Name");
                _col++; mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Left); mExcelView.setCellValue(_row, _col, "Clock In"); mExcelView.setColFormat(_col, "dd\"/\"MM\"/\"yyyy HH\":\"mm\":\"ss");
                _col++; mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Left); mExcelView.setCellValue(_row, _col, "Clock Out"); mExcelView.setColFormat(_col, "dd\"/\"MM\"/\"yyyy HH\":\"mm\":\"ss");
                _col++; mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Center); mExcelView.setCellValue(_row, _col, "Total Time");
                _col++; mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Left); mExcelView.setCellValue(_row, _col, "Clock Out User");
                _col++; mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Left); mExcelView.setCellValue(_row, _col, "Original Clock In"); mExcelView.setColFormat(_col, "dd\"/\"MM\"/\"yyyy HH\":\"mm\":\"ss");
                _col++; mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Left); mExcelView.setCellValue(_row, _col, "Original Clock Out"); mExcelView.setColFormat(_col, "dd\"/\"MM\"/\"yyyy HH\":\"mm\":\"ss");
                _col++; mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Left); mExcelView.setCellValue(_row, _col, "Changed Clock In User");
                _col++; mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Left); mExcelView.setCellValue(_row, _col, "Changed Clock Out User");
                _col++; mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Right); mExcelView.setCellValue(_row, _col, "Rate Per Hour");
                _col++; mExcelView.setColWidth(_col, 20); mExcelView.setColFontSize(_col, 8); mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Right); mExcelView.setCellValue(_row, _col, "Total Wage");

                // Sorting by user keeps each user's records together, which the subtotal logic
                // needs: it writes totals only when the user ID changes.
                _ClockedInUsers = _ClockedInUsers.OrderBy(U => U.UserID).ThenBy(U => U.DateTimeClockin).ToList();

                // -1 means no user has been seen yet, so the first record writes no subtotal.
                // _MergeCol and _MaxCellMerge are set again on every row, to 3 and 10, so the
                // subtotal labels sit beside the Total Time and Total Wage columns.
                int _UserID = -1;
                int _Min = 0;
                int _Hours = 0;
                int _MergeCol = 3;
                int _MaxCellMerge = 10;
                decimal _TotalWagePerUser = 0;
                foreach (TimeAndAttendanceModel _TM in _ClockedInUsers)
                {
                    _col = 1;
                    _CurrentWage = 0;
                    //get user info
                    _row++;
                    // Same user as the row before: reuse the loaded user and keep adding to the
                    // running totals.
                    if (_UserID > 0 && _UserID == _TM.UserID && _user != null) { }
                    else
                    {
                        // On a change of user, the previous user's subtotal goes on the current
                        // row, followed by one blank row. For example, if user A fills rows 2 and
                        // 3, A's subtotal is row 4, row 5 is blank and user B starts on row 6.
                        if (_UserID > 0)
                        {
                            // Moves whole hours out of the minute count, e.g. 135 minutes adds 2
                            // hours and leaves 15 minutes.
                            while (_Min >= 60)
                            {
                                _Min = _Min - 60;
                                _Hours++;
                            }
                            mExcelView.setRowFontBold(_row);
                            mExcelView.setCellAlignment(_row, _MergeCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(_row, _MergeCol, "Total Time");
                            mExcelView.setCellValue(_row, _MergeCol + 1, string.Format("{0} hours, {1} minutes", _Hours, _Min));
                            mExcelView.setCellValue(_row, _MaxCellMerge, "Total Wage");
                            mExcelView.setCellValue(_row, _MaxCellMerge + 1, _TotalWagePerUser != 0 ? GarletorCache.ActiveVenue.CurrencySymbol + _TotalWagePerUser.ToString("0.00") : "");
                            _row++;
                            _row++;
                        }
                        _TotalWagePerUser = 0;
                        _Min = 0;
                        _Hours = 0;
                        _UserID = _TM.UserID;//has change user so get new user info
                        // The user is loaded once per group, and only its name is used for the
                        // Employee Name column.
                        _user = await BelraBex.GarletorUser.Load(_TM.UserID);
                    }
                    mExcelView.setCellValue(_row, _col++, _user.FullName);
                    mExcelView.setCellValue(_row, _col++, (_TM.DateTimeClockin).ToString());
                    // A clock-out equal to the SQL maximum date counts as no clock-out. The cell
                    // is left blank and the row adds no time and no wage.
                    mExcelView.setCellValue(_row, _col++, _TM.DateTimeClockout == SqlDateTime.MaxValue ? string.Empty : (_TM.DateTimeClockout).ToString());
                    string _Merger = "";
                    if (_TM.DateTimeClockout != SqlDateTime.MaxValue)
                    {
                        TimeSpan _Time = _TM.DateTimeClockout - _TM.DateTimeClockin;
                        int _Days = 0;
                        // Whole days are turned into hours so long spans are not lost. For
                        // example, 1 day 2 h 30 min 40 s gives 26 hours, 30 minutes. Seconds are
                        // dropped, both here and in the totals.
                        if (_Time.Days > 0) _Days = _Time.Days * 24;
                        int _Hrs = 0;
                        _Hrs = _Time.Hours + _Days;
                        _Hours = _Hours + _Hrs;
                        _Min = _Min + _Time.Minutes;

                        // A span under one minute shows a blank Total Time instead of "0 hours, 0
                        // minutes".
                        if (_Hrs == 0 && _Time.Minutes == 0) _Merger = "";
                        else
                            _Merger = string.Format("{0} hours, {1} minutes", _Hrs, _Time.Minutes);


                        if (_TM.Rate > 0)
                        {
                            if (_TM.Rate.ToString() != "" && _TM.DateTimeClockout != SqlDateTime.MaxValue)
                            {
                                // Despite its name, this value is the worked time in decimal
                                // hours. For example, 26 h 30 min gives 1590 / 60 = 26.5; at a
                                // rate of 12 that makes a wage of 318.00.
                                decimal _WagePerHour = (decimal)((_Hrs * 60) + _Time.Minutes) / 60;
                                _CurrentWage = _WagePerHour * _TM.Rate;
                            }
                        }
                    }
                    // At this point _col is 4, so the subtotal's "Total Time" label goes in column
                    // 3, just left of the Total Time value.
                    _MergeCol = _col - 1;
                    mExcelView.setCellValue(_row, _col++, _Merger);


                    // Each row loads the clock-out user and the two changed-by users separately,
                    // which is three lookups per record.
                    mExcelView.setCellValue(_row, _col++, (await BelraBex.GarletorUser.Load(_TM.ClockOutUserID)).FullName);
                    mExcelView.setCellValue(_row, _col++, _TM.OriginalClockInDate == SqlDateTime.MinValue ? string.Empty : (_TM.OriginalClockInDate).ToString());
                    mExcelView.setCellValue(_row, _col++, _TM.OriginalClockOutDate == SqlDateTime.MaxValue ? string.Empty : (_TM.OriginalClockOutDate).ToString());
                    mExcelView.setCellValue(_row, _col++, (await BelraBex.GarletorUser.Load(_TM.ChangedClockInUserID)).FullName);
                    mExcelView.setCellValue(_row, _col++, (await BelraBex.GarletorUser.Load(_TM.ChangedClockOutUserID)).FullName);
                    mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(_row, _col++, _TM.Rate.ToString() != "" ? BelraBex.GarletorCache.ActiveVenue.CurrencySymbol + _TM.Rate.ToString("0.00") : string.Empty);
                    mExcelView.setColAlignment(_col, XLDrawingHorizontalAlignment.Right);
                    // _col is 11 here, so the "Total Wage" label goes in column 10, under Rate Per
                    // Hour, and the amount goes in column 11.
                    _MaxCellMerge = _col - 1;
                    // Only a closed shift with a positive rate adds to the user's total. For other
                    // rows _CurrentWage stays at 0, because it is reset at the start of each row.
                    _TotalWagePerUser = _TotalWagePerUser + _CurrentWage;
                    mExcelView.setCellValue(_row, _col++, _CurrentWage != 0 ? BelraBex.GarletorCache.ActiveVenue.CurrencySymbol + _CurrentWage.ToString("0.00") : "");
                }

                //totals for the last user
                if (_UserID > 0)
                {
                    // The last user's subtotal goes straight after their final record, just as it
                    // does for earlier users. No blank row follows it, because nothing else is
                    // written after it.
                    _row++;
                    while (_Min >= 60)
                    {
                        _Min = _Min - 60;
                        _Hours++;
                    }
                    mExcelView.setRowFontBold(_row);
                    mExcelView.setCellAlignment(_row, _MergeCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(_row, _MergeCol, "Total Time");
                    mExcelView.setCellValue(_row, _MergeCol + 1, string.Format("{0} hours, {1} minutes", _Hours, _Min));
                    mExcelView.setCellValue(_row, _MaxCellMerge, "Total Wage");
                    mExcelView.setCellValue(_row, _MaxCellMerge + 1, _TotalWagePerUser != 0 ? BelraBex.GarletorCache.ActiveVenue.CurrencySymbol + _TotalWagePerUser.ToString("0.00") : "");
                }
            }
        }
    }
}
