// Stand-in for SpreadsheetGear's IRange: a rectangle of cells on one in-memory worksheet with
// values, texts, styles and formats, relative indexers, rows and columns, merge areas, validation,
// comments, hyperlinks and copying.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SpreadsheetGear
{
    public interface IRange
    {
        object Value { get; set; }
        string Text { get; }
        string NumberFormat { get; set; }
        NumberFormatType NumberFormatType { get; }
        IStyle Style { get; set; }
        IFont Font { get; }
        bool Locked { get; set; }
        bool WrapText { get; }
        bool MergeCells { get; }
        IRange MergeArea { get; }

        IRange this[int row, int column] { get; }
        IRange this[int row1, int column1, int row2, int column2] { get; }
        IRange this[string address] { get; }
        IRange Cells { get; }
        IRange Range { get; }
        IRange Offset(int rowOffset, int columnOffset);
        IRange EntireRow { get; }
        IRange EntireColumn { get; }
        IRange EndDown { get; }

        int Row { get; }
        int Column { get; }
        int RowCount { get; }
        int ColumnCount { get; }
        int CellCount { get; }
        string Address { get; }
        string GetAddress(bool rowAbsolute, bool columnAbsolute, ReferenceStyle referenceStyle, bool external, IRange relativeTo);
        IWorksheet Worksheet { get; }
        IName Name { get; }
        bool Hidden { get; set; }
        void AutoFit();

        IValidation Validation { get; }
        bool HasValidation { get; }
        IComment Comment { get; }
        void ClearComments();
        IComment AddComment(string text);
        IHyperlinks Hyperlinks { get; }

        void Copy(IRange destination);
        void Select();
        IRange Intersect(IRange other);
    }

    public enum ReferenceStyle { A1 = 1 }

    internal class CellRange : IRange
    {
        private const int MaxRows = SpreadsheetGear.Worksheet.MaxRows, MaxCols = SpreadsheetGear.Worksheet.MaxCols;
        internal readonly Worksheet sheet;
        internal readonly int r1, c1, r2, c2;

        public CellRange(Worksheet sheet, int r1, int c1, int r2, int c2)
        {
            if (r1 < 0 || c1 < 0 || r2 >= MaxRows || c2 >= MaxCols || r2 < r1 || c2 < c1)
                throw new ArgumentOutOfRangeException("range", "Range out of the sheet: rows " + r1 + ".." + r2 + ", columns " + c1 + ".." + c2);
            this.sheet = sheet; this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2;
        }

        internal bool Contains(int r, int c) => r >= r1 && r <= r2 && c >= c1 && c <= c2;

        /// <summary>Visits each cell; over whole rows/columns only the cells that exist.</summary>
        internal void ForEach(Action<int, int> act)
        {
            if ((long)(r2 - r1 + 1) * (c2 - c1 + 1) > 100000) {
                foreach (long k in sheet.cells.Keys.ToList()) {
                    int r = (int)(k / MaxCols), c = (int)(k % MaxCols);
                    if (Contains(r, c)) act(r, c);
                }
                return;
            }
            for (int r = r1; r <= r2; r++) for (int c = c1; c <= c2; c++) act(r, c);
        }

        internal void Existing(Action<Cell> act) => ForEach((r, c) => { var cell = sheet.GetCell(r, c, false); if (cell != null) act(cell); });
        private Cell TopLeft => sheet.GetCell(r1, c1, false);
        internal Format Effective => (TopLeft?.Fmt ?? new Format()).Over(sheet.CellStyle(TopLeft).fmt).Over(sheet.book.NormalStyle.fmt);
        private void SetFormat(Action<Format> act)
        {
            ForEach((r, c) => { var cell = sheet.GetCell(r, c, true); if (cell.Fmt == null) cell.Fmt = new Format(); act(cell.Fmt); });
        }
        private CellRange At(int r, int c) => new CellRange(sheet, r, c, r, c);

        // values
        public object Value
        {
            get {
                if (r1 == r2 && c1 == c2) return TopLeft?.Value;
                var a = new object[r2 - r1 + 1, c2 - c1 + 1];
                for (int r = r1; r <= r2; r++) for (int c = c1; c <= c2; c++) a[r - r1, c - c1] = sheet.GetCell(r, c, false)?.Value;
                return a;
            }
            set {
                if (value is object[,] a) {
                    for (int r = r1; r <= r2; r++) for (int c = c1; c <= c2; c++)
                        if (r - r1 < a.GetLength(0) && c - c1 < a.GetLength(1)) Put(r, c, a[r - r1, c - c1]);
                    return;
                }
                object v = Normalize(value);
                ForEach((r, c) => Put(r, c, v));
            }
        }

        internal static object Normalize(object v)
        {
            switch (v) {
                case null: return null;
                case string s: return s.Length == 0 ? null : s;
                case double _: case bool _: return v;
                case DateTime dt: return dt.ToOADate();
                case decimal _: case int _: case long _: case float _: case short _: case byte _: case uint _: case ulong _: case sbyte _: case ushort _:
                    return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        private void Put(int r, int c, object v)
        {
            v = Normalize(v);
            var cell = sheet.GetCell(r, c, v != null);
            if (cell != null) cell.Value = v;
        }

        public string Text
        {
            get {
                var v = TopLeft?.Value;
                return v == null ? "" : NumberFormats.Text(v, Effective.NumberFormat, sheet.book.set.culture);
            }
        }

        /// <summary>What the view's editor shows and takes (typed text turns into a number, TRUE/FALSE, date or text).</summary>
        internal string Formula
        {
            get { var v = TopLeft?.Value; return v == null ? "" : v is string s ? s : v is bool b ? (b ? "TRUE" : "FALSE") : Convert.ToString(v, CultureInfo.InvariantCulture); }
            set { Value = NumberFormat == "@" ? value : ParseEntry(value, sheet.book.set.culture); }
        }

        internal static object ParseEntry(string s, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(s)) return null;
            if (s.StartsWith("'")) return s.Substring(1);
            if (s.StartsWith("=")) s = s.Substring(1);
            if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, culture, out double d)) return d;
            if (s.EndsWith("%") && double.TryParse(s.TrimEnd('%'), NumberStyles.Float, culture, out d)) return d / 100;
            if (string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(s, "FALSE", StringComparison.OrdinalIgnoreCase)) return false;
            if (s.IndexOfAny(new[] { '/', '-', ':', '.' }) >= 0 && DateTime.TryParse(s, culture, DateTimeStyles.None, out DateTime dt))
                return s.Contains(":") && s.IndexOfAny(new[] { '/', '-', '.' }) < 0 ? dt.TimeOfDay.TotalDays : dt.ToOADate();
            return s;
        }

        public string NumberFormat { get => Effective.NumberFormat ?? "General"; set => SetFormat(f => f.NumberFormat = value); }
        public NumberFormatType NumberFormatType => NumberFormats.Type(NumberFormat);

        public IStyle Style
        {
            get { return sheet.CellStyle(TopLeft); }
            set {
                var st = (Style)value ?? sheet.book.NormalStyle;
                ForEach((r, c) => { var cell = sheet.GetCell(r, c, true); cell.Style = st; cell.Fmt = null; });
            }
        }

        public IFont Font => new FontAccess(SetFormat, Effective);
        public bool Locked { get => Effective.Locked ?? true; set => SetFormat(f => f.Locked = value); }
        public bool WrapText => Effective.Wrap ?? false;

        public bool MergeCells => sheet.MergeAt(r1, c1) != null;
        public IRange MergeArea { get { var m = sheet.MergeAt(r1, c1); return m == null ? At(r1, c1) : new CellRange(sheet, m[0], m[1], m[2], m[3]); } }
        internal void Merge()
        {
            sheet.merges.RemoveAll(m => m[0] <= r2 && m[2] >= r1 && m[1] <= c2 && m[3] >= c1);
            if (r1 != r2 || c1 != c2) sheet.merges.Add(new[] { r1, c1, r2, c2 });
        }

        // navigation (relative to the top-left cell, negatives allowed)
        public IRange this[int row, int column] => At(r1 + row, c1 + column);
        public IRange this[int row1, int column1, int row2, int column2] => new CellRange(sheet, r1 + row1, c1 + column1, r1 + row2, c1 + column2);
        public IRange this[string address]
        {
            get {
                var rg = sheet.book.Resolve(address, sheet);
                if (rg.sheet != sheet || !SpreadsheetGear.Address.TryParse(address.Split('!').Last(), out _, out _, out _, out _)) return rg;
                return new CellRange(sheet, r1 + rg.r1, c1 + rg.c1, r1 + rg.r2, c1 + rg.c2);
            }
        }
        public IRange Cells => this;
        public IRange Range => this;
        public IRange Offset(int rowOffset, int columnOffset) => new CellRange(sheet, r1 + rowOffset, c1 + columnOffset, r2 + rowOffset, c2 + columnOffset);
        public IRange EntireRow => new CellRange(sheet, r1, 0, r2, MaxCols - 1);
        public IRange EntireColumn => new CellRange(sheet, 0, c1, MaxRows - 1, c2);

        private bool Filled(int r, int c) => sheet.GetCell(r, c, false)?.Value != null;
        /// <summary>Ctrl+Down: the end of the filled block, else the next filled cell, else the last row.</summary>
        public IRange EndDown
        {
            get {
                int r = r1, last = MaxRows - 1;
                if (Filled(r, c1) && Filled(r + 1, c1)) while (r < last && Filled(r + 1, c1)) r++;
                else { int used = sheet.Used()[2]; while (r < last && !Filled(++r, c1)) if (r > used) r = last; }
                return At(r, c1);
            }
        }

        public int Row => r1;
        public int Column => c1;
        public int RowCount => r2 - r1 + 1;
        public int ColumnCount => c2 - c1 + 1;
        public int CellCount => RowCount * ColumnCount;
        public string Address => GetAddress(true, true, ReferenceStyle.A1, false, null);
        /// <summary>
        /// referenceStyle, external and relativeTo are ignored in this stub, so the result is
        /// always a plain A1 address with no sheet prefix; SpreadsheetGear puts the workbook and
        /// sheet in front when external is true.
        /// </summary>
        public string GetAddress(bool rowAbsolute, bool columnAbsolute, ReferenceStyle referenceStyle, bool external, IRange relativeTo)
        {
            string rs = rowAbsolute ? "$" : "", cs = columnAbsolute ? "$" : "";
            Func<int, string> col = c => cs + SpreadsheetGear.Address.Column(c);
            if (IsRows) return rs + (r1 + 1) + ":" + rs + (r2 + 1);
            if (IsCols) return col(c1) + ":" + col(c2);
            return col(c1) + rs + (r1 + 1) + (r1 == r2 && c1 == c2 ? "" : ":" + col(c2) + rs + (r2 + 1));
        }
        internal static string SheetRef(Worksheet ws)
        {
            return ws.name.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.') ? ws.name : "'" + ws.name.Replace("'", "''") + "'";
        }
        public IWorksheet Worksheet => sheet;
        public IName Name
        {
            get {
                foreach (var n in sheet.book.names) {
                    try { if (Equals(n.RefersToRange)) return n; } catch (ArgumentException) { }
                }
                return null;
            }
        }

        // rows and columns
        private bool IsRows => c2 - c1 == MaxCols - 1;
        private bool IsCols => r2 - r1 == MaxRows - 1;
        public bool Hidden
        {
            get {
                if (IsCols) return Enumerable.Range(c1, c2 - c1 + 1).All(sheet.hiddenCols.Contains);
                if (IsRows) return Enumerable.Range(r1, r2 - r1 + 1).All(sheet.hiddenRows.Contains);
                throw new InvalidOperationException("Hidden applies to entire rows or columns.");
            }
            set {
                if (!IsCols && !IsRows) throw new InvalidOperationException("Hidden applies to entire rows or columns.");
                var set = IsCols ? sheet.hiddenCols : sheet.hiddenRows;
                for (int i = IsCols ? c1 : r1; i <= (IsCols ? c2 : r2); i++) if (value) set.Add(i); else set.Remove(i);
            }
        }
        /// <summary>Fits whole columns to their longest text.</summary>
        public void AutoFit()
        {
            if (!IsCols) return;
            for (int c = c1; c <= c2; c++) {
                int cc = c, max = 0;
                foreach (var k in sheet.cells.Keys.Where(k => k % MaxCols == cc)) max = Math.Max(max, At((int)(k / MaxCols), c).Text.Length);
                sheet.colWidths[c] = max == 0 ? SpreadsheetGear.Worksheet.StdWidth : max + 1;
            }
        }

        // validation, comments, hyperlinks
        public IValidation Validation => new Validation(this);
        public bool HasValidation => TopLeft?.Validation != null;
        public IComment Comment => TopLeft?.Comment;
        public void ClearComments() => Existing(c => c.Comment = null);
        public IComment AddComment(string text) => sheet.GetCell(r1, c1, true).Comment = new Comment { text = text };
        public IHyperlinks Hyperlinks => new HyperlinkList(sheet, this);

        // editing
        internal void ClearContents() => Existing(c => c.Value = null);

        public void Copy(IRange destination)
        {
            var d = (CellRange)destination;
            var copies = new List<(int, int, Cell)>();
            ForEach((r, c) => {
                var cell = sheet.GetCell(r, c, false);
                copies.Add((r - r1, c - c1, cell == null ? null : new Cell { Value = cell.Value, Style = cell.Style, Fmt = cell.Fmt?.Copy(), Validation = cell.Validation?.Copy(d.At(d.r1 + r - r1, d.c1 + c - c1)) }));
            });
            foreach (var (dr, dc, cell) in copies) {
                long k = SpreadsheetGear.Worksheet.Key(d.r1 + dr, d.c1 + dc);
                if (cell == null) d.sheet.cells.Remove(k);
                else {
                    if (d.sheet.book != sheet.book && cell.Style != null) cell.Style = d.sheet.book.FindStyle(cell.Style.name);
                    d.sheet.cells[k] = cell;
                }
            }
        }

        public void Select() { sheet.book.active = sheet; sheet.selection = this; sheet.activeCell = At(r1, c1); }
        public IRange Intersect(IRange other)
        {
            var o = (CellRange)other;
            if (o.sheet != sheet || o.r1 > r2 || o.r2 < r1 || o.c1 > c2 || o.c2 < c1) return null;
            return new CellRange(sheet, Math.Max(r1, o.r1), Math.Max(c1, o.c1), Math.Min(r2, o.r2), Math.Min(c2, o.c2));
        }

        public override bool Equals(object obj) => obj is CellRange o && o.sheet == sheet && o.r1 == r1 && o.c1 == c1 && o.r2 == r2 && o.c2 == c2;
        public override int GetHashCode() => r1 * 31 + c1 + r2 * 7 + c2 * 3;
        public override string ToString() => SheetRef(sheet) + "!" + Address;
    }
}
