/*
 * Part of the MwPharm plug-in: the Patient screen.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region PATIENT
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
            txtPatSex.AddListbox(Sex.VList);
            PatchListBox(shpPatient);
            PatchCheckbox(wsPatient);
        }
        /// <summary>Only shows the sheet; the patient list is a later issue's.</summary>
        private bool PatientUpdate()
        {
            UpdateWindow(wsPatient);
            return true;
        }
        /// <summary>No patient record active: the patient fields blank, sex male, the header names the standard patient.</summary>
        private void StandardPatient(bool warn)
        {
            ActiveState.Clear();
            ClearRange(rngPatFields);
            txtPatSex.Value = Sex[ESex.Male]; SyncSex(txtPatSex);
            txtPatHeader.Value = Msg("msgStandardPatient");
            if (warn) pman.DoStatus(Msg("msgStandardPatient"));
        }
        #endregion
    }
}
