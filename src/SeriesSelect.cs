/*
 * Lets the user pick which curves of a chart to use, along with a prefix and postfix text.
 * SelectSeries indexes the chart's series by name, and SetSeries writes one checkbox and name row
 * per qualifying series. After OK, GetSeries reads the rows back and maps each checked name to its
 * series through the same dictionary, so the rows and the dictionary keys must stay in step.
 */
namespace Sysatro.Dorvoza {
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using SpreadsheetGear;
    using SpreadsheetGear.Geometry;
    using SpreadsheetGear.Charts;
    using SpreadsheetGear.Drawing;
    using SpreadsheetGear.Windows.Forms;
    using SpreadsheetGear.Shapes;
    using Sysatro.Dorvoza.MwpLib;
    using Sysatro.Dorvoza.DosLib;
    using Sysatro.Dorvoza.PluLib;

    public partial class SeriesSelect : GearDialog {

        private Dictionary<string, ISeries> series = new Dictionary<string, ISeries>();

        private IRange txtPrefix, txtPostfix, txtSelect, txtName;

        private IShape butOk, butCancel;

        public static List<ISeries> SelectSeries(IChart chart, out string prefix, out string postfix) {

            prefix = postfix = "";
            using SeriesSelect dialog = new SeriesSelect();
            dialog.Init(dialog.view, chart.Sheet.Workbook);

            dialog.txtPrefix = dialog.view.ActiveWorksheet.Range["txtPrefix"];
            dialog.txtPostfix = dialog.view.ActiveWorksheet.Range["txtPostfix"];
            dialog.txtSelect = dialog.view.ActiveWorksheet.Range["txtSelect"];
            dialog.txtName = dialog.view.ActiveWorksheet.Range["txtName"];
            dialog.butOk = dialog.view.ActiveWorksheet.Shapes["butOk"];
            dialog.butCancel = dialog.view.ActiveWorksheet.Shapes["butCancel"];

            dialog.butOk.TextFrame.Characters.Text = msgOk;
            dialog.butCancel.TextFrame.Characters.Text = msgCancel;

            // Above ten series, the top six rows are frozen so they stay in view while the list
            // scrolls.
            if (chart.SeriesCollection.Count > 10) {
                dialog.view.ActiveWorksheet.WindowInfo.FreezePanes = false;
                dialog.view.ActiveWorksheet.WindowInfo.SplitRows = 6;
                dialog.view.ActiveWorksheet.WindowInfo.FreezePanes = true;
            }

            for (int i = 0; i < chart.SeriesCollection.Count; i++) {
                ISeries series = chart.SeriesCollection[i];
                // Of two series that share a name, the later one is listed and returned.
                dialog.series[series.Name] = series;
            }

            dialog.SetSeries();

            // Cancel returns null with an empty prefix and postfix. OK returns the checked series,
            // or null when none is checked, with both texts read from their cells.
            if (dialog.ShowDialog() == DialogResult.OK) {
                prefix = dialog.txtPrefix.Text;
                postfix = dialog.txtPostfix.Text;
                return dialog.GetSeries();
            }

            return null;
        }

        public SeriesSelect() { this.InitializeComponent(); }

        private void SetSeries() {

            // Clears earlier special cells and the first thousand name cells before writing, so
            // rows left from a previous fill cannot be read back by GetSeries.
            PluLib.SpecialCells.RemoveSpecialCells(view.ActiveWorksheet.Range["Z999"]);
            view.ActiveWorksheet.Range["txtName"].Cells[0, 0, 999, 0].Value = null;
            view.ActiveWorksheet.Range["txtName"].Cells[0, 0, 999, 0].Style = styles["mwpNormal"];

            int i = 0;
            foreach (ISeries serial in series.Values) {

                // A series is listed only if it has zero explosion, no markers, at least one
                // point, and a name containing neither Cursor nor OnOff. Listed rows stay
                // contiguous because i advances only for these series.
                if (serial.Explosion == 0 && serial.MarkerStyle == MarkerStyle.None && serial.Points.Count > 0 && !serial.Name.Contains("Cursor") && !serial.Name.Contains("OnOff")) {

                    // Series whose names start with C01.C are checked by default.
                    bool sel = serial.Name.StartsWith("C01.C");
                    PluLib.SpecialCells.AddCheckBox(txtSelect.Offset(i, 0), sel, true);
                    txtName.Offset(i, 0).Value = serial.Name;
                    txtName.Offset(i, 0).Style = styles["mwpOutput"];
                    i++;
                }
            }
        }

        private List<ISeries> GetSeries() {

            List<ISeries> result = new List<ISeries>();

            // Reading stops at the first empty name cell: with three listed series, rows 0 to 2
            // are read, and row 3, cleared by SetSeries, ends the loop.
            for (int i = 0; txtName.Offset(i, 0).Value != null; i++) {
                bool sel = PluLib.SpecialCells.GetCheckBox(txtSelect.Offset(i, 0));
                string name = txtName.Offset(i, 0).Text;
                if (sel) result.Add(series[name]);
            }

            if (result.Count > 0) return result;
            else return null;
        }

        private void view_ShapeAction(object sender, ShapeActionEventArgs e) {

            switch (e.Shape.Name) {
                case "butOk": {
                        DialogResult = DialogResult.OK;
                        Close();
                        break;
                    }

                case "butCancel": {
                        DialogResult = DialogResult.Cancel;
                        Close();
                        break;
                    }
            }
        }

        /// <summary>
        /// A left click on a non-empty special cell, such as a row's checkbox, is passed to
        /// SpecialCells.Click.
        /// </summary>
        private void view_MouseUp(object sender, MouseEventArgs e) {

            if (e.Button == MouseButtons.Left) {
                IRange range = view.LocationToRange(e.Location);
                if (range != null && range.Value != null && PluLib.SpecialCells.IsSpecialCell(range)) PluLib.SpecialCells.Click(range);
            }
        }

        /// <summary>
        /// Enter confirms with whatever boxes are currently checked.
        /// </summary>
        private void view_KeyDown(object sender, KeyEventArgs e) {

            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return) {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
