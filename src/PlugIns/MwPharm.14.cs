/*
 * Part of the MwPharm plug-in: the History screen.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region HISTORY
        /// <summary>
        /// rngHisData is the data block of the history table; its columns in order are Date, Time,
        /// Roas, Eval, Unit, Nevt, Tint, Tdur, Conc, Weight, Creat, Liver, Note. rngHisDaTi spans
        /// Date:Time, rngHisEvt the dose-event columns Roas:Tdur, rngHisObs the observation columns
        /// Conc:Liver. adrHisData and adrHisObs keep the addresses of rngHisData and rngHisObs.
        /// </summary>
        private void HistoryInit()
        {
            rngHisData = wsHistory.Range["rngHisData"];
            rngHisDaTi = wsHistory.Range["rngHisDaTi"];
            rngHisEvt = wsHistory.Range["rngHisEvt"];
            rngHisObs = wsHistory.Range["rngHisObs"];
            rngHisDate = wsHistory.Range["rngHisDate"];
            rngHisTime = wsHistory.Range["rngHisTime"];
            rngHisRoas = wsHistory.Range["rngHisRoas"];
            rngHisEval = wsHistory.Range["rngHisEval"];
            rngHisUnit = wsHistory.Range["rngHisUnit"];
            rngHisNevt = wsHistory.Range["rngHisNevt"];
            rngHisTint = wsHistory.Range["rngHisTint"];
            rngHisTdur = wsHistory.Range["rngHisTdur"];
            rngHisConc = wsHistory.Range["rngHisConc"];
            rngHisWeight = wsHistory.Range["rngHisWeight"];
            rngHisCreat = wsHistory.Range["rngHisCreat"];
            rngHisLiver = wsHistory.Range["rngHisLiver"];
            rngHisNote = wsHistory.Range["rngHisNote"];
            adrHisData = rngHisData.Address;
            adrHisObs = rngHisObs.Address;
            butHisImport = wsHistory.Shapes["butHisImport"];
            butHisStore = wsHistory.Shapes["butHisStore"];
        }
        #endregion
    }
}
