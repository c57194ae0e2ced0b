/*
 * Part of the MwPharm plug-in: the Patient screen. The list shows the Patient rows that pass the
 * checked filters (number, name, birth date; wild cards as on the Case sheet); a click selects one
 * (SearchState), "Make active" makes it the patient of the Status and Case screens (ActiveState).
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region PATIENT
        /// <summary>
        /// Binds the Patient sheet's named cells and shapes to the fields every other method of
        /// this screen reads, so it has to run before them.
        /// </summary>
        private void PatientInit()
        {
            rngPatFields = wsPatient.Range["rngPatFields"];
            shpPatient = wsPatient.Shapes["lstPatient"];
            lstPatient = shpPatient.ControlFormat;
            chxPatNum = new ShapeCheckBox(wsPatient.Shapes["chxPatNum"]);
            chxPatName = new ShapeCheckBox(wsPatient.Shapes["chxPatName"]);
            chxPatDob = new ShapeCheckBox(wsPatient.Shapes["chxPatDob"]);
            chxPatExt = new ShapeCheckBox(wsPatient.Shapes["chxPatExt"]);
            filPatNum = wsPatient.Range["filPatNum"];
            filPatName = wsPatient.Range["filPatName"];
            filPatDob = wsPatient.Range["filPatDob"];
            txtPatNum = wsPatient.Range["txtPatNum"];
            txtPatName = wsPatient.Range["txtPatName"];
            txtPatDob = wsPatient.Range["txtPatDob"];
            txtPatSex = wsPatient.Range["txtPatSex"];
            txtPatAddress = wsPatient.Range["txtPatAddress"];
            txtPatZip = wsPatient.Range["txtPatZip"];
            txtPatCity = wsPatient.Range["txtPatCity"];
            txtPatDoctor = wsPatient.Range["txtPatDoctor"];
            txtPatPhysician = wsPatient.Range["txtPatPhysician"];
            txtPatWard = wsPatient.Range["txtPatWard"];
            txtPatRoom = wsPatient.Range["txtPatRoom"];
            txtPatDesc = wsPatient.Range["txtPatDesc"];
            txtPatLastMed = wsPatient.Range["txtPatLastMed"];
            txtPatAge = wsPatient.Range["txtPatAge"];
            txtPatDom = wsPatient.Range["txtPatDom"];
            txtPatDoc = wsPatient.Range["txtPatDoc"];
            butPatStandard = wsPatient.Shapes["butPatStandard"];
            butPatLoad = wsPatient.Shapes["butPatLoad"];
            butPatActive = wsPatient.Shapes["butPatActive"];
            butPatDelete = wsPatient.Shapes["butPatDelete"];
            butPatUpdate = wsPatient.Shapes["butPatUpdate"];
            butPatInsert = wsPatient.Shapes["butPatInsert"];
            butPatImport = wsPatient.Shapes["butPatImport"];
            butPatPrint = wsPatient.Shapes["butPatPrint"];
            butPatReport = wsPatient.Shapes["butPatReport"];
            txtListMode = wsPatient.Range["txtListMode"];
            labExternal = wsPatient.Range["labExternal"];
            txtPatHeader = wsPatient.Range["txtPatHeader"];
            // The sex cell gets a list of the Sex labels, whose text StorePatient turns back into
            // a code with Sex.Key.
            txtPatSex.AddListbox(Sex.VList);
            PatchListBox(shpPatient);
            PatchCheckbox(wsPatient);
        }
        /// <summary>
        /// Relists with the filters kept, so a patient still selected in SearchState is found again
        /// and its fields refilled.
        /// </summary>
        private bool PatientUpdate()
        {
            UpdateWindow(wsPatient);
            ListPatients(false);
            txtPatNum.Select();
            UpdatePatientGUI();
            return true;
        }
        /// <summary>
        /// Dispatches a click by the shape's name; button visibility is recomputed afterwards
        /// whatever the branch.
        /// </summary>
        private void PatientAction(IShape shape)
        {
            switch (shape.Name)
            {
                case "lstPatient": SelectPatient(); break;
                case "chxPatNum": TogglePatFilterState(chxPatNum, filPatNum); break;
                case "chxPatName": TogglePatFilterState(chxPatName, filPatName); break;
                case "chxPatDob": TogglePatFilterState(chxPatDob, filPatDob); break;
                case "chxPatExt":
                case "butPatImport":
                    // the external database (dbExternal): none is connected
                    if (dbExternal == null) { chxPatExt.Checked = false; pman.DoStatus(Msg("msgDbNoExternal")); }
                    break;
                case "butPatInsert": StorePatient(EStoreMode.Insert); break;
                case "butPatUpdate": StorePatient(EStoreMode.Update); break;
                case "butPatDelete": DeletePatient(); break;
                case "butPatActive": ActivePatient(); break;
                // Puts the active patient's ID into the search state and relists with the filters
                // cleared, so ListPatients finds and selects it.
                case "butPatLoad": SearchState.patID = ActiveState.patID; ListPatients(true); break;
                case "butPatStandard": StandardPatient(true); ResetToPopulation(); break;
                case "butPatPrint": PrintScreen(false, true); break;
                case "butPatReport": PrintReport(); break;
            }
            UpdatePatientGUI();
        }
        private void PatientChange(IRange range)
        {
            switch (range.LocalName())
            {
                case "filPatNum": TogglePatFilterText(range, chxPatNum); break;
                case "filPatName": TogglePatFilterText(range, chxPatName); break;
                case "filPatDob": TogglePatFilterText(range, chxPatDob); break;
                case "txtPatSex": SyncSex(range); break;
            }
            UpdatePatientGUI();
        }
        /// <summary>Insert and update need level 2, delete level 3.</summary>
        private void UpdatePatientGUI()
        {
            int level = ActiveState.accessLevel;
            // A search ID of 0 means nothing is selected; ListPatients and DeletePatient set it so
            // when the selection goes.
            bool selected = SearchState.patID != 0;
            butPatInsert.Visible = level >= 2;
            butPatUpdate.Visible = level >= 2 && selected;
            butPatDelete.Visible = level >= 3 && selected;
            butPatActive.Visible = selected;
            // Load is offered whenever some patient is active, even when it isn't the selected
            // one.
            butPatLoad.Visible = ActiveState.patID != 0;
        }
        /// <summary>A filter's text checks its box and gets its wild card (not the date); then as a click on the box.</summary>
        private void TogglePatFilterText(IRange range, ShapeCheckBox checkBox)
        {
            checkBox.Checked = range.Text != "";
            // Only the number and name filters go through SetWildCards; the birth date is left as
            // typed.
            if (range.Address != filPatDob.Address) SetWildCards(range, "", "%");
            TogglePatFilterState(checkBox, range);
        }
        private void TogglePatFilterState(ShapeCheckBox checkBox, IRange filter)
        {
            // Invalidate the toggle state if no text is present
            if (checkBox.Checked && filter.Text == "") checkBox.Checked = false;
            ListPatients(false);
        }

        /// <summary>The Patient columns of the patient fields (PatFields, same order).</summary>
        private static readonly string[] PatColumns = { "PatNum", "PatName", "PatDob", "PatAddress", "PatZip", "PatCity", "PatDoctor", "PatPhysician", "PatWard", "PatRoom", "PatDesc" };
        /// <summary>
        /// A new array on each read, index-aligned with PatColumns: index 2 is txtPatDob and
        /// "PatDob". SelectPatient and StorePatient walk both by the same index, so the orders must
        /// match.
        /// </summary>
        private IRange[] PatFields => new[] { txtPatNum, txtPatName, txtPatDob, txtPatAddress, txtPatZip, txtPatCity, txtPatDoctor, txtPatPhysician, txtPatWard, txtPatRoom, txtPatDesc };
        /// <summary>The Patient columns that keep the Status sheet's covariates (standard units).</summary>
        private Dictionary<string, IRange> PatCovariates => new Dictionary<string, IRange> {
            { "Bw", txtPatBw }, { "Bh", txtPatBh }, { "Term", txtPatTerm }, { "Ccr", txtPatCcr1 }, { "LF", txtPatLF }, { "Ccy", txtPatCcy } };

        private static string PatText(TRecord rec) => string.Format("{0}  {1}  {2}", rec["PatNum"], rec["PatName"], rec["PatDob"]);

        private void ListPatients(bool clearFilters = false)
        {
            if (clearFilters)
            {
                filPatNum.Value = filPatName.Value = filPatDob.Value = null;
                chxPatNum.Checked = chxPatName.Checked = chxPatDob.Checked = false;
            }
            lstPatient.RemoveAllItems();
            TRecord filter = new TRecord();
            // Only checked filters become conditions; an unchecked box leaves its column
            // unrestricted even when its cell has text.
            if (chxPatNum.Checked) filter.Add("PatNum", filPatNum.Text);
            if (chxPatName.Checked) filter.Add("PatName", filPatName.Text);
            if (chxPatDob.Checked) filter.Add("PatDob", filPatDob.Text);
            TRecord hidden = null;
            // With PATCH002 the query also gets HidePatient = 0, the flag DeletePatient sets to 1
            // when it hides a patient.
            if (PATCH002) hidden = new TRecord { { "HidePatient", 0 } };
            SearchState.patLIST = dbMwPharm.List("Patient", filter, "Lower(PatName)", true, 1000, null, hidden);
            // A null list means a database error: the status shows it and the method stops before
            // the selection is reset, so patREC and patID keep their old values.
            if (SearchState.patLIST == null) { pman.DoStatus(dbMwPharm.Error); return; }
            foreach (TRecord rec in SearchState.patLIST)
            {
                lstPatient.AddItem(PatText(rec));
                // The previous selection is found again by ID; the item just added is the last, so
                // its index is ListCount - 1, also its index in patLIST.
                if (rec["PatID"].Convert(0) == SearchState.patID)
                {
                    lstPatient.ListIndex = lstPatient.ListCount - 1;
                    SelectPatient();
                }
            }
            if (lstPatient.ListIndex == -1) { SearchState.patREC = null; SearchState.patID = 0; }
        }
        private void SelectPatient()
        {
            if (lstPatient.ListIndex == -1) return;
            // The list index is also the patLIST index, since ListPatients adds one item per
            // record in the same order.
            TRecord rec = SearchState.patREC = SearchState.patLIST[lstPatient.ListIndex];
            SearchState.patID = rec["PatID"].Convert(0);
            IRange[] fields = PatFields;
            for (int i = 0; i < PatColumns.Length; i++) fields[i].Value = rec[PatColumns[i]];
            // A missing PatSex converts to 0 and shows as Male.
            txtPatSex.Value = Sex[(ESex)rec["PatSex"].Convert(0)];
            if (SearchState.patID == ActiveState.patID) SyncSex(txtPatSex2);
        }
        /// <summary>Inserts the patient of the fields or updates the selected one; the active one also keeps the Status sheet's covariates.</summary>
        private void StorePatient(EStoreMode mode, bool warn = true)
        {
            // Update needs a selected patient; without one nothing is written.
            if (mode == EStoreMode.Update && SearchState.patID == 0) return;
            TRecord rec = new TRecord();
            // Only an update carries the ID, the key column for Store; after an insert the ID is
            // read from the record Store returns.
            if (mode == EStoreMode.Update) rec.Add("PatID", SearchState.patID);
            IRange[] fields = PatFields;
            for (int i = 0; i < PatColumns.Length; i++)
            {
                // The birth date is stored in ISO form from the cell value, the others as cell
                // text; empty text becomes null, clearing the column.
                string text = PatColumns[i] == "PatDob" ? fields[i].Value.ToISO(false) : fields[i].Text;
                rec.Add(PatColumns[i], text == "" ? null : text);
            }
            rec.Add("PatSex", (int)Sex.Key(txtPatSex.Text));
            // Updating the active patient also saves the Status sheet: ReadStatus fills an
            // XPatient, Covariates maps each cell to its symbol, and each PatCovariates column
            // takes its cell's symbol value, e.g. "Bw" from txtPatBw.
            if (mode == EStoreMode.Update && SearchState.patID == ActiveState.patID)
            {
                XPatient pat = new XPatient(); ReadStatus(pat);
                var symbols = Covariates(pat);
                foreach (var c in PatCovariates) rec.Add(c.Key, symbols[c.Value].Value);
                rec.Add("Race", (int)pat.Race.Value);
            }
            rec = dbMwPharm.Store("Patient", rec, "PatID", mode);
            if (rec != null)
            {
                SearchState.patREC = rec;
                SearchState.patID = rec["PatID"].Convert(0);
                // When the stored patient is the active one, its cached record and header are
                // refreshed and His2Pat runs.
                if (SearchState.patID == ActiveState.patID) { ActiveState.patREC = rec; txtPatHeader.Value = PatText(rec); His2Pat(false); }
                if (warn) DBUpdateInsertMessage("Patient", rec["PatName"], rec["PatNum"]);
            }
            else DBErrorMessage();
            // Runs on success and failure alike; with the filters cleared, the stored patient is
            // reselected by its ID.
            ListPatients(true);
        }
        /// <summary>Hides the selected patient (PATCH002), or deletes it when Shift is held or the database has no HidePatient.</summary>
        private void DeletePatient(bool warn = true)
        {
            TRecord rec = SearchState.patREC;
            if (rec == null) return;
            // Shift, or a database without the hide flag, removes the row; otherwise HidePatient =
            // 1 is set with UpdateOnly and ListPatients leaves the row out from then on.
            if (Keyboard.IsKeyDown(Keys.ShiftKey) || !PATCH002)
            {
                // Declining the confirmation returns before any change.
                if (warn && !DBDeleteMessage("Patient", rec["PatName"], rec["PatNum"], Msg("msgDbCasesAffected"))) return;
                dbMwPharm.Delete("Patient", rec);
            }
            else
            {
                if (warn && !DBDeleteMessage("Patient", rec["PatName"], rec["PatNum"], Msg("msgDbCasesNotAffected"))) return;
                dbMwPharm.Store("Patient", new TRecord { { "PatID", rec["PatID"] }, { "HidePatient", 1 } }, null, EStoreMode.UpdateOnly);
            }
            // Removing the active patient falls back to the standard patient, so ActiveState no
            // longer names it.
            if (SearchState.patID == ActiveState.patID) { StandardPatient(true); ResetToPopulation(); }
            SearchState.patREC = null; SearchState.patID = 0;
            ListPatients(true);
        }
        /// <summary>The selected patient becomes the active one; its default case is loaded when it has one.</summary>
        private void ActivePatient()
        {
            TRecord rec = SearchState.patREC;
            if (rec == null) return;
            // ActiveState is cleared first, so nothing of the previous patient survives besides
            // what is set below.
            ActiveState.Clear();
            ActiveState.patID = SearchState.patID; ActiveState.patREC = rec;
            txtPatHeader.Value = PatText(rec);
            UpdateDom(); txtPatAge.Value = CalcAge(); His2Pat(false);
            // A DefCaseID of 0 or missing means no default case and nothing is loaded.
            int caseID = rec["DefCaseID"].Convert(0);
            if (caseID != 0) LoadCase(caseID, false, true);
        }
        /// <summary>Keeps caseID (null: none) as the active patient's default case.</summary>
        private void SetDefaultCase(int? caseID)
        {
            if (ActiveState.patREC == null) return;
            // Kept in the cached record and in the Patient row, so ActivePatient finds it next
            // time; null clears both.
            ActiveState.patREC["DefCaseID"] = caseID;
            dbMwPharm.Store("Patient", new TRecord { { "PatID", ActiveState.patID }, { "DefCaseID", caseID } }, null, EStoreMode.UpdateOnly);
        }
        /// <summary>No patient record active: the patient fields blank, sex male, the header names the standard patient.</summary>
        private void StandardPatient(bool warn)
        {
            ActiveState.Clear();
            ClearRange(rngPatFields);
            txtPatSex.Value = Sex[ESex.Male]; SyncSex(txtPatSex);
            txtPatHeader.Value = Msg("msgStandardPatient");
            // warn only adds the same text to the status bar.
            if (warn) pman.DoStatus(Msg("msgStandardPatient"));
        }
        #endregion
    }
}
