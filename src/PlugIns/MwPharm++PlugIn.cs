/*
 * Part of the MwPharm plug-in class, derived from PlugInGear, that drives the about screen and the
 * case-selection screen and declares the instance fields every screen shares. Each screen has an
 * Init method that binds named cells and shapes of its worksheet to fields, an Update method that
 * refreshes the sheet and returns true, and Action or Change handlers that dispatch on the name of
 * the clicked shape or edited cell. The case handlers dereference the fields set in CaseInit, so
 * CaseInit has to run before CaseUpdate, CaseAction, CaseChange or ResetCaseScreen. Every case
 * handler finishes with UpdateCaseGUI, so button and field states follow each click or edit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows.Forms;
using Microsoft.CSharp;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.OutSsg;
using Sysatro.Dorvoza.PluLib;

using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.DosLib;
using Sysatro.Dorvoza.ImpXls;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModFit;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModSim;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.NumLib;
using Sysatro.Dorvoza.PolExp;
using Sysatro.Dorvoza.TheLib;

namespace Sysatro.Dorvoza.PlugIns
{
    /// <summary>
    /// DORVOZA++ MW Pharm Plugin
    /// </summary>
	public partial class MwPharm : PlugInGear
	{
        /// <summary>
        /// Win32 GDI entry point that returns the capability selected by nIndex for the device
        /// context handle hdc; declared static extern, so its body lives in gdi32.dll.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        #region ABOUT
        private void AboutInit()
        {
        }

        /// <summary>
        /// Redraws the about sheet through UpdateWindow and always reports success.
        /// </summary>
        private bool AboutUpdate()
        {
            UpdateWindow(wsAbout);
            return true;
        }

        /// <summary>
        /// Buttons are matched by their shape name, so renaming a shape in the workbook needs the
        /// matching case label changed here; any other name does nothing.
        /// </summary>
        private void AboutAction(IShape shape)
        {
            switch (shape.Name)
            {
                case "butReleaseNotes":
                    // The command string has the form "Start,<path>", with the path under the
                    // plug-in's Doc folder; pman.DoComm interprets it, and the doubled backslashes
                    // are C# escapes for single ones.
                    pman.DoComm("Start,\\PlugIns\\MwPharm\\Doc\\History.txt");
                    break;
                case "butUserManual":
                    pman.DoComm("Start,\\PlugIns\\MwPharm\\Doc\\MwPharm++Manual.pdf");
                    break;
            }
        }
        #endregion
        #region CASE
        /// <summary>
        /// Binds every named range, list box, check box and button of the case sheet to fields by
        /// the names they carry in the workbook, then resets the screen. The names must match those
        /// defined in the workbook.
        /// </summary>
        private void CaseInit()
        {
            rngCaseFields = wsCase.Range["rngCaseFields"];
            rngCaseDrugFields = wsCase.Range["rngCaseDrugFields"];
            rngCaseModelFields = wsCase.Range["rngCaseModelFields"];
            rngCaseCaseFields = wsCase.Range["rngCaseCaseFields"];

            shpDrug = wsCase.Shapes["lstDrug"];
            shpModel = wsCase.Shapes["lstModel"];
            shpCase = wsCase.Shapes["lstCase"];
            // ControlFormat gives access to each list shape as a form control; the IShape and the
            // IControlFormat for the same list are kept in separate fields.
            lstDrug = shpDrug.ControlFormat;
            lstModel = shpModel.ControlFormat;
            lstCase = shpCase.ControlFormat;

            // ShapeCheckBox wraps each check-box shape so handlers can read and set Checked
            // directly.
            chxDrugName = new ShapeCheckBox(wsCase.Shapes["chxDrugName"]);
            chxModelName = new ShapeCheckBox(wsCase.Shapes["chxModelName"]);
            chxCaseDate = new ShapeCheckBox(wsCase.Shapes["chxCaseDate"]);
            chxCaseDrug = new ShapeCheckBox(wsCase.Shapes["chxCaseDrug"]);
            chxDrugAll = new ShapeCheckBox(wsCase.Shapes["chxDrugAll"]);
            filDrugName = wsCase.Range["filDrugName"];
            filModelName = wsCase.Range["filModelName"];
            filCaseDateDrug = wsCase.Range["filCaseDateDrug"];
            txtDrugName = wsCase.Range["txtDrugName"];
            txtDrugATC = wsCase.Range["txtDrugATC"];
            txtDrugDesc = wsCase.Range["txtDrugDesc"];
            txtModelName = wsCase.Range["txtModelName"];
            txtModelPMID = wsCase.Range["txtModelPMID"];
            txtModelDesc = wsCase.Range["txtModelDesc"];
            txtCaseDrug = wsCase.Range["txtCaseDrug"];
            txtCaseModel = wsCase.Range["txtCaseModel"];
            txtCaseDesc = wsCase.Range["txtCaseDesc"];
            butDrugDelete = wsCase.Shapes["butDrugDelete"];
            butDrugUpdate = wsCase.Shapes["butDrugUpdate"];
            butDrugInsert = wsCase.Shapes["butDrugInsert"];
            butModelDelete = wsCase.Shapes["butModelDelete"];
            butModelDefault = wsCase.Shapes["butModelDefault"];
            butModelUpdate = wsCase.Shapes["butModelUpdate"];
            butModelCopy = wsCase.Shapes["butModelCopy"];
            butModelImport = wsCase.Shapes["butModelImport"];
            butCaseDelete = wsCase.Shapes["butCaseDelete"];
            butCaseActive = wsCase.Shapes["butCaseActive"];
            butCaseUpdate = wsCase.Shapes["butCaseUpdate"];
            butCaseLoad = wsCase.Shapes["butCaseLoad"];
            butCaseInsert = wsCase.Shapes["butCaseInsert"];
            butCaseCopy = wsCase.Shapes["butCaseCopy"];
            butCaseExport = wsCase.Shapes["butCaseExport"];

            // The list boxes and check boxes are patched only after all shapes are bound, and the
            // reset comes last because it clears rngCaseFields and unchecks the filter boxes bound
            // above.
            PatchListBox(shpDrug);
            PatchListBox(shpModel);
            PatchListBox(shpCase);
            PatchCheckbox(wsCase);
            ResetCaseScreen();
        }

        /// <summary>
        /// Refreshes the case screen each time it is shown: redraws the sheet, copies the headers,
        /// clears the fields and filters, refills the case and drug lists, and moves the cursor to
        /// the case description.
        /// </summary>
        private bool CaseUpdate()
        {
            UpdateWindow(wsCase);
            // DrugHeader takes its value from txtPatCase and PatHeader from txtPatHeader, both
            // bound to cells on the patient-side screens rather than on wsCase.
            wsCase.Range["DrugHeader"].Value = txtPatCase.Value;
            wsCase.Range["PatHeader"].Value = txtPatHeader.Value;
            // The reset runs before the lists are filled, so ListCases and ListDrugs start with
            // all four filter check boxes off.
            ResetCaseScreen();
            ListCases(false);
            ListDrugs(false);
            txtCaseDesc.Select();
            // This is the only call in the shown handlers that passes true to UpdateCaseGUI; the
            // action, change and reset paths all pass false.
            UpdateCaseGUI(true);
            return true;
        }

        /// <summary>
        /// Dispatches a click on any case-sheet shape by its name. Whatever the shape, including
        /// names not listed, UpdateCaseGUI(false) runs afterwards.
        /// </summary>
        private void CaseAction(IShape shape)
        {
            switch (shape.Name)
            {
                case "butDrugDelete":
                    DeleteDrug(true);
                    break;
                case "butDrugUpdate":
                    UpdateDrug(EStoreMode.eStoreIfEntry, true);
                    break;
                case "butDrugInsert":
                    // chxDrugAll is checked before storing, so the insert always runs with that
                    // box on; an update of an existing drug leaves the box as the user set it.
                    chxDrugAll.Checked = true;
                    // Insert passes eStoreOnly, while the update button above passes
                    // eStoreIfEntry; both pass true.
                    UpdateDrug(EStoreMode.eStoreOnly, true);
                    break;
                case "butModelDelete":
                    DeleteModel(true);
                    break;
                case "butModelDefault":
                    DefaultModel(true);
                    break;
                case "butModelUpdate":
                    UpdateModel(true);
                    break;
                case "butModelCopy":
                    CopyModel(true);
                    break;
                case "butModelImport":
                    ImportModel(true);
                    break;
                case "butCaseActive":
                    ActiveCase();
                    break;
                case "butCaseLoad":
                    // Loading and updating both act on SearchState.caseID, the case currently
                    // picked in the case list, rather than on a value read from the sheet.
                    LoadCase(SearchState.caseID, false, false);
                    break;
                case "butCaseDelete":
                    DeleteCase(true);
                    break;
                case "butCaseUpdate":
                    UpdateCase(SearchState.caseID, true);
                    break;
                case "butCaseInsert":
                    InsertCase(true, true);
                    break;
                case "butCaseCopy":
                    CopyCase(true);
                    break;
                case "butCaseExport":
                    ExportCase(false);
                    break;
                // The four filter check boxes all share ToggleCaseFilterState, which receives the
                // wrapper that was clicked; chxDrugAll instead relists the drugs directly.
                case "chxDrugName":
                    ToggleCaseFilterState(chxDrugName);
                    break;
                case "chxModelName":
                    ToggleCaseFilterState(chxModelName);
                    break;
                case "chxCaseDate":
                    ToggleCaseFilterState(chxCaseDate);
                    break;
                case "chxCaseDrug":
                    ToggleCaseFilterState(chxCaseDrug);
                    break;
                case "chxDrugAll":
                    ListDrugs(false);
                    break;
                // A click on a list box selects the highlighted entry through the matching Select
                // method.
                case "lstDrug":
                    SelectDrug();
                    break;
                case "lstModel":
                    SelectModel();
                    break;
                case "lstCase":
                    SelectCase();
                    break;
            }
            UpdateCaseGUI(false);
        }

        /// <summary>
        /// Reacts to edits of cells on the case sheet, identified by their local range name; only
        /// the three filter cells have a handler, but every edit refreshes the GUI.
        /// </summary>
        private void CaseChange(IRange range)
        {
            switch (range.LocalName())
            {
                case "filDrugName":
                case "filModelName":
                case "filCaseDateDrug":
                    // The edited range itself is passed on, so one handler serves all three filter
                    // cells.
                    ToggleCaseFilterText(range);
                    break;
            }
            UpdateCaseGUI(false);
        }

        /// <summary>
        /// Blanks every cell in rngCaseFields and switches off the four filter check boxes;
        /// chxDrugAll keeps its state across resets.
        /// </summary>
        private void ResetCaseScreen()
        {
            ClearRange(rngCaseFields);
            chxDrugName.Checked = chxModelName.Checked = chxCaseDate.Checked = chxCaseDrug.Checked = false;
            UpdateCaseGUI(false);
        }
        #endregion
        #region CLASS MwPharm
        /// <summary>
        /// A flag field; as a bool it starts false.
        /// </summary>
        bool RFunc_Changed;
        /// <summary>
        /// Named ranges grouping the case-sheet cells; rngCaseFields is the block ResetCaseScreen
        /// clears.
        /// </summary>
        IRange rngCaseFields;
        IRange rngCaseDrugFields;
        IRange rngCaseModelFields;
        IRange rngCaseCaseFields;
        /// <summary>
        /// The three list boxes, held both as shapes (for patching and name matching) and as
        /// control formats.
        /// </summary>
        IShape shpDrug;
        IShape shpModel;
        IShape shpCase;
        IControlFormat lstDrug;
        IControlFormat lstModel;
        IControlFormat lstCase;
        /// <summary>
        /// Filter switches for the lists. The first four are cleared by ResetCaseScreen and toggled
        /// through ToggleCaseFilterState; chxDrugAll is forced on by the drug insert button.
        /// </summary>
        ShapeCheckBox chxDrugName;
        ShapeCheckBox chxModelName;
        ShapeCheckBox chxCaseDate;
        ShapeCheckBox chxCaseDrug;
        ShapeCheckBox chxDrugAll;
        /// <summary>
        /// Filter text cells watched by CaseChange.
        /// </summary>
        IRange filDrugName;
        IRange filModelName;
        IRange filCaseDateDrug;
        /// <summary>
        /// Detail cells for the selected drug, model and case; txtCaseDesc receives the cursor in
        /// CaseUpdate.
        /// </summary>
        IRange txtDrugName;
        IRange txtDrugATC;
        IRange txtDrugDesc;
        IRange txtModelName;
        IRange txtModelPMID;
        IRange txtModelDesc;
        IRange txtCaseDrug;
        IRange txtCaseModel;
        IRange txtCaseDesc;
        /// <summary>
        /// Case-sheet button shapes, each bound in CaseInit by the same name that CaseAction
        /// matches on.
        /// </summary>
        IShape butDrugDelete;
        IShape butDrugUpdate;
        IShape butDrugInsert;
        IShape butModelDelete;
        IShape butModelDefault;
        IShape butModelUpdate;
        IShape butModelCopy;
        IShape butModelImport;
        IShape butCaseDelete;
        IShape butCaseActive;
        IShape butCaseUpdate;
        IShape butCaseLoad;
        IShape butCaseInsert;
        IShape butCaseCopy;
        IShape butCaseExport;

        /// <summary>
        /// Folder paths held as strings; they are null until assigned.
        /// </summary>
        string PluPath;
        string AppPath;
        string DocPath;
        string ComPath;
        /// <summary>
        /// Two separate database handles of the same TDatabase type.
        /// </summary>
        TDatabase dbMwPharm;
        TDatabase dbExternal;
        /// <summary>
        /// Boolean switches; all start false except PATCH012, which is initialised to true.
        /// </summary>
        bool PATCH001;
        bool PATCH002;
        bool PATCH003;
        bool PATCH004;
        bool PATCH005;
        bool PATCH006;
        bool PATCH007;
        bool PATCH008;
        bool PATCH009;
        bool PATCH010;
        bool PATCH011;
        bool PATCH012 = true;
        bool PATCH013;
        bool PATCH014;
        bool PATCH015;

        /// <summary>
        /// Shared plug-in state: the MwpData object, the settings and the plug-in workbook that
        /// holds the screen worksheets below.
        /// </summary>
        MwpData mwp;
        Settings set;
        IWorkbook wbPlugin;

        /// <summary>
        /// One worksheet per screen or helper sheet; wsCase and wsAbout are the ones the handlers
        /// here refresh and read from.
        /// </summary>
        IWorksheet wsLogin;
        IWorksheet wsPatient;
        IWorksheet wsStatus;
        IWorksheet wsCase;
        IWorksheet wsHistory;
        IWorksheet wsSimulation;
        IWorksheet wsFitting;
        IWorksheet wsDosing;
        IWorksheet wsUsers;
        IWorksheet wsSettings;
        IWorksheet wsHelp;
        IWorksheet wsAbout;
        IWorksheet wsInfo;
        IWorksheet wsBar;
        IWorksheet wsLine;
        IWorksheet wsError;
        IWorksheet wsSim;
        IWorksheet wsFit;
        IWorksheet wsObservations;
        IWorksheet wsSymbols;
        IWorksheet wsDebug;
        IWorksheet wsTmp;

        /// <summary>
        /// ticks starts at zero explicitly; pmsecs, like every numeric field without an
        /// initialiser, also starts at zero.
        /// </summary>
        long ticks = 0;
        string timeFormat;
        bool abortProc;
        bool isFitting;
        long pmsecs;

        /// <summary>
        /// Charts and output cells; as reference fields they stay null until bound, so any use
        /// before binding throws a NullReferenceException.
        /// </summary>
        IChart chtBar;
        IChart chtLine;
        IRange txtError;
        IRange txtInput;
        IRange txtTdur;
        IRange txtRef;
        IRange txtVar;
        IRange txtLoad;
        IRange txtDose;
        IRange txtTint;
        IRange txtNdos;
        IRange txtpSS;
        IRange txtTmin;
        IRange txtTmax;
        IRange labAuc;
        IRange labTmin;
        IRange labTmax;
        IRange labMin;
        IRange labMax;
        IRange txtMin;
        IRange txtMax;
        IRange txtAve;
        //Output totals
        IRange txtVmin;
        IRange txtVmax;
        IRange txtVave;
        IRange txtVauc;
        IRange txtAuc;
        IRange txtFTint;

        IRange txtLTarget;
        IRange txtLTargetD;
        IRange txtMTarget;
        IRange txtMTargetD;
        IRange txtProfErr;

        IRange txtAlgo;
        IRange txtSpeed;
        IRange txtpSST;
        IRange txtTinf;
        IRange txtTtop;
        IRange txtTdal;
        IRange txtTimeOut;
        IRange txtTintMax;
        IRange txtEps;
        IRange txtNmax;
        IRange txtOmax;
        IRange txtITmax;
        IRange txtPmode;
        IRange txtPunit;

        IRange rngRegimen;
        IRange rngDuration;
        IRange DoseUnits;
        IRange TimeUnits;
        IRange Output;

        /// <summary>
        /// Check-box wrappers of the same ShapeCheckBox type used on the case sheet.
        /// </summary>
        ShapeCheckBox chxUser;
        ShapeCheckBox chxExact;
        ShapeCheckBox chxP1;
        ShapeCheckBox chxP2;
        ShapeCheckBox chxP3;
        ShapeCheckBox chxP4;
        ShapeCheckBox chxR1;
        ShapeCheckBox chxR2;
        ShapeCheckBox chxR3;
        ShapeCheckBox chxR4;
        ShapeCheckBox chxMin;
        ShapeCheckBox chxMax;
        ShapeCheckBox chxAve;
        ShapeCheckBox chxAut;
        ShapeCheckBox chxSS;
        ShapeCheckBox chxTmax;
        ShapeCheckBox chxTmin;
        ShapeCheckBox chxAuc;
        ShapeCheckBox chxSingle;
        ShapeCheckBox chxSingle2;
        ShapeCheckBox chxForced;
        ShapeCheckBox chxLog;
        ShapeCheckBox chxLock;
        ShapeCheckBox chxEVTmax;


        IShape txtLineTitle;
        IShape txtBarTitle;
        IShape butInsertDose;
        /// <summary>
        /// Five shape fields declared in a single statement; each starts null like the rest.
        /// </summary>
        IShape butUser, butP1, butP2, butP3, butP4;
        IShape butCopyP1;
        IShape butCopyP2;
        IShape butCopyP3;
        IShape butCopyP4;
        IRange txtDosHelp1;
        IRange txtDosHelp2;
        IShape picDosHelp1;
        IShape picDosHelp2;

        /// <summary>
        /// Two separate Regimen references, reg and simreg; assigning one does not change the
        /// other.
        /// </summary>
        Regimen reg;
        Regimen simreg;
        TInput input;
        TReference robj;
        TVariable myvar;
        long Ndat;
        /// <summary>
        /// Offset is initialised to zero explicitly; perc and Ndat also start at zero by default.
        /// </summary>
        int Offset=0;
        int perc;

        IChart chtFit;
        IRange txtFitAlgo;
        IRange txtFitWeight;
        IRange txtFitAssayDist;
        IRange txtFitAssaySd;
        IRange txtFitNitr;
        IRange txtFitWSS;
        IRange txtFitRMS;
        IRange txtFitR2;
        IRange txtFitMDPE;
        IRange txtFitMDAPE;
        IRange txtFitAssayVar;
        IRange rngFitStats;
        IRange tabFitParms;
        IShape butFitCaseStore;
        IShape butFitDrugStore;
        ShapeCheckBox chxFitBayes;
        ShapeCheckBox chxFitFilter;
        ShapeCheckBox chxComFilter;

        /// <summary>
        /// Parameter array; it is null until an array is created and assigned, so reading its
        /// Length before then throws.
        /// </summary>
        TParameter[] Parms;
        int nFitPar;
        int nFitBay;
        int nFitObs;
        TVariable AssVar;

        /// <summary>
        /// isDoseInserted starts false, as every bool field here does without an initialiser.
        /// </summary>
        bool isDoseInserted;
        string adrHisData;
        string adrHisObs;
        IRange rngHisData;
        IRange rngHisDaTi;
        IRange rngHisEvt;
        IRange rngHisObs;
        IRange rngHisDate;
        IRange rngHisTime;
        IRange rngHisRoas;
        IRange rngHisEval;
        IRange rngHisUnit;
        IRange rngHisNevt;
        IRange rngHisTint;
        IRange rngHisTdur;
        IRange rngHisConc;
        IRange rngHisWeight;
        IRange rngHisCreat;
        IRange rngHisLiver;
        IRange rngHisNote;
        IShape butHisImport;
        IShape butHisStore;

        /// <summary>
        /// justLoggedIn starts false, and the USER and PASS strings start null.
        /// </summary>
        bool justLoggedIn;
        IRange txtUserName;
        IRange txtPassWord;
        IRange txtExpDate;
        IShape butLogin;
        IRange txtLic;
        string USER;
        string PASS;

        /// <summary>
        /// Patient-screen fields; txtPatHeader is the source that CaseUpdate copies into the case
        /// sheet's PatHeader cell.
        /// </summary>
        IRange rngPatFields;
        IShape shpPatient;
        IControlFormat lstPatient;
        ShapeCheckBox chxPatNum;
        ShapeCheckBox chxPatName;
        ShapeCheckBox chxPatDob;
        ShapeCheckBox chxPatExt;
        IRange filPatNum;
        IRange filPatName;
        IRange filPatDob;
        IRange txtPatNum;
        IRange txtPatName;
        IRange txtPatDob;
        IRange txtPatSex;
        IRange txtPatAddress;
        IRange txtPatZip;
        IRange txtPatCity;
        IRange txtPatDoctor;
        IRange txtPatPhysician;
        IRange txtPatWard;
        IRange txtPatRoom;
        IRange txtPatDesc;
        IRange txtPatLastMed;
        IRange txtPatAge;
        IRange txtPatDom;
        IRange txtPatDoc;
        IShape butPatStandard;
        IShape butPatLoad;
        IShape butPatActive;
        IShape butPatDelete;
        IShape butPatUpdate;
        IShape butPatInsert;
        IShape butPatImport;
        IShape butPatPrint;
        IShape butPatReport;
        IRange txtListMode;
        IRange labExternal;
        IRange txtPatHeader;
        /// <summary>
        /// wbReport starts null; rtype holds a ReportType value.
        /// </summary>
        IWorkbook wbReport;
        ReportType rtype;

        IRange txtConnection;
        IRange txtExternal;
        IRange txtMedDate;
        IRange txtParamErr;
        IRange txtAssayErr;
        IRange txtBhUnit;
        IRange txtBwUnit;
        IRange txtCrUnit;
        IRange txtLfUnit;
        IRange txtTheme;
        IRange txtLang;
        IRange txtQuality;
        IRange txtPaperSize;
        IRange txtPrintLogo;
        IRange txtPatReport;
        IRange txtHisReport;
        IRange txtSimReport;
        IRange txtFitReport;
        IRange txtDosReport;
        IRange txtPreset;
        IRange txtHeader;
        IRange txtFooter;
        IRange txtHDmode;
        IRange txtPDmode;
        IRange txtCDmode;

        IRange txtPDCL;
        IRange txtPDVol;
        IRange txtPDDose;

        /// <summary>
        /// Fields for the simulation chart and its cursor series.
        /// </summary>
        Theme theme;
        TWorkModel clone;
        IChart chtSim;
        IShape shpSim;
        IAxis axisX;
        IAxis axisY;
        ISeriesCollection series;
        SsgOutput sgAdapter;
        /// <summary>
        /// output and Output (declared earlier) are two distinct fields, since C# names are
        /// case-sensitive.
        /// </summary>
        IRange output;
        IRange rngCursorX;
        IRange rngCursorY;
        IRange rngCursorX0;
        IRange rngCursorY0;
        IRange txtMarkerX;
        IRange txtMarkerY;
        IRange txtMarkerX0;
        IRange txtSimDate;
        IRange txtSimTauc;
        IRange txtSimSpan;
        IRange txtSimConc;
        IRange txtSimUser01;
        IRange txtSimUserV01;
        IRange txtSimMIC;
        IRange txtSimAUCC;
        IRange txtSimCI;
        IRange txtSimPOP;
        IRange txtSimSD;
        IRange txtSimProf;
        IRange txtSimPage;
        IRange txtSimScaleX;
        IRange txtSimScaleY;
        IRange txtSimN0;
        IRange txtSimGmax;
        int iTime;
        int iConc;
        int iMIC;
        int iAUCC;
        int index;
        int indexMax;
        int pnum;
        double psize;
        double xMin;
        double xMax;
        double factorX;
        int userPageNum;
        double userPageSize;
        double AUCCref;
        /// <summary>
        /// The event list is null until a List instance is assigned; adding to it before then
        /// throws.
        /// </summary>
        List<TEvent> onEvents;
        double PlotAreaTop;
        double PlotAreaHeight;
        ISeries cursor;
        ISeries cursor0;
        ISeries marker;

        /// <summary>
        /// Status-screen fields; txtPatCase is the cell CaseUpdate copies into the case sheet's
        /// DrugHeader. txtPatSex2 and txtPatAge2 are separate from txtPatSex and txtPatAge above.
        /// </summary>
        IChart chtStatus;
        IRange rngPatCcy;
        IRange rngPatCcr1;
        IRange rngPatCcr0;
        IRange rngPatCLcr;
        IRange rngPatBox;
        IRange rngRefPlot;
        IRange txtPatBw;
        IRange txtPatBh;
        IRange txtPatTerm;
        IRange txtPatSex2;
        IRange txtPatRace;
        IRange txtPatRFuncW;
        IRange txtPatKChild;
        IRange txtPatRFunc;
        IRange txtPatCcy;
        IRange txtPatCcr1;
        IRange txtPatCcr0;
        IRange txtPatDt;
        IRange txtPatPatho;
        IRange txtPatLF;
        IRange txtPatLFunc;
        IRange txtPatPGx1;
        IRange txtPatPGx2;
        IRange txtPatCLcr;
        IRange txtPatCLcrN;
        IRange txtPatBsa;
        IRange txtPatLbm;
        IRange txtPatLbmc;
        IRange txtPatFfm;
        IRange txtPatBmi;
        IRange txtPatPma;
        IRange txtPatAge2;
        IRange txtPatModel;
        IRange txtPatCase;
        IRange txtPatFe;
        IRange txtPatCL;
        IRange txtPatV;
        IRange txtPatV1;
        IRange txtPatThalf;
        IShape butStatusPop;
        IShape butStatusPrint;
        IShape butStatusReport;
        IRange labPatCcr1;
        IRange labPatCLcr;

        ShapeCheckBox chxRFuncFixed;
        /// <summary>
        /// User-screen state: userID starts at zero, and the userREC record and the userLIST list
        /// start null.
        /// </summary>
        int userID;
        TRecord userREC;
        List<TRecord> userLIST;
        IRange txtUsrFullName;
        IRange txtUsrUserName;
        IRange txtUsrPassWord;
        IRange txtUsrUserLevel;
        IRange rngUsrFields;
        IShape butUsrDelete;
        IShape butUsrUpdate;
        IShape butUsrInsert;
        IShape shpUser;
        IControlFormat lstUser;
		#endregion
    }
}
