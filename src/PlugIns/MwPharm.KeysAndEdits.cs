/*
 * Routes keyboard input and cell edits on the plug-in's worksheets. OnKeyDown checks keys in a
 * fixed order, and each branch tests the active sheet and cell. Function keys run History actions
 * inside BeginUpdate and an unprotect/protect pair; other keys switch sheets, move, insert,
 * delete, toggle, copy or paste History rows, or step the Simulation cursor. OnKeyPress cycles
 * dropdown cells on Space. OnCellBeginEdit reads a one-key entry as a shortcut and cancels the
 * edit, while OnCellEndEdit rewrites typed text (suffixed amounts, intervals, dates, times) before
 * the cell takes it; both count columns in History's order Date, Time, Roas, Eval, Unit, Nevt,
 * Tint, Tdur.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.MatLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        /// <summary>
        /// The branches run top to bottom and most end in a return after marking the key handled. A
        /// key that matches none of them keeps the grid's default handling, unless Control or Alt
        /// is held, which the last check swallows.
        /// </summary>
        public override void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Ignore modifier keys
            if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.Menu)
            {
                // A modifier key pressed on its own is swallowed here, so it never reaches the
                // later branches or the grid.
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Quit all shortcuts
            if ((e.Modifiers & Keys.Control) == Keys.Control) // Ignore all Control shortcuts
            {
                // Control combinations are marked handled to block the grid's own shortcuts, but
                // there is no return. The Control branches further down (Ctrl+Left/Right, Ctrl+F,
                // Ctrl+C, Ctrl+V) therefore still run.
                e.Handled = true;
                e.SuppressKeyPress = true;
            }

            // Hide keyboard
            if (e.KeyCode == Keys.Escape && pman.Keyboard != null)
                pman.Keyboard.HideKeyboard();

            // Toggle special cells
            if (e.KeyCode == Keys.Space && SpecialCells.IsSpecialCell(view.ActiveCell) && view.ActiveWorksheet.ID() == "Extract")
            {
                // Space on a special cell of the Extract sheet clicks that cell instead of typing
                // a space.
                SpecialCells.Click(view.ActiveCell);
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Show sheet navigation list
            if (e.KeyCode == Keys.F10)
            {
                // Shift+F10 steps one sheet back and plain F10 one sheet forward.
                if ((e.Modifiers & Keys.Shift) == Keys.Shift)
                    Navigation.NavigateSheet(sender, e, -1);
                else
                    Navigation.NavigateSheet(sender, e, +1);

                // Close dropdown list
                SendKeys.Send("{ESC}");
                return;
            }

            // Catch login return key
            if (e.KeyCode == Keys.Return && view.ActiveWorksheet.ID() == "Login" && !txtPassWord.Locked)
            {
                // Return in the unlocked password field logs in. There is no return after it, so
                // the key still passes through the checks below.
                Login();
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (pman.Keyboard != null) pman.Keyboard.HideKeyboard();
            }

            if (e.KeyCode == Keys.F11 || e.KeyCode == Keys.F12)
            {
                if (view.ActiveWorksheet.ID() == "History")
                {
                    // F12 raises and F11 lowers the amount of the dose row at or above the cursor.
                    // This happens only on History; on other sheets these keys fall through. The
                    // finally block still re-protects the three sheets, ends the view update and
                    // resets progress if BoostDose throws.
                    view.BeginUpdate();
                    wsHistory.Unprotect();
                    wsDosing.Unprotect();
                    wsFitting.Unprotect();
                    try { BoostDose(e.KeyCode == Keys.F12); } finally
                    {
                        wsHistory.Protect();
                        wsDosing.Protect();
                        wsFitting.Protect();
                        view.EndUpdate();
                        pman.DoProgress(0);
                    }
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
            }

            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.F4)
            {
                if (view.ActiveWorksheet.ID() == "History")
                {
                    // F3 repeats the first dose row's regimen and F4 the last one's. As with
                    // F11/F12, the sheets (here including Settings) are unprotected only for the
                    // call and re-protected in finally.
                    view.BeginUpdate();
                    wsHistory.Unprotect();
                    wsDosing.Unprotect();
                    wsFitting.Unprotect();
                    wsSettings.Unprotect();
                    try { InsertDose(e.KeyCode == Keys.F3); } finally
                    {
                        wsHistory.Protect();
                        wsDosing.Protect();
                        wsFitting.Protect();
                        wsSettings.Protect();
                        view.EndUpdate();
                        pman.DoProgress(0);
                    }
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
            }

            //  Insert status of patient
            if (e.KeyCode == Keys.F5)
            {
                // F5 adds a status row on History and calls InsertCursor on Simulation. On every
                // other sheet the key is still swallowed, because the handled flags sit outside
                // the sheet check.
                if (view.ActiveWorksheet.ID() == "History" || view.ActiveWorksheet.ID() == "Simulation")
                {
                    view.BeginUpdate();
                    wsHistory.Unprotect();
                    try
                    {
                        if (view.ActiveWorksheet.ID() == "History") 
                            InsertStatus();
                        else if (view.ActiveWorksheet.ID() == "Simulation")
                            InsertCursor();
                    }
                    finally
                    {
                        wsHistory.Protect();
                        view.EndUpdate();
                    }
                }
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            if (e.KeyCode == Keys.F6)
            {
                // F6 to F9 jump to History, Status, Fitting and Dosing. Each target method checks
                // for an active case or patient, and the key is not marked handled.
                F6_KinDataEV();
                return;
            }

            if (e.KeyCode == Keys.F7)
            {
                F7_PatientData();
                return;
            }

            if (e.KeyCode == Keys.F8)
            {
                F8_KinData();
                return;
            }

            if (e.KeyCode == Keys.F9)
            {
                F9_DoseData();
                return;
            }

            // Ctrl+Left and Ctrl+Right step through the sheets. They get this far only because the
            // early Control check does not return.
            if (e.KeyCode == Keys.Left && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                Navigation.NavigateSheet(sender, e, -1);
                return;
            }

            if (e.KeyCode == Keys.Right && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                Navigation.NavigateSheet(sender, e, +1);
                return;
            }

            // Navigate from data to top row in history worksheet
            if (e.KeyCode == Keys.Home && view.ActiveCell.Intersect(rngHisData) != null)
            {
                // Inside the History data, Home jumps to the first data row and End to
                // rngHisData.EndDown, replacing the grid's usual movement.
                rngHisData[0, 0].Select();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Navigate from data to bottom row in history worksheet
            if (e.KeyCode == Keys.End && view.ActiveCell.Intersect(rngHisData) != null)
            {
                rngHisData.EndDown.Select();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Insert row
            if (e.KeyCode == Keys.Insert && view.ActiveCell.Intersect(rngHisData) != null)
            {
                // Insert opens an empty row at the cursor without asking. InsertRow shifts the
                // rows below down, and the last row's content is lost.
                InsertRow(view.ActiveCell.Row - rngHisData.Row);
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Delete row
            if (e.KeyCode == Keys.Delete)
            {
                if (view.ActiveCell.Intersect(rngHisData) != null)
                {
                    // Delete in the History data asks for confirmation first; Cancel swallows the
                    // key and changes nothing. Outside the data, Delete on a dropdown cell is
                    // swallowed, and anywhere else it keeps its default handling.
                    if (MessageDialog.Display(wbPlugin, Msg("msgDelRowUndo"), Msg("msgDelRow"), MessageBoxButtons.OKCancel) != DialogResult.OK)
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        return;
                    }
                    DeleteRow(view.ActiveCell.Row - rngHisData.Row);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
                else
                    if (SpecialCells.IsListBox(view.ActiveCell))
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
            }

            // Quick epoch change on history sheet
            if (e.KeyCode == Keys.Space && !SpecialCells.IsListBox(view.ActiveCell))
            {
                // Space on Dosing or Simulation goes to History, and on Fitting to Simulation.
                // Inside the History data it toggles the include/exclude styles, which His2Eds
                // later reads as each dose event's and observation's Exclude flag.
                if (view.ActiveWorksheet.ID() == "Dosing") // Goto history sheet
                {
                    wsHistory.Select();
                }
                else if (view.ActiveWorksheet.ID() == "Simulation") 
                {
                    wsHistory.Select();
                }
                else if (view.ActiveWorksheet.ID() == "Fitting")
                {
                    wsSimulation.Select();
                }
                else if (view.ActiveCell.Intersect(rngHisData) != null)
                {
                    view.BeginUpdate();
                    try
                    {
                        // On an empty row nothing is toggled and the key is not marked handled.
                        // The return still passes through finally, so EndUpdate runs.
                        int rw = view.ActiveCell.Row - rngHisDate.Row;
                        if (!RowHasData(rw))
                            return;
                        if (view.ActiveCell.Intersect(rngHisDaTi) != null)
                        {
                            // On the Date or Time cell the whole row switches. A row whose event
                            // and observation cells all carry the include style becomes excluded;
                            // any other, partly excluded row becomes fully included.
                            SpreadsheetGear.IStyle style = CheckRowColor(rngHisEvt, rw, InExStyle(true)) &&
                                           CheckRowColor(rngHisObs, rw, InExStyle(true)) ?
                                           InExStyle(false) : InExStyle(true);
                            SetRowColor(rngHisEvt, rw, style);
                            SetRowColor(rngHisObs, rw, style);
                        }
                        else
                        {
                            // On other cells the active cell's style flips. In the event columns
                            // the flip covers all of that row's event cells, because a dose event
                            // has a single Exclude flag, while each observation cell toggles on
                            // its own.
                            SpreadsheetGear.IStyle style = view.ActiveCell.Style.Name == InExStyle(true).Name ?
                                           InExStyle(false) : InExStyle(true);
                            if (view.ActiveCell.Intersect(rngHisEvt) != null)
                                SetRowColor(rngHisEvt, rw, style);
                            else
                                view.ActiveCell.Style = style;
                        }
                    }
                    finally
                    {
                        view.EndUpdate();
                    }

                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
            }

            // Show named range
            if (e.KeyCode == Keys.F && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                // Ctrl+F on one of four named fields copies its value into the matching filter
                // cell: text values get a trailing '%' and the date of birth is written as an ISO
                // string. Other cells do nothing, and the key is handled either way.
                if (view.ActiveCell.Name != null)
                {
                    string name = view.ActiveCell.LocalName();
                    object val = view.ActiveCell.Value;
                    switch (name)
                    {
                        case "txtPatNum": filPatNum.Value = val?.ToString() + '%'; break;
                        case "txtPatName": filPatName.Value = val?.ToString() + '%'; break;
                        case "txtPatDob": filPatDob.Value = val.ToISO(false); break;
                        case "txtDrugName": filDrugName.Value = val?.ToString() + '%'; break;
                    }
                }

                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Allow backspace in login sheet
            if (e.KeyCode == Keys.Back && view.ActiveSheet.ID() == "Login")
            {
                // Backspace on Login removes the last '*' from the cell and the last character
                // from the text kept in its InputMessage, keeping the two in step. The grid never
                // receives the key.
                if (txtPassWord.Text != "")
                {
                    txtPassWord.Value = txtPassWord.Text.Substring(0, txtPassWord.Text.Length - 1);
                    txtPassWord.Validation.InputMessage = txtPassWord.Validation.InputMessage.Substring(0,
                                  txtPassWord.Validation.InputMessage.Length - 1);
                }

                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            if (e.KeyCode == Keys.C && (e.Modifiers & Keys.Control) == Keys.Control && view.ActiveCell.Intersect(rngHisData) != null)
            {
                // Ctrl+C in the History data selects and copies the cursor's whole row across all
                // columns, whichever column the cursor is in.
                SpreadsheetGear.IRange rng = rngHisData.Cells[view.ActiveCell.Row - rngHisData.Row, 0, 
                                             view.ActiveCell.Row - rngHisData.Row, rngHisData.ColumnCount - 1];
                rng.Select();
                OnCopy(rng, new EventArgs());
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            if (e.KeyCode == Keys.V && (e.Modifiers & Keys.Control) == Keys.Control && view.ActiveCell.Intersect(rngHisData) != null)
            {
                // Ctrl+V pastes starting at the first column of the cursor's row, so a row copied
                // with Ctrl+C lands column for column.
                SpreadsheetGear.IRange rng = rngHisData.Cells[view.ActiveCell.Row - rngHisData.Row, 0];
                OnPaste(rng, new EventArgs());
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            // On Simulation, the arrow, page and Home/End keys move the cursor index through
            // ChangeIndex by 1, 100 or indexMax. Each return still runs finally, which re-protects
            // the sheet; other keys fall through to the final check.
            if (view.ActiveSheet.ID() == "Simulation")
            {
                view.BeginUpdate();
                view.ActiveWorksheet.Unprotect();
                try
                {
                    if (e.KeyCode == Keys.Left) { ChangeIndex(-1, e); return; }
                    if (e.KeyCode == Keys.Right) { ChangeIndex(1, e); return; }
                    if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Next) { ChangeIndex(-100, e); return; }
                    if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Prior) { ChangeIndex(100, e); return; }
                    if (e.KeyCode == Keys.Home) { ChangeIndex(-indexMax, e); return; }
                    if (e.KeyCode == Keys.End) { ChangeIndex(indexMax, e); return; }
                }
                finally
                {
                    view.ActiveWorksheet.Protect();
                    view.EndUpdate();
                }
            }

            // Ignore all control shortcuts
            if ((e.Modifiers & Keys.Control) == Keys.Control ||
                (e.Modifiers & Keys.Alt) == Keys.Alt)
            {
                // Any Control or Alt combination that no branch above used is swallowed here.
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
        }

        public override void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Space is always consumed. On a dropdown cell it steps to the next list entry through
            // UndoValue; elsewhere no space is typed.
            if (e.KeyChar == ' ')
            {
                e.Handled = true;
                SpreadsheetGear.IRange cell = view.ActiveCell;
                if (SpecialCells.IsListBox(cell)) cell.UndoValue(view, SpecialCells.CycleListBox(cell));
                return;
            }
        }

        public override void OnCellBeginEdit(object sender, CellBeginEditEventArgs e)
        {
            // Every edit start calls BeginEdit and shows the on-screen keyboard when one exists.
            // Each branch below that cancels the edit calls EndEdit to pair it.
            BeginEdit();
            if (pman.Keyboard != null) pman.Keyboard.ShowKeyboard(view, e.Reason == CellBeginEditReason.DoubleClick);

            SpreadsheetGear.IRange cell = view.ActiveCell;
            SpreadsheetGear.ISheet sheet = view.ActiveSheet;

            // Catch entries in user password field
            if (sheet.ID() == "Users" && cell.Address == txtUsrPassWord.Address && "=+-".Contains(e.Entry))
            {
                // The Users password field refuses an entry of =, + or -. It also refuses an empty
                // entry, because string.Contains matches the empty string.
                e.Cancel = true;
                EndEdit();
                return;
            }

            // The Login password cell never holds the typed text. Each key adds a '*' to the cell
            // and the real character to the validation InputMessage, which is reset while the cell
            // is empty. For example, typing a and then b shows ** and keeps ab.
            if (sheet.ID() == "Login" && cell.Address == txtPassWord.Address)
            {
                e.Cancel = true;
                if (txtPassWord.Value == null)
                    txtPassWord.Validation.InputMessage = "";
                if (e.Entry != "")
                {
                    txtPassWord.Value = txtPassWord.Value?.ToString() + '*';
                    txtPassWord.Validation.InputMessage = txtPassWord.Validation.InputMessage + e.Entry;
                }
                EndEdit();
                return;
            }

            if (Sysatro.Dorvoza.PluLib.SpecialCells.IsListBox(cell))
            {
                // Typing into a dropdown cell never edits it directly. An empty entry clears the
                // cell when blanks are allowed; anything else goes to AutoListBox, and on History
                // a match moves on to the next cell.
                e.Cancel = true;
                if (e.Entry == "" && cell.Validation.IgnoreBlank)
                {
                    cell.Value = null;
                    // Clearing a route also clears the cells 1, 3, 4 and 5 columns to its right.
                    // By the History column order these are Eval, Nevt, Tint and Tdur; the Unit
                    // cell at +2 is left alone.
                    if (cell.Intersect(rngHisRoas) != null) {
                        cell.Offset(0, 1).UndoValue(view, null);  // Amount
                        cell.Offset(0, 3).UndoValue(view, null);  // Concentration
                        cell.Offset(0, 4).UndoValue(view, null);  // Volume
                        cell.Offset(0, 5).UndoValue(view, null);  // N_Events
                    }
                }
                else if (Sysatro.Dorvoza.PluLib.SpecialCells.AutoListBox(view, cell, e.Entry))
                {
                    if (sheet == wsHistory) cell.Offset(0, 1).Select();
                }
                EndEdit();
                return;
            }

            if (view.ActiveCell.NumberFormatType == SpreadsheetGear.NumberFormatType.Date)
            {
                // Date-cell shortcuts: p gives today. = gives the last date above on History
                // (today elsewhere, in the first data row, or when no date is above) and moves on
                // to the Time cell. + and - give the last date above plus or minus one day.
                if (e.Entry == "p")
                {
                    e.Cancel = true;
                    cell.UndoValue(view, DateTime.Now.Date);
                    EndEdit();
                    return;
                }
                if (e.Entry == "=")
                {
                    e.Cancel = true;
                    if (view.ActiveSheet == wsHistory && cell.Row > rngHisData.Row)
                    {
                        cell.UndoValue(view, FindLastDate(view.ActiveCell));
                    }
                    else
                    {
                        cell.UndoValue(view, DateTime.Now.Date);
                    }
                    if (view.ActiveSheet == wsHistory) cell.Offset(0, 1).Select();
                    EndEdit();
                    return;
                }
                if (e.Entry == "+")
                {
                    cell.UndoValue(view, FindLastDate(cell).AddDays(1));
                    e.Cancel = true;
                    EndEdit();
                    return;
                }
                if (e.Entry == "-")
                {
                    cell.UndoValue(view, FindLastDate(cell).AddDays(-1));
                    e.Cancel = true;
                    EndEdit();
                    return;
                }
                if (e.Entry == "_")
                {
                    // _ sets the date, and the time beside it, to when the previous dose row's
                    // regimen ends: its start plus Nevt × Tint hours, read 5 and 6 columns right
                    // of the Date column. For example, a dose at 08:00 with Nevt 3 and Tint 8
                    // gives 08:00 the next day. Without an earlier dose row nothing changes.
                    int rw = cell.Row - rngHisNevt.Row;
                    int drw = FindPrevDoseRow(rw - 1);
                    if (drw != -1 && drw < rw)
                    {
                        DateTime t = GetDateTime(drw);
                        int nEvents = (int)MathExt.Convert<double>(cell.Offset(drw - rw, 5).Value, null, 1.0);
                        double tInt = MathExt.Convert<double>(cell.Offset(drw - rw, 6).Value, null, 0.0);
                        DateTime s = mwp.Patient.AddHours(t, nEvents * tInt);
                        cell.Value = s.Date;
                        cell.Offset(0, 1).Value = s.TimeOfDay.TotalHours / 24;
                    }
                    e.Cancel = true;
                    EndEdit();
                    return;
                }
            }

            if (view.ActiveCell.NumberFormatType == SpreadsheetGear.NumberFormatType.Time)
            {
                // A double-click starts the edit with the cell's own text as the entry, so the
                // one-key shortcuts below normally do not match then.
                if (e.Reason == CellBeginEditReason.DoubleClick) e.Entry = view.ActiveCell.Text;
                // Time shortcuts mirror the date ones: p gives the current time, and = gives the
                // last time above (now in the first row), moving on to the next cell on History.
                if (e.Entry == "p")
                {
                    e.Cancel = true;
                    cell.UndoValue(view, DateTime.Now.TimeOfDay.TotalHours / 24);
                    EndEdit();
                    return;
                }
                if (e.Entry == "=")
                {
                    e.Cancel = true;
                    if (cell.Row > rngHisData.Row)
                    {
                        cell.UndoValue(view, FindLastTime(cell));
                    }
                    else
                    {
                        cell.UndoValue(view, DateTime.Now.TimeOfDay.TotalHours / 24);
                    }
                    if (view.ActiveSheet == wsHistory) cell.Offset(0, 1).Select();
                    EndEdit();
                    return;
                }

                if (e.Entry == "+")
                {
                    // + adds one hour to the last time above, capped at a value just under 1.0 so
                    // the result stays a time within one day. For example, a last time of 23:30
                    // plus one hour would pass 1.0 and is held at the cap.
                    cell.UndoValue(view, Math.Min(0.9993055555555556, FindLastTime(cell) + (1.0/24)));
                    e.Cancel = true;
                    EndEdit();
                    return;
                }
                if (e.Entry == "-" || e.Entry == "_")
                {
                    // - and _ subtract one hour from the last time above, never going below 0.0,
                    // which is midnight.
                    cell.UndoValue(view, Math.Max(0.0, FindLastTime(cell) - (1.0/24)));
                    e.Cancel = true;
                    EndEdit();
                    return;
                }
            }

            // NEvents increment/ decrement
            if (view.ActiveSheet == wsHistory && cell.Column == rngHisNevt.Column)
            {
                // In History's Nevt column, + and - change the count by one, never below 1. An
                // empty cell stays empty.
                if (e.Entry == "-" || e.Entry == "+")
                {
                    if (cell.Value != null)
                        cell.UndoValue(view, Math.Max(1, (double)cell.Value + (e.Entry == "+" ? 1 : -1) ));
                    e.Cancel = true;
                    EndEdit();
                    return;
                }

                if (e.Entry == "_")
                {
                    // _ fits the count to the gap before the next dose row: Nevt = floor(hours
                    // between the two rows / Tint). It needs a later dose row, a value in the cell
                    // and a Tint above zero. For example, rows 80 hours apart with Tint 24 give
                    // Nevt 3.
                    int rw = cell.Row - rngHisNevt.Row;
                    int drow = FindNextDoseRow(rw + 1);
                    if (drow > rw && cell.Value != null && MathExt.Convert<double>(cell.Offset(0, 1).Value, null, 0.0) > 0) // Difference in rows
                    {
                        DateTime first = GetDateTime(rw);
                        DateTime next = GetDateTime(drow);
                        double dTimeAct =  mwp.Patient.DifHours(first, next);
                        double dTimePlan = MathExt.Convert<double>(cell.Offset(0, 1).Value, null, 0.0);
                        int nEvents = (int)Math.Floor(dTimeAct / dTimePlan);
                        cell.Value = nEvents;
                        string drug = cell.Offset(0, -3).Text;
                        double dStrength =  MathExt.Convert<double>(cell.Offset(0, -2).Value, null, 0.0);
                        double dPlanVol = MathExt.Convert<double>(cell.Offset(0, 2).Value, null, 0.0);
                        // For an infusion route whose Tdur equals Tint, the hours left after the
                        // whole intervals become a new row below. It starts where the last
                        // interval ends, runs once for the remainder, and gets the remainder's
                        // share of the interval dose. With the 80 hours above and Tint = Tdur =
                        // 24, the row starts at +72 h with Tdur 8 and 8/24 of Eval. Offsets -5,
                        // -4, -3, -2 and 2 from Nevt are Date, Time, Roas, Eval and Tdur.
                        if (drug != null && model.Objects.ContainsKey(drug) && model.Objects[drug] is TInfusion &&
                            dPlanVol > 0.0 && dPlanVol == dTimePlan)
                        {
                            double dFirstTime = nEvents * dTimePlan;
                            dPlanVol = dTimeAct - dFirstTime;
                            DateTime time = mwp.Patient.AddHours(first, dFirstTime);
                            if (dPlanVol > 0.0) // Resting volume
                            {
                                InsertRow(rw + 1);
                                cell.Offset(1, -5).Value = time.Date;
                                cell.Offset(1, -4).Value = time.TimeOfDay.TotalHours / 24;
                                cell.Offset(1, -3).Value = drug;
                                cell.Offset(1, -2).Value = dPlanVol / dTimePlan * dStrength;
                                cell.Offset(1, 0).Value = 1;
                                cell.Offset(1, 2).Value = dPlanVol;
                            }
                        }
                    }
                    e.Cancel = true;
                    EndEdit();
                    return;
                }
            }

            // Disable formula entry
            if (e.Entry == "=")
            {
                // Any other = entry is cancelled, so no cell receives a formula.
                e.Cancel = true;
                EndEdit();
            }
        }
        
        public override void OnCellEndEdit(object sender, CellEndEditEventArgs e)
        {
            EndEdit();

            // An empty entry is left untouched by all the conversions below.
            if (e.Entry == "") return;

            if (view.ActiveSheet == wsHistory)
            {
                // Convert to hours
                if (view.ActiveCell.Column == rngHisTint.Column)
                {
                    // In the Tint column, a D, W or M in the entry turns the number into hours at
                    // 24, 168 or 672 per unit, and the first letter found in that order wins. For
                    // example, 2D becomes 48. Text that does not parse once the letters are
                    // removed falls through unchanged.
                    string ent = e.Entry.ToUpper();
                    double frac = 0.0;
                    if (ent.Contains("D")) frac = 24.0;
                    else if (ent.Contains("W")) frac = 168.0;
                    else if (ent.Contains("M")) frac = 672.0;
                    if (frac > 0.0)
                    {
                        ent = ent.Replace("D", "").Replace("W", "").Replace("M", "");
                        if (double.TryParse(ent, out double val))
                        {
                            val *= frac;
                            e.Entry = val.ToString();
                            return;
                        }
                    }
                }

                // Convert dates / times that are in hours,days,weeks,months
                // Convert to next/previous day
                if (view.ActiveCell.Column == rngHisDate.Column || view.ActiveCell.Column == rngHisTime.Column)
                {
                    // In the Date or Time column, an entry with H, D, W or M is an offset in hours
                    // from the cell directly above. On the Date column it is added to that date;
                    // on the Time column it is added to that time and shown as HH:mm, so 3H under
                    // 22:00 gives 01:00. Without a number above, the entry is emptied.
                    string ent = e.Entry.ToUpper();
                    double frac = 0.0;
                    if (ent.Contains("H")) frac = 1.0;
                    else if (ent.Contains("D")) frac = 24.0;
                    else if (ent.Contains("W")) frac = 168.0;
                    else if (ent.Contains("M")) frac = 672.0;
                    if (frac > 0.0)
                    {
                        ent = ent.Replace("H", "").Replace("D", "").Replace("W", "").Replace("M", "");
                        if (double.TryParse(ent, out double val))
                        {
                            val *= frac;
                            object last = view.ActiveCell.Offset(-1, 0).Value;
                            if (last == null || !(last is double))
                            {
                                e.Entry = "";
                                return;
                            }
                            if (view.ActiveCell.Column == rngHisDate.Column)
                                e.Entry = DateTime.FromOADate((double)last).Date.AddHours(val).ToString(cult);
                            else
                                e.Entry = DateTime.FromOADate((double)last).AddHours(val).ToString("HH:mm");
                            return;
                        }
                    }
                }

                // Magnitudeconversion drug 
                if (view.ActiveCell.Column == rngHisEval.Column)
                {
                    // In the Eval column, a unit typed with the amount is converted when the
                    // route's first visible event constant is an amount. ssf is the typed unit
                    // relative to mg or mmol, divided by Unit.Factor, the same factor His2Eds
                    // multiplies the cell by. Longer suffixes are tested first because MG, UG and
                    // NG contain G, and the molar ones contain MOL.
                    string name = view.ActiveCell.Offset(0, -1).Text;
                    if (name != null && model.Objects.ContainsKey(name))
                    {
                        TSymbol s = model.Objects[name].EvtConstants
                            .Where(c => !c.Value.Hidden).ToArray()[0].Value;
                        if (s.Quantity == TQuantity.Amount)
                        {
                            string ent = e.Entry.ToUpper();
                            double ssf = 0.0;   // Standard unit
                            // Mass conversion
                            if (ent.Contains("MG")) ssf = 1E+0;
                            else if (ent.Contains("UG")) ssf = 1E-3;
                            else if (ent.Contains("NG")) ssf = 1E-6;
                            else if (ent.Contains("G")) ssf = 1E+3;
                            // Substance conversion
                            else if (ent.Contains("MMOL")) ssf = 1E+0;
                            else if (ent.Contains("UMOL")) ssf = 1E-3;
                            else if (ent.Contains("NMOL")) ssf = 1E-6;
                            else if (ent.Contains("MOL")) ssf = 1E+3;

                            // Unit conversion
                            ssf /= s.Unit.Factor;
                            // Molar conversion
                            if (ent.Contains("G") && s.Unit.IsMolar) ssf /= s.Object.Substance.MolWeight;
                            else if (ent.Contains("MOL") && !s.Unit.IsMolar) ssf *= s.Object.Substance.MolWeight;

                            // ssf stays 0 when no unit was found, which leaves the entry alone.
                            // Mass typed for a molar unit is divided by the molecular weight, and
                            // moles typed for a mass unit are multiplied by it. For example, with
                            // a non-molar unit of factor 1, 0.5G gives ssf 1000 and an entry of
                            // 500.
                            if (ssf > 0.0)
                            {
                                ent = ent.Replace("MG", "").Replace("UG", "").Replace("NG", "").Replace("G", "");
                                ent = ent.Replace("MMOL", "").Replace("UMOL", "").Replace("NMOL", "").Replace("MOL", "");
                                if (double.TryParse(ent, out double val))
                                {
                                    val *= ssf;
                                    e.Entry = val.ToString();
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // A date is tried against fixed digit patterns in order: day-first before month-first,
            // and four-digit years before two-digit ones. If none fits, it is parsed as free text
            // in the culture. A default DateTime marks failure; a success is written back in the
            // culture's short date pattern, and an unreadable entry is left as typed.
            if (view.ActiveCell.NumberFormatType == SpreadsheetGear.NumberFormatType.Date)
            {
                // These one-key shortcuts were already handled in OnCellBeginEdit.
                if ("=+-p".Contains(e.Entry)) return;

                DateTime dt = new DateTime();
                foreach (string format in new string[] { "ddMMyyyy", "ddMMyy", "MMddyyyy", "MMddyy", "yyyyMMdd", "yyMMdd" })
                {
                    if (DateTime.TryParseExact(e.Entry, format, cult, System.Globalization.DateTimeStyles.None, out dt))
                        break;
                }

                if (dt == new DateTime()) DateTime.TryParse(e.Entry, cult, System.Globalization.DateTimeStyles.None, out dt);
                if (dt != new DateTime()) e.Entry = dt.ToString(cult.DateTimeFormat.ShortDatePattern);
                return;
            }

            if (view.ActiveCell.NumberFormatType == SpreadsheetGear.NumberFormatType.Time)
            {
                if ("=+-p".Contains(e.Entry)) return;

                DateTime dt = new DateTime();
                // A time is split on non-digits into at most two parts, hours and minutes, each
                // padded to two digits, then read as HHmm and stored as a fraction of a day. For
                // example, 8:5 becomes 0805 (about 0.3368) and 830 becomes 0830. Out-of-range
                // parts are clamped, so 25:70 ends as 2359; three or more parts leave the entry
                // alone.
                string[] sdt = System.Text.RegularExpressions.Regex.Split(e.Entry, @"\D+");
                if (sdt.Length > 2) return;
                if (sdt.Length > 0) e.Entry = sdt[0].PadLeft(2, '0');
                if (sdt.Length > 1) e.Entry += (sdt[1] = sdt[1].PadLeft(2, '0'));
                e.Entry = e.Entry.PadLeft(4, '0');
                if (!DateTime.TryParseExact(e.Entry, "HHmm", cult, System.Globalization.DateTimeStyles.None, out dt))
                {
                    if (int.Parse(e.Entry.Substring(0, 2)) > 23) e.Entry = "23" + e.Entry.Substring(2, 2);
                    if (int.Parse(e.Entry.Substring(2, 2)) > 59) e.Entry = e.Entry.Substring(0, 2) + "59"; 
                    if (!DateTime.TryParseExact(e.Entry, "HHmm", cult, System.Globalization.DateTimeStyles.None, out dt))
                        return;
                }
                e.Entry = (dt.TimeOfDay.TotalHours / 24).ToString(cult);
            }
        }
    }
}
