// Stand-in for SpreadsheetGear's cell formatting: IFont, IValidation, IComment, the per-cell format
// overrides laid over a named style, A1 addresses and the plain number-format subset that
// IRange.Text shows (General, 0, 0.0.., #,##0.00, 0%, dates and times, @).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SpreadsheetGear
{
    public interface IFont { bool Bold { get; set; } Color Color { get; set; } }

    public interface IValidation
    {
        ValidationType Type { get; }
        string Formula1 { get; }
        string InputMessage { get; set; }
        bool IgnoreBlank { get; set; }
        void Add(ValidationType type, ValidationAlertStyle alertStyle, ValidationOperator validationOperator, string formula1, string formula2);
        void Delete();
    }

    public interface IComment { }

    /// <summary>Format overrides of one cell or one style; null means "inherit".</summary>
    internal class Format
    {
        internal string NumberFormat, FontName;
        internal double? FontSize;
        internal bool? Bold, Locked, Wrap;
        internal Color? FontColor, Fill;
        internal HAlign? HAlign;
        internal VAlign? VAlign;

        internal Format Over(Format b)
        {
            return new Format {
                NumberFormat = NumberFormat ?? b.NumberFormat, FontName = FontName ?? b.FontName, FontSize = FontSize ?? b.FontSize,
                Bold = Bold ?? b.Bold, Locked = Locked ?? b.Locked, Wrap = Wrap ?? b.Wrap,
                FontColor = FontColor ?? b.FontColor, Fill = Fill ?? b.Fill, HAlign = HAlign ?? b.HAlign, VAlign = VAlign ?? b.VAlign
            };
        }
        internal Format Copy() => (Format)MemberwiseClone();
    }

    internal class FontAccess : IFont
    {
        private readonly Action<Action<Format>> setFormat;
        private readonly Format effective;
        public FontAccess(Action<Action<Format>> setFormat, Format effective) { this.setFormat = setFormat; this.effective = effective; }
        public bool Bold { get => effective.Bold ?? false; set => setFormat(f => f.Bold = value); }
        public Color Color { get => effective.FontColor ?? Colors.Black; set => setFormat(f => f.FontColor = value); }
    }

    internal class Validation : IValidation
    {
        private readonly CellRange range;
        public Validation(CellRange range) { this.range = range; }
        private Validation Own => range.sheet.GetCell(range.r1, range.c1, false)?.Validation;
        internal ValidationType type = ValidationType.InputOnly;
        internal string formula1 = "", inputMessage = "";
        internal bool ignoreBlank = true;
        private void Set(Action<Validation> act)
        {
            range.ForEach((r, c) => {
                var cell = range.sheet.GetCell(r, c, true);
                if (cell.Validation == null) cell.Validation = new Validation(new CellRange(range.sheet, r, c, r, c));
                act(cell.Validation);
            });
        }
        public ValidationType Type => Own?.type ?? ValidationType.InputOnly;
        public string Formula1 => Own?.formula1 ?? "";
        public string InputMessage { get => Own?.inputMessage ?? ""; set => Set(v => v.inputMessage = value ?? ""); }
        public bool IgnoreBlank { get => Own?.ignoreBlank ?? true; set => Set(v => v.ignoreBlank = value); }
        /// <summary>
        /// Only type and formula1 are stored in this stub, and alertStyle, op and formula2 are
        /// ignored; SpreadsheetGear keeps all of them as part of the validation rule.
        /// </summary>
        public void Add(ValidationType type, ValidationAlertStyle alertStyle, ValidationOperator op, string formula1, string formula2)
        {
            Set(v => { v.type = type; v.formula1 = formula1 ?? ""; });
        }
        public void Delete() => range.Existing(c => c.Validation = null);
        internal Validation Copy(CellRange cell) => new Validation(cell) { type = type, formula1 = formula1, inputMessage = inputMessage, ignoreBlank = ignoreBlank };
    }

    internal class Comment : IComment { internal string text; }

    /// <summary>A1 addresses: "A1", "$A$1", "A1:B2", "A:A", "1:3".</summary>
    internal static class Address
    {
        internal static string Column(int c)
        {
            var sb = new StringBuilder();
            for (c++; c > 0; c = (c - 1) / 26) sb.Insert(0, (char)('A' + (c - 1) % 26));
            return sb.ToString();
        }

        internal static string Cell(int r, int c) => Column(c) + (r + 1);

        internal static bool TryParse(string s, out int r1, out int c1, out int r2, out int c2)
        {
            r1 = c1 = r2 = c2 = 0;
            string[] parts = s.Replace("$", "").Trim().ToUpperInvariant().Split(':');
            if (parts.Length > 2 || !Part(parts[0], out int ra, out int ca)) return false;
            int rb = ra, cb = ca;
            if (parts.Length == 2 && !Part(parts[1], out rb, out cb)) return false;
            if (parts.Length == 1 && (ra < 0 || ca < 0)) return false; // "A" or "1" alone is a name; whole columns/rows are "A:A", "1:1"
            if ((ra < 0) != (rb < 0) || (ca < 0) != (cb < 0)) return false;
            if (ra < 0) { ra = 0; rb = Worksheet.MaxRows - 1; }
            if (ca < 0) { ca = 0; cb = Worksheet.MaxCols - 1; }
            r1 = Math.Min(ra, rb); r2 = Math.Max(ra, rb); c1 = Math.Min(ca, cb); c2 = Math.Max(ca, cb);
            return true;
        }

        // one end: "B3" (row 2, col 1), "B" (row -1), "3" (col -1)
        private static bool Part(string p, out int r, out int c)
        {
            r = c = -1;
            int i = 0;
            while (i < p.Length && p[i] >= 'A' && p[i] <= 'Z') i++;
            string letters = p.Substring(0, i), digits = p.Substring(i);
            if (letters.Length == 0 && digits.Length == 0) return false;
            if (letters.Length > 3 || (digits.Length > 0 && !digits.All(char.IsDigit))) return false;
            if (letters.Length > 0) { c = 0; foreach (char ch in letters) c = c * 26 + (ch - 'A' + 1); c--; if (c >= Worksheet.MaxCols) return false; }
            if (digits.Length > 0) { r = int.Parse(digits) - 1; if (r < 0 || r >= Worksheet.MaxRows) return false; }
            return true;
        }
    }

    /// <summary>The plain number-format subset used for IRange.Text.</summary>
    internal static class NumberFormats
    {
        internal static NumberFormatType Type(string fmt)
        {
            if (string.IsNullOrEmpty(fmt) || fmt == "General" || fmt == "@") return NumberFormatType.General;
            string f = StripLiterals(fmt).ToLowerInvariant();
            bool time = f.IndexOfAny(new[] { 'h', 's' }) >= 0;
            bool date = f.IndexOfAny(new[] { 'd', 'y' }) >= 0 || (f.Contains("m") && !time && !f.Contains("0") && !f.Contains("#"));
            return date && time ? NumberFormatType.DateTime : date ? NumberFormatType.Date : time ? NumberFormatType.Time : NumberFormatType.Number;
        }

        private static string StripLiterals(string f)
        {
            var sb = new StringBuilder(); bool q = false;
            for (int i = 0; i < f.Length; i++) {
                char ch = f[i];
                if (ch == '"') { q = !q; continue; }
                if (q) continue;
                if (ch == '\\') { i++; continue; }
                if (ch == '[') { int j = f.IndexOf(']', i); if (j > i) { i = j; continue; } }
                sb.Append(ch);
            }
            return sb.ToString();
        }

        internal static string Text(object value, string fmt, CultureInfo culture)
        {
            if (value is string s) return s;
            if (value is bool b) return b ? "TRUE" : "FALSE";
            double d = (double)value;
            if (string.IsNullOrEmpty(fmt) || fmt == "General" || fmt == "@") return General(d, culture);
            string[] sections = fmt.Split(';');
            string sec = sections[0];
            if (d < 0 && sections.Length > 1) { sec = sections[1]; d = -d; }
            else if (d == 0 && sections.Length > 2) sec = sections[2];
            return Type(sec) > NumberFormatType.Number ? Date(d, sec, culture) : Number(d, sec, culture);
        }

        private static string General(double d, CultureInfo culture)
        {
            if (d == 0) return "0";
            double a = Math.Abs(d);
            if (a >= 1e11 || a < 1e-9) return d.ToString("0.#####E+00", culture);
            string t = d.ToString("0.##########", culture);
            if (t.Replace("-", "").Replace(culture.NumberFormat.NumberDecimalSeparator, "").Length > 11) t = d.ToString("G10", culture);
            return t;
        }

        private static string Number(double d, string sec, CultureInfo culture)
        {
            // .NET custom numeric formats cover the plain Excel subset (0, 0.00, #,##0, 0%, literals).
            string f = Regex.Replace(sec.Replace("_)", "").Replace("_(", "").Replace("*", ""), @"\[[^\]]*\]", "");
            try { return d.ToString(f, culture); } catch (FormatException) { return General(d, culture); }
        }

        private static string Date(double d, string sec, CultureInfo culture)
        {
            DateTime dt;
            try { dt = DateTime.FromOADate(d); } catch (ArgumentException) { return "#####"; }
            bool ampm = sec.IndexOf("AM/PM", StringComparison.OrdinalIgnoreCase) >= 0;
            string f = Regex.Replace(Regex.Replace(sec, "AM/PM", "tt", RegexOptions.IgnoreCase), @"\[[^\]]*\]", "");
            // Excel: m after h or before s means minutes; else month. .NET: M month, m minute.
            var sb = new StringBuilder();
            string lower = f.ToLowerInvariant();
            for (int i = 0; i < f.Length; i++) {
                char ch = lower[i];
                if (f[i] == '"') { int j = f.IndexOf('"', i + 1); if (j < 0) j = f.Length - 1; sb.Append('\'').Append(f, i + 1, j - i - 1).Append('\''); i = j; continue; }
                if (ch == 'm') {
                    int j = i; while (j < f.Length && lower[j] == 'm') j++;
                    string prev = lower.Substring(0, i).TrimEnd(' ', ':');
                    bool minute = (prev.Length > 0 && (prev.EndsWith("h") || prev.EndsWith("]"))) || lower.Substring(j).TrimStart(' ', ':').StartsWith("s");
                    sb.Append(minute ? new string('m', Math.Min(j - i, 2)) : new string('M', j - i));
                    i = j - 1;
                }
                else if (ch == 'h') sb.Append(ampm ? 'h' : 'H');
                else if (ch == 'y' || ch == 'd' || ch == 's') sb.Append(ch);
                else if (ch == '/') sb.Append("'/'");
                else if (ch == '\\') { if (i + 1 < f.Length) { sb.Append('\\').Append(f[i + 1]); i++; } }
                else if (ch == '.' && i + 1 < f.Length && lower[i + 1] == '0') { int j = i + 1; while (j < f.Length && lower[j] == '0') j++; sb.Append('.').Append(new string('f', j - i - 1)); i = j - 1; }
                else sb.Append(f[i]);
            }
            try { return dt.ToString(sb.ToString(), culture); } catch (FormatException) { return dt.ToString(culture); }
        }
    }
}
