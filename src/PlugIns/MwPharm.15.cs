/*
 * Part of the MwPharm plug-in: the Fitting screen.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region FITTING
        private void FittingInit()
        {
            chtFit = wsFitting.Shapes["chtFit"].Chart;
            txtFitAlgo = wsFitting.Range["txtFitAlgo"];
            txtFitWeight = wsFitting.Range["txtFitWeight"];
            txtFitAssayDist = wsFitting.Range["txtFitAssayDist"];
            txtFitAssaySd = wsFitting.Range["txtFitAssaySd"];
            txtFitNitr = wsFitting.Range["txtFitNitr"];
            txtFitWSS = wsFitting.Range["txtFitWSS"];
            txtFitRMS = wsFitting.Range["txtFitRMS"];
            txtFitR2 = wsFitting.Range["txtFitR2"];
            txtFitMDPE = wsFitting.Range["txtFitMDPE"];
            txtFitMDAPE = wsFitting.Range["txtFitMDAPE"];
            txtFitAssayVar = wsFitting.Range["txtFitAssayVar"];
            rngFitStats = wsFitting.Range["rngFitStats"];
            tabFitParms = wsFitting.Range["tabFitParms"];
            butFitCaseStore = wsFitting.Shapes["butFitCaseStore"];
            butFitDrugStore = wsFitting.Shapes["butFitDrugStore"];
            chxFitBayes = new ShapeCheckBox(wsFitting.Shapes["chxFitBayes"]);
            chxFitFilter = new ShapeCheckBox(wsFitting.Shapes["chxFitFilter"]);
            chxComFilter = new ShapeCheckBox(wsFitting.Shapes["chxComFilter"]);
            PatchCheckbox(wsFitting);
        }
        #endregion
    }
}
