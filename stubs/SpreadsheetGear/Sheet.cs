// Stand-in for SpreadsheetGear's ISheet/IWorksheet: an in-memory worksheet holding cells, their
// formats, row heights and column widths, hidden rows and columns, merged areas, sheet-scoped names,
// shapes, hyperlinks, protection, the window info (zoom, gridlines, frozen panes) and page setup.
using System;
using System.Collections.Generic;
using System.Linq;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
    public interface ISheet
    {
        string Name { get; set; }
        SheetVisibility Visible { get; set; }
        IWorkbook Workbook { get; }
        IWorkbookSet WorkbookSet { get; }
        int Index { get; }
        bool ProtectContents { get; }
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
        INames Names { get; }
        double StandardHeight { get; }
        double StandardWidth { get; set; }
    }

    public interface IWorksheetWindowInfo
    {
        int Zoom { get; set; }
        bool DisplayGridlines { get; set; }
        bool DisplayHeadings { get; set; }
        bool DisplayHorizontalScrollBar { get; set; }
        bool DisplayVerticalScrollBar { get; set; }
        bool FreezePanes { get; set; }
        int SplitRows { get; set; }
        int SplitColumns { get; set; }
        int ScrollRow { get; set; }
        int ScrollColumn { get; set; }
        IPanes Panes { get; }
        IShapeRange ShapeSelection { get; set; }
    }

    public interface IPanes
    {
        int Count { get; }
        IPane this[int index] { get; }
    }

    public interface IPane
    {
        int ScrollRow { get; set; }
        int ScrollColumn { get; set; }
    }

    internal class Pane : IPane
    {
        // panes share the sheet's scroll position: frozen parts do not scroll
        private readonly Worksheet ws;
        public Pane(Worksheet ws) { this.ws = ws; }
        public int ScrollRow { get { return ws.ScrollRow; } set { ws.ScrollRow = value; } }
        public int ScrollColumn { get { return ws.ScrollColumn; } set { ws.ScrollColumn = value; } }
    }

    public interface IPageSetup
    {
        PageOrientation Orientation { get; set; }
        double TopMargin { get; set; }
        double BottomMargin { get; set; }
        double LeftMargin { get; set; }
        double RightMargin { get; set; }
        double HeaderMargin { get; set; }
        double FooterMargin { get; set; }
    }

    public interface IHyperlinks
    {
        int Count { get; }
        IHyperlink this[int index] { get; }
        IHyperlink Add(IRange anchor, string address, string subAddress, string screenTip, string textToDisplay);
    }

    public interface IHyperlink
    {
        string Address { get; set; }
        string SubAddress { get; set; }
        string ScreenTip { get; set; }
        string TextToDisplay { get; set; }
        IRange Range { get; }
        void Delete();
    }

    internal class Cell
    {
        internal object Value;
        internal Style Style;
        internal Format Fmt;
        internal Comment Comment;
        internal Validation Validation;
    }

    internal class Worksheet : IWorksheet, IWorksheetWindowInfo, IPanes, IPageSetup, INames
    {
        internal const int MaxRows = 1048576, MaxCols = 16384;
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
        internal readonly List<DefinedName> names = new List<DefinedName>();
        internal readonly List<Hyperlink> links = new List<Hyperlink>();
        internal readonly ShapeList shapes;
        internal double standardHeight = 15, standardWidth = 8.43;
        internal CellRange selection, activeCell;

        public Worksheet(Workbook book, string name) { this.book = book; this.name = name; shapes = new ShapeList(this); }

        internal static long Key(int r, int c) { return (long)r * MaxCols + c; }
        internal Cell GetCell(int r, int c, bool create)
        {
            long k = Key(r, c);
            if (cells.TryGetValue(k, out Cell cell) || !create) return cell;
            cell = new Cell();
            cells[k] = cell;
            return cell;
        }
        internal Style CellStyle(Cell cell) { return cell?.Style ?? book.NormalStyle; }

        /// <summary>Row height in points.</summary>
        internal double RowHeight(int r) { return hiddenRows.Contains(r) ? 0 : rowHeights.TryGetValue(r, out double h) ? h : standardHeight; }
        /// <summary>Column width in points (characters * 7 px * 0.75 + padding).</summary>
        internal double ColWidth(int c) { return hiddenCols.Contains(c) ? 0 : CharsToPoints(colWidths.TryGetValue(c, out double w) ? w : standardWidth); }
        internal static double CharsToPoints(double chars) { return Math.Round(chars * 7 + 5) * 0.75; }
        internal double RowTop(int r) { double y = 0; for (int i = 0; i < r; i++) y += RowHeight(i); return y; }
        internal double ColLeft(int c) { double x = 0; for (int i = 0; i < c; i++) x += ColWidth(i); return x; }
        internal int RowAt(double y) { int r = 0; double t = 0; while (r < MaxRows - 1) { t += RowHeight(r); if (t > y) break; r++; } return r; }
        internal int ColAt(double x) { int c = 0; double t = 0; while (c < MaxCols - 1) { t += ColWidth(c); if (t > x) break; c++; } return c; }

        internal int[] MergeAt(int r, int c) { return merges.FirstOrDefault(m => r >= m[0] && r <= m[2] && c >= m[1] && c <= m[3]); }

        internal int[] Used()
        {
            int r1 = int.MaxValue, c1 = int.MaxValue, r2 = -1, c2 = -1;
            foreach (var kv in cells) {
                int r = (int)(kv.Key / MaxCols), c = (int)(kv.Key % MaxCols);
                r1 = Math.Min(r1, r); c1 = Math.Min(c1, c); r2 = Math.Max(r2, r); c2 = Math.Max(c2, c);
            }
            return r2 < 0 ? new[] { 0, 0, 0, 0 } : new[] { r1, c1, r2, c2 };
        }

        // ISheet
        public string Name { get { return name; } set { name = value; } }
        public SheetVisibility Visible { get { return visible; } set { visible = value; } }
        public IWorkbook Workbook { get { return book; } }
        public IWorkbookSet WorkbookSet { get { return book.set; } }
        public int Index { get { return book.sheets.IndexOf(this); } }
        public bool ProtectContents { get { return isProtected; } }
        public void Select() { book.active = this; }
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
        public IRange Cells { get { return new CellRange(this, 0, 0, MaxRows - 1, MaxCols - 1); } }
        public IRange Range { get { return Cells; } }
        public bool DisplayAutomaticPageBreaks { get; set; }
        public IRange UsedRange { get { var u = Used(); return new CellRange(this, u[0], u[1], u[2], u[3]); } }
        public IShapes Shapes { get { return shapes; } }
        public IWorksheetWindowInfo WindowInfo { get { return this; } }
        public IPageSetup PageSetup { get { return this; } }
        public IHyperlinks Hyperlinks { get { return new HyperlinkList(this, null); } }
        public INames Names { get { return this; } }
        public double StandardHeight { get { return standardHeight; } }
        public double StandardWidth { get { return standardWidth; } set { standardWidth = value; } }

        // IWorksheetWindowInfo
        public int Zoom { get; set; } = 100;
        public bool DisplayGridlines { get; set; } = true;
        public bool DisplayHeadings { get; set; } = true;
        public bool DisplayHorizontalScrollBar { get; set; } = true;
        public bool DisplayVerticalScrollBar { get; set; } = true;
        public bool FreezePanes { get; set; }
        public int SplitRows { get; set; }
        public int SplitColumns { get; set; }
        public int ScrollRow { get; set; }
        public int ScrollColumn { get; set; }
        public IPanes Panes { get { return this; } }
        int IPanes.Count { get { return FreezePanes && (SplitRows > 0 || SplitColumns > 0) ? (SplitRows > 0 && SplitColumns > 0 ? 4 : 2) : 1; } }
        IPane IPanes.this[int index] { get { if (index < 0 || index >= ((IPanes)this).Count) throw new ArgumentOutOfRangeException("index"); return new Pane(this); } }
        public IShapeRange ShapeSelection { get; set; }

        // IPageSetup
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;
        public double TopMargin { get; set; } = 54;
        public double BottomMargin { get; set; } = 54;
        public double LeftMargin { get; set; } = 50.4;
        public double RightMargin { get; set; } = 50.4;
        public double HeaderMargin { get; set; } = 21.6;
        public double FooterMargin { get; set; } = 21.6;

        // INames (sheet scope)
        int INames.Count { get { return names.Count; } }
        IName INames.this[int index] { get { return names[index]; } }
        IName INames.this[string n] { get { return names.FirstOrDefault(x => string.Equals(x.name, n, StringComparison.OrdinalIgnoreCase)); } }
        IName INames.Add(string n, string refersTo) { return DefinedName.Add(names, book, this, n, refersTo); }
        IEnumerator<IName> IEnumerable<IName>.GetEnumerator() { return names.Cast<IName>().GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return names.GetEnumerator(); }
    }

    internal class Hyperlink : IHyperlink
    {
        internal Worksheet sheet;
        internal int row, col;
        public string Address { get; set; }
        public string SubAddress { get; set; }
        public string ScreenTip { get; set; }
        public string TextToDisplay { get; set; }
        public IRange Range { get { return new CellRange(sheet, row, col, row, col); } }
        public void Delete() { sheet.links.Remove(this); }
    }

    internal class HyperlinkList : IHyperlinks
    {
        private readonly Worksheet sheet;
        private readonly CellRange within;
        public HyperlinkList(Worksheet sheet, CellRange within) { this.sheet = sheet; this.within = within; }
        private List<Hyperlink> Items { get { return sheet.links.Where(h => within == null || within.Contains(h.row, h.col)).ToList(); } }
        public int Count { get { return Items.Count; } }
        public IHyperlink this[int index] { get { return Items[index]; } }
        public IHyperlink Add(IRange anchor, string address, string subAddress, string screenTip, string textToDisplay)
        {
            var a = (CellRange)anchor;
            sheet.links.RemoveAll(h => h.row == a.r1 && h.col == a.c1);
            var h = new Hyperlink { sheet = sheet, row = a.r1, col = a.c1, Address = address, SubAddress = subAddress, ScreenTip = screenTip, TextToDisplay = textToDisplay };
            sheet.links.Add(h);
            if (!string.IsNullOrEmpty(textToDisplay)) sheet.GetCell(a.r1, a.c1, true).Value = textToDisplay;
            return h;
        }
    }
}
