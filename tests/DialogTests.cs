// L1-L3: the sheet-drawn dialogs opened from their own .resx, answered by clicks and keys on their view.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza;
using Xunit;

namespace MwPharm.Tests
{
    /// <summary>
    /// Opens MessageDialog, InputDialog and SeriesSelect against a small caller workbook and
    /// answers each from a handler registered with Ui.When before the Display or SelectSeries call.
    /// Each handler reads the dialog's own sheet through its view field, records what it shows,
    /// then clicks a shape or cell or sends a key. After Ui.Run returns, each test checks the
    /// returned DialogResult, ref value or series list together with what the handler recorded. The
    /// caller workbook gives every dialog the same Main sheet and chart, so the three tests share
    /// one starting state.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Workbook script for Ui.Workbook: four mwp styles, a Main sheet whose A1:A3 hold 1, 2 and
        /// 3, and chart cht with C01.C bound to those cells, C02.C holding literal values and a
        /// Cursor series. The third test expects only C01.C and C02.C as rows in the dialog.
        /// </summary>
        const string Caller = "workbook\nstyle mwpLabel\nstyle mwpInput unlocked\nstyle mwpNormal\nstyle mwpOutput\nsheet Main active\n" +
            "A1 # 1\nA2 # 2\nA3 # 3\nshape chart cht C1 200 100\nseries cht C01.C =Main!$A$1:$A$3\nseries cht C02.C {4,5}\nseries cht Cursor {1}\n";

        /// <summary>
        /// Reads the dialog's field named view, the WorkbookView its sheet is drawn on, so handlers
        /// can read cells and click shapes by name.
        /// </summary>
        static WorkbookView View(Form f) { return Ui.Field<WorkbookView>(f, "view"); }

        [Fact]
        public void L1_MessageDialog_labels_buttons_and_returns_the_click()
        {
            var wb = Ui.Workbook(Caller);
            DialogResult r = DialogResult.None;
            string message = null, b1 = null, b2 = null;
            Ui.Run(() =>
            {
                // The handler is registered before Display, so the dialog's labels can be read and
                // answered from inside the same Ui.Run.
                Ui.When<MessageDialog>(d =>
                {
                    var ws = View(d).ActiveWorksheet;
                    message = ws.Range["txtMessage"].Text;
                    b1 = ws.Shapes["but1"].TextFrame.Characters.Text;
                    b2 = ws.Shapes["but2"].TextFrame.Characters.Text;
                    // The second button of YesNoCancel reads No, and clicking it is what makes
                    // Display return No.
                    Ui.Click(View(d), "but2");
                });
                r = MessageDialog.Display(wb, "Delete the case?", "Case", MessageBoxButtons.YesNoCancel);
            });
            Assert.Equal(DialogResult.No, r);
            Assert.Equal("Delete the case?", message);
            Assert.Equal(("Yes", "No"), (b1, b2));

            // Enter answers Yes where a Yes button shows, else OK.
            Ui.Run(() =>
            {
                Ui.When<MessageDialog>(d => Ui.Key(View(d), Keys.Enter));
                r = MessageDialog.Display(wb, "Go on?", "Case", MessageBoxButtons.YesNo);
            });
            Assert.Equal(DialogResult.Yes, r);
            Ui.Run(() =>
            {
                Ui.When<MessageDialog>(d => Ui.Key(View(d), Keys.Enter));
                r = MessageDialog.Display(wb, "Saved", "Case");
            });
            Assert.Equal(DialogResult.OK, r);
        }

        [Fact]
        public void L2_InputDialog_accepts_a_number_and_refuses_a_negative_one()
        {
            var wb = Ui.Workbook(Caller);
            // value goes in by ref as 5, which the handler sees first in txtInput, and comes back
            // as 12.5 only because the typed entry was accepted.
            double value = 5;
            DialogResult r = DialogResult.None;
            var seen = new List<object>();
            Ui.Run(() =>
            {
                Ui.When<InputDialog>(d =>
                {
                    var view = View(d);
                    var input = view.ActiveWorksheet.Range["txtInput"];
                    // seen records the cell before typing and again after the refused OK, so it
                    // holds 5 and then 0.
                    seen.Add(input.Value);
                    input.Select();
                    Ui.Type(view, "-3");
                    Ui.Click(view, "butOk");          // refused: the cell goes back to 0
                    seen.Add(input.Value);
                    input.Select();
                    Ui.Type(view, "12.5");             // Enter accepts it
                });
                r = InputDialog.Display(wb, "Dose", "Input", ref value);
            });
            Assert.Equal(DialogResult.OK, r);
            Assert.Equal(12.5, value);
            Assert.Equal(new List<object> { 5.0, 0.0 }, seen);

            Ui.Run(() =>
            {
                Ui.When<InputDialog>(d => Ui.Click(View(d), "butCancel"));
                // Cancel must leave value at the 12.5 written by the first run.
                r = InputDialog.Display(wb, "Dose", "Input", ref value);
            });
            Assert.Equal(DialogResult.Cancel, r);
            Assert.Equal(12.5, value);
        }

        [Fact]
        public void L3_SeriesSelect_returns_the_checked_series()
        {
            var wb = Ui.Workbook(Caller);
            var chart = wb.Worksheets["Main"].Shapes["cht"].Chart;
            List<ISeries> chosen = null;
            string prefix = null, postfix = null;
            var names = new List<string>();
            Ui.Run(() =>
            {
                Ui.When<SeriesSelect>(d =>
                {
                    var view = View(d);
                    var ws = view.ActiveWorksheet;
                    // Walks down from txtName until the first empty cell, collecting one name per
                    // series row.
                    for (int i = 0; ws.Range["txtName"].Offset(i, 0).Value != null; i++) names.Add(ws.Range["txtName"].Offset(i, 0).Text);
                    // Row offsets follow the order of the names list, so offset 1 is the second
                    // series; C01.C is expected back as well, so it starts checked.
                    Ui.Click(view, ws.Range["txtSelect"].Offset(1, 0));   // checks C02.C
                    // The prefix is written straight into the cell and must come back through the
                    // out parameter.
                    ws.Range["txtPrefix"].Value = "pre";
                    Ui.Click(view, "butOk");
                });
                chosen = SeriesSelect.SelectSeries(chart, out prefix, out postfix);
            });
            Assert.Equal(new List<string> { "C01.C", "C02.C" }, names);
            Assert.Equal(new List<string> { "C01.C", "C02.C" }, chosen.Select(s => s.Name).ToList());
            Assert.Equal("pre", prefix);

            // Unchecking the one checked series leaves nothing: null; a second series named C02.C is one row.
            chart.SeriesCollection.Add().Name = "C02.C";
            Ui.Run(() =>
            {
                Ui.When<SeriesSelect>(d =>
                {
                    // Row 0 of txtSelect is the click target here; the first run listed C01.C in
                    // that row.
                    Ui.Click(View(d), View(d).ActiveWorksheet.Range["txtSelect"]);
                    Ui.Key(View(d), Keys.Enter);
                });
                chosen = SeriesSelect.SelectSeries(chart, out prefix, out postfix);
            });
            Assert.Null(chosen);
        }
    }
}
