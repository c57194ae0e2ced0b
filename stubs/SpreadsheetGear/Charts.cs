// Stand-in for SpreadsheetGear.Charts: a chart shape's series (values and x values as arrays or
// range references, name, markers, line/fill formats, data labels, error bars), its axes (scale
// min/max/major unit, linear or log, gridlines, tick label format, title), title and plot area.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear.Charts
{
    public enum AxisType { Category = 1, Value = 2, SeriesAxis = 3 }
    public enum AxisGroup { Primary = 1, Secondary = 2 }
    public enum ScaleType { Linear = -4132, Logarithmic = -4133 }
    public enum MarkerStyle { Automatic = -4105, None = -4142, Square = 1, Diamond = 2, Triangle = 3, X = -4168, Star = 5, Dot = -4118, Dash = -4115, Circle = 8, Plus = 9 }
    public enum LineDashStyle { Solid = 1, SquareDot = 2, RoundDot = 3, Dash = 4, DashDot = 5, DashDotDot = 6, LongDash = 7, LongDashDot = 8, SystemDash = 10, SystemDot = 11, SystemDashDot = 12, DotSparse = 13 }
    public enum DataLabelPosition { Center = -4108, Left = -4131, Right = -4152, Above = 0, Below = 1, InsideEnd = 2, InsideBase = 4, OutsideEnd = 3, BestFit = 5 }
    public enum ErrorBarDirection { X = -4168, Y = 1 }
    public enum ErrorBarInclude { Both = 1, Plus = 2, Minus = 3, None = -4142 }
    public enum ErrorBarType { FixedValue = 1, Percentage = 2, StDev = -4155, StError = 4, Custom = -4114 }

    public interface IChart
    {
        ISeriesCollection SeriesCollection { get; }
        IAxes Axes { get; }
        IHasAxis HasAxis { get; }
        bool HasTitle { get; set; }
        IChartTitle ChartTitle { get; }
        IPlotArea PlotArea { get; }
        bool PlotVisibleOnly { get; set; }
        ISheet Sheet { get; }
        IShape Shape { get; }
    }

    public interface IHasAxis
    {
        bool this[AxisType axisType] { get; set; }
        bool this[AxisType axisType, AxisGroup axisGroup] { get; set; }
    }

    public interface IAxes : System.Collections.IEnumerable
    {
        IAxis this[AxisType axisType] { get; }
        IAxis this[AxisType axisType, AxisGroup axisGroup] { get; }
    }

    public interface IAxis
    {
        AxisType Type { get; }
        AxisGroup AxisGroup { get; }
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
        bool HasTitle { get; set; }
        IAxisTitle AxisTitle { get; }
    }

    public interface IGridlines { IChartFormat Format { get; } }
    public interface ITickLabels { string NumberFormat { get; set; } IFont Font { get; } }
    public interface IAxisTitle { string Text { get; set; } IFont Font { get; } }
    public interface IChartTitle { string Text { get; set; } IFont Font { get; } }
    public interface IPlotArea
    {
        double Left { get; set; }
        double Top { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        double InsideLeft { get; }
        double InsideTop { get; }
        double InsideWidth { get; }
        double InsideHeight { get; }
        IChartFormat Format { get; }
    }

    public interface IChartFormat
    {
        ILineFormat Line { get; }
        IFillFormat Fill { get; }
    }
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
        bool Visible { get; set; }
        double Transparency { get; set; }
        void Solid();
    }

    public interface ISeriesCollection : System.Collections.IEnumerable
    {
        int Count { get; }
        ISeries this[int index] { get; }
        ISeries Add();
    }

    public interface ISeries
    {
        string Name { get; set; }
        object Values { get; set; }
        object XValues { get; set; }
        int Index { get; }
        AxisGroup AxisGroup { get; set; }
        IChartFormat Format { get; }
        MarkerStyle MarkerStyle { get; set; }
        int MarkerSize { get; set; }
        Color MarkerForegroundColor { get; set; }
        Color MarkerBackgroundColor { get; set; }
        int Explosion { get; set; }
        bool Smooth { get; set; }
        IPoints Points { get; }
        bool HasDataLabels { get; set; }
        IDataLabels DataLabels { get; }
        bool HasErrorBars { get; set; }
        IErrorBars ErrorBars { get; }
        IErrorBars ErrorBar(ErrorBarDirection direction, ErrorBarInclude include, ErrorBarType type, object amount, object minusValues);
        void Delete();
    }

    public interface IPoints
    {
        int Count { get; }
        IPoint this[int index] { get; }
    }
    public interface IPoint
    {
        IChartFormat Format { get; }
        MarkerStyle MarkerStyle { get; set; }
        bool HasDataLabel { get; set; }
        IDataLabel DataLabel { get; }
    }

    public interface IDataLabels
    {
        DataLabelPosition Position { get; set; }
        IChartFormat Format { get; }
        IDataLabel this[int index] { get; }
        bool ShowValue { get; set; }
    }
    public interface IDataLabel
    {
        string Text { get; set; }
        bool ShowValue { get; set; }
        DataLabelPosition Position { get; set; }
    }
    public interface IErrorBars
    {
        IChartFormat Format { get; }
        void Delete();
    }

    internal class ColorFormat : IColorFormat { public Color RGB { get; set; } }
    internal class LineFormat : ILineFormat
    {
        internal readonly ColorFormat fore = new ColorFormat();
        public IColorFormat ForeColor { get { return fore; } }
        public double Weight { get; set; } = 1.5;
        public LineDashStyle DashStyle { get; set; } = LineDashStyle.Solid;
        public bool Visible { get; set; } = true;
        public double Transparency { get; set; }
    }
    internal class FillFormat : IFillFormat
    {
        internal readonly ColorFormat fore = new ColorFormat { RGB = Colors.White }, back = new ColorFormat { RGB = Colors.White };
        public IColorFormat ForeColor { get { return fore; } }
        public IColorFormat BackColor { get { return back; } }
        public bool Visible { get; set; }
        public double Transparency { get; set; }
        public void Solid() { Visible = true; }
    }
    internal class ChartFormat : IChartFormat
    {
        internal readonly LineFormat line = new LineFormat();
        internal readonly FillFormat fill = new FillFormat();
        public ILineFormat Line { get { return line; } }
        public IFillFormat Fill { get { return fill; } }
    }
    internal class TextPart : ITickLabels, IAxisTitle, IChartTitle, IGridlines
    {
        internal readonly Format font = new Format();
        internal readonly ChartFormat format = new ChartFormat();
        public string NumberFormat { get; set; } = "General";
        public string Text { get; set; } = "";
        public IFont Font { get { return new FontAccess(f => f(font), font); } }
        public IChartFormat Format { get { return format; } }
    }

    internal class Axis : IAxis
    {
        internal readonly TextPart labels = new TextPart(), title = new TextPart(), grid = new TextPart();
        internal double min, max = 1, unit = 0.2;
        public Axis(AxisType type, AxisGroup group) { Type = type; AxisGroup = group; grid.format.line.fore.RGB = Colors.Silver; grid.format.line.Weight = 0.75; }
        public AxisType Type { get; }
        public AxisGroup AxisGroup { get; }
        public double MinimumScale { get { return min; } set { min = value; MinimumScaleIsAuto = false; } }
        public double MaximumScale { get { return max; } set { max = value; MaximumScaleIsAuto = false; } }
        public bool MinimumScaleIsAuto { get; set; } = true;
        public bool MaximumScaleIsAuto { get; set; } = true;
        public double MajorUnit { get { return unit; } set { unit = value; MajorUnitIsAuto = false; } }
        public bool MajorUnitIsAuto { get; set; } = true;
        public ScaleType ScaleType { get; set; } = ScaleType.Linear;
        public double CrossesAt { get; set; }
        public bool HasMajorGridlines { get; set; }
        public IGridlines MajorGridlines { get { return grid; } }
        public ITickLabels TickLabels { get { return labels; } }
        public bool HasTitle { get; set; }
        public IAxisTitle AxisTitle { get { HasTitle = true; return title; } }
    }

    internal class Chart : IChart, IHasAxis, IAxes, ISeriesCollection, IPlotArea
    {
        internal readonly Shape shape;
        internal readonly List<Series> series = new List<Series>();
        internal readonly Dictionary<(AxisType, AxisGroup), Axis> axes = new Dictionary<(AxisType, AxisGroup), Axis>();
        internal readonly HashSet<(AxisType, AxisGroup)> shown = new HashSet<(AxisType, AxisGroup)> { (AxisType.Category, AxisGroup.Primary), (AxisType.Value, AxisGroup.Primary) };
        internal readonly TextPart title = new TextPart();
        internal readonly ChartFormat plotFormat = new ChartFormat();
        internal double? plotLeft, plotTop, plotWidth, plotHeight;

        public Chart(Shape shape) { this.shape = shape; }

        internal Axis GetAxis(AxisType t, AxisGroup g)
        {
            if (!axes.TryGetValue((t, g), out Axis a)) axes[(t, g)] = a = new Axis(t, g);
            return a;
        }

        public ISeriesCollection SeriesCollection { get { return this; } }
        public IAxes Axes { get { return this; } }
        public IHasAxis HasAxis { get { return this; } }
        public bool HasTitle { get; set; }
        public IChartTitle ChartTitle { get { return title; } }
        public IPlotArea PlotArea { get { return this; } }
        public bool PlotVisibleOnly { get; set; } = true;
        public ISheet Sheet { get { return shape.owner.sheet; } }
        public IShape Shape { get { return shape; } }

        bool IHasAxis.this[AxisType t] { get { return shown.Contains((t, AxisGroup.Primary)); } set { ((IHasAxis)this)[t, AxisGroup.Primary] = value; } }
        bool IHasAxis.this[AxisType t, AxisGroup g] { get { return shown.Contains((t, g)); } set { if (value) shown.Add((t, g)); else shown.Remove((t, g)); } }
        IAxis IAxes.this[AxisType t] { get { return GetAxis(t, AxisGroup.Primary); } }
        IAxis IAxes.this[AxisType t, AxisGroup g] { get { return GetAxis(t, g); } }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return series.ToList().GetEnumerator(); }

        public int Count { get { return series.Count; } }
        public ISeries this[int index] { get { return series[index]; } }
        public ISeries Add()
        {
            var s = new Series(this) { name = "Series" + (series.Count + 1) };
            s.format.line.fore.RGB = Palette(series.Count);
            s.markerFore = s.markerBack = Palette(series.Count);
            series.Add(s);
            return s;
        }
        internal static Color Palette(int i)
        {
            int[] p = { 0x4472C4, 0xED7D31, 0xA5A5A5, 0xFFC000, 0x5B9BD5, 0x70AD47, 0x264478, 0x9E480E, 0x636363, 0x997300 };
            return Color.FromArgb(unchecked((int)0xFF000000) | p[i % p.Length]);
        }

        // plot area in points, relative to the chart
        public double Left { get { return plotLeft ?? 30; } set { plotLeft = value; } }
        public double Top { get { return plotTop ?? (HasTitle ? 30 : 10); } set { plotTop = value; } }
        public double Width { get { return plotWidth ?? Math.Max(10, shape.Width - Left - 10); } set { plotWidth = value; } }
        public double Height { get { return plotHeight ?? Math.Max(10, shape.Height - Top - 25); } set { plotHeight = value; } }
        public double InsideLeft { get { return Left; } }
        public double InsideTop { get { return Top; } }
        public double InsideWidth { get { return Width; } }
        public double InsideHeight { get { return Height; } }
        public IChartFormat Format { get { return plotFormat; } }
    }

    internal class Series : ISeries, IPoints, IDataLabels
    {
        internal readonly Chart chart;
        internal string name;
        internal object values, xvalues; // Range, double[] or null
        internal readonly ChartFormat format = new ChartFormat();
        internal Color markerFore, markerBack;
        internal readonly ChartFormat labelFormat = new ChartFormat();
        internal readonly Dictionary<int, Point> points = new Dictionary<int, Point>();
        internal ErrorBars errorBars;

        public Series(Chart chart) { this.chart = chart; }

        public string Name { get { return name; } set { name = value; } }
        public object Values { get { return Formula(values); } set { values = Source(value); } }
        public object XValues { get { return Formula(xvalues); } set { xvalues = Source(value); } }

        private object Source(object v)
        {
            switch (v) {
                case null: return null;
                case CellRange r: return r;
                case double[] d: return d;
                case string s:
                    s = s.Trim().TrimStart('=');
                    if (s.StartsWith("{")) { s = s.Trim('{', '}').Trim(); return s.Length == 0 ? new double[0] : Numbers(s.Split(',').Select(x => x.Trim())); }
                    return chart.shape.owner.sheet.book.Resolve(s, chart.shape.owner.sheet);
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
        internal static double[] Data(object src)
        {
            if (src is double[] d) return d;
            if (src is CellRange r) {
                var l = new List<double>();
                for (int i = r.r1; i <= r.r2; i++) for (int j = r.c1; j <= r.c2; j++) {
                    var v = r.sheet.GetCell(i, j, false)?.Value;
                    l.Add(v is double x ? x : double.NaN);
                }
                return l.ToArray();
            }
            return new double[0];
        }
        internal double[] Y { get { return Data(values); } }
        internal double[] X { get { var x = Data(xvalues); return x.Length > 0 ? x : Enumerable.Range(1, Y.Length).Select(i => (double)i).ToArray(); } }

        public int Index { get { return chart.series.IndexOf(this); } }
        public AxisGroup AxisGroup { get; set; } = AxisGroup.Primary;
        public IChartFormat Format { get { return format; } }
        public MarkerStyle MarkerStyle { get; set; } = MarkerStyle.None;
        public int MarkerSize { get; set; } = 5;
        public Color MarkerForegroundColor { get { return markerFore; } set { markerFore = value; } }
        public Color MarkerBackgroundColor { get { return markerBack; } set { markerBack = value; } }
        public int Explosion { get; set; }
        public bool Smooth { get; set; }
        public IPoints Points { get { return this; } }
        public bool HasDataLabels { get; set; }
        public IDataLabels DataLabels { get { return this; } }
        public bool HasErrorBars { get { return errorBars != null; } set { if (!value) errorBars = null; else if (errorBars == null) errorBars = new ErrorBars(this); } }
        public IErrorBars ErrorBars { get { return errorBars; } }
        public IErrorBars ErrorBar(ErrorBarDirection direction, ErrorBarInclude include, ErrorBarType type, object amount, object minusValues)
        {
            errorBars = new ErrorBars(this) { include = include, plus = Source(amount), minus = Source(minusValues) };
            return errorBars;
        }
        public void Delete() { chart.series.Remove(this); }

        // points
        int IPoints.Count { get { return Y.Length; } }
        IPoint IPoints.this[int index]
        {
            get { if (!points.TryGetValue(index, out Point p)) points[index] = p = new Point(this); return p; }
        }

        // data labels
        public DataLabelPosition Position { get; set; } = DataLabelPosition.Right;
        IChartFormat IDataLabels.Format { get { return labelFormat; } }
        IDataLabel IDataLabels.this[int index] { get { return ((IPoints)this)[index].DataLabel; } }
        public bool ShowValue { get; set; } = true;
    }

    internal class Point : IPoint, IDataLabel
    {
        private readonly Series series;
        internal ChartFormat format;
        internal MarkerStyle? marker;
        internal string text;
        internal bool? showValue, hasLabel;
        internal DataLabelPosition? position;
        public Point(Series series) { this.series = series; }
        public IChartFormat Format { get { return format ?? (format = new ChartFormat()); } }
        public MarkerStyle MarkerStyle { get { return marker ?? series.MarkerStyle; } set { marker = value; } }
        public bool HasDataLabel { get { return hasLabel ?? series.HasDataLabels; } set { hasLabel = value; } }
        public IDataLabel DataLabel { get { return this; } }
        public string Text { get { return text; } set { text = value; } }
        public bool ShowValue { get { return showValue ?? series.ShowValue; } set { showValue = value; } }
        public DataLabelPosition Position { get { return position ?? series.Position; } set { position = value; } }
    }

    internal class ErrorBars : IErrorBars
    {
        private readonly Series series;
        internal readonly ChartFormat format = new ChartFormat();
        internal ErrorBarInclude include;
        internal object plus, minus;
        public ErrorBars(Series series) { this.series = series; format.line.fore.RGB = series.format.line.fore.RGB; format.line.Weight = 0.75; }
        public IChartFormat Format { get { return format; } }
        public void Delete() { series.errorBars = null; }
    }
}
