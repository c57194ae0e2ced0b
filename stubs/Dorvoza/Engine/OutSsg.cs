// Stand-in for the host engine's spreadsheet output (Sysatro.Dorvoza.OutSsg.SsgOutput): runs a model into
// the chart's output range and series ("Sheet.shape"); stores and loads curves.
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;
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

        public SsgOutput(TWorkModel model, WorkbookView view, string chart) : this(view, chart) { }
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
        public void Run(SimMode mode) { throw new NotImplementedException("gap"); }
        public void StoreECX(string file, List<ISeries> series, string label, string unit) { throw new NotImplementedException("gap"); }
        public void StoreCSV(string file, List<ISeries> series, string label, string unit) { throw new NotImplementedException("gap"); }
        public void StoreR(string file) { throw new NotImplementedException("gap"); }
        public void LoadECX(string file, bool replace) { throw new NotImplementedException("gap"); }
        public void LoadCSV(string file) { throw new NotImplementedException("gap"); }
        public void LoadEXP(string file) { throw new NotImplementedException("gap"); }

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
