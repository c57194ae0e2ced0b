// Stand-in for SpreadsheetGear.Charts: a chart shape's series (values and x values as arrays or
// range references, name, markers, line/fill formats, data labels, error bars), its axes (scale
// min/max/major unit, linear or log, gridlines, tick label format, title) and plot area.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear.Charts
{
    public enum AxisType { Category = 1, Value = 2 }
    public enum AxisGroup { Primary = 1, Secondary = 2 }
    public enum ScaleType { Linear = -4132, Logarithmic = -4133 }
    public enum MarkerStyle { None = -4142, Diamond = 2, Circle = 8 }
    public enum LineDashStyle { Solid = 1, SystemDash = 10, SystemDot = 11, DotSparse = 13 }
    public enum DataLabelPosition { Right = -4152, Below = 1 }
    public enum ErrorBarDirection { Y = 1 }
    public enum ErrorBarInclude { Both = 1, Minus = 3 }
    public enum ErrorBarType { Custom = -4114 }

    public interface IChart
    {
        ISeriesCollection SeriesCollection { get; }
        IAxes Axes { get; }
        IHasAxis HasAxis { get; }
        bool HasTitle { get; set; }
        IPlotArea PlotArea { get; }
        bool PlotVisibleOnly { get; set; }
        ISheet Sheet { get; }
    }

    public interface IHasAxis { bool this[AxisType axisType, AxisGroup axisGroup] { get; set; } }

    public interface IAxes { IAxis this[AxisType axisType] { get; } IAxis this[AxisType axisType, AxisGroup axisGroup] { get; } }

    public interface IAxis
    {
        double MinimumScale { get; set; }
        double MaximumScale { get; set; }
        bool MinimumScaleIsAuto { get; set; }
        bool MaximumScaleIsAuto { get; set; }
        double MajorUnit { get; set; }
        bool MajorUnitIsAuto { get; set; }
        ScaleType ScaleType { get; set; }
        double CrossesAt { get; set; }
        bool HasMajorGridlines { get; set; }
        IGridlines MajorGridlines { get; }
        ITickLabels TickLabels { get; }
        IAxisTitle AxisTitle { get; }
    }

    public interface IGridlines { IChartFormat Format { get; } }
    public interface ITickLabels { string NumberFormat { get; set; } }
    public interface IAxisTitle { string Text { get; set; } }
    public interface IPlotArea { double Top { get; set; } double Height { get; set; } }

    public interface IChartFormat { ILineFormat Line { get; } IFillFormat Fill { get; } }
    public interface IColorFormat { Color RGB { get; set; } }
    public interface ILineFormat
    {
        IColorFormat ForeColor { get; }
        double Weight { get; set; }
        LineDashStyle DashStyle { get; set; }
        bool Visible { get; set; }
        double Transparency { get; set; }
    }
    public interface IFillFormat
    {
        IColorFormat ForeColor { get; }
        IColorFormat BackColor { get; }
        double Transparency { get; set; }
        void Solid();
    }

    public interface ISeriesCollection { int Count { get; } ISeries this[int index] { get; } ISeries Add(); }

    public interface ISeries
    {
        string Name { get; set; }
        object Values { get; set; }
        object XValues { get; set; }
        AxisGroup AxisGroup { get; set; }
        IChartFormat Format { get; }
        MarkerStyle MarkerStyle { get; set; }
        int MarkerSize { get; set; }
        Color MarkerForegroundColor { get; set; }
        Color MarkerBackgroundColor { get; set; }
        int Explosion { get; }
        IPoints Points { get; }
        bool HasDataLabels { get; set; }
        IDataLabels DataLabels { get; }
        IErrorBars ErrorBars { get; }
        IErrorBars ErrorBar(ErrorBarDirection direction, ErrorBarInclude include, ErrorBarType type, object amount, object minusValues);
        void Delete();
    }

    public interface IPoints { int Count { get; } IPoint this[int index] { get; } }
    public interface IPoint { IChartFormat Format { get; } }

    public interface IDataLabels { DataLabelPosition Position { get; set; } IChartFormat Format { get; } IDataLabel this[int index] { get; } }
    public interface IDataLabel { string Text { get; set; } bool ShowValue { get; set; } }
    public interface IErrorBars { IChartFormat Format { get; } }

    internal class ColorFormat : IColorFormat { public Color RGB { get; set; } }
    internal class LineFormat : ILineFormat
    {
        internal readonly ColorFormat fore = new ColorFormat();
        public IColorFormat ForeColor => fore;
        public double Weight { get; set; } = 1.5;
        public LineDashStyle DashStyle { get; set; } = LineDashStyle.Solid;
        public bool Visible { get; set; } = true;
        public double Transparency { get; set; }
    }
    internal class FillFormat : IFillFormat
    {
        public IColorFormat ForeColor { get; } = new ColorFormat { RGB = Colors.White };
        public IColorFormat BackColor { get; } = new ColorFormat { RGB = Colors.White };
        public double Transparency { get; set; }
        /// <summary>
        /// Solid does nothing in this stub, so the fill keeps its colours and kind, while in
        /// SpreadsheetGear it turns the fill into a uniform solid colour.
        /// </summary>
        public void Solid() { }
    }
    /// <summary>Line and fill of a series, point, label, gridline or error bars.</summary>
    internal class ChartFormat : IChartFormat, IGridlines, IErrorBars
    {
        internal readonly LineFormat line = new LineFormat();
        public ILineFormat Line => line;
        public IFillFormat Fill { get; } = new FillFormat();
        public IChartFormat Format => this;
        internal ChartFormat(Color color, double weight = 1.5) { line.fore.RGB = color; line.Weight = weight; }
        internal ChartFormat() { }
    }

    internal class Axis : IAxis, ITickLabels, IAxisTitle
    {
        internal readonly Chart chart;
        internal readonly AxisType type;
        internal readonly AxisGroup group;
        internal readonly ChartFormat grid = new ChartFormat(Colors.Silver, 0.75);
        internal double min, max = 1, unit = 0.2;
        internal bool hasTitle;
        public Axis(Chart chart, AxisType type, AxisGroup group) { this.chart = chart; this.type = type; this.group = group; }
        /// <summary>While automatic, the scale computed from the chart's series (see Bounds).</summary>
        public double MinimumScale { get { if (!MinimumScaleIsAuto) return min; Bounds(out double lo, out _); return lo; } set { minAuto = false; min = value; } }
        public double MaximumScale { get { if (!MaximumScaleIsAuto) return max; Bounds(out _, out double hi); return hi; } set { maxAuto = false; max = value; } }
        // turning automatic off keeps the bound shown
        public bool MinimumScaleIsAuto { get => minAuto; set { if (minAuto && !value) Bounds(out min, out _); minAuto = value; } }
        public bool MaximumScaleIsAuto { get => maxAuto; set { if (maxAuto && !value) Bounds(out _, out max); maxAuto = value; } }
        bool minAuto = true, maxAuto = true;
        /// <summary>
        /// While MajorUnitIsAuto holds, this stub still returns the stored unit (0.2 until set)
        /// rather than a unit worked out from the scale, as SpreadsheetGear does.
        /// </summary>
        public double MajorUnit { get { return unit; } set { unit = value; MajorUnitIsAuto = false; } }
        public bool MajorUnitIsAuto { get; set; } = true;
        public ScaleType ScaleType { get; set; } = ScaleType.Linear;
        public double CrossesAt { get; set; }
        public bool HasMajorGridlines { get; set; }
        public IGridlines MajorGridlines => grid;
        public ITickLabels TickLabels => this;
        public IAxisTitle AxisTitle { get { hasTitle = true; return this; } }
        public string NumberFormat { get; set; } = "General";
        public string Text { get; set; } = "";

        /// <summary>
        /// The scale drawn: the bounds set, or while automatic those of the data on this axis (x values of
        /// the series with values, or the values of the series of this group): from 0 (linear) or the power
        /// of ten below (log) to the largest value (linear) or the power of ten above (log).
        /// </summary>
        internal void Bounds(out double lo, out double hi)
        {
            var visible = chart.series.Where(s => s.Y.Length > 0);
            var data = type == AxisType.Category ? visible.SelectMany(s => s.X) : visible.Where(s => s.AxisGroup == group).SelectMany(s => s.Y);
            var d = data.Where(v => !double.IsNaN(v) && !double.IsInfinity(v) && (ScaleType != ScaleType.Logarithmic || v > 0)).ToList();
            double dmin = d.Count > 0 ? d.Min() : 0, dmax = d.Count > 0 ? d.Max() : 1;
            if (ScaleType == ScaleType.Logarithmic) {
                lo = MinimumScaleIsAuto ? Math.Pow(10, Math.Floor(Math.Log10(dmin))) : min;
                hi = MaximumScaleIsAuto ? Math.Pow(10, Math.Ceiling(Math.Log10(dmax))) : max;
                if (lo <= 0) lo = 1e-3;
                if (hi <= lo) hi = lo * 10;
                return;
            }
            // Automatic linear bounds run from 0, or a lower negative minimum, up to the largest
            // value itself: values 3 and 47 give 0 to 47, and all zeros give 0 to 1.
            // SpreadsheetGear, like Excel, rounds the automatic maximum up to a whole major unit.
            lo = MinimumScaleIsAuto ? Math.Min(0, dmin) : min;
            hi = MaximumScaleIsAuto ? (dmax == lo ? lo + 1 : dmax) : max;
            if (hi <= lo) hi = lo + 1;
        }
    }

    internal class Chart : IChart, IHasAxis, IAxes, ISeriesCollection, IPlotArea
    {
        internal readonly Shape shape;
        internal readonly List<Series> series = new List<Series>();
        internal readonly Dictionary<(AxisType, AxisGroup), Axis> axes = new Dictionary<(AxisType, AxisGroup), Axis>();
        internal readonly HashSet<(AxisType, AxisGroup)> shown = new HashSet<(AxisType, AxisGroup)> { (AxisType.Category, AxisGroup.Primary), (AxisType.Value, AxisGroup.Primary) };
        internal double? plotTop, plotHeight;

        public Chart(Shape shape) { this.shape = shape; }

        internal Axis GetAxis(AxisType t, AxisGroup g = AxisGroup.Primary)
        {
            if (!axes.TryGetValue((t, g), out Axis a)) axes[(t, g)] = a = new Axis(this, t, g);
            return a;
        }

        public ISeriesCollection SeriesCollection => this;
        public IAxes Axes => this;
        public IHasAxis HasAxis => this;
        public bool HasTitle { get; set; }
        public IPlotArea PlotArea => this;
        public bool PlotVisibleOnly { get; set; } = true;
        public ISheet Sheet => shape.sheet;

        public bool this[AxisType t, AxisGroup g] { get { return shown.Contains((t, g)); } set { if (value) shown.Add((t, g)); else shown.Remove((t, g)); } }
        IAxis IAxes.this[AxisType t] => GetAxis(t);
        IAxis IAxes.this[AxisType t, AxisGroup g] => GetAxis(t, g);

        public int Count => series.Count;
        public ISeries this[int index] => series[index];
        public ISeries Add()
        {
            int[] p = { 0x4472C4, 0xED7D31, 0xA5A5A5, 0xFFC000, 0x5B9BD5, 0x70AD47, 0x264478, 0x9E480E, 0x636363, 0x997300 };
            var c = Color.FromArgb(unchecked((int)0xFF000000) | p[series.Count % p.Length]);
            var s = new Series(this, c) { name = "Series" + (series.Count + 1) };
            series.Add(s);
            return s;
        }

        // plot area in points, relative to the chart
        internal double Left => 30;
        /// <summary>
        /// The plot area defaults to fixed margins in this stub (top 30 points under a title, else
        /// 10, and 25 left below), not SpreadsheetGear's automatic layout.
        /// </summary>
        public double Top { get => plotTop ?? (HasTitle ? 30 : 10); set => plotTop = value; }
        internal double Width => Math.Max(10, shape.Width - Left - 10);
        public double Height { get => plotHeight ?? Math.Max(10, shape.Height - Top - 25); set => plotHeight = value; }
    }

    internal class Series : ISeries, IPoints, IDataLabels
    {
        internal readonly Chart chart;
        internal string name;
        internal object values, xvalues; // CellRange, double[] or null
        internal readonly ChartFormat format, labelFormat = new ChartFormat();
        internal Color markerFore, markerBack;
        internal readonly Dictionary<int, Point> points = new Dictionary<int, Point>();
        internal ChartFormat errorBars;

        public Series(Chart chart, Color color) { this.chart = chart; format = new ChartFormat(color); markerFore = markerBack = color; }

        public string Name { get => name; set => name = value; }
        public object Values { get => Formula(values); set => values = Source(value); }
        public object XValues { get => Formula(xvalues); set => xvalues = Source(value); }

        private object Source(object v)
        {
            switch (v) {
                case null: return null;
                case CellRange r: return r;
                case double[] d: return d;
                case string s:
                    s = s.Trim().TrimStart('=');
                    if (s.StartsWith("{")) { s = s.Trim('{', '}').Trim(); return s.Length == 0 ? new double[0] : Numbers(s.Split(',').Select(x => x.Trim())); }
                    return chart.shape.sheet.book.Resolve(s, chart.shape.sheet);
                case System.Collections.IEnumerable e: return Numbers(e.Cast<object>());
                default: return new[] { Convert.ToDouble(v, CultureInfo.InvariantCulture) };
            }
        }
        private static double[] Numbers(IEnumerable<object> items)
        {
            return items.Select(x => x is string s ? double.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDouble(x, CultureInfo.InvariantCulture)).ToArray();
        }
        private static string Formula(object src)
        {
            if (src is CellRange r) return "=" + CellRange.SheetRef(r.sheet) + "!" + r.Address;
            if (src is double[] d) return "={" + string.Join(",", d.Select(x => x.ToString("R", CultureInfo.InvariantCulture))) + "}";
            return "";
        }
        /// <summary>The numbers of a source (empty or text cells are NaN).</summary>
        private static double[] Data(object src)
        {
            if (src is CellRange r) {
                var l = new List<double>();
                for (int i = r.r1; i <= r.r2; i++) for (int j = r.c1; j <= r.c2; j++) l.Add(r.sheet.GetCell(i, j, false)?.Value is double x ? x : double.NaN);
                return l.ToArray();
            }
            return src as double[] ?? new double[0];
        }
        /// <summary>
        /// With PlotVisibleOnly, a range series is dropped only when every one of its columns is
        /// hidden. Hidden rows and partly hidden ranges still plot in full, whereas
        /// SpreadsheetGear, like Excel, leaves out each hidden cell.
        /// </summary>
        internal double[] Y => chart.PlotVisibleOnly && values is CellRange r && Enumerable.Range(r.c1, r.c2 - r.c1 + 1).All(r.sheet.hiddenCols.Contains) ? new double[0] : Data(values);
        internal double[] X { get { var x = Data(xvalues); return x.Length > 0 ? x : Enumerable.Range(1, Y.Length).Select(i => (double)i).ToArray(); } }

        public AxisGroup AxisGroup { get; set; } = AxisGroup.Primary;
        public IChartFormat Format => format;
        public MarkerStyle MarkerStyle { get; set; } = MarkerStyle.None;
        public int MarkerSize { get; set; } = 5;
        public Color MarkerForegroundColor { get => markerFore; set => markerFore = value; }
        public Color MarkerBackgroundColor { get => markerBack; set => markerBack = value; }
        /// <summary>
        /// Always 0 in this stub; SpreadsheetGear reports the series' pie explosion.
        /// </summary>
        public int Explosion => 0;
        public IPoints Points => this;
        public bool HasDataLabels { get; set; }
        public IDataLabels DataLabels => this;
        public IErrorBars ErrorBars => errorBars;
        /// <summary>Error bars in the series' colour (this stand-in does not draw them).</summary>
        public IErrorBars ErrorBar(ErrorBarDirection direction, ErrorBarInclude include, ErrorBarType type, object amount, object minusValues)
        {
            // All five arguments are ignored here, so the bars keep only the series' line colour
            // at weight 0.75, with no direction or amounts, while SpreadsheetGear sets them from
            // the arguments.
            return errorBars = new ChartFormat(format.line.fore.RGB, 0.75);
        }
        public void Delete() => chart.series.Remove(this);

        int IPoints.Count => Y.Length;
        private Point At(int i) { if (!points.TryGetValue(i, out Point p)) points[i] = p = new Point(); return p; }
        IPoint IPoints.this[int index] => At(index);

        public DataLabelPosition Position { get; set; } = DataLabelPosition.Right;
        IChartFormat IDataLabels.Format => labelFormat;
        IDataLabel IDataLabels.this[int index] => At(index);
    }

    internal class Point : IPoint, IDataLabel
    {
        internal ChartFormat format;
        public IChartFormat Format => format ?? (format = new ChartFormat());
        public string Text { get; set; }
        public bool ShowValue { get; set; } = true;
    }
}
