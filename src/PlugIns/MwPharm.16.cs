/*
 * Part of the MwPharm plug-in: the Dosing screen.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region DOSING
        /// <summary>
        /// Binds the Dosing screen: all on wsDosing except the unit lists DoseUnits and TimeUnits
        /// (data sheet Bar) and Output (data sheet Line).
        /// </summary>
        private void DosingInit()
        {
            chtBar = wsDosing.Shapes["chtBar"].Chart;
            chtLine = wsDosing.Shapes["chtLine"].Chart;
            txtInput = wsDosing.Range["txtInput"];
            txtTdur = wsDosing.Range["txtTdur"];
            txtRef = wsDosing.Range["txtRef"];
            txtVar = wsDosing.Range["txtVar"];
            txtLoad = wsDosing.Range["txtLoad"];
            txtDose = wsDosing.Range["txtDose"];
            txtTint = wsDosing.Range["txtTint"];
            txtNdos = wsDosing.Range["txtNdos"];
            txtpSS = wsDosing.Range["txtpSS"];
            txtTmin = wsDosing.Range["txtTmin"];
            txtTmax = wsDosing.Range["txtTmax"];
            labAuc = wsDosing.Range["labAuc"];
            labTmin = wsDosing.Range["labTmin"];
            labTmax = wsDosing.Range["labTmax"];
            labMin = wsDosing.Range["labMin"];
            labMax = wsDosing.Range["labMax"];
            txtMin = wsDosing.Range["txtMin"];
            txtMax = wsDosing.Range["txtMax"];
            txtAve = wsDosing.Range["txtAve"];
            txtVmin = wsDosing.Range["txtVmin"];
            txtVmax = wsDosing.Range["txtVmax"];
            txtVave = wsDosing.Range["txtVave"];
            txtVauc = wsDosing.Range["txtVauc"];
            txtAuc = wsDosing.Range["txtAuc"];
            txtFTint = wsDosing.Range["txtFTint"];
            txtLTarget = wsDosing.Range["txtLTarget"];
            txtLTargetD = wsDosing.Range["txtLTargetD"];
            txtMTarget = wsDosing.Range["txtMTarget"];
            txtMTargetD = wsDosing.Range["txtMTargetD"];
            txtProfErr = wsDosing.Range["txtProfErr"];
            txtAlgo = wsDosing.Range["txtAlgo"];
            txtSpeed = wsDosing.Range["txtSpeed"];
            txtpSST = wsDosing.Range["txtpSST"];
            txtTinf = wsDosing.Range["txtTinf"];
            txtTtop = wsDosing.Range["txtTtop"];
            txtTdal = wsDosing.Range["txtTdal"];
            txtTimeOut = wsDosing.Range["txtTimeOut"];
            txtTintMax = wsDosing.Range["txtTintMax"];
            txtEps = wsDosing.Range["txtEps"];
            txtNmax = wsDosing.Range["txtNmax"];
            txtOmax = wsDosing.Range["txtOmax"];
            txtITmax = wsDosing.Range["txtITmax"];
            txtPmode = wsDosing.Range["txtPmode"];
            txtPunit = wsDosing.Range["txtPunit"];
            rngRegimen = wsDosing.Range["rngRegimen"];
            rngDuration = wsDosing.Range["rngDuration"];
            txtDosHelp1 = wsDosing.Range["txtDosHelp1"];
            txtDosHelp2 = wsDosing.Range["txtDosHelp2"];
            DoseUnits = wsBar.Range["DoseUnits"];
            TimeUnits = wsBar.Range["TimeUnits"];
            Output = wsLine.Range["Output"];
            chxUser = new ShapeCheckBox(wsDosing.Shapes["chxUser"]);
            chxExact = new ShapeCheckBox(wsDosing.Shapes["chxExact"]);
            chxP1 = new ShapeCheckBox(wsDosing.Shapes["chxP1"]);
            chxP2 = new ShapeCheckBox(wsDosing.Shapes["chxP2"]);
            chxP3 = new ShapeCheckBox(wsDosing.Shapes["chxP3"]);
            chxP4 = new ShapeCheckBox(wsDosing.Shapes["chxP4"]);
            chxR1 = new ShapeCheckBox(wsDosing.Shapes["chxR1"]);
            chxR2 = new ShapeCheckBox(wsDosing.Shapes["chxR2"]);
            chxR3 = new ShapeCheckBox(wsDosing.Shapes["chxR3"]);
            chxR4 = new ShapeCheckBox(wsDosing.Shapes["chxR4"]);
            chxMin = new ShapeCheckBox(wsDosing.Shapes["chxMin"]);
            chxMax = new ShapeCheckBox(wsDosing.Shapes["chxMax"]);
            chxAve = new ShapeCheckBox(wsDosing.Shapes["chxAve"]);
            chxAut = new ShapeCheckBox(wsDosing.Shapes["chxAut"]);
            chxSS = new ShapeCheckBox(wsDosing.Shapes["chxSS"]);
            chxTmax = new ShapeCheckBox(wsDosing.Shapes["chxTmax"]);
            chxTmin = new ShapeCheckBox(wsDosing.Shapes["chxTmin"]);
            chxAuc = new ShapeCheckBox(wsDosing.Shapes["chxAuc"]);
            chxSingle = new ShapeCheckBox(wsDosing.Shapes["chxSingle"]);
            chxSingle2 = new ShapeCheckBox(wsDosing.Shapes["chxSingle2"]);
            chxForced = new ShapeCheckBox(wsDosing.Shapes["chxForced"]);
            chxLog = new ShapeCheckBox(wsDosing.Shapes["chxLog"]);
            chxLock = new ShapeCheckBox(wsDosing.Shapes["chxLock"]);
            chxEVTmax = new ShapeCheckBox(wsDosing.Shapes["chxEVTmax"]);
            txtLineTitle = wsDosing.Shapes["txtLineTitle"];
            txtBarTitle = wsDosing.Shapes["txtBarTitle"];
            butInsertDose = wsDosing.Shapes["butInsertDose"];
            butUser = wsDosing.Shapes["butUser"];
            butP1 = wsDosing.Shapes["butP1"];
            butP2 = wsDosing.Shapes["butP2"];
            butP3 = wsDosing.Shapes["butP3"];
            butP4 = wsDosing.Shapes["butP4"];
            butCopyP1 = wsDosing.Shapes["butCopyP1"];
            butCopyP2 = wsDosing.Shapes["butCopyP2"];
            butCopyP3 = wsDosing.Shapes["butCopyP3"];
            butCopyP4 = wsDosing.Shapes["butCopyP4"];
            picDosHelp1 = wsDosing.Shapes["picDosHelp1"];
            picDosHelp2 = wsDosing.Shapes["picDosHelp2"];
            PatchCheckbox(wsDosing);
        }
        #endregion
    }
}
