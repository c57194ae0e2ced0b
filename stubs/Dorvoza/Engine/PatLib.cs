// Stand-in for the host engine's patient library (Sysatro.Dorvoza.PatLib.Patient): renal function codes
// and age from dates.
using System;
using Sysatro.Dorvoza.MatLib;

namespace Sysatro.Dorvoza.PatLib
{
    public static class Patient
    {
        public enum ERFunc { CLcr, CockcroftGault, MDRD, CKDEPI, Schwartz, Jelliffe }

        public enum ERFuncW { Total, Lean, Ideal, Adjusted }

        // Age at date of someone born at dob, in the given unit.
        public static double CalcAge(DateTime dob, DateTime date, DateExt.EDateDiffUnit unit)
        {
            double days = (date - dob).TotalDays;
            switch (unit)
            {
                case DateExt.EDateDiffUnit.Month: return days / (365.25 / 12);
                case DateExt.EDateDiffUnit.Week: return days / 7;
                case DateExt.EDateDiffUnit.Day: return days;
                default: return days / 365.25;
            }
        }
    }
}
