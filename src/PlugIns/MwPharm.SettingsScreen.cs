/*
 * Part of the MwPharm plug-in: the Settings screen. A changed setting is saved and loaded again
 * (MwPharm.PlugAdm.cs); the dialysis modes change the active case's model; the buttons export and
 * import drug names, dump the database and start the database manager.
 */
using System;
using System.IO;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region SETTINGS
        /// <summary>
        /// Binds each named cell on the Settings sheet to its range field, then attaches drop-down
        /// lists to the medication-date and quality cells. It ends by calling LoadSettings so the
        /// cells show the stored values. SettingsChange and SettingsUpdate read and write these
        /// fields, so this must run before either of them.
        /// </summary>
        private void SettingsInit()
        {
            txtConnection = wsSettings.Range["txtConnection"];
            txtExternal = wsSettings.Range["txtExternal"];
            txtMedDate = wsSettings.Range["txtMedDate"];
            txtParamErr = wsSettings.Range["txtParamErr"];
            txtAssayErr = wsSettings.Range["txtAssayErr"];
            txtBhUnit = wsSettings.Range["txtBhUnit"];
            txtBwUnit = wsSettings.Range["txtBwUnit"];
            txtCrUnit = wsSettings.Range["txtCrUnit"];
            txtLfUnit = wsSettings.Range["txtLfUnit"];
            txtTheme = wsSettings.Range["txtTheme"];
            txtLang = wsSettings.Range["txtLang"];
            txtQuality = wsSettings.Range["txtQuality"];
            txtPaperSize = wsSettings.Range["txtPaperSize"];
            txtPrintLogo = wsSettings.Range["txtPrintLogo"];
            txtPatReport = wsSettings.Range["txtPatReport"];
            txtHisReport = wsSettings.Range["txtHisReport"];
            txtSimReport = wsSettings.Range["txtSimReport"];
            txtFitReport = wsSettings.Range["txtFitReport"];
            txtDosReport = wsSettings.Range["txtDosReport"];
            txtPreset = wsSettings.Range["txtPreset"];
            txtHeader = wsSettings.Range["txtHeader"];
            txtFooter = wsSettings.Range["txtFooter"];
            txtHDmode = wsSettings.Range["txtHDmode"];
            txtPDmode = wsSettings.Range["txtPDmode"];
            txtCDmode = wsSettings.Range["txtCDmode"];
            txtPDCL = wsSettings.Range["txtPDCL"];
            txtPDVol = wsSettings.Range["txtPDVol"];
            txtPDDose = wsSettings.Range["txtPDDose"];
            // The drop-down choices come from the value lists of MedDate and Quality, so the user
            // picks from those lists rather than typing free text.
            txtMedDate.AddListbox(MedDate.VList);
            txtQuality.AddListbox(Quality.VList);
            // Loading comes last, after every field is bound, because LoadSettings fills the cells
            // through these fields.
            LoadSettings();
        }
        /// <summary>Shows a dialysis object's on/off events on the chart: its OnOff2 level at 2 % of the reference maximum max, as the simulation sets it.</summary>
        private void EventVis(TObject obj, double max)
        {
            TSymbol level;
            if (obj.Symbols.TryGetValue("OnOff2", out level)) level.Value = max * 0.02;
        }
        /// <summary>
        /// Refreshes the sheet, shows the current connection from set.Connect and rewrites the
        /// dialysis cells from the model. It then puts the cursor on the language cell and always
        /// reports success.
        /// </summary>
        private bool SettingsUpdate()
        {
            UpdateWindow(wsSettings);
            txtConnection.Value = set.Connect;
            WriteDialysisSettings();
            txtLang.Select();
            return true;
        }
        private void SettingsAction(IShape shape)
        {
            switch (shape.Name)
            {
                case "butSetExport": ExportNames(); break;
                case "butSetImport": ImportNames(); break;
                // Creates the Export folder under DocPath before the dump.
                // Directory.CreateDirectory does nothing if the folder already exists.
                case "butSetDump": Directory.CreateDirectory(Path.Combine(DocPath, "Export")); DumpDB3(); break;
                case "butSetDatMan": StartDatMan(); break;
            }
        }
        private void SettingsChange(IRange range)
        {
            // Dispatches on the name of the edited cell, so each named cell has its own handling.
            switch (range.LocalName())
            {
                case "txtPreset": ExportPreset(); break;
                // Edits to these cells trigger no save or reload here.
                case "txtExternal": case "txtHeader": case "txtFooter": break;
                // The mode cells pass their own name to ReadDialysisSettings.
                // WriteDialysisSettings then puts the result back on the sheet.
                case "txtHDmode": case "txtPDmode": case "txtCDmode": ReadDialysisSettings(range.LocalName()); WriteDialysisSettings(); break;
                case "txtPDVol": case "txtPDDose": ReadDialysisSettings(); WriteDialysisSettings(); break;
                // Every other cell saves all settings and reloads them at once, so the sheet shows
                // what was actually stored.
                default: SaveSettings(); LoadSettings(); break;
            }
        }
        #endregion
    }
}
