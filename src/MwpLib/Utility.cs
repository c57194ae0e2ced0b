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
                var required = new[] {
                    new[] { "P",   "patient object", "BPatient"    },
                    new[] { "C01", "compartment",    "TCompartment" },
                    new[] { "PK",  "kinetics",       "TPolyMon"     },
                };
                foreach (string[] req in required)
                {
                    bool found = model.Objects.ContainsKey(req[0]);
                    if (found)
                    {
                        TObject obj = model.Objects[req[0]];
                        found = req[0] == "P" ? obj is BPatient
                              : req[0] == "C01" ? obj is TCompartment
                              : obj is TPolyMon;
                    }
                    if (!found)
                    {
                        errors.Add("ERROR : " + req[1] + " " + req[0] + " missing (" + req[2] + ")");
                        if (!all) break;
                    }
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
    }
}
