/*
 * Part of the MwPharm plug-in: the Simulation screen's notes, cursor row, user slots and selection.
 */
using System;
using System.Linq;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        /// <summary>The History rows' notes as labelled points at the top of the chart (series "Notes"): the Note
        /// button shows or hides them; init hides them.</summary>
        private void Annotate(bool init)
        {
            ISeries notes = GetSeries("Notes");
            notes?.Delete();
            if (init || notes != null) return;
            var rows = Enumerable.Range(0, rngHisNote.RowCount).Where(r => rngHisNote[r, 0].Text != "" && rngHisDate[r, 0].Value is double).ToList();
            if (rows.Count == 0) return;
            bool date = ScaleX.Key(txtSimScaleX.Text) == EScaleX.date;
            double[] x = rows.Select(r => date ? GetDateTime(r).ToOADate() : mwp.Patient.DifHours(mwp.Patient.Hsd, GetDateTime(r)) / factorX).ToArray();
            double[] y = x.Select(t => axisY.MaximumScale * 0.95).ToArray();
            notes = series.Add();
            notes.Name = "Notes";
            notes.XValues = x;
            notes.Values = y;
            notes.Format.Line.Visible = false;
            notes.MarkerStyle = MarkerStyle.Diamond;
            notes.HasDataLabels = true;
            for (int i = 0; i < rows.Count; i++) notes.DataLabels[i].Text = rngHisNote[rows[i], 0].Text;
        }

        /// <summary>F5 on the Simulation sheet: a History row at the cursor's date and time.</summary>
        private void InsertCursor()
        {
            if (ActiveState.caseID == 0 || !(txtSimDate.Value is double)) return;
            SetDateTime(FirstEmptyRow(), DateTime.FromOADate((double)txtSimDate.Value));
            SortHistory();
        }

        /// <summary>A user slot naming a variable gets the comment, and the variable's description shows in
        /// the status line; other slots have no comment.</summary>
        private void ToggleSlotComment(IRange range, string comment)
        {
            range.ClearComments();
            TVariable v = GetSimVar(range.Text);
            if (v == null) return;
            range.AddComment(comment);
            pman.DoStatus(v.FullName + ": " + v.Description);
        }

        /// <summary>A user slot takes a name of the variable list, and its curve shows; anything else resets it.</summary>
        private void ValidateSlot(IRange range)
        {
            IRange check = range.Offset(0, -1);
            if (range.Text != Msg("msgSelect") && ListSimVars().Contains(range.Text) && range.Text != "")
            {
                if (!SpecialCells.IsCheckBox(check)) PreSet(null, false, Colors.Blue, range.Offset(0, 1));
                SpecialCells.SetCheckBox(true, check);
            }
            else
            {
                range.Value = Msg("msgSelect");
                SpecialCells.SetCheckBox(false, check);
            }
        }

        /// <summary>Selects the cell again after a change.</summary>
        private void Select(IRange range) => range?.Select();
    }
}
