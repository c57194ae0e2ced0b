// Stand-in for SpreadsheetGear.Windows.Forms: WorkbookView, a UserControl that shows the active
// worksheet of its workbook set plainly and turns clicks, typing and keys into the control's events
// (ShapeAction, RangeSelectionChanging/Changed, CellBeginEdit/CellEndEdit, RangeChanged, ShowError),
// its event arguments and delegates, and plain ChartExplorer/ShapeExplorer dialogs.
// Tests may drive it through the protected OnMouseDown/OnMouseUp/OnMouseDoubleClick/OnKeyDown/
// OnKeyPress overrides; each calls the base first so the Control events fire.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear.Shapes;
using SD = System.Drawing;

namespace SpreadsheetGear.Windows.Forms
{
    public enum CellBeginEditReason { Typing = 0, F2 = 1, DoubleClick = 2, Other = 3 }

    [Flags]
    public enum ChartExplorerCategoryFlags { None = 0, Chart = 1, Series = 2, Axes = 4, Format = 8, All = 15 }

    [Flags]
    public enum ShapeExplorerCategoryFlags { None = 0, Fill = 1, Line = 2, Position = 4, Width = 8, Height = 16, Shadow = 32, ThreeD = 64, Text = 128, All = 255 }

    public class ShapeActionEventArgs : EventArgs
    {
        public ShapeActionEventArgs(IShape shape) { Shape = shape; }
        public IShape Shape { get; }
    }

    public class CellBeginEditEventArgs : EventArgs
    {
        public CellBeginEditEventArgs(CellBeginEditReason reason, string entry) { Reason = reason; Entry = entry; }
        public bool Cancel { get; set; }
        public CellBeginEditReason Reason { get; }
        public string Entry { get; set; }
    }

    public class CellEndEditEventArgs : EventArgs
    {
        public CellEndEditEventArgs(string entry) { Entry = entry; }
        public bool Cancel { get; set; }
        public string Entry { get; set; }
    }

    public class RangeChangedEventArgs : EventArgs
    {
        public RangeChangedEventArgs(IRange range) { Range = range; }
        public IRange Range { get; }
    }

    public class RangeSelectionChangingEventArgs : EventArgs
    {
        public RangeSelectionChangingEventArgs(IRange rangeSelection, IRange activeCell) { RangeSelection = rangeSelection; ActiveCell = activeCell; }
        public bool Cancel { get; set; }
        public IRange RangeSelection { get; }
        public IRange ActiveCell { get; }
    }

    public class RangeSelectionChangedEventArgs : EventArgs
    {
        public RangeSelectionChangedEventArgs(IRange rangeSelection) { RangeSelection = rangeSelection; }
        public IRange RangeSelection { get; }
    }

    public class ScrollPositionChangedEventArgs : EventArgs { }

    public class ShowErrorEventArgs : EventArgs
    {
        public ShowErrorEventArgs(string message) { Message = message; }
        public string Message { get; }
        public bool Handled { get; set; }
    }

    public delegate void ShapeActionEventHandler(object sender, ShapeActionEventArgs e);
    public delegate void CellBeginEditEventHandler(object sender, CellBeginEditEventArgs e);
    public delegate void CellEndEditEventHandler(object sender, CellEndEditEventArgs e);
    public delegate void RangeChangedEventHandler(object sender, RangeChangedEventArgs e);
    public delegate void RangeSelectionChangingEventHandler(object sender, RangeSelectionChangingEventArgs e);
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);
    public delegate void ScrollPositionChangedEventHandler(object sender, ScrollPositionChangedEventArgs e);
    public delegate void ShowErrorEventHandler(object sender, ShowErrorEventArgs e);

    /// <summary>The formula bar a view may be tied to (not shown by this stand-in).</summary>
    public class FormulaBar : Control { }

    public class WorkbookView : UserControl
    {
        private WorkbookSet set;
        private Workbook book;
        private int updates;
        private Shape pressed;
        private string editText;
        private CellRange editCell;
        private readonly Timer refresh = new Timer { Interval = 250 };

        public event ShapeActionEventHandler ShapeAction;
        public event CellBeginEditEventHandler CellBeginEdit;
        public event CellEndEditEventHandler CellEndEdit;
        public event RangeChangedEventHandler RangeChanged;
        public event RangeSelectionChangingEventHandler RangeSelectionChanging;
        public event RangeSelectionChangedEventHandler RangeSelectionChanged;
        public event ScrollPositionChangedEventHandler ScrollPositionChanged;
        public event ShowErrorEventHandler ShowError;

        public WorkbookView()
        {
            set = new WorkbookSet(System.Globalization.CultureInfo.CurrentCulture);
            book = (Workbook)set.Workbooks.Add();
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            BackColor = SD.Color.White;
            // the model changes through the API without telling the view: repaint a few times a second
            refresh.Tick += (s, e) => { if (Visible && updates == 0) Invalidate(); };
        }

        public WorkbookView(IWorkbookSet workbookSet) : this() { Attach((Workbook)workbookSet.ActiveWorkbook ?? (Workbook)workbookSet.Workbooks.Add()); }
        public WorkbookView(IWorkbook workbook) : this() { Attach((Workbook)workbook); }

        private void Attach(Workbook wb) { book = wb; set = wb.set; Invalidate(); }

        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); refresh.Start(); }
        protected override void Dispose(bool disposing) { if (disposing) refresh.Dispose(); base.Dispose(disposing); }

        // the workbook shown
        public string WorkbookSetState
        {
            get { return TextFormat.Write(book); }
            set {
                var ns = new WorkbookSet(System.Globalization.CultureInfo.CurrentCulture);
                var wb = new Workbook(ns, "Book1");
                if (!string.IsNullOrEmpty(value)) TextFormat.Read(wb, value); else wb.AddSheet("Sheet1");
                ns.books.Add(wb); ns.active = wb;
                Attach(wb);
            }
        }
        public IWorkbookSet ActiveWorkbookSet { get { return set; } }
        public IWorkbook ActiveWorkbook { get { return book; } set { Attach((Workbook)value); } }
        public IWorksheet ActiveWorksheet { get { return book.active; } }
        public ISheet ActiveSheet { get { return book.active; } }
        public IWorksheetWindowInfo ActiveWorksheetWindowInfo { get { return book.active.WindowInfo; } }
        public IRange ActiveCell { get { var ws = book.active; return ws.activeCell ?? new CellRange(ws, 0, 0, 0, 0); } }
        public IRange RangeSelection { get { var ws = book.active; return ws.selection ?? ActiveCell; } }
        public bool IsEditing { get { return editCell != null; } }

        public FormulaBar FormulaBar { get; set; }
        public bool BackgroundCalculation { get; set; }
        public bool AllowWorkbookDesigner { get; set; }
        public bool AllowWorkbookExplorer { get; set; }
        public bool AllowRangeExplorer { get; set; }
        public bool AllowChartExplorer { get; set; }
        public bool AllowShapeExplorer { get; set; }

        public void GetLock() { }
        public void ReleaseLock() { }
        public void BeginUpdate() { updates++; }
        public void EndUpdate() { if (updates > 0) updates--; if (updates == 0) Invalidate(); }

        // geometry: sheet points <-> control pixels
        private Worksheet Ws { get { return book.active; } }
        private float ScaleNow { get { return Render.Scale(Ws.Zoom); } }
        private float HeadW { get { return Ws.DisplayHeadings ? 40 : 0; } }
        private float HeadH { get { return Ws.DisplayHeadings ? 20 : 0; } }
        private int FrozenRows { get { return Ws.FreezePanes ? Ws.SplitRows : 0; } }
        private int FrozenCols { get { return Ws.FreezePanes ? Ws.SplitColumns : 0; } }
        private int TopRow { get { return Math.Max(Ws.ScrollRow, FrozenRows); } }
        private int LeftCol { get { return Math.Max(Ws.ScrollColumn, FrozenCols); } }

        /// <summary>Pixel x of a sheet x in points (scrolled part after the frozen columns).</summary>
        private float PixelX(double pt, bool frozen)
        {
            double shift = frozen ? 0 : Ws.ColLeft(LeftCol) - Ws.ColLeft(FrozenCols);
            return HeadW + (float)((pt - shift) * ScaleNow);
        }
        private float PixelY(double pt, bool frozen)
        {
            double shift = frozen ? 0 : Ws.RowTop(TopRow) - Ws.RowTop(FrozenRows);
            return HeadH + (float)((pt - shift) * ScaleNow);
        }

        /// <summary>Control pixel location of a (fractional) row and column.</summary>
        public void RangeToLocation(double row, double column, out double x, out double y)
        {
            int r = (int)Math.Floor(row), c = (int)Math.Floor(column);
            double ry = Ws.RowTop(r) + (row - r) * Ws.RowHeight(r), cx = Ws.ColLeft(c) + (column - c) * Ws.ColWidth(c);
            x = PixelX(cx, c < FrozenCols);
            y = PixelY(ry, r < FrozenRows);
        }

        /// <summary>The cell under a control pixel location, or null outside the cells.</summary>
        public IRange LocationToRange(SD.Point location) { return LocationToRange(location.X, location.Y); }
        public IRange LocationToRange(float x, float y)
        {
            if (x < HeadW || y < HeadH) return null;
            double px = (x - HeadW) / ScaleNow, py = (y - HeadH) / ScaleNow;
            double fw = Ws.ColLeft(FrozenCols), fh = Ws.RowTop(FrozenRows);
            if (px >= fw) px += Ws.ColLeft(LeftCol) - fw;
            if (py >= fh) py += Ws.RowTop(TopRow) - fh;
            int r = Ws.RowAt(py), c = Ws.ColAt(px);
            return new CellRange(Ws, r, c, r, c);
        }

        private SD.PointF ShapePixel(double left, double top) { return new SD.PointF(PixelX(left, false), PixelY(top, false)); }

        private Shape ShapeAt(SD.Point p)
        {
            float sc = ScaleNow;
            for (int i = Ws.shapes.items.Count - 1; i >= 0; i--) {
                var s = Ws.shapes.items[i];
                if (!s.Visible) continue;
                var o = ShapePixel(s.Left, s.Top);
                if (new SD.RectangleF(o.X, o.Y, (float)s.Width * sc, (float)s.Height * sc).Contains(p)) return s;
            }
            return null;
        }

        // painting
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (updates > 0) return;
            var g = e.Graphics;
            var ws = Ws;
            float sc = ScaleNow;
            g.Clear(SD.Color.White);
            int lastRow = Math.Max(TopRow, ws.RowAt((Height - HeadH) / sc + ws.RowTop(TopRow)) + 1);
            int lastCol = Math.Max(LeftCol, ws.ColAt((Width - HeadW) / sc + ws.ColLeft(LeftCol)) + 1);
            lastRow = Math.Min(lastRow, Worksheet.MaxRows - 1); lastCol = Math.Min(lastCol, Worksheet.MaxCols - 1);
            int fr = FrozenRows, fc = FrozenCols;
            bool grid = ws.DisplayGridlines;
            Render.Cells(g, ws, sc, HeadW, HeadH, 0, 0, fr - 1, fc - 1, grid);
            Render.Cells(g, ws, sc, PixelX(ws.ColLeft(LeftCol), false), HeadH, 0, LeftCol, fr - 1, lastCol, grid);
            Render.Cells(g, ws, sc, HeadW, PixelY(ws.RowTop(TopRow), false), TopRow, 0, lastRow, fc - 1, grid);
            Render.Cells(g, ws, sc, PixelX(ws.ColLeft(LeftCol), false), PixelY(ws.RowTop(TopRow), false), TopRow, LeftCol, lastRow, lastCol, grid);
            if (ws.DisplayHeadings) Headings(g, ws, sc, lastRow, lastCol);
            // selection and edit box
            var sel = (CellRange)RangeSelection;
            RangeToLocation(sel.r1, sel.c1, out double x1, out double y1);
            RangeToLocation(sel.r2 + 1, sel.c2 + 1, out double x2, out double y2);
            using (var pen = new SD.Pen(SD.Color.FromArgb(33, 115, 70), 2)) g.DrawRectangle(pen, (float)x1, (float)y1, (float)(x2 - x1), (float)(y2 - y1));
            if (editCell != null) {
                RangeToLocation(editCell.r1, editCell.c1, out x1, out y1);
                RangeToLocation(editCell.r1 + 1, editCell.c1 + 1, out x2, out y2);
                var rect = new SD.RectangleF((float)x1, (float)y1, Math.Max((float)(x2 - x1), 80), (float)(y2 - y1));
                g.FillRectangle(SD.Brushes.White, rect);
                g.DrawRectangle(SD.Pens.Black, rect.X, rect.Y, rect.Width, rect.Height);
                using (var font = Render.MakeFont(editCell.Effective(editCell.r1, editCell.c1), sc))
                    g.DrawString(editText + "|", font, SD.Brushes.Black, rect, new SD.StringFormat { LineAlignment = SD.StringAlignment.Center, FormatFlags = SD.StringFormatFlags.NoWrap });
            }
            var state = g.Save();
            g.SetClip(new SD.RectangleF(HeadW, HeadH, Width, Height));
            Render.Shapes(g, ws, sc, ShapePixel);
            g.Restore(state);
        }

        private void Headings(SD.Graphics g, Worksheet ws, float sc, int lastRow, int lastCol)
        {
            g.FillRectangle(SD.SystemBrushes.Control, 0, 0, Width, HeadH);
            g.FillRectangle(SD.SystemBrushes.Control, 0, 0, HeadW, Height);
            var center = new SD.StringFormat { Alignment = SD.StringAlignment.Center, LineAlignment = SD.StringAlignment.Center };
            using (var font = new SD.Font(SD.FontFamily.GenericSansSerif, 8f)) {
                foreach (int c in Enumerable.Range(0, FrozenCols).Concat(Enumerable.Range(LeftCol, lastCol - LeftCol + 1))) {
                    RangeToLocation(0, c, out double x1, out _); RangeToLocation(0, c + 1, out double x2, out _);
                    if (x2 <= x1) continue;
                    g.DrawRectangle(SD.Pens.Gray, (float)x1, 0, (float)(x2 - x1), HeadH);
                    g.DrawString(Address.Column(c), font, SD.Brushes.Black, new SD.RectangleF((float)x1, 0, (float)(x2 - x1), HeadH), center);
                }
                foreach (int r in Enumerable.Range(0, FrozenRows).Concat(Enumerable.Range(TopRow, lastRow - TopRow + 1))) {
                    RangeToLocation(r, 0, out _, out double y1); RangeToLocation(r + 1, 0, out _, out double y2);
                    if (y2 <= y1) continue;
                    g.DrawRectangle(SD.Pens.Gray, 0, (float)y1, HeadW, (float)(y2 - y1));
                    g.DrawString((r + 1).ToString(), font, SD.Brushes.Black, new SD.RectangleF(0, (float)y1, HeadW, (float)(y2 - y1)), center);
                }
            }
        }

        // user actions
        private bool Protected(CellRange cell) { return cell.sheet.isProtected && cell.Locked; }

        private void Error(string message)
        {
            var e = new ShowErrorEventArgs(message);
            ShowError?.Invoke(this, e);
            if (!e.Handled) MessageBox.Show(this, message, "SpreadsheetGear");
        }

        /// <summary>Moves the selection (Changing may cancel it, then Changed).</summary>
        private bool Select(CellRange target)
        {
            var m = target.sheet.MergeAt(target.r1, target.c1);
            if (m != null && target.r1 == target.r2 && target.c1 == target.c2) target = new CellRange(target.sheet, m[0], m[1], m[2], m[3]);
            var active = new CellRange(target.sheet, target.r1, target.c1, target.r1, target.c1);
            var e = new RangeSelectionChangingEventArgs(target, active);
            RangeSelectionChanging?.Invoke(this, e);
            if (e.Cancel) return false;
            target.sheet.selection = target; target.sheet.activeCell = active;
            RangeSelectionChanged?.Invoke(this, new RangeSelectionChangedEventArgs(target));
            Invalidate();
            return true;
        }

        private bool BeginEdit(CellBeginEditReason reason, string entry)
        {
            var cell = (CellRange)ActiveCell;
            if (Protected(cell)) { Error("The cell or chart that you are trying to change is protected and therefore read-only."); return false; }
            var e = new CellBeginEditEventArgs(reason, entry);
            CellBeginEdit?.Invoke(this, e);
            if (e.Cancel) { Invalidate(); return false; }
            editCell = cell;
            editText = e.Entry ?? (reason == CellBeginEditReason.Typing ? "" : cell.Formula);
            Invalidate();
            return true;
        }

        private void EndEdit(bool commit)
        {
            var cell = editCell;
            if (cell == null) return;
            string text = editText;
            editCell = null; editText = null;
            if (!commit) { Invalidate(); return; }
            var e = new CellEndEditEventArgs(text);
            CellEndEdit?.Invoke(this, e);
            if (e.Cancel) { Invalidate(); return; }
            cell.Formula = e.Entry;
            RangeChanged?.Invoke(this, new RangeChangedEventArgs(cell));
            Invalidate();
        }

        private void Move(int dr, int dc)
        {
            var a = (CellRange)ActiveCell;
            int r = a.r1 + dr, c = a.c1 + dc;
            var m = a.sheet.MergeAt(a.r1, a.c1);
            if (m != null) { if (dr > 0) r = m[2] + 1; if (dc > 0) c = m[3] + 1; }
            while (r >= 0 && r < Worksheet.MaxRows && dr != 0 && a.sheet.RowHeight(r) <= 0) r += dr;
            while (c >= 0 && c < Worksheet.MaxCols && dc != 0 && a.sheet.ColWidth(c) <= 0) c += dc;
            if (r < 0 || c < 0 || r >= Worksheet.MaxRows || c >= Worksheet.MaxCols) return;
            Select(new CellRange(a.sheet, r, c, r, c));
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode) {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Enter: case Keys.Tab: case Keys.Escape: return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (CanFocus) Focus();
            pressed = e.Button == MouseButtons.Left ? ShapeAt(e.Location) : null;
            if (pressed != null) return;
            var cell = (CellRange)LocationToRange(e.Location);
            if (cell == null) return;
            if (editCell != null) EndEdit(true);
            if (e.Button == MouseButtons.Left) Select(cell);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var s = pressed;
            pressed = null;
            if (s == null || ShapeAt(e.Location) != s) return;
            if (s.type == ShapeType.FormControl) {
                if (s.fct == FormControlType.CheckBox) s.Value = s.value == 1 ? 0 : 1;
                if (s.fct == FormControlType.ListBox) {
                    var o = ShapePixel(s.Left, s.Top);
                    int i = (int)((e.Y - o.Y - 1) / Render.ListLine(ScaleNow));
                    if (i >= 0 && i < s.ListCount) s.ListIndex = i;
                }
            }
            Invalidate();
            ShapeAction?.Invoke(this, new ShapeActionEventArgs(s));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (ShapeAt(e.Location) != null || LocationToRange(e.Location) == null) return;
            if (editCell == null) BeginEdit(CellBeginEditReason.DoubleClick, null);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Ws.ScrollRow = Math.Max(FrozenRows, TopRow - Math.Sign(e.Delta) * 3);
            ScrollPositionChanged?.Invoke(this, new ScrollPositionChangedEventArgs());
            Invalidate();
        }

        /// <summary>
        /// While a cell is edited the editor owns the keys: Enter/Tab commit the entry first (CellEndEdit,
        /// the value, RangeChanged) and then raise KeyDown, so handlers see the new value; Escape cancels,
        /// Backspace edits, arrows commit and move. Otherwise KeyDown is raised first and, when not
        /// handled, arrows/Enter/Tab move, F2 edits and Delete clears the selection.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (editCell != null) {
                switch (e.KeyCode) {
                    case Keys.Enter:
                    case Keys.Tab:
                        EndEdit(true);
                        base.OnKeyDown(e);
                        if (!e.Handled) { if (e.KeyCode == Keys.Tab) Move(0, 1); else Move(1, 0); }
                        break;
                    case Keys.Escape: EndEdit(false); break;
                    case Keys.Back: if (editText.Length > 0) editText = editText.Substring(0, editText.Length - 1); Invalidate(); break;
                    case Keys.Up: EndEdit(true); Move(-1, 0); break;
                    case Keys.Down: EndEdit(true); Move(1, 0); break;
                    case Keys.Left: EndEdit(true); Move(0, -1); break;
                    case Keys.Right: EndEdit(true); Move(0, 1); break;
                    default: base.OnKeyDown(e); return;
                }
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
            if (e.Handled) return;
            switch (e.KeyCode) {
                case Keys.Up: Move(-1, 0); break;
                case Keys.Down: case Keys.Enter: Move(1, 0); break;
                case Keys.Left: Move(0, -1); break;
                case Keys.Right: case Keys.Tab: Move(0, 1); break;
                case Keys.F2: BeginEdit(CellBeginEditReason.F2, null); break;
                case Keys.Delete: {
                        var sel = (CellRange)RangeSelection;
                        bool locked = false;
                        sel.ForEach((r, c) => locked |= Protected(new CellRange(sel.sheet, r, c, r, c)));
                        if (locked) { Error("The cell or chart that you are trying to change is protected and therefore read-only."); break; }
                        sel.ClearContents();
                        RangeChanged?.Invoke(this, new RangeChangedEventArgs(sel));
                        Invalidate();
                        break;
                    }
                default: return;
            }
            e.Handled = true;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled || char.IsControl(e.KeyChar)) return;
            e.Handled = true;
            if (editCell == null) { BeginEdit(CellBeginEditReason.Typing, e.KeyChar.ToString()); return; }
            editText += e.KeyChar;
            Invalidate();
        }
    }

    /// <summary>Plain dialog listing the series of the selected (or first) chart of the active sheet.</summary>
    public class ChartExplorer : Form
    {
        public ChartExplorer(IWorkbookSet workbookSet, ChartExplorerCategoryFlags flags)
        {
            Text = "Chart Explorer";
            var list = new ListBox { Dock = DockStyle.Fill };
            var ws = (Worksheet)workbookSet.ActiveWorkbook?.ActiveWorksheet;
            var shape = ws?.ShapeSelection?[0] as Shape ?? ws?.shapes.items.FirstOrDefault(s => s.chart != null);
            if (shape?.chart != null)
                foreach (var s in shape.chart.series) list.Items.Add(s.name + "  " + s.Values + "  " + s.XValues);
            Controls.Add(list);
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }

    /// <summary>Plain dialog listing the shapes of the active sheet.</summary>
    public class ShapeExplorer : Form
    {
        public ShapeExplorer(IWorkbookSet workbookSet, ShapeExplorerCategoryFlags flags)
        {
            Text = "Shape Explorer";
            var list = new ListBox { Dock = DockStyle.Fill };
            var ws = (Worksheet)workbookSet.ActiveWorkbook?.ActiveWorksheet;
            if (ws != null)
                foreach (var s in ws.shapes.items) list.Items.Add(s.name + "  (" + s.Left + ", " + s.Top + ", " + s.Width + " x " + s.Height + ")" + (s.Visible ? "" : " hidden"));
            Controls.Add(list);
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}

namespace SpreadsheetGear.Drawing
{
    /// <summary>Stand-in for SpreadsheetGear.Drawing.Color: conversions to and from System.Drawing.</summary>
    public static class Color
    {
        public static SpreadsheetGear.Color GetSpreadsheetGearColor(SD.Color color) { return SpreadsheetGear.Color.FromArgb(color.ToArgb()); }
        public static SD.Color GetDrawingColor(SpreadsheetGear.Color color) { return SD.Color.FromArgb(color.ToArgb()); }
    }

    /// <summary>Stand-in for SpreadsheetGear.Drawing.Image: draws a range (cells and shapes over it) at the sheet's zoom.</summary>
    public class Image
    {
        private readonly CellRange range;
        public Image(IRange range) { this.range = (CellRange)range; }

        private float Scale { get { return Render.Scale(range.sheet.Zoom); } }

        public SD.Size GetSize()
        {
            var ws = range.sheet;
            double w = Enumerable.Range(range.c1, range.c2 - range.c1 + 1).Sum(c => ws.ColWidth(c));
            double h = Enumerable.Range(range.r1, range.r2 - range.r1 + 1).Sum(r => ws.RowHeight(r));
            return new SD.Size(Math.Max(1, (int)Math.Ceiling(w * Scale)), Math.Max(1, (int)Math.Ceiling(h * Scale)));
        }

        public SD.Bitmap GetBitmap()
        {
            var size = GetSize();
            var bmp = new SD.Bitmap(size.Width, size.Height);
            using (var g = SD.Graphics.FromImage(bmp)) {
                g.Clear(SD.Color.White);
                Paint(g);
            }
            return bmp;
        }

        public void Draw(SD.Graphics graphics, SD.Rectangle rect)
        {
            var size = GetSize();
            var state = graphics.Save();
            graphics.TranslateTransform(rect.X, rect.Y);
            graphics.ScaleTransform(rect.Width / (float)size.Width, rect.Height / (float)size.Height);
            graphics.SetClip(new SD.Rectangle(0, 0, size.Width, size.Height));
            Paint(graphics);
            graphics.Restore(state);
        }

        private void Paint(SD.Graphics g)
        {
            var ws = range.sheet;
            float sc = Scale;
            Render.Cells(g, ws, sc, 0, 0, range.r1, range.c1, range.r2, range.c2, ws.DisplayGridlines);
            double ox = ws.ColLeft(range.c1), oy = ws.RowTop(range.r1);
            Render.Shapes(g, ws, sc, (x, y) => new SD.PointF((float)((x - ox) * sc), (float)((y - oy) * sc)));
        }
    }
}
