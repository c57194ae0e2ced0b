/*
 * Static cache of search state for patients, drugs, models and cases, holding the chosen ID, its
 * record and the result list for each. Clear zeroes all IDs and nulls every record and list.
 */
namespace Sysatro.Dorvoza.PlugIns {
    using System.Collections.Generic;
    using Sysatro.Dorvoza.DatLib;

    public static class SearchState {

        public static int patID, drugID, modelID, caseID;

        public static TRecord patREC, drugREC, modelREC, caseREC;

        public static List<TRecord> patLIST, drugLIST, modelLIST, caseLIST;

        public static void Clear() {
            patID = caseID = modelID = drugID = 0;
            patREC = caseREC = modelREC = drugREC = null;
            patLIST = caseLIST = modelLIST = drugLIST = null;
        }

    }
}
