/*
 * Checks shared by the plug-in's screens that need no plug-in state.
 */
using System.Collections.Generic;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.PatLib;
using Sysatro.Dorvoza.TheLib;

namespace Sysatro.Dorvoza.MwpLib
{
    public static class Utility
    {
        /// <summary>
        /// True when the model holds what MwPharm's screens work on: the patient P, the central
        /// compartment C01 with its concentration C01.C and the kinetics PK. msg lists one line
        /// "ERROR : what (detail)" per missing part, error holds the first of them (null when
        /// compatible). With all false the check stops at the first missing part.
        /// </summary>
        public static bool IsModelCompatible(TWorkModel model, out string msg, out string error, bool all)
        {
            var errors = new List<string>();
            if (model == null)
            {
                errors.Add("ERROR : no model (null)");
            }
            else
            {
                if (!(Find(model, "P") is BPatient)) errors.Add("ERROR : patient object P missing (BPatient)");
                if ((all || errors.Count == 0) && !(Find(model, "C01") is TCompartment))
                {
                    errors.Add("ERROR : compartment C01 missing (TCompartment)");
                }
                if ((all || errors.Count == 0) && !(Find(model, "PK") is TPolyMon))
                {
                    errors.Add("ERROR : kinetics PK missing (TPolyMon)");
                }
                if ((all || errors.Count == 0) && !model.Variables.ContainsKey("C01.C"))
                {
                    errors.Add("ERROR : variable C01.C missing (TVariable)");
                }
            }
            msg = string.Join("\n", errors);
            error = errors.Count > 0 ? errors[0] : null;
            return errors.Count == 0;
        }

        // The model's object of that name, null when it has none.
        private static TObject Find(TWorkModel model, string name)
        {
            return model.Objects.ContainsKey(name) ? model.Objects[name] : null;
        }
    }
}
