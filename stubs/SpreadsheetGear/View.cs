// Stand-in for SpreadsheetGear.Windows.Forms: WorkbookView, a UserControl that paints the active
// worksheet plainly and turns clicks, typing and keys (its protected On... overrides, which call the
// base first) into the control's events; the events' arguments; plain Chart/ShapeExplorer dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear.Shapes;
using SD = System.Drawing;

namespace SpreadsheetGear.Windows.Forms
{
    /// <summary>
    /// Provides a WorkbookView that shows the active worksheet of its workbook set's active
    /// workbook. It converts between sheet points and control pixels, taking zoom, headings, frozen
    /// rows and columns, and the scroll position into account. Mouse and key input first raises the
    /// view's events; selection, editing and clearing are then applied to the sheet only when a
    /// handler has not cancelled or handled them. A separate Image class draws a range with the
    /// same cell and shape rendering, and two plain dialogs list charts' series or shapes.
    /// </summary>
    public enum CellBeginEditReason { Typing = 0, F2 = 1, DoubleClick = 2 }

    [Flags]
    public enum ChartExplorerCategoryFlags { All = 15 }

    [Flags]
    public enum ShapeExplorerCategoryFlags { Fill = 1, Line = 2, Position = 4, Width = 8, Height = 16, Shadow = 32, ThreeD = 64 }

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
        public string Entry { get; set; }
    }

    public class RangeChangedEventArgs : EventArgs
    {
        public RangeChangedEventArgs(IRange range) { Range = range; }
        public IRange Range { get; }
    }

    public class RangeSelectionChangingEventArgs : EventArgs
    {
        public RangeSelectionChangingEventArgs(IRange rangeSelection) { RangeSelection = rangeSelection; }
        public bool Cancel { get; set; }
        public IRange RangeSelection { get; }
    }

    public class RangeSelectionChangedEventArgs : EventArgs { }
    public class ScrollPositionChangedEventArgs : EventArgs { }
    public class ShowErrorEventArgs : EventArgs { public bool Handled { get; set; } public string Message { get; set; } }

    public delegate void ShapeActionEventHandler(object sender, ShapeActionEventArgs e);
    public delegate void RangeSelectionChangingEventHandler(object sender, RangeSelectionChangingEventArgs e);
    public delegate void ShowErrorEventHandler(object sender, ShowErrorEventArgs e);

    /// <summary>The formula bar a view may be tied to (not shown by this stand-in).</summary>
    public class FormulaBar : Control { }

    public class WorkbookView : UserControl
    {
        private WorkbookSet set;
        private Workbook book => set.active; // the set's active workbook, none after it is closed
        private int updates;
        private Shape pressed;
        private string editText;
        private CellRange editCell;
        private readonly Timer refresh = new Timer { Interval = 250 };

        public event ShapeActionEventHandler ShapeAction;
        public event RangeSelectionChangingEventHandler RangeSelectionChanging;
        public event ShowErrorEventHandler ShowError;
        // events only the host subscribes to (it routes them to the plug-in)
        public event EventHandler<CellBeginEditEventArgs> CellBeginEdit;
        public event EventHandler<CellEndEditEventArgs> CellEndEdit;
        public event EventHandler<RangeChangedEventArgs> RangeChanged;
        public event EventHandler<RangeSelectionChangedEventArgs> RangeSelectionChanged;
        public event EventHandler<ScrollPositionChangedEventArgs> ScrollPositionChanged;

        public WorkbookView()
        {
            set = new WorkbookSet();
            set.Add();
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            BackColor = SD.Color.White;
            // the model changes through the API without telling the view: repaint a few times a second
            refresh.Tick += (s, e) => { if (Visible && updates == 0) Invalidate(); };
        }

        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); refresh.Start(); }
        protected override void Dispose(bool disposing) { if (disposing) refresh.Dispose(); base.Dispose(disposing); }

        /// <summary>Shows a workbook given in the text format of TextFormat.cs (a new workbook set).</summary>
        public string WorkbookSetState
        {
            // Only a setter exists here, so the state cannot be read back; in SpreadsheetGear this
            // property can also be read to get the current workbook set's state.
            set {
                set = new WorkbookSet();
                if (string.IsNullOrEmpty(value)) set.Add();
                else TextFormat.Read(set.Add(new Workbook(set, "Book1")), value);
                Invalidate();
            }
        }
        public IWorkbookSet ActiveWorkbookSet => set;
        public IWorkbook ActiveWorkbook => book;
        public IWorksheet ActiveWorksheet => book?.active;
        public ISheet ActiveSheet => book?.active;
        public IWorksheetWindowInfo ActiveWorksheetWindowInfo => book.active.WindowInfo;
        public IRange ActiveCell { get { var ws = book.active; return ws.activeCell ?? new CellRange(ws, 0, 0, 0, 0); } }
        public IRange RangeSelection { get { var ws = book.active; return ws.selection ?? ActiveCell; } }
        public bool IsEditing => editCell != null;

        public FormulaBar FormulaBar { get; set; }
        /// <summary>
        /// These switches are only stored, and nothing in this view reads them; they do not turn on
        /// the explorers, the designer or background calculation that they govern in
        /// SpreadsheetGear.
        /// </summary>
        public bool BackgroundCalculation { get; set; }
        public bool AllowWorkbookDesigner { get; set; }
        public bool AllowWorkbookExplorer { get; set; }
        public bool AllowRangeExplorer { get; set; }
        public bool AllowChartExplorer { get; set; }
        public bool AllowShapeExplorer { get; set; }

        public void BeginUpdate() => updates++;
        public void EndUpdate() { if (updates > 0) updates--; if (updates == 0) Invalidate(); }

        // geometry: sheet points <-> control pixels
        private Worksheet Ws => book?.active;
        private float ScaleNow => Render.Scale(Ws.Zoom);
        private float HeadW => Ws.DisplayHeadings ? 40 : 0;
        private float HeadH => Ws.DisplayHeadings ? 20 : 0;
        private int FrozenRows => Ws.FreezePanes ? Ws.SplitRows : 0;
        private int FrozenCols => Ws.FreezePanes ? Ws.SplitColumns : 0;
        private int TopRow => Math.Max(Ws.ScrollRow, FrozenRows);
        private int LeftCol => Math.Max(Ws.ScrollColumn, FrozenCols);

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
        public IRange LocationToRange(SD.Point location)
        {
            if (location.X < HeadW || location.Y < HeadH) return null;
            double px = (location.X - HeadW) / ScaleNow, py = (location.Y - HeadH) / ScaleNow;
            double fw = Ws.ColLeft(FrozenCols), fh = Ws.RowTop(FrozenRows);
            if (px >= fw) px += Ws.ColLeft(LeftCol) - fw;
            if (py >= fh) py += Ws.RowTop(TopRow) - fh;
            int r = Ws.RowAt(py), c = Ws.ColAt(px);
            return new CellRange(Ws, r, c, r, c);
        }

        private SD.PointF ShapePixel(double left, double top) => new SD.PointF(PixelX(left, false), PixelY(top, false));

        private Shape ShapeAt(SD.Point p)
        {
            float sc = ScaleNow;
            for (int i = Ws.shapes.Count - 1; i >= 0; i--) {
                var s = Ws.shapes[i];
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
            g.Clear(SD.Color.White);
            if (ws == null) return; // no workbook open
            float sc = ScaleNow;
            int lastRow = Math.Max(TopRow, ws.RowAt((Height - HeadH) / sc + ws.RowTop(TopRow)) + 1);
            int lastCol = Math.Max(LeftCol, ws.ColAt((Width - HeadW) / sc + ws.ColLeft(LeftCol)) + 1);
            lastRow = Math.Min(lastRow, Worksheet.MaxRows - 1); lastCol = Math.Min(lastCol, Worksheet.MaxCols - 1);
            int fr = FrozenRows, fc = FrozenCols;
            bool grid = ws.DisplayGridlines;
            Render.Cells(g, ws, sc, HeadW, HeadH, 0, 0, fr - 1, fc - 1, grid);
            Render.Cells(g, ws, sc, PixelX(ws.ColLeft(LeftCol), false), HeadH, 0, LeftCol, fr - 1, lastCol, grid);
            Render.Cells(g, ws, sc, HeadW, PixelY(ws.RowTop(TopRow), false), TopRow, 0, lastRow, fc - 1, grid);
            Render.Cells(g, ws, sc, PixelX(ws.ColLeft(LeftCol), false), PixelY(ws.RowTop(TopRow), false), TopRow, LeftCol, lastRow, lastCol, grid);
            if (ws.DisplayHeadings) Headings(g, lastRow, lastCol);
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
                using (var font = Render.MakeFont(editCell.Effective, sc))
                    g.DrawString(editText + "|", font, SD.Brushes.Black, rect, Render.LeftLine);
            }
            var state = g.Save();
            g.SetClip(new SD.RectangleF(HeadW, HeadH, Width, Height));
            Render.Shapes(g, ws, sc, ShapePixel);
            g.Restore(state);
            foreach (var t in Tabs()) {
                g.FillRectangle(t.Key == ws ? SD.Brushes.White : SD.SystemBrushes.Control, t.Value);
                g.DrawRectangle(SD.Pens.Gray, t.Value.X, t.Value.Y, t.Value.Width, t.Value.Height);
                TextRenderer.DrawText(g, t.Key.name, Font, SD.Rectangle.Round(t.Value), SD.Color.Black);
            }
        }

        /// <summary>The visible sheets' tabs along the bottom (when more than one); a click on one selects its sheet.</summary>
        private IEnumerable<KeyValuePair<Worksheet, SD.RectangleF>> Tabs()
        {
            float x = HeadW;
            var shown = book.sheets.Where(w => w.visible == SheetVisibility.Visible).ToList();
            if (shown.Count < 2) yield break;
            foreach (var sh in shown) {
                float w = TextRenderer.MeasureText(sh.name, Font).Width + 12;
                yield return new KeyValuePair<Worksheet, SD.RectangleF>(sh, new SD.RectangleF(x, Height - 20, w, 19));
                x += w;
            }
        }

        private void Headings(SD.Graphics g, int lastRow, int lastCol)
        {
            g.FillRectangle(SD.SystemBrushes.Control, 0, 0, Width, HeadH);
            g.FillRectangle(SD.SystemBrushes.Control, 0, 0, HeadW, Height);
            using (var font = new SD.Font(SD.FontFamily.GenericSansSerif, 8f)) {
                Action<string, double, double, double, double> head = (text, x1, y1, x2, y2) => {
                    var r = new SD.RectangleF((float)x1, (float)y1, (float)(x2 - x1), (float)(y2 - y1));
                    if (r.Width <= 0 || r.Height <= 0) return;
                    g.DrawRectangle(SD.Pens.Gray, r.X, r.Y, r.Width, r.Height);
                    g.DrawString(text, font, SD.Brushes.Black, r, Render.Centered);
                };
                foreach (int c in Enumerable.Range(0, FrozenCols).Concat(Enumerable.Range(LeftCol, lastCol - LeftCol + 1))) {
                    RangeToLocation(0, c, out double x1, out _); RangeToLocation(0, c + 1, out double x2, out _);
                    head(Address.Column(c), x1, 0, x2, HeadH);
                }
                foreach (int r in Enumerable.Range(0, FrozenRows).Concat(Enumerable.Range(TopRow, lastRow - TopRow + 1))) {
                    RangeToLocation(r, 0, out _, out double y1); RangeToLocation(r + 1, 0, out _, out double y2);
                    head((r + 1).ToString(), 0, y1, HeadW, y2);
                }
            }
        }

        // user actions
        private const string ReadOnly = "The cell or chart that you are trying to change is protected and therefore read-only.";
        private bool Protected(CellRange cell) => cell.sheet.isProtected && cell.Locked;

        private void Error(string message)
        {
            var e = new ShowErrorEventArgs { Message = message };
            ShowError?.Invoke(this, e);
            if (!e.Handled) MessageBox.Show(this, message, "SpreadsheetGear");
        }

        /// <summary>Moves the selection (Changing may cancel it, then Changed).</summary>
        private void Select(CellRange target)
        {
            var m = target.sheet.MergeAt(target.r1, target.c1);
            if (m != null && target.r1 == target.r2 && target.c1 == target.c2) target = new CellRange(target.sheet, m[0], m[1], m[2], m[3]);
            var active = new CellRange(target.sheet, target.r1, target.c1, target.r1, target.c1);
            var e = new RangeSelectionChangingEventArgs(target);
            RangeSelectionChanging?.Invoke(this, e);
            if (e.Cancel) return;
            target.sheet.selection = target; target.sheet.activeCell = active;
            RangeSelectionChanged?.Invoke(this, new RangeSelectionChangedEventArgs());
            Invalidate();
        }

        private void BeginEdit(CellBeginEditReason reason, string entry)
        {
            var cell = (CellRange)ActiveCell;
            if (Protected(cell)) { Error(ReadOnly); return; }
            var e = new CellBeginEditEventArgs(reason, entry);
            CellBeginEdit?.Invoke(this, e);
            if (!e.Cancel) { editCell = cell; editText = e.Entry ?? (reason == CellBeginEditReason.Typing ? "" : cell.Formula); }
            Invalidate();
        }

        private void EndEdit(bool commit)
        {
            var cell = editCell;
            if (cell == null) return;
            var e = new CellEndEditEventArgs(editText);
            editCell = null; editText = null;
            if (commit) {
                CellEndEdit?.Invoke(this, e);
                cell.Formula = e.Entry;
                RangeChanged?.Invoke(this, new RangeChangedEventArgs(cell));
            }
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

        /// <summary>
        /// A press selects only the single cell under it. There is no dragging to extend the
        /// selection here, unlike SpreadsheetGear's WorkbookView.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (CanFocus) Focus();
            var tab = Tabs().FirstOrDefault(t => t.Value.Contains(e.Location)).Key;
            if (tab != null) { if (editCell != null) EndEdit(true); tab.Select(); Invalidate(); return; }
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
            if (s.fct == FormControlType.CheckBox) s.Value = s.value == 1 ? 0 : 1;
            if (s.fct == FormControlType.ListBox) {
                int i = (int)((e.Y - ShapePixel(s.Left, s.Top).Y - 1) / Render.ListLine(ScaleNow));
                if (i >= 0 && i < s.ListCount) s.ListIndex = i;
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

        /// <summary>
        /// The wheel is the only way to scroll in this view, since it has no scroll bars, unlike
        /// SpreadsheetGear's. It moves 3 rows per notch, never columns, and never scrolls above the
        /// frozen rows.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Ws.ScrollRow = Math.Max(FrozenRows, TopRow - Math.Sign(e.Delta) * 3);
            ScrollPositionChanged?.Invoke(this, new ScrollPositionChangedEventArgs());
            Invalidate();
        }

        /// <summary>
        /// While a cell is edited the editor owns the keys: Enter/Tab commit the entry (CellEndEdit, the value,
        /// RangeChanged), then raise KeyDown; Escape cancels, Backspace edits, arrows commit and move; other keys
        /// and the typed characters go to the entry alone (no KeyDown, no KeyPress). Otherwise
        /// KeyDown is raised first and, when not handled, arrows/Enter/Tab move, F2 edits, Delete clears.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            var k = e.KeyCode;
            bool back = e.Shift && (k == Keys.Enter || k == Keys.Tab); // Shift+Enter up, Shift+Tab left
            int dr = k == Keys.Up || back && k == Keys.Enter ? -1 : k == Keys.Down || k == Keys.Enter ? 1 : 0;
            int dc = k == Keys.Left || back && k == Keys.Tab ? -1 : k == Keys.Right || k == Keys.Tab ? 1 : 0;
            if (editCell != null) {
                if (k == Keys.Escape) EndEdit(false);
                else if (k == Keys.Back) { if (editText.Length > 0) editText = editText.Substring(0, editText.Length - 1); Invalidate(); }
                else if (dr == 0 && dc == 0) return;
                else {
                    EndEdit(true);
                    if (k == Keys.Enter || k == Keys.Tab) base.OnKeyDown(e);
                    if (!e.Handled) Move(dr, dc);
                }
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
            if (e.Handled) return;
            if (dr != 0 || dc != 0) Move(dr, dc);
            else if (k == Keys.F2) BeginEdit(CellBeginEditReason.F2, null);
            else if (k == Keys.Delete) {
                var sel = (CellRange)RangeSelection;
                bool locked = false;
                sel.ForEach((r, c) => locked |= Protected(new CellRange(sel.sheet, r, c, r, c)));
                if (locked) Error(ReadOnly);
                else { sel.ClearContents(); RangeChanged?.Invoke(this, new RangeChangedEventArgs(sel)); Invalidate(); }
            }
            else return;
            e.Handled = true;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (editCell != null) { // the editor's key, not the view's
                if (!char.IsControl(e.KeyChar)) { editText += e.KeyChar; Invalidate(); }
                e.Handled = true;
                return;
            }
            base.OnKeyPress(e);
            if (e.Handled || char.IsControl(e.KeyChar)) return;
            e.Handled = true;
            BeginEdit(CellBeginEditReason.Typing, e.KeyChar.ToString());
        }
    }

    /// <summary>Plain dialog listing the series of the selected (or first) chart of the active sheet.</summary>
    public class ChartExplorer : Form
    {
        /// <summary>
        /// The flags are ignored: the dialog is just a list with one line per series (name, values,
        /// x values), not SpreadsheetGear's Chart Explorer.
        /// </summary>
        public ChartExplorer(IWorkbookSet workbookSet, ChartExplorerCategoryFlags flags)
        {
            Explorer(this, "Chart Explorer", workbookSet, ws => {
                var chart = (ws.selectedShape ?? ws.shapes.FirstOrDefault(s => s.chart != null))?.chart;
                return chart == null ? new string[0] : chart.series.Select(s => s.name + "  " + s.Values + "  " + s.XValues);
            });
        }

        /// <summary>Fills a plain dialog with the lines listed for the active sheet and an OK button.</summary>
        internal static void Explorer(Form form, string title, IWorkbookSet workbookSet, Func<Worksheet, IEnumerable<string>> lines)
        {
            form.Text = title;
            var list = new ListBox { Dock = DockStyle.Fill };
            var ws = ((WorkbookSet)workbookSet).active?.active;
            if (ws != null) list.Items.AddRange(lines(ws).ToArray<object>());
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            form.Controls.Add(list);
            form.Controls.Add(ok);
            form.AcceptButton = ok;
        }
    }

    /// <summary>Plain dialog listing the shapes of the active sheet.</summary>
    public class ShapeExplorer : Form
    {
        /// <summary>
        /// The flags are ignored: each shape is listed with its position, size and hidden state,
        /// and none of its properties can be edited, unlike SpreadsheetGear's Shape Explorer.
        /// </summary>
        public ShapeExplorer(IWorkbookSet workbookSet, ShapeExplorerCategoryFlags flags)
        {
            ChartExplorer.Explorer(this, "Shape Explorer", workbookSet, ws => ws.shapes.Select(s =>
                s.name + "  (" + s.Left + ", " + s.Top + ", " + s.Width + " x " + s.Height + ")" + (s.Visible ? "" : " hidden")));
        }
    }
}

namespace SpreadsheetGear.Drawing
{
    /// <summary>Stand-in for SpreadsheetGear.Drawing.Color: the conversion from System.Drawing.</summary>
    public static class Color
    {
        public static SpreadsheetGear.Color GetSpreadsheetGearColor(SD.Color color) => SpreadsheetGear.Color.FromArgb(color.ToArgb());
    }

    /// <summary>Stand-in for SpreadsheetGear.Drawing.Image: draws a range (cells and shapes over it) at the sheet's zoom.</summary>
    public class Image
    {
        private readonly CellRange range;
        public Image(IRange range) { this.range = (CellRange)range; }

        private float Scale => Render.Scale(range.sheet.Zoom);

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
