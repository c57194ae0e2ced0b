// Stand-in for the host engine's patient library (Sysatro.Dorvoza.PatLib.Patient): the codes of the
// renal function estimate (ERFunc) and of the body weight it uses (ERFuncW), and age from dates.
using System;
using Sysatro.Dorvoza.MatLib;

namespace Sysatro.Dorvoza.PatLib
{
    public static class Patient
    {
        /// <summary>Renal function: measured CLcr or the estimate it is computed with.</summary>
        public enum ERFunc { CLcr, CockcroftGault, MDRD, CKDEPI, Schwartz, Jelliffe }

        /// <summary>Body weight used in the renal function estimate.</summary>
        public enum ERFuncW { Total, Lean, Ideal, Adjusted }

        /// <summary>Age at date of someone born at dob, in the given unit.</summary>
        public static double CalcAge(DateTime dob, DateTime date, DateExt.EDateDiffUnit unit)
        {
            double days = (date - dob).TotalDays;
            switch (unit)
            {
                case DateExt.EDateDiffUnit.Month: return days / (365.25 / 12);
                case DateExt.EDateDiffUnit.Week: return days / 7;
                case DateExt.EDateDiffUnit.Day: return days;
                case DateExt.EDateDiffUnit.Hour: return days * 24;
                case DateExt.EDateDiffUnit.Minute: return days * 24 * 60;
                case DateExt.EDateDiffUnit.Second: return days * 24 * 3600;
                default: return days / 365.25;
            }
        }
    }
}
