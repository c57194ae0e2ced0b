using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.FileLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.PluLib;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

/* MW-PHARM */

namespace Sysatro.Dorvoza.PlugIns
{
    /// <summary>
    /// The MwPharm plugin for Dorvoza.
    /// </summary>
    public partial class MwPharm : PlugInGear
    {
        /// <summary>
        /// This method is called when a patch file requrires to be updated into
        /// the Models table of the MwPharm database
        /// </summary>
        /// <param name="patchfile">Full path to patch file to be applied</param>
        /// <param name="msg">An accumulated text of all patch files previously called, warning and error messages found in current file is appended</param>
        private void ApplyPatchFile(string patchfile, ref string msg)
        {
            int DrugID;
            string NAME;
            string patch = Path.GetFileNameWithoutExtension(patchfile).ToUpper();
            form.Text = "Applying " + patch + " to Model table ...";
            string[] files = FileExt.ReadFile(Path.Combine(PluPath, @"Patch", patchfile)).Split(new string[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
            int h = 0, n = files.Length;
            foreach(string file in files) {
                if(File.Exists(file)) {
                    string prefix = "";
                    if(file.Contains(@"Models#")) prefix = "#";
                    else if(file.Contains(@"Models@")) prefix = "@";
                    else if(file.Contains(@"Models!")) prefix = "!";
                    NAME = prefix + Path.GetFileNameWithoutExtension(file).Trim();
                    // load current file into XmlDocument
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Application.StartupPath + "\\" + file);
                    // try resolving special exceptions where following NAME conventions would not apply
                    XmlNode NameMOD = doc.SelectSingleNode(@"Dorvoza/TWorkModel/Applications/MwPharm/MwpData/Drug/@NameMOD");
                    if(NameMOD != null && !String.IsNullOrEmpty(NameMOD.Value)) {
                        NAME = prefix + NameMOD.Value.Trim();          // use this instead
                        NameMOD = doc.SelectSingleNode(@"Dorvoza/TWorkModel/Applications/MwPharm/MwpData/Drug/Ncomp");
                        if(NameMOD != null && !String.IsNullOrEmpty(NameMOD.InnerText))
                            NAME += "_C" + NameMOD.InnerText; // plus profile
                    }
                    pman.DoProgress(h++ * 100 / n);
                    pman.DoStatus(NAME);
                    // select model by name
                    TRecord rec = dbMwPharm.Select("Model", new TRecord { { "ModelName", NAME } });
                    bool upload = rec == null;
                    // clear observations and notes
                    doc.SelectSingleNode(@"Dorvoza/TWorkModel/Observations").RemoveAll();
                    doc.SelectSingleNode(@"Dorvoza/TWorkModel/Events").RemoveAll();
                    string xmlModel = doc.SelectSingleNode(@"Dorvoza/TWorkModel").OuterXml;
                    // import diagram if provided in modfile and return the associated id
                    string xmlDiagram = Compress.Zip(doc.SelectSingleNode(@"Dorvoza/Diagram").OuterXml);
                    int RefModDiaID = FindDiagram(xmlDiagram); if(RefModDiaID == 0) RefModDiaID = StoreDiagram(xmlDiagram);
                    if(!upload) { // if model's name was found in MW-Pharm
                        rec["PopulationXML"] = xmlModel; rec["RefModDiaID"] = RefModDiaID;
                        rec = dbMwPharm.Store("Model", rec, "ModelID", EStoreMode.StoreObject);
                    } else {
                        // try create model from file
                        TWorkModel mod;
                        try {
                            mod = TWorkModel.CreateFromXMLString(xmlModel);
                        } catch (Exception ex) {
                            dbMwPharm.Error = ex.Message;
                            break;
                        }
                        mod.Sys.Tend.UnitValue = 0; // override timeframe to zero
                        mod.SetPopParm();
                        xmlModel = mod.GetXML(false); // update xml with time overide
                        // so that if file is imported it will correspond
                        // get pharmacological data
                        MwpData dpm = GetMwpData(mod, false);
                        // select drug by name
                        rec = new TRecord { { "DrugName", dpm.Drug.Name } };
                        rec = dbMwPharm.Select("Drug", rec);
                        if(rec == null) {
                            // try import corresponding drug
                            DrugID = ImportDrug(mod, dpm, file, true);
                            if(DrugID == 0) break;
                        } else DrugID = (int)rec["DrugID"];
                        // try import selected model
                        if(ImportModel(mod, DrugID, RefModDiaID, true) == 0) break;
                    }
                }
            }
            bool ret = dbMwPharm.Error == null;
            if(msg != "") msg += ", ";
            msg += patch + " (" + (ret ? "OK" : "ERROR") + ")";
        }
        // checks for application command line argument specified by the value string
        private string CheckCommandLine(string value)
        {
            string[] cma = System.Environment.GetCommandLineArgs(); int i;
            if(cma.Length > 1) {
                for (i = 1; i < cma.Length; i++) {
                    if(cma[i].ToUpper().Contains(value.ToUpper())) return cma[i];
                }
            }
            return null;
        }

        // begin programming section of Mw-Pharm with function or overide methods

        #region Shared MW-Pharm functions

        private DialogResult MwpMsgBox(string text, string caption, MessageBoxButtons buttons)
        {
            return MessageDialog.Display(wbPlugin, text, caption, buttons);
        }

        // Mw-Pharm version of Select() which avoids expanding sheet.History
        private void SafeSelect(IWorksheet sheet)
        {   // avoids a select bug where possibly sheet.History is expanded
            var wasHidden = sheet.Visible; sheet.Visible = SheetVisibility.Visible; sheet.Select(); sheet.Visible = wasHidden;
        }
        #endregion

        #region Plug-in Main methods

        /// <summary>
        /// Called when any key is pressed while the application's main window has focus.
        /// Key processing for MW-pharm
        /// </summary>
        /// <param name="e"></param>
        public override void OnKey(PlugEventArgs e)
        {   // only if workbook view has the focus
            if(!view.ContainsFocus) return;
            Keys key = (Keys)e.Data;                // argument holds key event
            if(key == Keys.Snapshot || key == (Keys.P | Keys.Control)) {            // Print screen or Ctrl-P pressed
                if(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - pmsecs > 500) {
                    PrintScreen(true, false); pmsecs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; // half a second debounce
                }
                return;
            }
            if(key == (Keys.Snapshot | Keys.Shift)                                  // Shift-PrintScreen
            || key == (Keys.Control | Keys.Shift | Keys.P)) {						// Ctrl-Shift-P
                if(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - pmsecs > 500) {
                    PrintScreen(true, true); pmsecs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; // half a second debounce
                }
            }
        }

        /// <summary>
        /// User command to initialize and define any references to the plugin.
        /// </summary>
        /// <param name="e">null</param>
        public override void OnInit(PlugEventArgs e)
        {
            try {
                // check if specialized controller is to be used instead of Excel.xls use MwPharm.xls
                string file = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\MwPharm.xls";
                if(File.Exists(file)) {
                    // first close workbook and then open it under special name
                    view.ActiveWorkbook.Close();
                    view.ActiveWorkbookSet.Workbooks.Open(file);
                }
            } catch (Exception err) {
                // Error occured
                MessageDialog.Display(wbPlugin, err.Message,
                    Msg("msgError"), MessageBoxButtons.OK);
            }
            ActiveState.Clear(true);
            try {
                this.WriteAbout();
                PluPath = GetPluginPath();
                AppPath = GetUserDataPath();
                ComPath = GetCommonDataPath();
                DocPath = GetUserDocsPath();
                wbPlugin = view.ActiveWorkbook;
                wsLogin      = wbPlugin.Worksheets["Login"];
                wsPatient    = wbPlugin.Worksheets["Patient"];
                wsStatus     = wbPlugin.Worksheets["Status"];
                wsCase       = wbPlugin.Worksheets["Case"];
                wsHistory    = wbPlugin.Worksheets["History "];
                wsSimulation = wbPlugin.Worksheets["Simulation"];
                wsFitting    = wbPlugin.Worksheets["Fitting"];
                wsDosing     = wbPlugin.Worksheets["Dosing"];
                wsUsers      = wbPlugin.Worksheets["Users"];
                wsSettings   = wbPlugin.Worksheets["Settings"];
                wsHelp       = wbPlugin.Worksheets["Help"];
                wsAbout      = wbPlugin.Worksheets["About"];
                wsInfo       = wbPlugin.Worksheets["Info"];
                wsBar        = wbPlugin.Worksheets["Bar"];
                wsLine       = wbPlugin.Worksheets["Line"];
                wsError      = wbPlugin.Worksheets["Error"];
                wsSim        = wbPlugin.Worksheets["Sim"];
                wsFit        = wbPlugin.Worksheets["Fit"];
                wsObservations  = wbPlugin.Worksheets["Observations"];
                wsSymbols       = wbPlugin.Worksheets["Symbols"];
                wsDebug         = wbPlugin.Worksheets["Debug"];
                wsTmp           = wbPlugin.Worksheets["Tmp"];
                foreach(IWorksheet sheet in wbPlugin.Worksheets) SheetEx.SetID(sheet, sheet.Name.Trim());
                // initialize messages in default language EN
                InitMessagesIDs(wbPlugin.Worksheets["_EN2"]);
                // initialize reference cells from sheets
                LoginInit();
                PatientInit();
                StatusInit();
                CaseInit();
                HistoryInit();
                SimulationInit();
                FittingInit();
                DosingInit();
                UsersInit();
                HelpInit();
                AboutInit();
                InfoInit();
                ErrorInit();
                SettingsInit();
                // initialize standard patient
                StandardPatient(false);
            } catch (Exception ex) {
                string msg = Msg("msgDbMissing");
                msg += "\n\n"; msg += Msg("msgDbDetails") + ": " + ex.Message;
                MessageDialog.Display(wbPlugin, msg, Msg("msgDbError"), MessageBoxButtons.OK);
            } finally {
                wsLogin.Protect("");
                wsPatient.Protect("");
                wsStatus.Protect("");
                wsCase.Protect("");
                wsHistory.Protect("");
                wsSimulation.Protect("");
                wsFitting.Protect("");
                wsDosing.Protect("");
                wsUsers.Protect("");
                wsSettings.Protect("");
                wsHelp.Protect("");
                wsAbout.Protect("");
                wsInfo.Protect("");
                wsBar.Visible = SheetVisibility.VeryHidden;
                wsLine.Visible = SheetVisibility.VeryHidden;
                wsSim.Visible = SheetVisibility.VeryHidden;
                wsFit.Visible = SheetVisibility.VeryHidden;
                wsObservations.Visible = SheetVisibility.VeryHidden;
                wsSymbols.Visible = SheetVisibility.VeryHidden;
                wsDebug.Visible = SheetVisibility.VeryHidden;
                wsTmp.Visible = SheetVisibility.VeryHidden;
                // determine and show alternative messsage sheets
                var languages = new List<string>();
                foreach(IWorksheet sheet in wbPlugin.Worksheets) {
                    if(sheet.Name.StartsWith("_")) {
                        string language = sheet.Name.Substring(1, 2);
                        if(!languages.Contains(language)) languages.Add(language);
                        sheet.Visible = SheetVisibility.VeryHidden;
                    }
                }
                // show languages
                SpecialCells.AddListbox(txtLang, languages);
                // delete inital empty curve datafile
                DeleteInitialCurve();
                // activate login worksheet before showing workbookview
                wsLogin.Select();
                view.Visible = false;
            }
        }
        /// <summary>
        /// Called upon entering the plugin's user interface.
        /// Make sure  User event delegates are registered before calling this method.
        /// </summary>
        /// <param name="e">null</param>
        public override void OnEnter(PlugEventArgs e)
        {
            if(ActiveState.caseID != 0) {
                ValidateFitModel(model);
                if(!IsModelCompatible(model)) { RestoreModel();
                    pman.DoStatus(Msg("msgRevertModel"));
                    MessageDialog.Display(wbPlugin, Msg("msgRevertModel"), Msg("msgErrorModel"), MessageBoxButtons.OK);
                } else BackupModel();
                Eds2Mwp();
            } else if(butLogin.TextFrame.Characters.Text ==  Msg("msgLogin")
            && !string.IsNullOrEmpty(USER) && !string.IsNullOrEmpty(PASS))
                { txtUserName.Value = USER; txtPassWord.Validation.InputMessage = PASS; Login();
            }
            OnUpdate(null); if(view.ActiveSheet.ID() == wsSimulation.ID()) wsHistory.Select();
        }
        /// <summary>
        /// Called when exiting the plugin's user interface.
        /// Make sure User event delegates are registered before calling this method.
        /// </summary>
        /// <param name="e">null</param>
        public override void OnExit(PlugEventArgs e)
        {
            if(ActiveState.caseID != 0) {
                BackupModel(); Mwp2Eds();
            }
        }

        #endregion

        /// <summary>
        /// Eds calls this method when all objects were changed and all events have been processed
        /// </summary>
        /// <param name="e">Null</param>
        public override void OnUpdate(PlugEventArgs e)
        {
            ISheet sheet = view.ActiveSheet; bool ret = true;
            if(e != null) Mwp2Eds();
            // update transition and also update error message
            OnMouseMove(null, null);
            // call appropriate update routine to re-display components
            switch(sheet.ID()) {
                case "Login":     ret = LoginUpdate();     break;
                case "Patient":   ret = PatientUpdate();   break;
                case "Status":    ret = StatusUpdate();    break;
                case "Case":      ret = CaseUpdate();      break;
                case "History":   ret = HistoryUpdate();   break;
                case "Simulation":ret = SimulationUpdate();break;
                case "Fitting":   ret = FittingUpdate();   break;
                case "Dosing":    ret = DosingUpdate();    break;
                case "Users":     ret = UsersUpdate();     break;
                case "Settings":  ret = SettingsUpdate();  break;
                case "Help":      ret = HelpUpdate();      break;
                case "About":     ret = AboutUpdate();     break;
                case "Info":      ret = InfoUpdate();      break;
                case "Error":     ret = ErrorUpdate();     break;
            }
            if(ret) {
                wsError.Visible = SheetVisibility.Hidden;
            } else {
                txtError.Value = pman.LastStatus;
                wsError.Visible = SheetVisibility.Visible; wsError.Select();
            }
            if(!view.Visible) { view.Visible = true; view.Select(); }
        }
        /// <summary>
        /// User command to process button or slider events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnShapeAction(object sender, ShapeActionEventArgs e)
        {
            view.Enabled = false;
            try {
                switch (view.ActiveWorksheet.ID())
                {
                    case "Login"    : LoginAction(e.Shape);     break;
                    case "Patient"  : PatientAction(e.Shape);   break;
                    case "Status"   : StatusAction(e.Shape);    break;
                    case "Case"     : CaseAction(e.Shape);      break;
                    case "History"  : HistoryAction(e.Shape);   break;
                    case "Simulation": SimulationAction(e.Shape, e); break;
                    case "Fitting"  : FittingAction(e.Shape);   break;
                    case "Dosing"   : DosingAction(e.Shape);    break;
                    case "Users"    : UsersAction(e.Shape);     break;
                    case "About"    : AboutAction(e.Shape);     break;
                    case "Settings" : SettingsAction(e.Shape);  break;
                }
            } finally {
                view.Enabled = true; view.Select();
            }
        }

        /// <summary>
        /// User command to process menu clicked events.
        /// (activated when the user selects a command from the application menu).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnClick(object sender, EventArgs e)
        {
            if(view.ActiveWorksheet.ID() == "Status") {
                MouseEventArgs ea = e as MouseEventArgs;
                IRange rng = view.LocationToRange(ea.Location);
                if(rng != null && rng.Hyperlinks.Count > 0) {
                    string url = rng.Hyperlinks[0].SubAddress;
                    if(File.Exists(url)) {
                        try { Process.Start(url); } catch { }
                    }
                    return;
                }
            }
            base.OnClick(sender, e);
        }

        /// <summary>
        /// User command to process cell change events.
        /// (index holds range changed or zero if no range).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnRangeChanged(object sender, RangeChangedEventArgs e)
        {
            IWorksheet sheet = view.ActiveWorksheet;
            IRange rng = e.Range.Cells[0, 0];
            switch(sheet.ID()) {
                case "Login":      LoginChange(rng);      break;
                case "Patient":    PatientChange(rng);    break;
                case "Status":     StatusChange(rng);     break;
                case "Case":       CaseChange(rng);       break;
                case "History":    HistoryChange(rng);    break;
                case "Simulation": SimulationChange(rng); break;
                case "Fitting":    FittingChange(rng);    break;
                case "Dosing":     DosingChange(rng);     break;
                case "Settings":   SettingsChange(rng);   break;
            }
        }
        public override bool OnRangeSelectionChanging(object sender, RangeSelectionChangingEventArgs e)
        {
            if(view.ActiveSheet.ID() == "Simulation") {
                e.Cancel = e.RangeSelection.Locked; return false;
            }
            if(view.ActiveCell.Name != null) {
                if(view.ActiveCell.LocalName().StartsWith("fil") && view.ActiveCell.Offset(1, 0).Address == e.RangeSelection.Address) 
                        { e.Cancel = true; return false; }
            }
            return true;
        }
        /// <summary>
        /// User command to process range selection change events.
        /// </summary>
        /// <param name="sender">object that holds event</param>
        /// <param name="e">Range selection event arguments</param>
        public override void OnRangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
        {
            pman.Keyboard?.PositionKeyboard(view);
        }

        /// <summary>
        /// User command to process workbook scroll  events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e)
        {
            pman.Keyboard?.PositionKeyboard(view);
        }

        /// <summary>
        /// User command to process mouse up events in the plugin.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnMouseUp(object sender, MouseEventArgs e)
        {
            if(view.ActiveWorksheet == null) return;
            if(e.Button == MouseButtons.Left) {
                IRange rng = view.LocationToRange(e.Location);
                if(rng != null && rng.Value != null && SpecialCells.IsSpecialCell(rng)) SpecialCells.Click(rng); // active on selectuint
            }
        }
        /// <summary>
        /// User command to show help for the cell under the mouse in the status bar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">current mouse position or null</param>
        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            IRange rng = wbPlugin.ActiveWorksheet.Cells[0, 0];
            if(e != null) rng = view.LocationToRange(e.Location);
            if(rng != null) {
                if(rng.Worksheet.ID() == "History") { // for Transition
                    if(rng.Column > rngHisLiver.Column && rng.Comment != null && wsHistory.WindowInfo.Panes.Count > 1) {
                        // if multiperson then align pane to timetable for active person
                        if(!view.IsEditing && Keyboard.IsKeyDown(Keys.ShiftKey)) {
                            wsHistory.WindowInfo.Panes[1].ScrollColumn = rng.Column;
                        }
                        return;
                    }
                } else if(rng.Worksheet.ID() == "Simulation") { // when mouse is over the txtSim... it shows description of given cell
                    var name = rng.Offset(0, 1).Name?.Name;
                    if(!string.IsNullOrEmpty(name) && name.StartsWith("txtSim")) {
                        switch(name) {
                            case "txtSimN0"  : pman.DoStatus(Msg("msgHelpDoseAUC")); break;
                            case "txtSimMIC" : pman.DoStatus(Msg("msgHelpMIC")); break;
                            case "txtSimProf": pman.DoStatus(Msg("msgHelpPROF")); break;
                            case "txtSimPOP" : pman.DoStatus(Msg("msgHelpPOP")); break;
                            case "txtSimCI"  : pman.DoStatus(Msg("msgHelpCI")); break;
                            case "txtSimSD"  : pman.DoStatus(Msg("msgHelpSD")); break;
                            case "txtSimDate": pman.DoStatus(Msg("msgHelpDate")); break;
                            case "txtSimTime": pman.DoStatus(Msg("msgHelpTime")); break;
                            case "txtSimSpan": pman.DoStatus(Msg("msgHelpSpan")); break;
                            case "txtSimGmax": pman.DoStatus(Msg("msgHelpScale")); break;
                            case "txtSimConc": pman.DoStatus(GetDescription(GetSimVar("C01.C"))); break;
                            default:
                                string cname;
                                bool islo;
                                // manage CI
                                if(IsCIVar(rng.Text, out cname, out islo)) {
                                    var cdesc = GetDescription(GetSimVar(cname));
                                    if(islo) cdesc += " (CI lower limit)"; else cdesc += " (CI upper limit)";
                                    pman.DoStatus(cdesc);
                                // manage population mean
                                } else if(IsPOPVar(rng.Text, out cname)) {
                                    pman.DoStatus(GetDescription(GetSimVar(cname)) + " (population)");
                                } else pman.DoStatus(GetDescription(GetSimVar(rng.Text)));
                                break;
                        }
                    } else pman.DoStatus();
                } else if(rng.Worksheet.ID() == "Dosing") { // from modRefTransition ~  show reference and indication as commented
                    if(rng.Address == txtRef.Offset(0, -3).Address
                    || rng.Address == txtRef.Offset(0, -2).Address
                    || rng.Address == txtRef.Offset(0, -1).Address
                    || rng.Address == txtRef.Offset(0, 0).Address) {
                        if(robj.Notes != null) {
                            string[] notes = robj.Notes.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                            pman.DoStatus(notes[0]);
                        } else pman.DoStatus("Reference or Indication");
                    } else if(rng.Address == txtRef.Offset(1, -3).Address
                    || rng.Address == txtRef.Offset(1, -2).Address
                    || rng.Address == txtRef.Offset(1, -1).Address
                    || rng.Address == txtRef.Offset(1, 0).Address) {
                        pman.DoStatus(GetDescription(robj.M));
                    } else pman.DoStatus();
                }
                // show popup images and other help
                if(rng.Worksheet.ID() == "Dosing") rng = ShowImageHelp(rng);

                // if range is multiple then show the footer from the first
                if(rng.MergeCells) rng = rng.MergeArea[0, 0];
                // disable AutomaticPageBreaks while a comment is showing
                bool hide = !rng.Worksheet.DisplayAutomaticPageBreaks; // because we don't hide
                // this means that we only have to show
                bool show = rng.Comment == null || (rng.Comment != null && !rng.WrapText);
                // 'show' now tells what we must do about showburtton shape
                if(show != hide) { // if comment equals NO wrapping then hide burtton controls
                    foreach(IShape shape in wbPlugin.ActiveWorksheet.Shapes) {
                        if(shape.Name.StartsWith("but") && shape.LockAspectRatio) {
                            shape.Visible = show;
                            if(show && shape.Name == "butFitDrugStore")
                                shape.Visible = (ActiveState.accessLevel >= 2);
                        }
                    }
                }
                // perform the actual action indicated on screen before
                rng.Worksheet.DisplayAutomaticPageBreaks = !show;
            }
        }

        /// <summary>
        /// Called when some content is pasted onto the worksheet.
        /// </summary>
        /// <param name="sender">index holds current mouse position if >0</param>
        /// <param name="e">Null</param>
        public override void OnPaste(object sender, EventArgs e)
        {
            if(view.ActiveWorksheet.ID() == "History") {
                wsHistory.Unprotect(null); rngHisUnit.Locked = false; // unlock history Unit #
                try {
                    base.OnPaste(sender, e);
                } finally {
                    rngHisUnit.Locked = true; wsHistory.Protect(""); // relock history Unit #
                }
            }
        }

        /// <summary>
        /// Called when the selected content is deleted
        /// </summary>
        /// <param name="sender">index holds current mouse position if >0</param>
        /// <param name="e">Null</param>
        public override void OnClear(object sender, EventArgs e)
        {
            if(view.ActiveWorksheet.ID() == "History") {
                wsHistory.Unprotect(null); rngHisUnit.Locked = false; // unlock history Unit #
                try {
                    base.OnClear(sender, e);
                } finally {
                    rngHisUnit.Locked = true; wsHistory.Protect(""); // relock history Unit #
                }
            }
        }

        /// <summary>
        /// Called when a key is released; Escape ends the current edit.
        /// </summary>
        /// <param name="sender">Key event source</param>
        /// <param name="e">Key event arguments</param>
        public override void OnKeyUp(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Escape) {
                EndEdit();
            }
        }
    }
}
