// Stand-in for the host's math library (Sysatro.Dorvoza.MatLib): MathExt converts loose values with a
// default; DateExt writes and reads dates as ISO text ("yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd").
using System;
using System.Globalization;

namespace Sysatro.Dorvoza.MatLib
{
    public static class MathExt
    {
        public static void Swap<T>(ref T a, ref T b) { T c = a; a = b; b = c; }

        // value (a number or text) as T (double, int or string); def when it does not convert.
        // Texts are read with provider (null: invariant culture, then the current one).
        public static T Convert<T>(this object value, IFormatProvider provider = null, T def = default(T))
        {
            if (value == null || value is DBNull) return def;
            if (value is T t) return t;
            try
            {
                if (value is string s)
                {
                    if (!double.TryParse(s.Trim(), NumberStyles.Float, provider ?? CultureInfo.InvariantCulture, out double d)
                        && (provider != null || !double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out d)))
                        return def;
                    value = d;
                }
                if (typeof(T) == typeof(int)) value = Math.Round(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
                return (T)System.Convert.ChangeType(value, typeof(T), provider ?? CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return def;
            }
        }

        public static T Convert<T>(this object value, T def) { return Convert<T>(value, null, def); }
    }

    public static class DateExt
    {
        public enum EDateDiffUnit { Year, Month, Week, Day }

        private static readonly string[] Formats = {
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss.fff",
            "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd", "yyyyMMdd"
        };

        // "yyyy-MM-dd HH:mm:ss", or "yyyy-MM-dd" without time.
        public static string ToISO(this DateTime date, bool time = true)
        {
            return date.ToString(time ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        // A date value (DateTime, OA date, date text) as ISO text; null for what is no date.
        public static string ToISO(this object value, bool time = true)
        {
            DateTime date = FromISO(value, true);
            return date == default(DateTime) ? null : date.ToISO(time);
        }

        // The date of ISO text; default(DateTime) for null, empty or other text.
        public static DateTime FromISO(this string text)
        {
            return DateTime.TryParseExact(text?.Trim(), Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                ? date : default(DateTime);
        }

        // The date of ISO text, or with convert also of a DateTime, an OA date or date text of
        // the current culture; default(DateTime) otherwise.
        public static DateTime FromISO(this object value, bool convert = false)
        {
            if (value is string s)
            {
                DateTime date = s.FromISO();
                if (date != default(DateTime) || !convert) return date;
                return DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ? date : default(DateTime);
            }
            if (!convert) return default(DateTime);
            if (value is DateTime d) return d;
            if (value is double || value is int || value is float || value is decimal || value is long)
                return DateTime.FromOADate(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return default(DateTime);
        }
    }
}
