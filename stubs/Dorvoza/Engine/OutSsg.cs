// Stand-in for the host engine's spreadsheet output (Sysatro.Dorvoza.OutSsg.SsgOutput): runs a model into
// the chart's output range and series ("Sheet.shape"); stores and loads curves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModSim;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.OutSsg
{
    public class SsgOutput
    {
        // Clock time of time 0: when set, the time column holds dates instead of hours.
        public DateTime? DateOffset { get; set; }
        public MsgBoxProc MsgBox { get; set; }

        readonly WorkbookView view;
        readonly string chart;
        readonly TWorkModel model;

        public SsgOutput(TWorkModel model, WorkbookView view, string chart) : this(view, chart) { this.model = model; }
        public SsgOutput(WorkbookView view, string chart) { this.view = view; this.chart = chart; }

        // The chart "Sheet.shape" of the view's workbook.
        IChart Chart()
        {
            string[] part = chart.Split('.');
            return view.ActiveWorkbook.Worksheets[part[0]].Shapes[part[1]].Chart;
        }

        // Empties the output range (from the workbook's name "output" to the end of its sheet's used
        // range) and removes the chart's series.
        public void Clear()
        {
            ISeriesCollection list = Chart().SeriesCollection;
            while (list.Count > 0) list[0].Delete();
            IRange output = view.ActiveWorkbook.Names["output"]?.RefersToRange;
            if (output == null) return;
            IRange used = output.Worksheet.UsedRange;
            int rows = used.Row + used.RowCount - output.Row, cols = used.Column + used.ColumnCount - output.Column;
            if (rows > 0 && cols > 0) output[0, 0, rows - 1, cols - 1].Value = null;
        }
        // Runs the model (Simulator.Settings.Xend h): the output range gets the time (row -2 "Time", row -1
        // its unit; hours in Sys.Tend's unit, or dates from DateOffset) and one column per observed
        // variable (name, unit, values in its unit), the chart one series per column (hidden when NoPlot)
        // and one per plotted variable with observations (sheet Observations: time, value). CI adds
        // after a variable of ListCI the columns name_lo and name_up: the half band (hidden, error bars).
        public void Run(SimMode mode)
        {
            Clear();
            model.ExpandEvents();
            TSimulator sim = model.Simulator;
            sim.Abort = false;
            double xend = sim.Settings.Xend > 0 ? sim.Settings.Xend : 24;
            var grid = new SortedSet<double>();
            for (int i = 0; i <= 400; i++) grid.Add(xend * i / 400);
            foreach (TEvent ev in model.Events.Where(e => e.Texe <= xend)) { grid.Add(ev.Texe); grid.Add(Math.Min(xend, ev.Texe + ev.Tdur)); }
            var t = new List<double>(); var c = new List<double>();
            foreach (double x in grid)
            {
                model.Sys.Tsim.Value = x;
                c.Add(TSimulator.Conc(model, x)); t.Add(x);
                if (!sim.Output(t.Count - 1) && t.Count > 1) break; // an aborted run keeps two points
            }
            int n = t.Count;
            double[] auc = new double[n];
            for (int i = 1; i < n; i++) auc[i] = auc[i - 1] + (c[i] + c[i - 1]) / 2 * (t[i] - t[i - 1]);
            Func<double, double> aucAt = x => x <= 0 ? 0 : Interp(t, auc, x);

            IRange output = view.ActiveWorkbook.Names["output"].RefersToRange;
            IChart cht = Chart();
            output[-2, 0].Value = "Time";
            output[-1, 0].Value = DateOffset == null ? model.Sys.Tend.Unit.Name : "date";
            for (int i = 0; i < n; i++) output[i, 0].Value = DateOffset == null ? t[i] / model.Sys.Tend.Unit.Factor : DateOffset.Value.AddHours(t[i]).ToOADate();
            var ci = mode == SimMode.CI ? model.Variables.Values.Where(v => v.Observed && !v.Object.NoCI && !(v is TIntVariable) && v.Alias != "").ToList() : new List<TVariable>();
            double z = model.PlotSet.CIRange >= 99 ? 2.576 : model.PlotSet.CIRange >= 95 ? 1.96 : model.PlotSet.CIRange >= 90 ? 1.645 : 1;
            int col = 1;
            foreach (TVariable v in model.Variables.Values.Where(v => v.Observed && !(v.Object is TSystem)).ToList())
            {
                double[] y = new double[n];
                for (int i = 0; i < n; i++) y[i] = v.UsrUnitValue(Value(v, t[i], c[i], aucAt));
                ISeries ser = Column(output, cht, col++, v.FullName, v.Unit.Name, y, v.NoPlot, n);
                ser.Format.Line.ForeColor.RGB = Color.FromArgb(v.Color == 0 ? unchecked((int)0xFF000000) : v.Color);
                if (v.Axis == 1) ser.AxisGroup = AxisGroup.Secondary;
                if (!ci.Contains(v)) continue;
                // the band: a CV of 25 % of the clearance, z of the CI range
                double[] d = y.Select(x => z * 0.25 * Math.Abs(x)).ToArray();
                ISeries lo = Column(output, cht, col++, v.FullName + "_lo", v.Unit.Name, d, true, n);
                Column(output, cht, col++, v.FullName + "_up", v.Unit.Name, d, true, n);
                ser.ErrorBar(ErrorBarDirection.Y, ErrorBarInclude.Both, ErrorBarType.Custom, lo.Values, lo.Values);
            }
            IWorksheet obs = view.ActiveWorkbook.Worksheets["Observations"];
            obs.UsedRange.Value = null;
            int k = 0;
            foreach (TVariable v in model.Variables.Values.Where(v => v.Observed && !v.NoPlot && v.Observations.Any(o => !o.Exclude)).ToList())
            {
                var list = v.Observations.Where(o => !o.Exclude).OrderBy(o => o.Tobs).ToList();
                obs.Cells[0, 4 * k].Value = v.FullName; obs.Cells[0, 4 * k + 1].Value = v.Unit.Name;
                for (int i = 0; i < list.Count; i++)
                {
                    obs.Cells[i + 1, 4 * k].Value = DateOffset == null ? list[i].Tobs / model.Sys.Tend.Unit.Factor : DateOffset.Value.AddHours(list[i].Tobs).ToOADate();
                    obs.Cells[i + 1, 4 * k + 1].Value = list[i].UnitValue;
                }
                ISeries ser = cht.SeriesCollection.Add();
                ser.Name = v.FullName + " [" + v.Unit.Name + "]";
                ser.XValues = obs.Cells[1, 4 * k, list.Count, 4 * k];
                ser.Values = obs.Cells[1, 4 * k + 1, list.Count, 4 * k + 1];
                ser.Format.Line.Visible = false;
                ser.MarkerStyle = MarkerStyle.Circle;
                k++;
            }
            IAxis axis = cht.Axes[AxisType.Category];
            axis.MinimumScale = (double)output[0, 0].Value;
            axis.MaximumScale = (double)output[n - 1, 0].Value;
        }

        // Writes column col of the output range (name, unit, values) and adds its series.
        ISeries Column(IRange output, IChart cht, int col, string name, string unit, double[] y, bool hidden, int n)
        {
            output[-2, col].Value = name;
            output[-1, col].Value = unit;
            for (int i = 0; i < n; i++) output[i, col].Value = y[i];
            output[0, col].EntireColumn.Hidden = hidden;
            ISeries ser = cht.SeriesCollection.Add();
            ser.Name = name + " (" + unit + ")";
            ser.Values = output[0, col, n - 1, col];
            ser.XValues = output[0, 0, n - 1, 0];
            return ser;
        }

        // The standard value of v at t h (C01.C: c; an integrator's AUC by trapezoid; others constant).
        double Value(TVariable v, double t, double c, Func<double, double> auc)
        {
            if (v.Object is TCompartment && (v.Name == "C" || v.Name == "Cu")) return c;
            if (!(v.Object is TIntegrator itg)) return v.Value;
            double tauc = itg.Tauc.Value > 0 ? itg.Tauc.Value : 24;
            switch (v.Name)
            {
                case "AUCC": return auc(t);
                case "AUC": return auc(t) - auc(t - tauc);
                case "AUC24": return auc(t) - auc(t - 24);
                case "AVE": return (auc(t) - auc(t - tauc)) / tauc;
                case "AVEC": return t > 0 ? auc(t) / t : c;
            }
            return v.Value;
        }

        static double Interp(List<double> t, double[] y, double x)
        {
            int i = t.BinarySearch(x);
            if (i >= 0) return y[i];
            i = ~i;
            if (i >= t.Count) return y[t.Count - 1];
            return y[i - 1] + (y[i] - y[i - 1]) * (x - t[i - 1]) / (t[i] - t[i - 1]);
        }

        // The numbers of a series' values or x values ("={1,2}" or "=Sheet!A1:A9").
        double[] Numbers(object formula)
        {
            string s = formula.ToString().TrimStart('=');
            if (s.StartsWith("{")) return s.Trim('{', '}').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, Inv)).ToArray();
            int bang = s.LastIndexOf('!');
            IRange r = view.ActiveWorkbook.Worksheets[s.Substring(0, bang).Trim('\'')].Range[s.Substring(bang + 1)];
            var list = new List<double>();
            for (int i = 0; i < r.RowCount; i++) list.Add(r[i, 0].Value is double d ? d : double.NaN);
            return list.ToArray();
        }

        // Adds a curve as a dotted series of constant values (a name in use gets a "'").
        void AddCurve(string name, double[] x, double[] y)
        {
            ISeriesCollection list = Chart().SeriesCollection;
            while (Enumerable.Range(0, list.Count).Any(i => list[i].Name == name)) name += "'";
            ISeries ser = list.Add();
            ser.Name = name;
            ser.XValues = "={" + string.Join(",", x.Select(v => v.ToString("R", Inv))) + "}";
            ser.Values = "={" + string.Join(",", y.Select(v => v.ToString("R", Inv))) + "}";
            ser.Format.Line.DashStyle = LineDashStyle.SystemDot;
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // The curves with points, but the cursors and the marker.
        List<ISeries> Curves()
        {
            ISeriesCollection list = Chart().SeriesCollection;
            return Enumerable.Range(0, list.Count).Select(i => list[i])
                .Where(s => s.Points.Count > 0 && !s.Name.StartsWith("Cursor") && s.Name != "Marker" && s.Name != "TimeLabels").ToList();
        }

        // ECX (a text format of this stand-in): per curve a line "curve <name>", then one "x y" line per
        // point (invariant numbers).
        public void StoreECX(string file, List<ISeries> series, string label, string unit)
        {
            if (series == null) return;
            var sb = new StringBuilder();
            foreach (ISeries s in series)
            {
                sb.Append("curve ").Append(Label(s.Name, label, unit)).Append('\n');
                double[] x = Numbers(s.XValues), y = Numbers(s.Values);
                for (int i = 0; i < y.Length; i++) sb.Append(x[i].ToString("R", Inv)).Append(' ').Append(y[i].ToString("R", Inv)).Append('\n');
            }
            File.WriteAllText(file, sb.ToString());
        }

        // The series' name "name (unit)" as "<prefix>name<postfix> (unit)".
        static string Label(string name, string prefix, string postfix)
        {
            int i = name.IndexOf(" (");
            return i < 0 ? prefix + name + postfix : prefix + name.Substring(0, i) + postfix + name.Substring(i);
        }

        // CSV: a header row (Time, then the curves' names), then per point the time of the first curve
        // and each curve's value.
        public void StoreCSV(string file, List<ISeries> series, string label, string unit)
        {
            if (series == null || series.Count == 0) return;
            var ys = series.Select(s => Numbers(s.Values)).ToList();
            double[] x = Numbers(series[0].XValues);
            var lines = new List<string> { "Time," + string.Join(",", series.Select(s => "\"" + Label(s.Name, label, unit) + "\"")) };
            for (int i = 0; i < x.Length; i++)
                lines.Add(x[i].ToString("R", Inv) + "," + string.Join(",", ys.Select(y => i < y.Length ? y[i].ToString("R", Inv) : "")));
            File.WriteAllLines(file, lines);
        }

        // An R script holding the curves as vectors that plots them.
        public void StoreR(string file)
        {
            var sb = new StringBuilder();
            int i = 0;
            foreach (ISeries s in Curves())
            {
                i++;
                sb.AppendFormat("x{0} <- c({1})\ny{0} <- c({2})\n", i, string.Join(",", Numbers(s.XValues).Select(v => v.ToString("R", Inv))),
                    string.Join(",", Numbers(s.Values).Select(v => v.ToString("R", Inv))));
                sb.AppendFormat(i == 1 ? "plot(x1, y1, type = \"l\", xlab = \"Time\", ylab = \"{0}\")\n" : "lines(x{1}, y{1}, col = {1})\n", s.Name, i);
            }
            File.WriteAllText(file, sb.ToString());
        }

        // replace: the chart's series go first.
        public void LoadECX(string file, bool replace)
        {
            if (replace) Clear();
            string name = null; var x = new List<double>(); var y = new List<double>();
            foreach (string line in File.ReadAllLines(file).Concat(new[] { "curve" }))
            {
                if (line.StartsWith("curve"))
                {
                    if (name != null) AddCurve(name, x.ToArray(), y.ToArray());
                    name = line.Length > 6 ? line.Substring(6) : null; x.Clear(); y.Clear();
                    continue;
                }
                string[] p = line.Split(' ');
                if (p.Length == 2) { x.Add(double.Parse(p[0], Inv)); y.Add(double.Parse(p[1], Inv)); }
            }
        }

        public void LoadCSV(string file)
        {
            string[] lines = File.ReadAllLines(file);
            string[] names = lines[0].Split(',').Select(h => h.Trim('"')).ToArray();
            var rows = lines.Skip(1).Select(l => l.Split(',')).Where(r => r.Length == names.Length).ToList();
            double[] x = rows.Select(r => double.Parse(r[0], Inv)).ToArray();
            for (int j = 1; j < names.Length; j++)
            {
                var pts = Enumerable.Range(0, rows.Count).Where(i => rows[i][j] != "").ToList();
                AddCurve(names[j], pts.Select(i => x[i]).ToArray(), pts.Select(i => double.Parse(rows[i][j], Inv)).ToArray());
            }
        }

        // EXP (old export): lines of time and value (blanks or tabs between); other lines are skipped.
        public void LoadEXP(string file)
        {
            var x = new List<double>(); var y = new List<double>();
            foreach (string line in File.ReadAllLines(file))
            {
                string[] p = line.Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length >= 2 && double.TryParse(p[0], NumberStyles.Float, Inv, out double a) && double.TryParse(p[1], NumberStyles.Float, Inv, out double b)) { x.Add(a); y.Add(b); }
            }
            AddCurve(Path.GetFileNameWithoutExtension(file), x.ToArray(), y.ToArray());
        }

        // The colour darker (factor -1..0) or lighter (0..1).
        public static Color ChangeColorBrightness(Color color, double factor)
        {
            int argb = color.ToArgb();
            factor = Math.Max(-1, Math.Min(1, factor));
            Func<int, int> channel = shift =>
            {
                double c = (argb >> shift) & 255;
                return (int)Math.Round(factor < 0 ? c * (1 + factor) : c + (255 - c) * factor);
            };
            return Color.FromArgb(channel(16), channel(8), channel(0));
        }
    }
}
