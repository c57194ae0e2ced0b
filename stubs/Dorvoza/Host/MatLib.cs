// Stand-in for the host's math library (Sysatro.Dorvoza.MatLib): MathExt converts loose values (cell
// values, database values) to a type with a default for what does not convert, and swaps; DateExt
// writes and reads dates as ISO text ("yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd") and names the units of a
// date difference.
using System;
using System.Globalization;

namespace Sysatro.Dorvoza.MatLib
{
    public static class MathExt
    {
        public static void Swap<T>(ref T a, ref T b)
        {
            T c = a; a = b; b = c;
        }

        /// <summary>value as T: null, DBNull, an empty text or one that does not convert gives def. Texts
        /// are read with provider (null: invariant culture, then the current one).</summary>
        public static T Convert<T>(this object value, IFormatProvider provider = null, T def = default(T))
        {
            if (value == null || value is DBNull) return def;
            if (value is T t) return t;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (value is string s)
                {
                    if (type == typeof(string)) return (T)(object)s;
                    s = s.Trim();
                    if (s == "") return def;
                    if (type == typeof(double) || type == typeof(float) || type == typeof(decimal) || type == typeof(int) || type == typeof(long))
                    {
                        double d;
                        if (!double.TryParse(s, NumberStyles.Float, provider ?? CultureInfo.InvariantCulture, out d)
                            && (provider != null || !double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d)))
                            return def;
                        value = d;
                    }
                    else if (type == typeof(bool))
                    {
                        if (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) return (T)(object)true;
                        if (s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase)) return (T)(object)false;
                        return def;
                    }
                    else if (type == typeof(DateTime))
                    {
                        return (T)(object)DateExt.FromISO(value, true);
                    }
                }
                if (type == typeof(int) || type == typeof(long))
                {
                    value = Math.Round(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
                }
                if (type.IsEnum) return (T)Enum.ToObject(type, System.Convert.ToInt32(value, CultureInfo.InvariantCulture));
                return (T)System.Convert.ChangeType(value, type, provider ?? CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>value as T, def when it does not convert (see the other Convert).</summary>
        public static T Convert<T>(this object value, T def)
        {
            return Convert<T>(value, null, def);
        }
    }

    public static class DateExt
    {
        /// <summary>Units of a difference of dates.</summary>
        public enum EDateDiffUnit { Year, Month, Week, Day, Hour, Minute, Second }

        private static readonly string[] Formats = {
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss.fff",
            "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd", "yyyyMMdd"
        };

        /// <summary>"yyyy-MM-dd HH:mm:ss", or "yyyy-MM-dd" without time.</summary>
        public static string ToISO(this DateTime date, bool time = true)
        {
            return date.ToString(time ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>A date value (DateTime, OA date number as a cell holds it, or date text) as ISO text;
        /// null for null or what is no date.</summary>
        public static string ToISO(this object value, bool time = true)
        {
            if (value == null || value is DBNull) return null;
            DateTime date = FromISO(value, true);
            return date == default(DateTime) ? null : date.ToISO(time);
        }

        /// <summary>The date of ISO text; default(DateTime) for null, empty or other text.</summary>
        public static DateTime FromISO(this string text)
        {
            DateTime date;
            if (string.IsNullOrWhiteSpace(text)) return default(DateTime);
            return DateTime.TryParseExact(text.Trim(), Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                ? date : default(DateTime);
        }

        /// <summary>The date of a value: ISO text, or with convert also a DateTime, an OA date number or
        /// date text of the current culture; default(DateTime) otherwise.</summary>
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
