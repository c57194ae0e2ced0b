/*
 * Static fields hold the current user and the open patient, case, model, dia and drug; Clear
 * resets the selection, resets the user only when asked, and never resets accessLevel.
 */
namespace Sysatro.Dorvoza.PlugIns {
    using Sysatro.Dorvoza.DatLib;

    public static class ActiveState {

        public static int accessLevel, patID, caseID, modID, diaID, drugID, userID;

        public static TRecord patREC, caseREC, userREC;

        public static string modXML, diaXML;

        public static void Clear(bool user = false) {
            patID = caseID = modID = diaID = drugID= 0;
            patREC = caseREC = null;
            modXML = diaXML = null;
            if (user) { userID = 0; userREC = null; }
        }

    }
}
