// Stand-in for SQL Server: the T-SQL functions that SQLite lacks, defined on each connection.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    /// <summary>
    /// T-SQL's date, conversion, string and sequence functions over SQLite values. Dates are kept
    /// as text in the form FormatDate writes, which sorts and compares as the dates do.
    /// </summary>
    internal static class TSqlFunctions
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        private static readonly Regex mDateText = new Regex(@"^\d{4}-\d{2}-\d{2}([ T]\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?$", RegexOptions.Compiled);

        internal static string FormatDate(DateTime pDate)
        {
            return pDate.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        internal static bool IsDateText(string pText)
        {
            return pText.Length >= 10 && mDateText.IsMatch(pText);
        }

        internal static void Register(SqliteConnection pConnection)
        {
            pConnection.CreateFunction("GETDATE", (object[] a) => FormatDate(DateTime.Now), false);
            // The time is kept only to the millisecond, where SYSDATETIME in SQL Server gives
            // seven fractional digits.
            pConnection.CreateFunction("SYSDATETIME", (object[] a) => FormatDate(DateTime.Now), false);
            pConnection.CreateFunction("GETUTCDATE", (object[] a) => FormatDate(DateTime.UtcNow), false);
            pConnection.CreateFunction("NEWID", (object[] a) => Guid.NewGuid().ToString().ToUpperInvariant(), false);
            pConnection.CreateFunction("DATEADD", (object[] a) => Null(a[1], a[2]) ? null : FormatDate(DateAdd(Convert.ToString(a[0]), Convert.ToInt32(a[1], CultureInfo.InvariantCulture), ToDate(a[2]))), true);
            pConnection.CreateFunction("DATEDIFF", (object[] a) => Null(a[1], a[2]) ? null : (object)DateDiff(Convert.ToString(a[0]), ToDate(a[1]), ToDate(a[2])), true);
            pConnection.CreateFunction("DATEPART", (object[] a) => Null(a[1]) ? null : (object)DatePart(Convert.ToString(a[0]), ToDate(a[1])), true);
            pConnection.CreateFunction("YEAR", (object[] a) => Null(a[0]) ? null : (object)(long)ToDate(a[0]).Year, true);
            pConnection.CreateFunction("MONTH", (object[] a) => Null(a[0]) ? null : (object)(long)ToDate(a[0]).Month, true);
            pConnection.CreateFunction("DAY", (object[] a) => Null(a[0]) ? null : (object)(long)ToDate(a[0]).Day, true);
            pConnection.CreateFunction("CONVERT", (object[] a) => ConvertTo(Convert.ToString(a[0]), a[1], a.Length > 2 && !Null(a[2]) ? Convert.ToInt32(a[2], CultureInfo.InvariantCulture) : -1), true);
            pConnection.CreateFunction("LEN", (object[] a) => Null(a[0]) ? null : (object)(long)Text(a[0]).TrimEnd(' ').Length, true);
            pConnection.CreateFunction("CHARINDEX", (object[] a) => Null(a[0], a[1]) ? null : (object)(long)(Text(a[1]).IndexOf(Text(a[0]), a.Length > 2 ? Math.Max(0, Convert.ToInt32(a[2]) - 1) : 0, StringComparison.OrdinalIgnoreCase) + 1), true);
            pConnection.CreateFunction("SQLLEFT", (object[] a) => Null(a[0]) ? null : Text(a[0]).Substring(0, Math.Min(Text(a[0]).Length, Convert.ToInt32(a[1]))), true);
            pConnection.CreateFunction("SQLRIGHT", (object[] a) => Null(a[0]) ? null : Text(a[0]).Substring(Math.Max(0, Text(a[0]).Length - Convert.ToInt32(a[1]))), true);
            pConnection.CreateFunction("STUFF", (object[] a) => Null(a[0], a[1], a[2]) ? null : Stuff(Text(a[0]), Convert.ToInt32(a[1]), Convert.ToInt32(a[2]), Null(a[3]) ? string.Empty : Text(a[3])), true);
            pConnection.CreateFunction("REPLICATE", (object[] a) => Null(a[0], a[1]) ? null : string.Concat(System.Linq.Enumerable.Repeat(Text(a[0]), Math.Max(0, Convert.ToInt32(a[1])))), true);
            // A number too wide for the length comes back longer than the length here, where SQL
            // Server's STR returns asterisks.
            pConnection.CreateFunction("STR", (object[] a) => Null(a[0]) ? null : Math.Round(Convert.ToDouble(a[0], CultureInfo.InvariantCulture), a.Length > 2 ? Convert.ToInt32(a[2]) : 0, MidpointRounding.AwayFromZero).ToString("F" + (a.Length > 2 ? Convert.ToInt32(a[2]) : 0), CultureInfo.InvariantCulture).PadLeft(a.Length > 1 ? Convert.ToInt32(a[1]) : 10), true);
            pConnection.CreateFunction("FORMAT", (object[] a) => Null(a[0], a[1]) ? null : a[0] is string date && IsDateText(date) ? ToDate(date).ToString(Text(a[1]), CultureInfo.InvariantCulture) : Convert.ToDecimal(a[0], CultureInfo.InvariantCulture).ToString(Text(a[1]), CultureInfo.InvariantCulture), true);
            // FLOOR and CEILING return a double here, where SQL Server keeps the argument's type,
            // such as int or decimal.
            pConnection.CreateFunction("FLOOR", (object[] a) => Null(a[0]) ? null : (object)Math.Floor(Convert.ToDouble(a[0], CultureInfo.InvariantCulture)), true);
            pConnection.CreateFunction("CEILING", (object[] a) => Null(a[0]) ? null : (object)Math.Ceiling(Convert.ToDouble(a[0], CultureInfo.InvariantCulture)), true);
            // ROUND also returns a double, where SQL Server returns a value of the argument's
            // type.
            pConnection.CreateFunction("ROUND", (object[] a) => Null(a[0]) ? null : (object)Round(Convert.ToDecimal(a[0], CultureInfo.InvariantCulture), a.Length > 1 ? Convert.ToInt32(a[1]) : 0, a.Length > 2 && Convert.ToInt32(a[2]) != 0), true);
            pConnection.CreateFunction("DB_NAME", (object[] a) => System.IO.Path.GetFileNameWithoutExtension(pConnection.DataSource), false);
            pConnection.CreateFunction("SERVERNAME", (object[] a) => Environment.MachineName, false);
            // The argument here is a type text and the result counts characters, while SQL
            // Server's COL_LENGTH takes a table and a column and gives bytes, which is twice the
            // declared length for nchar and nvarchar, and a length for non-character types too.
            pConnection.CreateFunction("COLLENGTH", (object[] a) => ColumnLength(Text(a[0])), true);
            pConnection.CreateFunction("NEXTVAL", (object[] a) => NextValue(pConnection, Convert.ToString(a[0])), false);
            BackupRestore.Register(pConnection);
        }

        #region Helpers

        /// <summary>
        /// STUFF(text, start, length, replacement): NULL when start is outside the text.
        /// </summary>
        private static string Stuff(string pText, int pStart, int pLength, string pReplacement)
        {
            if (pStart < 1 || pStart > pText.Length || pLength < 0)
            {
                return null;
            }
            return pText.Substring(0, pStart - 1) + pReplacement + pText.Substring(Math.Min(pText.Length, pStart - 1 + pLength));
        }

        /// <summary>
        /// ROUND(value, length[, function]): a function other than 0 truncates.
        /// </summary>
        private static double Round(decimal pValue, int pLength, bool pTruncate)
        {
            decimal scale = 1m;
            for (int i = 0; i < Math.Abs(pLength); i++)
            {
                scale *= 10m;
            }
            decimal shifted = pLength >= 0 ? pValue * scale : pValue / scale;
            shifted = pTruncate ? decimal.Truncate(shifted) : Math.Round(shifted, MidpointRounding.AwayFromZero);
            return (double)(pLength >= 0 ? shifted / scale : shifted * scale);
        }

        /// <summary>
        /// The length of a character column's declared type, -1 for one without (max).
        /// </summary>
        private static object ColumnLength(string pType)
        {
            string type = pType.ToLowerInvariant();
            if (!type.Contains("char"))
            {
                return null;
            }
            Match length = Regex.Match(type, @"\(\s*(\d+)\s*\)");
            return length.Success ? long.Parse(length.Groups[1].Value, CultureInfo.InvariantCulture) : -1L;
        }

        private static bool Null(params object[] pValues)
        {
            foreach (object value in pValues)
            {
                if (value == null || value is DBNull)
                {
                    return true;
                }
            }
            return false;
        }

        private static string Text(object pValue)
        {
            return Convert.ToString(pValue, CultureInfo.InvariantCulture);
        }

        private static DateTime ToDate(object pValue)
        {
            switch (pValue)
            {
                case long days:
                    return new DateTime(1900, 1, 1).AddDays(days);
                case double fraction:
                    return new DateTime(1900, 1, 1).AddDays(fraction);
                default:
                    return DateTime.Parse(Text(pValue), CultureInfo.InvariantCulture);
            }
        }

        private static DateTime DateAdd(string pPart, int pNumber, DateTime pDate)
        {
            switch (pPart.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return pDate.AddYears(pNumber);
                case "quarter": case "qq": case "q": return pDate.AddMonths(3 * pNumber);
                case "month": case "mm": case "m": return pDate.AddMonths(pNumber);
                case "dayofyear": case "dy": case "y": case "day": case "dd": case "d": case "weekday": case "dw": case "w": return pDate.AddDays(pNumber);
                case "week": case "wk": case "ww": return pDate.AddDays(7 * pNumber);
                case "hour": case "hh": return pDate.AddHours(pNumber);
                case "minute": case "mi": case "n": return pDate.AddMinutes(pNumber);
                case "second": case "ss": case "s": return pDate.AddSeconds(pNumber);
                case "millisecond": case "ms": return pDate.AddMilliseconds(pNumber);
            }
            throw new NotSupportedException("SQL Server stand-in: date part " + pPart);
        }

        /// <summary>
        /// The number of pPart boundaries crossed from pStart to pEnd, as SQL Server counts them.
        /// </summary>
        private static long DateDiff(string pPart, DateTime pStart, DateTime pEnd)
        {
            switch (pPart.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return pEnd.Year - pStart.Year;
                case "quarter": case "qq": case "q": return (pEnd.Year * 4 + (pEnd.Month - 1) / 3) - (pStart.Year * 4 + (pStart.Month - 1) / 3);
                case "month": case "mm": case "m": return (pEnd.Year * 12 + pEnd.Month) - (pStart.Year * 12 + pStart.Month);
                case "dayofyear": case "dy": case "y": case "day": case "dd": case "d": return (long)(pEnd.Date - pStart.Date).TotalDays;
                case "week": case "wk": case "ww": return (long)(pEnd.Date.AddDays(-(int)pEnd.DayOfWeek) - pStart.Date.AddDays(-(int)pStart.DayOfWeek)).TotalDays / 7;
                case "hour": case "hh": return (long)(Truncate(pEnd, TimeSpan.TicksPerHour) - Truncate(pStart, TimeSpan.TicksPerHour)).TotalHours;
                case "minute": case "mi": case "n": return (long)(Truncate(pEnd, TimeSpan.TicksPerMinute) - Truncate(pStart, TimeSpan.TicksPerMinute)).TotalMinutes;
                case "second": case "ss": case "s": return (long)(Truncate(pEnd, TimeSpan.TicksPerSecond) - Truncate(pStart, TimeSpan.TicksPerSecond)).TotalSeconds;
                case "millisecond": case "ms": return (long)(pEnd - pStart).TotalMilliseconds;
            }
            throw new NotSupportedException("SQL Server stand-in: date part " + pPart);
        }

        private static DateTime Truncate(DateTime pDate, long pTicks)
        {
            return new DateTime(pDate.Ticks - pDate.Ticks % pTicks);
        }

        private static long DatePart(string pPart, DateTime pDate)
        {
            switch (pPart.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return pDate.Year;
                case "quarter": case "qq": case "q": return (pDate.Month - 1) / 3 + 1;
                case "month": case "mm": case "m": return pDate.Month;
                case "dayofyear": case "dy": case "y": return pDate.DayOfYear;
                case "day": case "dd": case "d": return pDate.Day;
                // Sunday is always 1 here, as under SET DATEFIRST 7, where SQL Server numbers
                // weekdays by the session's DATEFIRST setting.
                case "weekday": case "dw": case "w": return (int)pDate.DayOfWeek + 1;
                // Weeks always start on Sunday here, whatever the DATEFIRST setting is, unlike in
                // SQL Server.
                case "week": case "wk": case "ww": return (pDate.DayOfYear + (int)new DateTime(pDate.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
                case "hour": case "hh": return pDate.Hour;
                case "minute": case "mi": case "n": return pDate.Minute;
                case "second": case "ss": case "s": return pDate.Second;
                case "millisecond": case "ms": return pDate.Millisecond;
            }
            throw new NotSupportedException("SQL Server stand-in: date part " + pPart);
        }

        /// <summary>
        /// CONVERT(type, value, style) and CAST to a date type.
        /// </summary>
        private static object ConvertTo(string pType, object pValue, int pStyle)
        {
            if (Null(pValue))
            {
                return null;
            }
            string type = pType.ToLowerInvariant();
            int bracket = type.IndexOf('(');
            string name = (bracket >= 0 ? type.Substring(0, bracket) : type).Trim();
            switch (name)
            {
                case "date":
                    return FormatDate(ToDate(pValue).Date);
                case "datetime":
                case "smalldatetime":
                case "datetime2":
                    return FormatDate(ToDate(pValue));
                case "time":
                    return ToDate(pValue).ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                case "int":
                case "bigint":
                case "smallint":
                case "tinyint":
                    return pValue is string whole ? long.Parse(whole.Trim(), CultureInfo.InvariantCulture) : (long)Convert.ToDouble(pValue, CultureInfo.InvariantCulture);
                case "bit":
                    return Convert.ToDouble(pValue, CultureInfo.InvariantCulture) != 0 ? 1L : 0L;
                case "decimal":
                case "numeric":
                case "money":
                case "smallmoney":
                case "float":
                case "real":
                    // These exact types come back as double here, where SQL Server keeps decimal
                    // and money values exact and rounds them to the target scale.
                    return Convert.ToDouble(pValue, CultureInfo.InvariantCulture);
                case "varchar":
                case "nvarchar":
                case "char":
                case "nchar":
                    string text = pValue is string value && pStyle >= 0 && IsDateText(value) ? FormatStyle(ToDate(value), pStyle) : Text(pValue);
                    int length = bracket >= 0 && int.TryParse(type.Substring(bracket + 1).TrimEnd(')'), out int size) ? size : 30;
                    return text.Length > length ? text.Substring(0, length) : text;
            }
            throw new NotSupportedException("SQL Server stand-in: CONVERT to " + pType);
        }

        private static string FormatStyle(DateTime pDate, int pStyle)
        {
            switch (pStyle)
            {
                case 101: return pDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                case 103: return pDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                case 106: return pDate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
                case 108: return pDate.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                case 112: return pDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                case 23: return pDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case 120: return pDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case 121: return FormatDate(pDate);
                case 126: return pDate.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            // Styles other than these throw here, where SQL Server accepts many more, such as 104
            // or 110.
            throw new NotSupportedException("SQL Server stand-in: CONVERT style " + pStyle);
        }

        /// <summary>
        /// NEXT VALUE FOR a sequence, kept in the table __Sequences.
        /// </summary>
        private static object NextValue(SqliteConnection pConnection, string pSequence)
        {
            sqlite3 db = pConnection.Handle;
            int rc = raw.sqlite3_prepare_v2(db, "UPDATE __Sequences SET Value = Value + Increment WHERE Name = ?1 COLLATE NOCASE RETURNING Value", out sqlite3_stmt statement);
            if (rc != raw.SQLITE_OK)
            {
                throw new InvalidOperationException("SQL Server stand-in: no sequences: " + raw.sqlite3_errmsg(db).utf8_to_string());
            }
            try
            {
                raw.sqlite3_bind_text(statement, 1, pSequence);
                rc = raw.sqlite3_step(statement);
                if (rc != raw.SQLITE_ROW)
                {
                    throw new InvalidOperationException(rc == raw.SQLITE_DONE ? "SQL Server stand-in: no sequence " + pSequence : "SQL Server stand-in: sequence " + pSequence + ": " + raw.sqlite3_errmsg(db).utf8_to_string());
                }
                return raw.sqlite3_column_int64(statement, 0);
            }
            finally
            {
                raw.sqlite3_finalize(statement);
            }
        }

        #endregion
    }
}
