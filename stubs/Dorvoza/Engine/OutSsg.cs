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

        public SsgOutput(TWorkModel model, WorkbookView view, string chart) { }
        public SsgOutput(WorkbookView view, string chart) { }

        // Empties the output range and removes the chart's series.
        public void Clear() { throw new NotImplementedException("gap"); }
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
