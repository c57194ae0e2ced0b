// P7: the Simulation sheet of a case with two doses: the curve, the cursor, pages and scales, the
// reference dose, user slots, population curve, notes, curves saved and loaded; the tracking branches.
using System;
using System.IO;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModSim;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.PluLib;
using Xunit;

namespace MwPharm.Tests
{
    /// <summary>
    /// Each test loads a case with the two doses from TwoDoses and checks the Simulation sheet's
    /// cells, the chart and the plug-in's members, which it reaches by reflection.
    /// </summary>
    public class SimulationTests : PlugInTest
    {
        /// <summary>
        /// A cell of the history data, addressed by zero-based row and column offsets.
        /// </summary>
        IRange D(int row, int col) => F("rngHisData")[row, col];
        /// <summary>
        /// A cell of the output range; negative rows reach the header rows above it, with the
        /// variable name at -2 and the unit at -1.
        /// </summary>
        IRange O(int row, int col) => F("output")[row, col];
        IChart Chart => View.ActiveWorksheet.Shapes["chtSim"].Chart;
        IAxis X => Chart.Axes[AxisType.Category];
        /// <summary>
        /// Calls a plug-in member by name through Ui.Call, non-public members included.
        /// </summary>
        object Call(string name, params object[] args) => Ui.Call(host.Plugin, name, args);
        /// <summary>Picks an item of a list cell, as the list box does.</summary>
        void Pick(string cell, string item) => Pick(F(cell), item);
        void Pick(IRange cell, string item) { cell.Select(); cell.UndoValue(View, item); }

        /// <summary>Two doses of 240 mg infused over 0.5 h, 12 h apart (and a note and a level when asked); the Simulation sheet.</summary>
        void TwoDoses(bool level = false)
        {
            // LoadedCase leaves the History sheet active, so the first dose row can be typed
            // straight away.
            LoadedCase();
            Ui.Run(() =>
            {
                // Row 0 holds the date, the time, the entry kind "I" and 240 mg; columns 5–7 hold
                // the dose count, the interval and the infusion time.
                Type(D(0, 0), "01122026"); Type(D(0, 1), "8:00"); Type(D(0, 2), "I"); Type(D(0, 3), "240");
                Type(D(0, 5), "2"); Type(D(0, 6), "12"); Type(D(0, 7), "0.5"); Type(F("rngHisNote")[0, 0], "first dose");
                // A second row at 19:00 with a level of 4 in column 8.
                if (level) { Type(D(1, 0), "="); Type(D(1, 1), "19:00"); Type(D(1, 8), "4"); }
            });
            Show("Simulation"); // the rows reach the model as the host updates the plug-in after the sheet change
        }

        /// <summary>
        /// Searches the output's time column for the row whose time equals t within 1e-9; Row(12.5)
        /// gives the end of the second infusion.
        /// </summary>
        int Row(double t) { int i = 0; while (Math.Abs((double)O(i, 0).Value - t) > 1e-9) i++; return i; }

        [Fact]
        public void P7_the_curve_follows_the_doses_and_the_cursor_reads_it()
        {
            TwoDoses();
            Ui.Run(() =>
            {
                var clone = Field<TWorkModel>("clone");
                Assert.Equal(1.0, F("txtSimN0").Value);
                Assert.Equal("C01.C", O(-2, 1).Text); Assert.Equal("mg/L", O(-1, 1).Text);
                // The peaks fall at the infusion ends, 0.5 h and 12.5 h.
                double peak1 = (double)O(Row(0.5), 1).Value, peak2 = (double)O(Row(12.5), 1).Value;
                // The sheet's value matches the simulator's own concentration at 12.5 h to 9
                // places.
                Assert.Equal(TSimulator.Conc(clone, 12.5), peak2, 9);
                // The second peak also holds what is left of the first dose.
                Assert.True(peak2 > peak1 && peak1 > 5);
                Assert.Equal("C01.C (mg/L)", Chart.SeriesCollection[0].Name);
                // Right moves the cursor one output row, from row 0 to row 1.
                Key(F("txtSimConc"), Keys.Right);
                Assert.Equal(O(1, 1).Value, F("txtSimConc").Value);
                Click("butSimR2"); Click("butSimL1");
                Assert.Equal(O(100, 1).Value, F("txtSimConc").Value);
                Assert.Equal(O(100, 0).Value, F("txtSimSpan").Value);
                Assert.Equal(O(100, 0).Value, F("rngCursorX")[1, 0].Value);
                // R0 jumps to the next dose: dose 2, at the 12 h marker.
                Click("butSimR0");
                Assert.Equal(2.0, F("txtSimN0").Value); Assert.Equal(12.0, F("txtMarkerX0").Value);
            });
        }

        [Fact]
        public void P7_pages_span_scales_and_gmax_change_what_is_shown()
        {
            TwoDoses();
            Ui.Run(() =>
            {
                Pick("txtSimPage", "12 hours");
                // A 12-hour page shows 0–12 h; RP moves on to the next page, which starts at 12.
                Assert.Equal(0.0, X.MinimumScale); Assert.Equal(12.0, X.MaximumScale);
                Click("butSimRP");
                Assert.Equal(12.0, X.MinimumScale);
                Type(F("txtSimSpan"), "5");
                // A new span brings the view back to the first page, and txtSimConc still reads
                // the cursor's row.
                Assert.Equal(0.0, X.MinimumScale); Assert.Equal(O(Field<int>("index"), 1).Value, F("txtSimConc").Value);
                Type(F("txtSimGmax"), "20");
                Assert.Equal(20.0, Chart.Axes[AxisType.Value].MaximumScale);
                Assert.Equal(20.0, F("rngCursorY0")[1, 0].Value); // the reference dose line spans the axis
                Pick("txtSimScaleY", "log 2 decades");
                Assert.Equal(ScaleType.Logarithmic, Chart.Axes[AxisType.Value].ScaleType);
                // Two decades below the maximum of 20 gives 20 / 100 = 0.2.
                Assert.Equal(0.2, Chart.Axes[AxisType.Value].MinimumScale, 9);
                Pick("txtSimScaleX", "days");
                // In days, the 0.5 h infusion end is at 0.5 / 24 day.
                Assert.Equal("day", O(-1, 0).Text); Assert.Equal(0.5 / 24, (double)O(Row(0.5 / 24), 0).Value, 9);
                // The chart editor is closed as soon as it opens.
                using (Ui.When<ChartExplorer>(d => d.Close())) Click("butSimEdit");
                Pick("txtSimScaleX", "date");
                // The date scale writes times as OLE automation dates of the dose times.
                Assert.Equal(new DateTime(2026, 12, 1, 8, 0, 0).ToOADate(), (double)O(0, 0).Value, 6);
            });
        }

        [Fact]
        public void P7_user_slots_population_curve_notes_and_the_cursor_row()
        {
            TwoDoses(level: true);
            Show("Status"); Ui.Run(() => Type(F("txtPatBw"), "80")); Show("Simulation");
            Ui.Run(() =>
            {
                Pick("txtSimUserV01", "P.Bw");
                // The weight typed on the Status sheet reaches the model's patient.
                Assert.Equal(80.0, F("txtSimUser01").Value); // the model's patient has the typed weight
                Pick("txtSimUserV01", "C01.Cu");
                int col = (int)Call("Index", "C01.Cu");
                // Index gives the output column of a variable; choosing it in a slot makes that
                // column visible.
                Assert.True(col > 0 && !O(0, col).EntireColumn.Hidden);
                Assert.NotNull(F("txtSimUserV01").Comment);
                Assert.Equal(F("txtSimConc").Value, F("txtSimUser01").Value);
                Pick(F("txtSimUserV01").Offset(1, 0), "nonsense");
                // An unknown variable name falls back to "(select)".
                Assert.Equal("(select)", F("txtSimUserV01").Offset(1, 0).Text);
                Field<TWorkModel>("model").Variables["C01.C"].Alias = "Conc"; // population and CI curves are of aliased variables
                // A click in the cell two columns left of txtSimPOP switches the population curve
                // on.
                Ui.Click(View, F("txtSimPOP").Offset(0, -2));
                int pop = (int)Call("Index", "C01.C_pop");
                Assert.True(pop > 0 && O(0, pop).Value is double);
                // Reading and then writing the view settings must keep the chosen slot.
                Pick(F("txtSimUserV01").Offset(2, 0), "Conc_pop"); Call("ReadViewSettings"); Call("WriteViewSettings");
                Assert.Equal("Conc_pop", F("txtSimUserV01").Offset(2, 0).Text); // kept with population statistics on and CI off
                Ui.Click(View, F("txtSimCI").Offset(0, -2));
                int lo = (int)Call("Index", "C01.C_lo");
                // The lower bound at row 20 equals 1.96 × 0.25 times the curve's value there.
                Assert.Equal(1.96 * 0.25 * (double)O(20, 1).Value, (double)O(20, lo).Value, 9);
                Click("butSimText");
                // The Notes series is labelled with the note typed on the History sheet.
                Assert.Equal("first dose", ((ISeries)Call("GetSeries", "Notes")).DataLabels[0].Text);
                // End moves the cursor to the last row; F5 then adds a history row at the cursor's
                // time.
                Key(F("txtSimConc"), Keys.End); Key(F("txtSimConc"), Keys.F5);
            });
            Show("History ");
            // The date cell and the time cell add up as a whole day plus a fraction of a day.
            Assert.Equal((double)F("txtSimDate").Value, (double)D(2, 0).Value + (double)D(2, 1).Value, 6);
        }

        [Fact]
        public void P7_curves_saved_as_csv_ecx_and_xlsx_load_again()
        {
            TwoDoses();
            // All four formats are saved; xlsx and R are only saved, while csv and ecx are also
            // loaded back.
            foreach (string ext in new[] { "csv", "ecx", "xlsx", "R" })
            {
                string file = Path.Combine(dir, "curve." + ext);
                Ui.Run(() =>
                {
                    // The series selection dialog is confirmed with OK. Answer is set up before
                    // the click because the file dialog is modal and the click waits on it.
                    using (Ui.When<SeriesSelect>(d => Ui.Click(Ui.Field<WorkbookView>(d, "view"), "butOk")))
                    { Answer(file, "Save"); Click("butSimSave"); }
                });
                Assert.True(File.Exists(file), file);
                if (ext == "xlsx")
                {
                    var book = Factory.GetWorkbookSet().Workbooks.Open(file);
                    // The xlsx is opened with SpreadsheetGear, and its Source sheet names the
                    // curve's variable.
                    Assert.Equal("C01.C", book.Worksheets["Source"].Range["B1"].Text);
                }
                if (ext == "xlsx" || ext == "R") continue;
                // The series count before loading, which is also the index of the first loaded
                // series.
                int n = Chart.SeriesCollection.Count;

                Ui.Run(() => { Answer(file, "Open"); Click("butSimLoad"); });
                Assert.True(Chart.SeriesCollection.Count > n);
                // A loaded curve keeps the original series' name with a prime mark added.
                Assert.StartsWith("C01.C (mg/L)'", Chart.SeriesCollection[n].Name);
                // A loaded curve has as many points as the curve that was saved.
                Assert.Equal(Chart.SeriesCollection[0].Points.Count, Chart.SeriesCollection[n].Points.Count);
            }
            string exp = Path.Combine(dir, "old.exp");
            // An .exp text file: a header line, then one time and concentration pair per line.
            File.WriteAllText(exp, "time conc\n0 1.5\n2 3\n");
            Ui.Run(() => { Answer(exp, "Open"); Click("butSimLoad"); });
            Assert.Equal("={1.5,3}", Chart.SeriesCollection[Chart.SeriesCollection.Count - 1].Values);
        }

        [Fact]
        public void P7_tracking_and_paging_branches()
        {
            TwoDoses();
            Ui.Run(() =>
            {
                var model = Field<TWorkModel>("model");
                // Confidence and population variables are told apart by their name suffixes.
                Assert.True((bool)Call("IsCIVar", "C01.C_lo")); Assert.False((bool)Call("IsCIVar", "C01.C"));
                Assert.True((bool)Call("IsPOPVar", "C01.C_pop")); Assert.False((bool)Call("IsPOPVar", "C01.C_up"));
                // Concentration and reference variables go on axis 0, AUC24 on axis 1, and a null
                // variable on axis 0.
                Assert.Equal(0, Call("GetSimAxis", model.Variables["C01.C"]));
                Assert.Equal(0, Call("GetSimAxis", model.Variables["R01.Max"]));
                Assert.Equal(1, Call("GetSimAxis", model.Variables["AUC.AUC24"]));
                Assert.Equal(0, Call("GetSimAxis", new object[] { null }));
                // FindIndex gives the last output row whose time is at or before 12.25 h.
                int i = (int)Call("FindIndex", 12.25);
                Assert.True((double)O(i, 0).Value <= 12.25 && (double)O(i + 1, 0).Value > 12.25);
                F("txtSimPage").Value = "1 day"; Call("SetPage");
                Assert.Equal(24.0, X.MaximumScale - X.MinimumScale, 9);
                // After two steps forward the page starts at 24 h and ends at the time of the last
                // output row.
                Call("ChangePage", 1); Call("ChangePage", 1);
                Assert.Equal(24.0, X.MinimumScale); Assert.Equal((double)O(Field<int>("indexMax"), 0).Value, X.MaximumScale);
                // Stepping back past the start stops at 0.
                Call("ChangePage", -3);
                Assert.Equal(0.0, X.MinimumScale);
                // iAUCC set to -1 stands for a model without an AUC integrator.
                host.Plugin.GetType().GetField("iAUCC", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(host.Plugin, -1);
                Call("SetRef"); // a model without an AUC integrator
                Assert.Equal(0.0, Field<double>("AUCCref"));
                // a run stops where its output handler aborts it (Escape's way)
                var clone = Field<TWorkModel>("clone");
                // The handler aborts the run once k reaches 10.
                clone.Simulator.OutputEvent += (long k, OutType type, ref bool abort) => abort = k >= 10;
                Field<Sysatro.Dorvoza.OutSsg.SsgOutput>("sgAdapter").Run(SimMode.Pop);
                Assert.True(clone.Simulator.Abort);
                // Rows 0–10 are written and row 11 stays empty, so the run stopped at the abort.
                Assert.True(O(10, 1).Value is double && O(11, 1).Value == null);
            });
        }
    }
}
