// Stand-in for SpreadsheetGear's IRange: a rectangle of cells on one in-memory worksheet with
// values, texts, styles and formats, relative indexers (Cells, Range, Offset), rows and columns,
// merge areas, validation, comments, hyperlinks, copying and clearing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SpreadsheetGear
{
    public interface IRange : System.Collections.IEnumerable
    {
        object Value { get; set; }
        string Text { get; }
        string Formula { get; set; }
        string NumberFormat { get; set; }
        NumberFormatType NumberFormatType { get; }
        IStyle Style { get; set; }
        IFont Font { get; }
        IInterior Interior { get; }
        bool Locked { get; set; }
        bool WrapText { get; set; }
        HAlign HorizontalAlignment { get; set; }
        VAlign VerticalAlignment { get; set; }
        bool MergeCells { get; set; }
        IRange MergeArea { get; }
        void Merge();
        void UnMerge();

        IRange this[int row, int column] { get; }
        IRange this[int row1, int column1, int row2, int column2] { get; }
        IRange this[string address] { get; }
        IRange Cells { get; }
        IRange Range { get; }
        IRange Offset(int rowOffset, int columnOffset);
        IRange Resize(int rows, int columns);
        IRange EntireRow { get; }
        IRange EntireColumn { get; }
        IRange Rows { get; }
        IRange Columns { get; }
        IRange EndDown { get; }
        IRange EndUp { get; }
        IRange EndLeft { get; }
        IRange EndRight { get; }
        IRange CurrentRegion { get; }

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
        double RowHeight { get; set; }
        double ColumnWidth { get; set; }
        double Left { get; }
        double Top { get; }
        double Width { get; }
        double Height { get; }
        void AutoFit();

        IValidation Validation { get; }
        bool HasValidation { get; }
        IComment Comment { get; }
        IComment AddComment(string text);
        void ClearComments();
        IHyperlinks Hyperlinks { get; }

        void Clear();
        void ClearContents();
        void ClearFormats();
        void Copy(IRange destination);
        void Insert(InsertShiftDirection shift);
        void Delete(DeleteShiftDirection shift);
        void Select();
        void Activate();
        IRange Intersect(IRange other);
    }

    public enum ReferenceStyle { A1 = 1, R1C1 = -4150 }
    public enum InsertShiftDirection { Down = -4121, Right = -4161 }
    public enum DeleteShiftDirection { Up = -4162, Left = -4159 }

    internal class CellRange : IRange
    {
        internal readonly Worksheet sheet;
        internal readonly int r1, c1, r2, c2;

        public CellRange(Worksheet sheet, int r1, int c1, int r2, int c2)
        {
            if (r1 < 0 || c1 < 0 || r2 >= SpreadsheetGear.Worksheet.MaxRows || c2 >= SpreadsheetGear.Worksheet.MaxCols || r2 < r1 || c2 < c1)
                throw new ArgumentOutOfRangeException("range", "Range out of the sheet: rows " + r1 + ".." + r2 + ", columns " + c1 + ".." + c2);
            this.sheet = sheet; this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2;
        }

        internal bool Contains(int r, int c) { return r >= r1 && r <= r2 && c >= c1 && c <= c2; }
        private bool Whole { get { return r2 - r1 >= SpreadsheetGear.Worksheet.MaxRows - 1 || c2 - c1 >= SpreadsheetGear.Worksheet.MaxCols - 1; } }

        /// <summary>Visits each cell; over whole rows/columns only the cells that exist.</summary>
        internal void ForEach(Action<int, int> act)
        {
            if ((long)(r2 - r1 + 1) * (c2 - c1 + 1) > 100000) {
                foreach (long k in sheet.cells.Keys.ToList()) {
                    int r = (int)(k / SpreadsheetGear.Worksheet.MaxCols), c = (int)(k % SpreadsheetGear.Worksheet.MaxCols);
                    if (Contains(r, c)) act(r, c);
                }
                return;
            }
            for (int r = r1; r <= r2; r++) for (int c = c1; c <= c2; c++) act(r, c);
        }

        private Cell TopLeft { get { return sheet.GetCell(r1, c1, false); } }
        internal Format Effective(int r, int c)
        {
            var cell = sheet.GetCell(r, c, false);
            var f = cell?.Fmt ?? new Format();
            return f.Over(sheet.CellStyle(cell).fmt).Over(sheet.book.NormalStyle.fmt);
        }
        private void SetFormat(Action<Format> act)
        {
            ForEach((r, c) => { var cell = sheet.GetCell(r, c, true); if (cell.Fmt == null) cell.Fmt = new Format(); act(cell.Fmt); });
        }
        private void CheckProtect()
        {
            // the real control refuses only the user's edits; the API may write to protected sheets
        }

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
                case double d: return d;
                case bool b: return b;
                case DateTime dt: return dt.ToOADate();
                case decimal m: return (double)m;
                case int _: case long _: case float _: case short _: case byte _: case uint _: case ulong _: case sbyte _: case ushort _:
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
                var cell = TopLeft;
                if (cell?.Value == null) return "";
                return NumberFormats.Text(cell.Value, Effective(r1, c1).NumberFormat, sheet.book.set.Culture);
            }
        }

        public string Formula
        {
            get { var v = TopLeft?.Value; return v == null ? "" : v is string s ? s : v is bool b ? (b ? "TRUE" : "FALSE") : Convert.ToString(v, CultureInfo.InvariantCulture); }
            set { Value = ParseEntry(value, sheet.book.set.Culture); }
        }

        /// <summary>Turns what a user types into a cell value (number, TRUE/FALSE, date, text).</summary>
        internal static object ParseEntry(string s, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(s)) return null;
            if (s.StartsWith("'")) return s.Substring(1);
            if (s.StartsWith("=")) s = s.Substring(1);
            if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, culture, out double d)) return d;
            if (s.EndsWith("%") && double.TryParse(s.TrimEnd('%'), NumberStyles.Float, culture, out d)) return d / 100;
            if (string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(s, "FALSE", StringComparison.OrdinalIgnoreCase)) return false;
            if ((s.Contains("/") || s.Contains("-") || s.Contains(":") || s.Contains(".")) && DateTime.TryParse(s, culture, DateTimeStyles.None, out DateTime dt)) {
                if (s.Contains(":") && !s.Contains("/") && !s.Contains("-") && !s.Contains(".")) return dt.TimeOfDay.TotalDays;
                return dt.ToOADate();
            }
            return s;
        }

        public string NumberFormat { get { return Effective(r1, c1).NumberFormat ?? "General"; } set { SetFormat(f => f.NumberFormat = value); } }
        public NumberFormatType NumberFormatType { get { return NumberFormats.Type(NumberFormat); } }

        public IStyle Style
        {
            get { return sheet.CellStyle(TopLeft); }
            set {
                var st = (Style)value ?? sheet.book.NormalStyle;
                ForEach((r, c) => { var cell = sheet.GetCell(r, c, true); cell.Style = st; cell.Fmt = null; });
            }
        }

        public IFont Font { get { return new FontAccess(SetFormat, Effective(r1, c1)); } }
        public IInterior Interior { get { return new InteriorAccess(SetFormat, Effective(r1, c1)); } }
        public bool Locked { get { return Effective(r1, c1).Locked ?? true; } set { SetFormat(f => f.Locked = value); } }
        public bool WrapText { get { return Effective(r1, c1).Wrap ?? false; } set { SetFormat(f => f.Wrap = value); } }
        public HAlign HorizontalAlignment { get { return Effective(r1, c1).HAlign ?? HAlign.General; } set { SetFormat(f => f.HAlign = value); } }
        public VAlign VerticalAlignment { get { return Effective(r1, c1).VAlign ?? VAlign.Bottom; } set { SetFormat(f => f.VAlign = value); } }

        public bool MergeCells
        {
            get { return sheet.MergeAt(r1, c1) != null; }
            set { if (value) Merge(); else UnMerge(); }
        }
        public IRange MergeArea
        {
            get { var m = sheet.MergeAt(r1, c1); return m == null ? new CellRange(sheet, r1, c1, r1, c1) : new CellRange(sheet, m[0], m[1], m[2], m[3]); }
        }
        public void Merge()
        {
            UnMerge();
            if (r1 != r2 || c1 != c2) sheet.merges.Add(new[] { r1, c1, r2, c2 });
        }
        public void UnMerge() { sheet.merges.RemoveAll(m => m[0] <= r2 && m[2] >= r1 && m[1] <= c2 && m[3] >= c1); }

        // navigation (relative to the top-left cell, negatives allowed)
        public IRange this[int row, int column] { get { return new CellRange(sheet, r1 + row, c1 + column, r1 + row, c1 + column); } }
        public IRange this[int row1, int column1, int row2, int column2] { get { return new CellRange(sheet, r1 + row1, c1 + column1, r1 + row2, c1 + column2); } }
        public IRange this[string address]
        {
            get {
                var rg = sheet.book.Resolve(address, sheet);
                if (rg.sheet != sheet || !SpreadsheetGear.Address.TryParse(address.Split('!').Last(), out _, out _, out _, out _)) return rg;
                return new CellRange(sheet, r1 + rg.r1, c1 + rg.c1, r1 + rg.r2, c1 + rg.c2);
            }
        }
        public IRange Cells { get { return this; } }
        public IRange Range { get { return this; } }
        public IRange Offset(int rowOffset, int columnOffset) { return new CellRange(sheet, r1 + rowOffset, c1 + columnOffset, r2 + rowOffset, c2 + columnOffset); }
        public IRange Resize(int rows, int columns) { return new CellRange(sheet, r1, c1, r1 + rows - 1, c1 + columns - 1); }
        public IRange EntireRow { get { return new CellRange(sheet, r1, 0, r2, SpreadsheetGear.Worksheet.MaxCols - 1); } }
        public IRange EntireColumn { get { return new CellRange(sheet, 0, c1, SpreadsheetGear.Worksheet.MaxRows - 1, c2); } }
        public IRange Rows { get { return this; } }
        public IRange Columns { get { return this; } }

        private bool Filled(int r, int c) { return sheet.GetCell(r, c, false)?.Value != null; }
        private IRange End(int dr, int dc)
        {
            int r = r1, c = c1;
            bool inBlock = Filled(r, c) && Filled(r + dr < 0 ? r : r + dr, c + dc < 0 ? c : c + dc);
            while (true) {
                int nr = r + dr, nc = c + dc;
                if (nr < 0 || nc < 0 || nr >= SpreadsheetGear.Worksheet.MaxRows || nc >= SpreadsheetGear.Worksheet.MaxCols) break;
                if (inBlock) { if (!Filled(nr, nc)) break; r = nr; c = nc; }
                else {
                    r = nr; c = nc;
                    if (Filled(r, c)) break;
                    if (dr > 0 && r > sheet.Used()[2]) { r = SpreadsheetGear.Worksheet.MaxRows - 1; break; }
                    if (dc > 0 && c > sheet.Used()[3]) { c = SpreadsheetGear.Worksheet.MaxCols - 1; break; }
                }
            }
            return new CellRange(sheet, r, c, r, c);
        }
        public IRange EndDown { get { return End(1, 0); } }
        public IRange EndUp { get { return End(-1, 0); } }
        public IRange EndLeft { get { return End(0, -1); } }
        public IRange EndRight { get { return End(0, 1); } }
        public IRange CurrentRegion
        {
            get {
                int a = r1, b = c1, cc = r2, d = c2;
                while (a > 0 && Enumerable.Range(b, d - b + 1).Any(x => Filled(a - 1, x))) a--;
                while (Enumerable.Range(b, d - b + 1).Any(x => Filled(cc + 1, x))) cc++;
                while (b > 0 && Enumerable.Range(a, cc - a + 1).Any(x => Filled(x, b - 1))) b--;
                while (Enumerable.Range(a, cc - a + 1).Any(x => Filled(x, d + 1))) d++;
                return new CellRange(sheet, a, b, cc, d);
            }
        }

        public int Row { get { return r1; } }
        public int Column { get { return c1; } }
        public int RowCount { get { return r2 - r1 + 1; } }
        public int ColumnCount { get { return c2 - c1 + 1; } }
        public int CellCount { get { return RowCount * ColumnCount; } }
        public string Address { get { return GetAddress(true, true, ReferenceStyle.A1, false, null); } }
        public string GetAddress(bool rowAbsolute, bool columnAbsolute, ReferenceStyle referenceStyle, bool external, IRange relativeTo)
        {
            string a;
            if (c2 - c1 == SpreadsheetGear.Worksheet.MaxCols - 1) a = (rowAbsolute ? "$" : "") + (r1 + 1) + ":" + (rowAbsolute ? "$" : "") + (r2 + 1);
            else if (r2 - r1 == SpreadsheetGear.Worksheet.MaxRows - 1) a = (columnAbsolute ? "$" : "") + SpreadsheetGear.Address.Column(c1) + ":" + (columnAbsolute ? "$" : "") + SpreadsheetGear.Address.Column(c2);
            else {
                Func<int, int, string> one = (r, c) => (columnAbsolute ? "$" : "") + SpreadsheetGear.Address.Column(c) + (rowAbsolute ? "$" : "") + (r + 1);
                a = one(r1, c1) + (r1 == r2 && c1 == c2 ? "" : ":" + one(r2, c2));
            }
            return external ? "[" + sheet.book.name + "]" + SheetRef(sheet) + "!" + a : a;
        }
        internal static string SheetRef(Worksheet ws)
        {
            return ws.name.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.') ? ws.name : "'" + ws.name.Replace("'", "''") + "'";
        }
        public IWorksheet Worksheet { get { return sheet; } }
        public IName Name
        {
            get {
                foreach (var n in sheet.names.Concat(sheet.book.names)) {
                    try { if (Equals(n.RefersToRange)) return n; } catch (ArgumentException) { }
                }
                return null;
            }
        }

        // rows and columns
        private bool IsRows { get { return c2 - c1 == SpreadsheetGear.Worksheet.MaxCols - 1; } }
        private bool IsCols { get { return r2 - r1 == SpreadsheetGear.Worksheet.MaxRows - 1; } }
        public bool Hidden
        {
            get {
                if (IsCols) return Enumerable.Range(c1, c2 - c1 + 1).All(c => sheet.hiddenCols.Contains(c));
                if (IsRows) return Enumerable.Range(r1, r2 - r1 + 1).All(r => sheet.hiddenRows.Contains(r));
                throw new InvalidOperationException("Hidden applies to entire rows or columns.");
            }
            set {
                if (IsCols) { for (int c = c1; c <= c2; c++) if (value) sheet.hiddenCols.Add(c); else sheet.hiddenCols.Remove(c); }
                else if (IsRows) { for (int r = r1; r <= r2; r++) if (value) sheet.hiddenRows.Add(r); else sheet.hiddenRows.Remove(r); }
                else throw new InvalidOperationException("Hidden applies to entire rows or columns.");
            }
        }
        public double RowHeight
        {
            get { return sheet.rowHeights.TryGetValue(r1, out double h) ? h : sheet.standardHeight; }
            set { for (int r = r1; r <= r2; r++) sheet.rowHeights[r] = value; }
        }
        public double ColumnWidth
        {
            get { return sheet.colWidths.TryGetValue(c1, out double w) ? w : sheet.standardWidth; }
            set { for (int c = c1; c <= c2; c++) sheet.colWidths[c] = value; }
        }
        public double Left { get { return sheet.ColLeft(c1); } }
        public double Top { get { return sheet.RowTop(r1); } }
        public double Width { get { return IsRows ? double.MaxValue : Enumerable.Range(c1, c2 - c1 + 1).Sum(c => sheet.ColWidth(c)); } }
        public double Height { get { return IsCols ? double.MaxValue : Enumerable.Range(r1, r2 - r1 + 1).Sum(r => sheet.RowHeight(r)); } }
        public void AutoFit()
        {
            if (IsCols) {
                for (int c = c1; c <= c2; c++) {
                    int cc = c, max = 0;
                    foreach (var k in sheet.cells.Keys.Where(k => k % SpreadsheetGear.Worksheet.MaxCols == cc))
                        max = Math.Max(max, new CellRange(sheet, (int)(k / SpreadsheetGear.Worksheet.MaxCols), c, (int)(k / SpreadsheetGear.Worksheet.MaxCols), c).Text.Length);
                    sheet.colWidths[c] = max == 0 ? sheet.standardWidth : max + 1;
                }
            }
            else if (IsRows) { for (int r = r1; r <= r2; r++) sheet.rowHeights.Remove(r); }
        }

        // validation, comments, hyperlinks
        public IValidation Validation { get { return new Validation(this); } }
        public bool HasValidation { get { return TopLeft?.Validation != null; } }
        public IComment Comment { get { return TopLeft?.Comment; } }
        public IComment AddComment(string text)
        {
            var cm = new Comment { text = text, range = new CellRange(sheet, r1, c1, r1, c1) };
            sheet.GetCell(r1, c1, true).Comment = cm;
            return cm;
        }
        public void ClearComments() { ForEach((r, c) => { var cell = sheet.GetCell(r, c, false); if (cell != null) cell.Comment = null; }); }
        public IHyperlinks Hyperlinks { get { return new HyperlinkList(sheet, this); } }

        // editing
        public void Clear() { ForEach((r, c) => sheet.cells.Remove(SpreadsheetGear.Worksheet.Key(r, c))); sheet.links.RemoveAll(h => Contains(h.row, h.col)); }
        public void ClearContents() { ForEach((r, c) => { var cell = sheet.GetCell(r, c, false); if (cell != null) cell.Value = null; }); }
        public void ClearFormats() { ForEach((r, c) => { var cell = sheet.GetCell(r, c, false); if (cell != null) { cell.Fmt = null; cell.Style = null; } }); }

        public void Copy(IRange destination)
        {
            var d = (CellRange)destination;
            var copies = new List<(int, int, Cell)>();
            ForEach((r, c) => {
                var cell = sheet.GetCell(r, c, false);
                copies.Add((r - r1, c - c1, cell == null ? null : new Cell { Value = cell.Value, Style = cell.Style, Fmt = cell.Fmt?.Copy(), Validation = cell.Validation }));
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

        private void Shift(bool rows, int at, int count, int lo, int hi)
        {
            // moves the cells at or after 'at' (rows or columns) by count, within lo..hi of the other axis
            var moved = new List<KeyValuePair<long, Cell>>();
            foreach (var kv in sheet.cells.ToList()) {
                int r = (int)(kv.Key / SpreadsheetGear.Worksheet.MaxCols), c = (int)(kv.Key % SpreadsheetGear.Worksheet.MaxCols);
                int main = rows ? r : c, other = rows ? c : r;
                if (other < lo || other > hi || main < at) continue;
                sheet.cells.Remove(kv.Key);
                if (count < 0 && main < at - count) continue;
                int nm = main + count;
                moved.Add(new KeyValuePair<long, Cell>(rows ? SpreadsheetGear.Worksheet.Key(nm, c) : SpreadsheetGear.Worksheet.Key(r, nm), kv.Value));
            }
            foreach (var kv in moved) sheet.cells[kv.Key] = kv.Value;
            if (rows && lo == 0 && hi == SpreadsheetGear.Worksheet.MaxCols - 1) {
                var hid = sheet.hiddenRows.ToList(); sheet.hiddenRows.Clear();
                foreach (int r in hid) { if (r < at) sheet.hiddenRows.Add(r); else if (count > 0 || r >= at - count) sheet.hiddenRows.Add(r + count); }
                var hs = sheet.rowHeights.ToList(); sheet.rowHeights.Clear();
                foreach (var kv in hs) { if (kv.Key < at) sheet.rowHeights[kv.Key] = kv.Value; else if (count > 0 || kv.Key >= at - count) sheet.rowHeights[kv.Key + count] = kv.Value; }
            }
        }
        public void Insert(InsertShiftDirection shift)
        {
            if (shift == InsertShiftDirection.Down) Shift(true, r1, RowCount, c1, c2);
            else Shift(false, c1, ColumnCount, r1, r2);
        }
        public void Delete(DeleteShiftDirection shift)
        {
            if (shift == DeleteShiftDirection.Up) Shift(true, r2 + 1, -RowCount, c1, c2);
            else Shift(false, c2 + 1, -ColumnCount, r1, r2);
        }

        public void Select() { sheet.book.active = sheet; sheet.selection = this; sheet.activeCell = this[0, 0] as CellRange; }
        public void Activate() { sheet.book.active = sheet; sheet.activeCell = this[0, 0] as CellRange; }
        public IRange Intersect(IRange other)
        {
            var o = (CellRange)other;
            if (o.sheet != sheet || o.r1 > r2 || o.r2 < r1 || o.c1 > c2 || o.c2 < c1) return null;
            return new CellRange(sheet, Math.Max(r1, o.r1), Math.Max(c1, o.c1), Math.Min(r2, o.r2), Math.Min(c2, o.c2));
        }

        public IEnumerator<IRange> GetItems()
        {
            for (int r = r1; r <= r2; r++) for (int c = c1; c <= c2; c++) yield return new CellRange(sheet, r, c, r, c);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetItems(); }

        public override bool Equals(object obj) { return obj is CellRange o && o.sheet == sheet && o.r1 == r1 && o.c1 == c1 && o.r2 == r2 && o.c2 == c2; }
        public override int GetHashCode() { return r1 * 31 + c1 + r2 * 7 + c2 * 3; }
        public override string ToString() { return SheetRef(sheet) + "!" + Address; }
    }
}
