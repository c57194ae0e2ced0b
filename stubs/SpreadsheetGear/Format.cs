// Stand-in for SpreadsheetGear's cell formatting: IFont, IInterior, IBorders, IValidation, IComment,
// the per-cell format overrides laid over a named style, A1 addresses and the plain number-format
// subset that IRange.Text shows (General, 0, 0.0.., #,##0.00, 0%, dates and times, @).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
    public interface IFont
    {
        string Name { get; set; }
        double Size { get; set; }
        bool Bold { get; set; }
        bool Italic { get; set; }
        UnderlineStyle Underline { get; set; }
        Color Color { get; set; }
    }

    public enum UnderlineStyle { None = -4142, Single = 2, Double = -4119 }

    public interface IInterior
    {
        Color Color { get; set; }
        Pattern Pattern { get; set; }
    }

    public interface IValidation
    {
        ValidationType Type { get; }
        string Formula1 { get; }
        string InputMessage { get; set; }
        string InputTitle { get; set; }
        string ErrorMessage { get; set; }
        bool IgnoreBlank { get; set; }
        bool InCellDropdown { get; set; }
        bool ShowInput { get; set; }
        bool ShowError { get; set; }
        void Add(ValidationType type, ValidationAlertStyle alertStyle, ValidationOperator validationOperator, string formula1, string formula2);
        void Delete();
    }

    public interface IComment
    {
        IShape Shape { get; }
        string Text();
        void Delete();
    }

    /// <summary>Format overrides of one cell or one style; null means "inherit".</summary>
    internal class Format
    {
        internal string NumberFormat, FontName;
        internal double? FontSize;
        internal bool? Bold, Italic, Locked, Wrap;
        internal UnderlineStyle? Underline;
        internal Color? FontColor, Fill;
        internal HAlign? HAlign;
        internal VAlign? VAlign;

        internal Format Over(Format b)
        {
            if (b == null) return this;
            return new Format {
                NumberFormat = NumberFormat ?? b.NumberFormat, FontName = FontName ?? b.FontName, FontSize = FontSize ?? b.FontSize,
                Bold = Bold ?? b.Bold, Italic = Italic ?? b.Italic, Locked = Locked ?? b.Locked, Wrap = Wrap ?? b.Wrap,
                Underline = Underline ?? b.Underline, FontColor = FontColor ?? b.FontColor, Fill = Fill ?? b.Fill,
                HAlign = HAlign ?? b.HAlign, VAlign = VAlign ?? b.VAlign
            };
        }
        internal Format Copy() { return (Format)MemberwiseClone(); }
    }

    internal class FontAccess : IFont
    {
        private readonly Action<Action<Format>> set;
        private readonly Format get;
        public FontAccess(Action<Action<Format>> set, Format get) { this.set = set; this.get = get; }
        public string Name { get { return get.FontName ?? "Arial"; } set { set(f => f.FontName = value); } }
        public double Size { get { return get.FontSize ?? 10; } set { set(f => f.FontSize = value); } }
        public bool Bold { get { return get.Bold ?? false; } set { set(f => f.Bold = value); } }
        public bool Italic { get { return get.Italic ?? false; } set { set(f => f.Italic = value); } }
        public UnderlineStyle Underline { get { return get.Underline ?? UnderlineStyle.None; } set { set(f => f.Underline = value); } }
        public Color Color { get { return get.FontColor ?? Colors.Black; } set { set(f => f.FontColor = value); } }
    }

    internal class InteriorAccess : IInterior
    {
        private readonly Action<Action<Format>> set;
        private readonly Format get;
        public InteriorAccess(Action<Action<Format>> set, Format get) { this.set = set; this.get = get; }
        public Color Color { get { return get.Fill ?? Colors.White; } set { set(f => f.Fill = value); } }
        public Pattern Pattern { get { return get.Fill.HasValue ? Pattern.Solid : Pattern.None; } set { if (value == Pattern.None) set(f => f.Fill = null); } }
    }

    internal class Validation : IValidation
    {
        private readonly CellRange range;
        public Validation(CellRange range) { this.range = range; }
        private Validation Own { get { return range.sheet.GetCell(range.r1, range.c1, false)?.Validation; } }
        internal ValidationType type = ValidationType.InputOnly;
        internal string formula1 = "", inputMessage = "", inputTitle = "", errorMessage = "";
        internal bool ignoreBlank = true, dropdown = true, showInput = true, showError = true;
        private void Set(Action<Validation> act)
        {
            range.ForEach((r, c) => {
                var cell = range.sheet.GetCell(r, c, true);
                if (cell.Validation == null) cell.Validation = new Validation(new CellRange(range.sheet, r, c, r, c));
                act(cell.Validation);
            });
        }
        public ValidationType Type { get { return Own?.type ?? ValidationType.InputOnly; } }
        public string Formula1 { get { return Own?.formula1 ?? ""; } }
        public string InputMessage { get { return Own?.inputMessage ?? ""; } set { Set(v => v.inputMessage = value ?? ""); } }
        public string InputTitle { get { return Own?.inputTitle ?? ""; } set { Set(v => v.inputTitle = value ?? ""); } }
        public string ErrorMessage { get { return Own?.errorMessage ?? ""; } set { Set(v => v.errorMessage = value ?? ""); } }
        public bool IgnoreBlank { get { return Own?.ignoreBlank ?? true; } set { Set(v => v.ignoreBlank = value); } }
        public bool InCellDropdown { get { return Own?.dropdown ?? true; } set { Set(v => v.dropdown = value); } }
        public bool ShowInput { get { return Own?.showInput ?? true; } set { Set(v => v.showInput = value); } }
        public bool ShowError { get { return Own?.showError ?? true; } set { Set(v => v.showError = value); } }
        public void Add(ValidationType type, ValidationAlertStyle alertStyle, ValidationOperator op, string formula1, string formula2)
        {
            Set(v => { v.type = type; v.formula1 = formula1 ?? ""; });
        }
        public void Delete() { range.ForEach((r, c) => { var cell = range.sheet.GetCell(r, c, false); if (cell != null) cell.Validation = null; }); }

        /// <summary>The items of a list validation: "a,b,c" or a range reference.</summary>
        internal List<string> ListItems()
        {
            var v = Own;
            if (v == null || v.type != ValidationType.List) return new List<string>();
            string f = v.formula1.Trim();
            if (f.StartsWith("=")) {
                var rg = range.sheet.book.Resolve(f, range.sheet);
                var items = new List<string>();
                rg.ForEach((r, c) => items.Add(new CellRange(rg.sheet, r, c, r, c).Text));
                return items;
            }
            return f.Split(',').Select(s => s.Trim()).ToList();
        }
    }

    internal class Comment : IComment
    {
        internal string text;
        internal CellRange range;
        public IShape Shape { get { throw new NotImplementedException("gap"); } }
        public string Text() { return text; }
        public void Delete() { var c = range.sheet.GetCell(range.r1, range.c1, false); if (c != null) c.Comment = null; }
    }

    /// <summary>A1 addresses: "A1", "$A$1", "A1:B2", "A:A", "1:3".</summary>
    internal static class Address
    {
        internal static string Column(int c)
        {
            var sb = new StringBuilder();
            for (c++; c > 0; c = (c - 1) / 26) sb.Insert(0, (char)('A' + (c - 1) % 26));
            return sb.ToString();
        }

        internal static string Cell(int r, int c, bool abs) { return abs ? "$" + Column(c) + "$" + (r + 1) : Column(c) + (r + 1); }

        internal static bool TryParse(string s, out int r1, out int c1, out int r2, out int c2)
        {
            r1 = c1 = r2 = c2 = 0;
            s = s.Replace("$", "").Trim().ToUpperInvariant();
            string[] parts = s.Split(':');
            if (parts.Length > 2) return false;
            if (!Part(parts[0], out int ra, out int ca)) return false;
            int rb = ra, cb = ca;
            if (parts.Length == 2 && !Part(parts[1], out rb, out cb)) return false;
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
        internal static bool IsDate(string fmt)
        {
            if (string.IsNullOrEmpty(fmt) || fmt == "General") return false;
            string f = StripLiterals(fmt).ToLowerInvariant();
            return f.IndexOfAny(new[] { 'd', 'y', 'h', 's' }) >= 0 || (f.Contains("m") && !f.Contains("0") && !f.Contains("#"));
        }

        internal static NumberFormatType Type(string fmt)
        {
            if (string.IsNullOrEmpty(fmt) || fmt == "General") return NumberFormatType.General;
            if (fmt == "@") return NumberFormatType.Text;
            string f = StripLiterals(fmt).ToLowerInvariant();
            bool date = f.IndexOfAny(new[] { 'd', 'y' }) >= 0 || (f.Contains("m") && !f.Contains("h") && !f.Contains("s") && !f.Contains("0"));
            bool time = f.IndexOfAny(new[] { 'h', 's' }) >= 0;
            if (date && time) return NumberFormatType.DateTime;
            if (date) return NumberFormatType.Date;
            if (time) return NumberFormatType.Time;
            if (f.Contains("%")) return NumberFormatType.Percent;
            if (f.Contains("e+")) return NumberFormatType.Scientific;
            return NumberFormatType.Number;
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
            if (value == null) return "";
            if (value is string s) return s;
            if (value is bool b) return b ? "TRUE" : "FALSE";
            if (value is DateTime dt) value = dt.ToOADate();
            double d;
            try { d = Convert.ToDouble(value, CultureInfo.InvariantCulture); } catch { return value.ToString(); }
            if (string.IsNullOrEmpty(fmt) || fmt == "General" || fmt == "@") return General(d, culture);
            string[] sections = fmt.Split(';');
            string sec = sections[0];
            if (d < 0 && sections.Length > 1) { sec = sections[1]; d = -d; }
            else if (d == 0 && sections.Length > 2) sec = sections[2];
            if (IsDate(sec)) return Date(d, sec, culture);
            return Number(d, sec, culture);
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
            string f = sec.Replace("_)", "").Replace("_(", "").Replace("*", "");
            f = System.Text.RegularExpressions.Regex.Replace(f, @"\[[^\]]*\]", "");
            try { return d.ToString(f, culture); } catch (FormatException) { return General(d, culture); }
        }

        private static string Date(double d, string sec, CultureInfo culture)
        {
            DateTime dt;
            try { dt = DateTime.FromOADate(d); } catch (ArgumentException) { return "#####"; }
            string f = sec;
            bool ampm = f.IndexOf("AM/PM", StringComparison.OrdinalIgnoreCase) >= 0;
            f = System.Text.RegularExpressions.Regex.Replace(f, "AM/PM", "tt", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            f = System.Text.RegularExpressions.Regex.Replace(f, @"\[[^\]]*\]", "");
            // Excel: m after h or before s means minutes; else month. .NET: M month, m minute.
            var sb = new StringBuilder();
            string lower = f.ToLowerInvariant();
            for (int i = 0; i < f.Length; i++) {
                char ch = lower[i];
                if (f[i] == '"') { int j = f.IndexOf('"', i + 1); if (j < 0) j = f.Length - 1; sb.Append('\'').Append(f, i + 1, j - i - 1).Append('\''); i = j; continue; }
                if (ch == 'm') {
                    int j = i; while (j < f.Length && lower[j] == 'm') j++;
                    string prev = lower.Substring(0, i).TrimEnd(' ', ':');
                    string next = lower.Substring(j).TrimStart(' ', ':');
                    bool minute = (prev.Length > 0 && (prev.EndsWith("h") || prev.EndsWith("]"))) || next.StartsWith("s");
                    sb.Append(minute ? new string('m', Math.Min(j - i, 2)) : new string('M', j - i));
                    i = j - 1;
                }
                else if (ch == 'h') sb.Append(ampm ? 'h' : 'H');
                else if (ch == 'y' || ch == 'd' || ch == 's') sb.Append(ch);
                else if (ch == '/' ) sb.Append("'/'");
                else if (ch == '\\') { if (i + 1 < f.Length) { sb.Append('\\').Append(f[i + 1]); i++; } }
                else if (ch == '.' && i + 1 < f.Length && lower[i + 1] == '0') { int j = i + 1; while (j < f.Length && lower[j] == '0') j++; sb.Append('.').Append(new string('f', j - i - 1)); i = j - 1; }
                else sb.Append(f[i]);
            }
            try { return dt.ToString(sb.ToString(), culture); } catch (FormatException) { return dt.ToString(culture); }
        }
    }
}
