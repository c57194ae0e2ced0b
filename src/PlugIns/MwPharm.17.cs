/*
 * Part of the MwPharm plug-in: the Settings screen.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region SETTINGS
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
            txtMedDate.AddListbox(MedDate.VList);
            txtQuality.AddListbox(Quality.VList);
            LoadSettings();
        }
        #endregion
    }
}
