// Stand-in for SpreadsheetGear's ISheet/IWorksheet: an in-memory worksheet holding cells, their
// formats, row heights and column widths, hidden rows and columns, merged areas, shapes (IShapes),
// hyperlinks, protection, the window info (zoom, gridlines, frozen panes) and page setup.
using System;
using System.Collections.Generic;
using System.Linq;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
    /// <summary>
    /// Keeps an in-memory worksheet. Cells sit in a dictionary keyed by row * 16384 + column and
    /// are created only when asked for. Rows and columns without a stored size fall back to 15
    /// points and 8.43 characters, and hidden ones measure zero. The Worksheet object also serves
    /// as its own window info, panes, pane, page setup and shape collection.
    /// </summary>
    public interface ISheet
    {
        string Name { get; set; }
        SheetVisibility Visible { get; set; }
        IWorkbook Workbook { get; }
        IWorkbookSet WorkbookSet { get; }
        void Select();
        void Protect(string password = null);
        void Unprotect(string password = null);
        void Delete();
    }

    public interface IWorksheet : ISheet
    {
        IRange Cells { get; }
        IRange UsedRange { get; }
        IRange Range { get; }
        bool DisplayAutomaticPageBreaks { get; set; }
        IShapes Shapes { get; }
        IWorksheetWindowInfo WindowInfo { get; }
        IPageSetup PageSetup { get; }
        IHyperlinks Hyperlinks { get; }
    }

    public interface IWorksheetWindowInfo
    {
        int Zoom { get; set; }
        bool DisplayGridlines { get; set; }
        bool DisplayHeadings { get; set; }
        bool FreezePanes { get; set; }
        int SplitRows { get; set; }
        IPanes Panes { get; }
        IShapeRange ShapeSelection { get; }
    }

    public interface IPanes { int Count { get; } IPane this[int index] { get; } }

    /// <summary>A pane; panes share the sheet's scroll position (frozen parts do not scroll).</summary>
    public interface IPane { int ScrollColumn { get; set; } }

    public interface IPageSetup
    {
        /// <summary>
        /// These page setup values are read-only here, whereas SpreadsheetGear's IPageSetup also
        /// lets orientation and margins be set.
        /// </summary>
        PageOrientation Orientation { get; }
        double TopMargin { get; }
        double BottomMargin { get; }
        double FooterMargin { get; }
    }

    public interface IHyperlinks
    {
        int Count { get; }
        IHyperlink this[int index] { get; }
        IHyperlink Add(IRange anchor, string address, string subAddress, string screenTip, string textToDisplay);
    }

    public interface IHyperlink { string SubAddress { get; } void Delete(); }

    internal class Cell
    {
        private object v;
        /// <summary>A formula "=ref": the value read from that cell (the text format's "~").</summary>
        internal Func<object> Link;
        internal object Value { get => Link != null ? Link() : v; set { v = value; Link = null; } }
        internal Style Style;
        internal Format Fmt;
        internal Comment Comment;
        internal Validation Validation;
    }

    internal class Worksheet : IWorksheet, IWorksheetWindowInfo, IPanes, IPane, IPageSetup, IShapes
    {
        internal const int MaxRows = 1048576, MaxCols = 16384;
        /// <summary>Default row height in points and column width in characters.</summary>
        internal const double StdHeight = 15, StdWidth = 8.43;
        internal readonly Workbook book;
        internal string name;
        internal SheetVisibility visible = SheetVisibility.Visible;
        internal bool isProtected;
        internal string password = "";
        internal readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        internal readonly Dictionary<int, double> rowHeights = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> colWidths = new Dictionary<int, double>();
        internal readonly HashSet<int> hiddenRows = new HashSet<int>(), hiddenCols = new HashSet<int>();
        internal readonly List<int[]> merges = new List<int[]>();
        internal readonly List<Hyperlink> links = new List<Hyperlink>();
        internal readonly List<Shape> shapes = new List<Shape>();
        internal CellRange selection, activeCell;
        internal Shape selectedShape;

        public Worksheet(Workbook book, string name) { this.book = book; this.name = name; }

        internal static long Key(int r, int c) => (long)r * MaxCols + c;
        internal Cell GetCell(int r, int c, bool create)
        {
            long k = Key(r, c);
            if (cells.TryGetValue(k, out Cell cell) || !create) return cell;
            return cells[k] = new Cell();
        }
        internal Style CellStyle(Cell cell) => cell?.Style ?? book.NormalStyle;

        /// <summary>Row height in points.</summary>
        internal double RowHeight(int r) => hiddenRows.Contains(r) ? 0 : rowHeights.TryGetValue(r, out double h) ? h : StdHeight;
        /// <summary>Column width in points (characters * 7 px * 0.75 + padding).</summary>
        internal double ColWidth(int c) => hiddenCols.Contains(c) ? 0 : Math.Round((colWidths.TryGetValue(c, out double w) ? w : StdWidth) * 7 + 5) * 0.75;
        internal double RowTop(int r) { double y = 0; for (int i = 0; i < r; i++) y += RowHeight(i); return y; }
        internal double ColLeft(int c) { double x = 0; for (int i = 0; i < c; i++) x += ColWidth(i); return x; }
        internal int RowAt(double y) { int r = 0; double t = 0; while (r < MaxRows - 1) { t += RowHeight(r); if (t > y) break; r++; } return r; }
        internal int ColAt(double x) { int c = 0; double t = 0; while (c < MaxCols - 1) { t += ColWidth(c); if (t > x) break; c++; } return c; }

        internal int[] MergeAt(int r, int c) { return merges.FirstOrDefault(m => r >= m[0] && r <= m[2] && c >= m[1] && c <= m[3]); }

        internal int[] Used()
        {
            int r1 = int.MaxValue, c1 = int.MaxValue, r2 = -1, c2 = -1;
            foreach (var k in cells.Keys) {
                int r = (int)(k / MaxCols), c = (int)(k % MaxCols);
                r1 = Math.Min(r1, r); c1 = Math.Min(c1, c); r2 = Math.Max(r2, r); c2 = Math.Max(c2, c);
            }
            return r2 < 0 ? new[] { 0, 0, 0, 0 } : new[] { r1, c1, r2, c2 };
        }

        // ISheet
        public string Name { get => name; set => name = value; }
        public SheetVisibility Visible { get => visible; set => visible = value; }
        public IWorkbook Workbook => book;
        public IWorkbookSet WorkbookSet => book.set;
        public void Select() => book.active = this;
        public void Protect(string pw = null) { isProtected = true; password = pw ?? ""; }
        public void Unprotect(string pw = null)
        {
            if (isProtected && (pw ?? "") != password) throw new InvalidOperationException("The password is not correct.");
            isProtected = false;
        }
        public void Delete()
        {
            book.sheets.Remove(this);
            if (book.active == this) book.active = book.sheets.FirstOrDefault();
        }

        // IWorksheet
        public IRange Cells => new CellRange(this, 0, 0, MaxRows - 1, MaxCols - 1);
        public IRange Range => Cells;
        public bool DisplayAutomaticPageBreaks { get; set; }
        public IRange UsedRange { get { var u = Used(); return new CellRange(this, u[0], u[1], u[2], u[3]); } }
        public IShapes Shapes => this;
        internal Shape FindShape(string n) { return shapes.FirstOrDefault(s => string.Equals(s.name, n, StringComparison.OrdinalIgnoreCase)); }
        public IShape this[string n] => FindShape(n) ?? throw new ArgumentException("No shape '" + n + "' on sheet '" + name + "'");
        public System.Collections.IEnumerator GetEnumerator() => shapes.ToList().GetEnumerator();
        public IWorksheetWindowInfo WindowInfo => this;
        public IPageSetup PageSetup => this;
        public IHyperlinks Hyperlinks => new HyperlinkList(this, null);

        // IWorksheetWindowInfo, IPanes, IPane
        public int Zoom { get; set; } = 100;
        public bool DisplayGridlines { get; set; } = true;
        public bool DisplayHeadings { get; set; } = true;
        public bool FreezePanes { get; set; }
        public int SplitRows { get; set; }
        public int SplitColumns { get; set; }
        public int ScrollRow { get; set; }
        public int ScrollColumn { get; set; }
        public IPanes Panes => this;
        public int Count => FreezePanes && (SplitRows > 0 || SplitColumns > 0) ? (SplitRows > 0 && SplitColumns > 0 ? 4 : 2) : 1;
        public IPane this[int index] { get { if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException("index"); return this; } }
        public IShapeRange ShapeSelection => selectedShape;

        // IPageSetup
        public PageOrientation Orientation => PageOrientation.Portrait;
        /// <summary>
        /// Fixed margins in points that no setting can change here; SpreadsheetGear reports the
        /// sheet's own, changeable margins.
        /// </summary>
        public double TopMargin => 54;
        public double BottomMargin => 54;
        public double FooterMargin => 21.6;
    }

    internal class Hyperlink : IHyperlink
    {
        internal Worksheet sheet;
        internal int row, col;
        internal string address, text;
        public string SubAddress { get; set; }
        public void Delete() => sheet.links.Remove(this);
    }

    internal class HyperlinkList : IHyperlinks
    {
        private readonly Worksheet sheet;
        private readonly CellRange within;
        public HyperlinkList(Worksheet sheet, CellRange within) { this.sheet = sheet; this.within = within; }
        private List<Hyperlink> Items { get { return sheet.links.Where(h => within == null || within.Contains(h.row, h.col)).ToList(); } }
        public int Count => Items.Count;
        public IHyperlink this[int index] => Items[index];
        public IHyperlink Add(IRange anchor, string address, string subAddress, string screenTip, string textToDisplay)
        {
            var a = (CellRange)anchor;
            sheet.links.RemoveAll(h => h.row == a.r1 && h.col == a.c1);
            var h = new Hyperlink { sheet = sheet, row = a.r1, col = a.c1, address = address, SubAddress = subAddress, text = textToDisplay };
            sheet.links.Add(h);
            if (!string.IsNullOrEmpty(textToDisplay)) sheet.GetCell(a.r1, a.c1, true).Value = textToDisplay;
            return h;
        }
    }
}
