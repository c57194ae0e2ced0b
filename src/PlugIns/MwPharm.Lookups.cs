/*
 * Part of the MwPharm plug-in: the lookup lists (code -> label, DictionaryEx) and the shared fields that
 * the other partial files use, with their plain values, and the model check the case screens call.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.DosLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.PolExp;

using Patient = Sysatro.Dorvoza.PatLib.Patient;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region enums of the lookup lists

        /// <summary>Codes as held in XPatient.Sex and .Race (XPatient.Female, XPatient.Black).</summary>
        private enum ESex { Male = 0, Female = 1 }
        private enum ERace { Caucasian = 0, Black = 1, Asian = 2, Other = 3 }
        private enum HDmodes { None, HD }
        private enum PDmodes { None, PD, IPD }

        #endregion
        #region lookup lists (code -> label shown in the list cells)

        private DictionaryEx<ESex, string> Sex = new DictionaryEx<ESex, string> {
            { ESex.Male, "Male" }, { ESex.Female, "Female" } };

        private DictionaryEx<ERace, string> Race = new DictionaryEx<ERace, string> {
            { ERace.Caucasian, "Caucasian" }, { ERace.Black, "Black" }, { ERace.Asian, "Asian" }, { ERace.Other, "Other" } };

        private DictionaryEx<Patient.ERFunc, string> RFunc = Names<Patient.ERFunc>();
        private DictionaryEx<Patient.ERFuncW, string> RFuncW = Names<Patient.ERFuncW>();

        /// <summary>Liver function class by its upper bound in % (LF); -1 is a class without a value.</summary>
        private DictionaryEx<int, string> LFunc = new DictionaryEx<int, string> {
            { 100, "Normal" }, { 75, "Mild" }, { 50, "Moderate" }, { 25, "Severe" }, { -1, "Unknown" } };

        /// <summary>Time axis: the keys' names are the time units of the model (Quantity.Units).</summary>
        private DictionaryEx<EScaleX, string> ScaleX = new DictionaryEx<EScaleX, string> {
            { EScaleX.min, "minutes" }, { EScaleX.h, "hours" }, { EScaleX.day, "days" }, { EScaleX.week, "weeks" },
            { EScaleX.month, "months" }, { EScaleX.year, "years" }, { EScaleX.date, "date" } };

        private DictionaryEx<EScaleY, string> ScaleY = new DictionaryEx<EScaleY, string> {
            { EScaleY.Lin, "linear" }, { EScaleY.Log1, "log 1 decade" }, { EScaleY.Log2, "log 2 decades" },
            { EScaleY.Log3, "log 3 decades" }, { EScaleY.Log4, "log 4 decades" }, { EScaleY.Log5, "log 5 decades" },
            { EScaleY.Log6, "log 6 decades" }, { EScaleY.Log7, "log 7 decades" } };

        private DictionaryEx<EPageSize, string> PageSize = new DictionaryEx<EPageSize, string> {
            { EPageSize.Full, "full" }, { EPageSize.User, "user" },
            { EPageSize.Week8, "8 weeks" }, { EPageSize.Week7, "7 weeks" }, { EPageSize.Week6, "6 weeks" },
            { EPageSize.Week5, "5 weeks" }, { EPageSize.Week4, "4 weeks" }, { EPageSize.Week3, "3 weeks" },
            { EPageSize.Week2, "2 weeks" }, { EPageSize.Week1, "1 week" }, { EPageSize.Day4, "4 days" },
            { EPageSize.Day2, "2 days" }, { EPageSize.Day1, "1 day" }, { EPageSize.Hour12, "12 hours" },
            { EPageSize.Hour8, "8 hours" } };

        /// <summary>Print quality; the key is Settings.Quality as PrintPDF reads it.</summary>
        private DictionaryEx<string, string> Quality = new DictionaryEx<string, string> {
            { "Draft", "Draft" }, { "Medium", "Medium" }, { "High", "High" }, { "Ultra", "Ultra" } };

        /// <summary>Key is Settings.MedDate.</summary>
        private DictionaryEx<string, string> MedDate = new DictionaryEx<string, string> {
            { "Now", "Now" }, { "Case", "Case date" } };

        /// <summary>Error of a dose profile (fraction) for Regimen.ProfErr.</summary>
        private DictionaryEx<double, string> ProfErr = new DictionaryEx<double, string> {
            { 0, "none" }, { 0.05, "5 %" }, { 0.1, "10 %" }, { 0.2, "20 %" } };

        /// <summary>Targets of the maintenance dose in the dosing list txtMTargetD.</summary>
        private DictionaryEx<EMTarget, string> DMTarget = Names<EMTarget>();

        private DictionaryEx<HDmodes, string> HDmode = new DictionaryEx<HDmodes, string> {
            { HDmodes.None, "None" }, { HDmodes.HD, "On" } };

        private DictionaryEx<PDmodes, string> PDmode = new DictionaryEx<PDmodes, string> {
            { PDmodes.None, "None" }, { PDmodes.PD, "PD" }, { PDmodes.IPD, "IPD" } };

        /// <summary>Every member of an enum, labelled by its name.</summary>
        private static DictionaryEx<T, string> Names<T>() where T : struct
        {
            var names = new DictionaryEx<T, string>();
            foreach (T value in Enum.GetValues(typeof(T))) names[value] = value.ToString();
            return names;
        }

        #endregion
        #region shared state

        /// <summary>Practical regimen mode of the reference (robj.Pmode) and its dose unit.</summary>
        int Pmode;
        EProfDoseUnit Punit;
        /// <summary>Output column of each of the 14 user slots of the simulation, -1 if none.</summary>
        int[] iUser = new int[14];
        /// <summary>Set when the user regimen is to be recalculated from the theoretical one.</summary>
        bool resetUserRegimen;

        #endregion
        #region database and case

        /// <summary>True when the model holds what the screens work on (the check stops at the first missing part).</summary>
        private bool IsModelCompatible(TWorkModel model) => Utility.IsModelCompatible(model, out _, out _, false);

        #endregion
    }
}
