// Stand-in for SpreadsheetGear's rendering engine: paints a block of a worksheet plainly with
// System.Drawing (cell fills, texts in their fonts and alignment, gridlines, merged areas) and the
// shapes over it (buttons, check boxes with a tick, list boxes with items, text boxes, pictures,
// charts as lines of their series on their axes). Used by WorkbookView and Drawing.Image.
using System;
using System.Collections.Generic;
using System.Linq;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using SD = System.Drawing;

namespace SpreadsheetGear
{
    internal static class Render
    {
        /// <summary>Pixels per point at a zoom in percent (96 dpi).</summary>
        internal static float Scale(int zoom) => zoom / 100f * 96f / 72f;

        private static readonly SD.Color GridColor = SD.Color.FromArgb(218, 220, 221);
        // text layouts shared by all paints
        internal static readonly SD.StringFormat LeftLine = new SD.StringFormat { Alignment = SD.StringAlignment.Near, LineAlignment = SD.StringAlignment.Center, FormatFlags = SD.StringFormatFlags.NoWrap };
        internal static readonly SD.StringFormat Centered = new SD.StringFormat { Alignment = SD.StringAlignment.Center, LineAlignment = SD.StringAlignment.Center };
        private static readonly SD.StringFormat Middle = new SD.StringFormat { LineAlignment = SD.StringAlignment.Center };
        private static readonly SD.StringFormat Below = new SD.StringFormat { Alignment = SD.StringAlignment.Center };
        private static readonly SD.StringFormat RightMiddle = new SD.StringFormat { Alignment = SD.StringAlignment.Far, LineAlignment = SD.StringAlignment.Center };

        internal static SD.Font MakeFont(Format f, float scale)
        {
            var style = SD.FontStyle.Regular;
            // Only bold is taken from the format, so italic, underlined and struck-through cell
            // fonts are drawn regular here, while SpreadsheetGear renders those styles.
            if (f.Bold == true) style |= SD.FontStyle.Bold;
            float size = (float)(f.FontSize ?? 10) * scale;
            try { return new SD.Font(f.FontName ?? "Arial", Math.Max(1f, size), style, SD.GraphicsUnit.Pixel); }
            catch (ArgumentException) { return new SD.Font(SD.FontFamily.GenericSansSerif, Math.Max(1f, size), style, SD.GraphicsUnit.Pixel); }
        }

        /// <summary>
        /// Paints rows r1..r2 and columns c1..c2 of a sheet with the block's top-left corner at (ox, oy)
        /// pixels, clipped to the block.
        /// </summary>
        internal static void Cells(SD.Graphics g, Worksheet ws, float scale, float ox, float oy, int r1, int c1, int r2, int c2, bool grid)
        {
            if (r2 < r1 || c2 < c1) return;
            var xs = new float[c2 - c1 + 2];
            var ys = new float[r2 - r1 + 2];
            xs[0] = ox; ys[0] = oy;
            for (int c = c1; c <= c2; c++) xs[c - c1 + 1] = xs[c - c1] + (float)ws.ColWidth(c) * scale;
            for (int r = r1; r <= r2; r++) ys[r - r1 + 1] = ys[r - r1] + (float)ws.RowHeight(r) * scale;
            var state = g.Save();
            g.SetClip(new SD.RectangleF(ox, oy, xs[xs.Length - 1] - ox, ys[ys.Length - 1] - oy), SD.Drawing2D.CombineMode.Intersect);

            Func<int, float> X = c => c < c1 ? ox - (float)(ws.ColLeft(c1) - ws.ColLeft(c)) * scale : c > c2 + 1 ? xs[xs.Length - 1] + (float)(ws.ColLeft(c) - ws.ColLeft(c2 + 1)) * scale : xs[c - c1];
            Func<int, float> Y = r => r < r1 ? oy - (float)(ws.RowTop(r1) - ws.RowTop(r)) * scale : r > r2 + 1 ? ys[ys.Length - 1] + (float)(ws.RowTop(r) - ws.RowTop(r2 + 1)) * scale : ys[r - r1];

            // fills
            for (int r = r1; r <= r2; r++) for (int c = c1; c <= c2; c++) {
                var cell = ws.GetCell(r, c, false);
                if (cell == null) continue;
                var f = new CellRange(ws, r, c, r, c).Effective;
                if (f.Fill == null) continue;
                using (var b = new SD.SolidBrush(f.Fill.Value.ToDrawing())) g.FillRectangle(b, xs[c - c1], ys[r - r1], xs[c - c1 + 1] - xs[c - c1], ys[r - r1 + 1] - ys[r - r1]);
            }
            // gridlines
            if (grid) {
                // Only gridlines are drawn; this stub never paints cell borders, while
                // SpreadsheetGear draws the borders set on cells.
                using (var p = new SD.Pen(GridColor)) {
                    foreach (float x in xs) g.DrawLine(p, x, ys[0], x, ys[ys.Length - 1]);
                    foreach (float y in ys) g.DrawLine(p, xs[0], y, xs[xs.Length - 1], y);
                }
            }
            // merged areas: one white-or-filled box, text drawn once
            var done = new HashSet<long>();
            foreach (var m in ws.merges) {
                if (m[0] > r2 || m[2] < r1 || m[1] > c2 || m[3] < c1) continue;
                var f = new CellRange(ws, m[0], m[1], m[0], m[1]).Effective;
                var rect = new SD.RectangleF(X(m[1]), Y(m[0]), X(m[3] + 1) - X(m[1]), Y(m[2] + 1) - Y(m[0]));
                using (var b = new SD.SolidBrush(f.Fill?.ToDrawing() ?? SD.Color.White)) g.FillRectangle(b, rect.X + 1, rect.Y + 1, rect.Width - 1, rect.Height - 1);
                Text(g, ws, m[0], m[1], rect, rect, scale);
                for (int r = m[0]; r <= m[2]; r++) for (int c = m[1]; c <= m[3]; c++) done.Add(Worksheet.Key(r, c));
            }
            // texts, overflowing to the right into empty cells
            for (int r = r1; r <= r2; r++) {
                if (ws.RowHeight(r) <= 0) continue;
                for (int c = c1; c <= c2; c++) {
                    var cell = ws.GetCell(r, c, false);
                    if (cell?.Value == null || done.Contains(Worksheet.Key(r, c)) || ws.ColWidth(c) <= 0) continue;
                    var rect = new SD.RectangleF(xs[c - c1], ys[r - r1], xs[c - c1 + 1] - xs[c - c1], ys[r - r1 + 1] - ys[r - r1]);
                    var clip = rect;
                    if (cell.Value is string) {
                        int e = c;
                        while (e + 1 < Worksheet.MaxCols && e - c < 30 && ws.GetCell(r, e + 1, false)?.Value == null && ws.MergeAt(r, e + 1) == null) e++;
                        clip.Width = X(e + 1) - rect.X;
                    }
                    Text(g, ws, r, c, rect, clip, scale);
                }
            }
            g.Restore(state);
        }

        private static void Text(SD.Graphics g, Worksheet ws, int r, int c, SD.RectangleF rect, SD.RectangleF clip, float scale)
        {
            var rg = new CellRange(ws, r, c, r, c);
            string text = rg.Text;
            if (text.Length == 0) return;
            var f = rg.Effective;
            var value = ws.GetCell(r, c, false)?.Value;
            using (var sf = new SD.StringFormat()) {
                var h = f.HAlign ?? HAlign.General;
                // Only left, centre and right placement are kept, with general putting non-text
                // values on the right; SpreadsheetGear also honours indent and text orientation,
                // which this stub does not apply.
                sf.Alignment = h == HAlign.Center ? SD.StringAlignment.Center : h == HAlign.Right || (h == HAlign.General && !(value is string)) ? SD.StringAlignment.Far : SD.StringAlignment.Near;
                var v = f.VAlign ?? VAlign.Bottom;
                sf.LineAlignment = v == VAlign.Top ? SD.StringAlignment.Near : v == VAlign.Center ? SD.StringAlignment.Center : SD.StringAlignment.Far;
                if (f.Wrap != true) sf.FormatFlags |= SD.StringFormatFlags.NoWrap;
                var box = sf.Alignment == SD.StringAlignment.Near ? new SD.RectangleF(rect.X + 2, rect.Y, Math.Max(clip.Width, rect.Width) - 3, rect.Height) : new SD.RectangleF(rect.X + 1, rect.Y, rect.Width - 3, rect.Height);
                using (var font = MakeFont(f, scale))
                using (var b = new SD.SolidBrush((f.FontColor ?? Colors.Black).ToDrawing())) {
                    var state = g.Save();
                    g.SetClip(clip, SD.Drawing2D.CombineMode.Intersect);
                    g.DrawString(text, font, b, box, sf);
                    g.Restore(state);
                }
            }
        }

        /// <summary>Paints the visible shapes; toPixel maps sheet points to pixels.</summary>
        internal static void Shapes(SD.Graphics g, Worksheet ws, float scale, Func<double, double, SD.PointF> toPixel)
        {
            foreach (var s in ws.shapes) {
                if (!s.Visible) continue;
                var p = toPixel(s.Left, s.Top);
                var rect = new SD.RectangleF(p.X, p.Y, (float)s.Width * scale, (float)s.Height * scale);
                Shape(g, s, rect, scale);
            }
        }

        private static void Shape(SD.Graphics g, Shape s, SD.RectangleF rect, float scale)
        {
            if (s.chart != null) { Chart(g, s.chart, rect, scale); return; }
            if (s.picture != null) {
                if (s.imageFile != s.picture) {
                    // loaded once per file name, copied so that the file stays free
                    s.image?.Dispose();
                    s.image = null;
                    s.imageFile = s.picture;
                    try { if (System.IO.File.Exists(s.picture)) using (var img = SD.Image.FromFile(s.picture)) s.image = new SD.Bitmap(img); } catch (Exception) { }
                }
                if (s.image != null) g.DrawImage(s.image, rect);
                else g.DrawRectangle(SD.Pens.Gray, rect.X, rect.Y, rect.Width, rect.Height);
                return;
            }
            var fore = SD.Brushes.Black;
            using (var font = MakeFont(new Format(), scale)) {
                if (s.fct == null || s.fct == FormControlType.ListBox || s.fct == FormControlType.DropDown) {
                    g.FillRectangle(SD.Brushes.White, rect);
                    g.DrawRectangle(SD.Pens.DimGray, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                }
                switch (s.fct) {
                    case null: // text box
                        g.DrawString(s.text, font, fore, rect, Middle);
                        break;
                    case FormControlType.Button:
                        g.FillRectangle(SD.SystemBrushes.Control, rect);
                        g.DrawRectangle(SD.Pens.DimGray, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                        g.DrawLine(SD.Pens.White, rect.X + 1, rect.Y + 1, rect.Right - 2, rect.Y + 1);
                        g.DrawString(s.text, font, fore, rect, Centered);
                        break;
                    case FormControlType.CheckBox: {
                            float b = Math.Min(rect.Height - 2, 13 * scale);
                            var box = new SD.RectangleF(rect.X + 2, rect.Y + (rect.Height - b) / 2, b, b);
                            g.FillRectangle(SD.Brushes.White, box);
                            g.DrawRectangle(SD.Pens.Black, box.X, box.Y, box.Width, box.Height);
                            if (s.value == 1) using (var pen = new SD.Pen(SD.Color.Black, Math.Max(1.5f, b / 7)))
                                g.DrawLines(pen, new[] { new SD.PointF(box.X + b * .2f, box.Y + b * .5f), new SD.PointF(box.X + b * .42f, box.Y + b * .75f), new SD.PointF(box.X + b * .8f, box.Y + b * .25f) });
                            g.DrawString(s.text, font, fore, new SD.RectangleF(box.Right + 3, rect.Y, rect.Right - box.Right - 3, rect.Height), LeftLine);
                            break;
                        }
                    case FormControlType.ListBox: {
                            float lh = ListLine(scale);
                            var state = g.Save();
                            g.SetClip(rect, SD.Drawing2D.CombineMode.Intersect);
                            for (int i = 0; i < s.listItems.Count && i * lh < rect.Height; i++) {
                                var line = new SD.RectangleF(rect.X + 1, rect.Y + 1 + i * lh, rect.Width - 2, lh);
                                bool on = i == s.listIndex;
                                if (on) g.FillRectangle(SD.SystemBrushes.Highlight, line);
                                g.DrawString(s.listItems[i], font, on ? SD.SystemBrushes.HighlightText : fore, line, LeftLine);
                            }
                            g.Restore(state);
                            break;
                        }
                    case FormControlType.DropDown: {
                            float a = rect.Height;
                            g.FillRectangle(SD.SystemBrushes.Control, rect.Right - a, rect.Y + 1, a - 1, a - 2);
                            g.FillPolygon(fore, new[] { new SD.PointF(rect.Right - a * .7f, rect.Y + a * .4f), new SD.PointF(rect.Right - a * .3f, rect.Y + a * .4f), new SD.PointF(rect.Right - a * .5f, rect.Y + a * .65f) });
                            string shown = s.listIndex >= 0 && s.listIndex < s.listItems.Count ? s.listItems[s.listIndex] : "";
                            g.DrawString(shown, font, fore, new SD.RectangleF(rect.X + 2, rect.Y, rect.Width - a - 2, rect.Height), LeftLine);
                            break;
                        }
                    default: // label
                        g.DrawString(s.text, font, fore, rect, LeftLine);
                        break;
                }
            }
        }

        /// <summary>Height of one list box line in pixels.</summary>
        internal static float ListLine(float scale) => 13f * scale;

        internal static void Chart(SD.Graphics g, Chart ch, SD.RectangleF rect, float scale)
        {
            g.FillRectangle(SD.Brushes.White, rect);
            g.DrawRectangle(SD.Pens.Gray, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            var state = g.Save();
            g.SetClip(rect, SD.Drawing2D.CombineMode.Intersect);
            using (var font = new SD.Font(SD.FontFamily.GenericSansSerif, Math.Max(1f, 9 * scale), SD.GraphicsUnit.Pixel)) {
                var plot = new SD.RectangleF(rect.X + (float)ch.Left * scale, rect.Y + (float)ch.Top * scale, (float)ch.Width * scale, (float)ch.Height * scale);
                g.DrawRectangle(SD.Pens.DarkGray, plot.X, plot.Y, plot.Width, plot.Height);

                // Every series is drawn as lines and markers over the category and value axes,
                // with no legend or chart title; SpreadsheetGear draws each series by its chart
                // type (column, bar, pie, area and others) and also draws legends and titles.
                var visible = ch.series.Where(s => s.Y.Length > 0).ToList();
                var xa = ch.GetAxis(AxisType.Category);
                xa.Bounds(out double xmin, out double xmax);
                var ranges = new Dictionary<AxisGroup, (double, double)>();
                foreach (var grp in new[] { AxisGroup.Primary, AxisGroup.Secondary }) {
                    var ya = ch.GetAxis(AxisType.Value, grp);
                    ya.Bounds(out double ymin, out double ymax);
                    ranges[grp] = (ymin, ymax);
                }
                Func<Axis, double, double, double, double> T = (ax, v, lo, hi) =>
                    ax.ScaleType == ScaleType.Logarithmic ? (Math.Log10(v) - Math.Log10(lo)) / (Math.Log10(hi) - Math.Log10(lo)) : (v - lo) / (hi - lo);

                // gridlines and tick labels (value axis: primary on the left)
                var yPrim = ch.GetAxis(AxisType.Value);
                var (pmin, pmax) = ranges[AxisGroup.Primary];
                foreach (var (ax, lo, hi, vertical) in new[] { (yPrim, pmin, pmax, false), (xa, xmin, xmax, true) }) {
                    var ticks = new List<double>();
                    if (ax.ScaleType == ScaleType.Logarithmic) for (double t = lo; t <= hi * 1.0001; t *= 10) ticks.Add(t);
                    else {
                        double unit = ax.MajorUnitIsAuto ? Nice((hi - lo) / 5) : ax.MajorUnit;
                        if (unit > 0) for (double t = Math.Ceiling(lo / unit - 1e-9) * unit; t <= hi + unit * 1e-9 && ticks.Count < 200; t += unit) ticks.Add(t);
                    }
                    using (var gp = new SD.Pen(ax.grid.line.fore.RGB.ToDrawing(), 1) { DashStyle = Dash(ax.grid.line.DashStyle) }) {
                        foreach (double t in ticks) {
                            float k = (float)T(ax, t, lo, hi);
                            string label = NumberFormats.Text(t, ax.NumberFormat, System.Globalization.CultureInfo.CurrentCulture);
                            if (vertical) {
                                float x = plot.X + k * plot.Width;
                                if (ax.HasMajorGridlines) g.DrawLine(gp, x, plot.Y, x, plot.Bottom);
                                g.DrawString(label, font, SD.Brushes.Black, x, plot.Bottom + 2, Below);
                            }
                            else {
                                float y = plot.Bottom - k * plot.Height;
                                if (ax.HasMajorGridlines) g.DrawLine(gp, plot.X, y, plot.Right, y);
                                g.DrawString(label, font, SD.Brushes.Black, plot.X - 2, y, RightMiddle);
                            }
                        }
                    }
                }
                if (xa.hasTitle) g.DrawString(xa.Text, font, SD.Brushes.Black, new SD.RectangleF(plot.X, plot.Bottom + 14 * scale, plot.Width, rect.Bottom - plot.Bottom), Below);
                if (yPrim.hasTitle) g.DrawString(yPrim.Text.Trim(), font, SD.Brushes.Black, rect.X + 2, rect.Y + 2);

                // series
                var pstate = g.Save();
                g.SetClip(plot, SD.Drawing2D.CombineMode.Intersect);
                g.SmoothingMode = SD.Drawing2D.SmoothingMode.AntiAlias;
                foreach (var s in visible) {
                    var ya = ch.GetAxis(AxisType.Value, s.AxisGroup);
                    var (ymin, ymax) = ranges[s.AxisGroup];
                    double[] xs = s.X, ys = s.Y;
                    var pts = new List<SD.PointF?>();
                    for (int i = 0; i < ys.Length; i++) {
                        double x = i < xs.Length ? xs[i] : i + 1, y = ys[i];
                        bool ok = !double.IsNaN(x) && !double.IsNaN(y) && (ya.ScaleType != ScaleType.Logarithmic || y > 0) && (xa.ScaleType != ScaleType.Logarithmic || x > 0);
                        pts.Add(ok ? new SD.PointF(plot.X + (float)T(xa, x, xmin, xmax) * plot.Width, plot.Bottom - (float)T(ya, y, ymin, ymax) * plot.Height) : (SD.PointF?)null);
                    }
                    var line = s.format.line;
                    if (line.Visible) {
                        using (var pen = new SD.Pen(SD.Color.FromArgb((int)(255 * (1 - line.Transparency)), line.fore.RGB.ToDrawing()), Math.Max(1f, (float)line.Weight * scale)) { DashStyle = Dash(line.DashStyle) }) {
                            var run = new List<SD.PointF>();
                            foreach (var p in pts.Concat(new SD.PointF?[] { null })) {
                                if (p.HasValue) { run.Add(p.Value); continue; }
                                if (run.Count > 1) g.DrawLines(pen, ClampAll(run));
                                run.Clear();
                            }
                        }
                    }
                    if (s.MarkerStyle != MarkerStyle.None) {
                        float m = s.MarkerSize * scale;
                        using (var mb = new SD.SolidBrush(s.markerBack.ToDrawing()))
                        using (var mp = new SD.Pen(s.markerFore.ToDrawing())) {
                            foreach (var p in pts.Where(q => q.HasValue).Select(q => q.Value)) {
                                if (Math.Abs(p.X) > 1e6 || Math.Abs(p.Y) > 1e6) continue;
                                var r = new SD.RectangleF(p.X - m / 2, p.Y - m / 2, m, m);
                                // Circle markers are drawn as circles and every other marker style
                                // as a diamond, while SpreadsheetGear gives each style (square,
                                // triangle, x and others) its own shape.
                                if (s.MarkerStyle == MarkerStyle.Circle) { g.FillEllipse(mb, r); g.DrawEllipse(mp, r); continue; }
                                var d = new[] { new SD.PointF(p.X, r.Y), new SD.PointF(r.Right, p.Y), new SD.PointF(p.X, r.Bottom), new SD.PointF(r.X, p.Y) };
                                g.FillPolygon(mb, d); g.DrawPolygon(mp, d);
                            }
                        }
                    }
                    if (s.HasDataLabels) {
                        for (int i = 0; i < pts.Count; i++) {
                            if (!pts[i].HasValue) continue;
                            var pt = s.points.TryGetValue(i, out Point q) ? q : null;
                            string label = pt?.Text ?? (pt == null || pt.ShowValue ? ys[i].ToString("G4") : null);
                            if (!string.IsNullOrEmpty(label)) g.DrawString(label, font, SD.Brushes.Black, pts[i].Value.X + 4, pts[i].Value.Y);
                        }
                    }
                }
                g.Restore(pstate);
            }
            g.Restore(state);
        }

        private static SD.PointF[] ClampAll(List<SD.PointF> pts)
        {
            return pts.Select(p => new SD.PointF(Math.Max(-1e5f, Math.Min(1e5f, p.X)), Math.Max(-1e5f, Math.Min(1e5f, p.Y)))).ToArray();
        }

        private static double Nice(double step)
        {
            if (step <= 0 || double.IsNaN(step)) return 1;
            double p = Math.Pow(10, Math.Floor(Math.Log10(step))), m = step / p;
            return (m <= 1 ? 1 : m <= 2 ? 2 : m <= 5 ? 5 : 10) * p;
        }

        private static SD.Drawing2D.DashStyle Dash(LineDashStyle d)
        {
            // Every dash style other than solid and the system dash is drawn dotted, so long-dash
            // and dash-dot lines lose their own pattern, unlike in SpreadsheetGear.
            return d == LineDashStyle.Solid ? SD.Drawing2D.DashStyle.Solid : d == LineDashStyle.SystemDash ? SD.Drawing2D.DashStyle.Dash : SD.Drawing2D.DashStyle.Dot;
        }
    }
}
