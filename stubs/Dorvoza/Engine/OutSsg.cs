// Stand-in for the host engine's spreadsheet output (Sysatro.Dorvoza.OutSsg.SsgOutput): runs a model
// and writes the time and variable columns into the output range of the chart's data sheet (name,
// unit and values per column) and the chart's series; stores and loads curves as ECX, CSV, R and EXP
// files. The chart is named "Sheet.shape" (e.g. "Simulation.chtSim").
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
        public TWorkModel Model { get; }
        public WorkbookView View { get; }
        public string Chart { get; }
        /// <summary>Clock time of time 0: when set, the time column holds dates (OA days) instead of hours.</summary>
        public DateTime? DateOffset { get; set; }
        /// <summary>Shows the run's messages to the user.</summary>
        public MsgBoxProc MsgBox { get; set; }

        public SsgOutput(TWorkModel model, WorkbookView view, string chart)
        {
            Model = model; View = view; Chart = chart;
        }

        public SsgOutput(WorkbookView view, string chart) : this(null, view, chart) { }

        /// <summary>Empties the output range and removes the chart's series.</summary>
        public void Clear() { throw new NotImplementedException("gap"); }

        /// <summary>Simulates the model (Pop: its own parameters; CI: with confidence curves) into the output and chart.</summary>
        public void Run(SimMode mode) { throw new NotImplementedException("gap"); }

        public void StoreECX(string file, List<ISeries> series, string label, string unit) { throw new NotImplementedException("gap"); }
        public void StoreCSV(string file, List<ISeries> series, string label, string unit) { throw new NotImplementedException("gap"); }
        public void StoreR(string file) { throw new NotImplementedException("gap"); }
        public void LoadECX(string file, bool replace) { throw new NotImplementedException("gap"); }
        public void LoadCSV(string file) { throw new NotImplementedException("gap"); }
        public void LoadEXP(string file) { throw new NotImplementedException("gap"); }

        /// <summary>The colour made darker (factor -1..0, towards black) or lighter (0..1, towards white).</summary>
        public static Color ChangeColorBrightness(Color color, double factor)
        {
            int argb = color.ToArgb();
            double r = (argb >> 16) & 255, g = (argb >> 8) & 255, b = argb & 255;
            factor = Math.Max(-1, Math.Min(1, factor));
            if (factor < 0)
            {
                r *= 1 + factor; g *= 1 + factor; b *= 1 + factor;
            }
            else
            {
                r += (255 - r) * factor; g += (255 - g) * factor; b += (255 - b) * factor;
            }
            return Color.FromArgb((int)Math.Round(r), (int)Math.Round(g), (int)Math.Round(b));
        }
    }
}
