/*
 * The Status screen's patient: covariates read from the sheet (in the user's units, see
 * SetUnits) and the body-size and renal-function values that Calculate derives from them with
 * the usual formulas: BSA (DuBois), BMI, LBM (James; Lbmc by Boer), FFM (Janmahasatian) and the
 * renal function CLcr by the chosen estimate RFunc (Cockcroft-Gault on the weight RFuncW, MDRD,
 * CKD-EPI, Schwartz with KChild, Jelliffe; measured CLcr kept), CLcrN being CLcr per BSA.
 * Each value is a Symbol: Value in standard units, UnitValue in the user's unit.
 */
using System;
using Sysatro.Dorvoza.PatLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public class XPatient
    {
        public class Symbol
        {
            /// <summary>User unit and the factor that turns a value in it into standard units.</summary>
            public string Unit;
            public double Factor = 1;
            /// <summary>Value in standard units; Vini the initial value; PopValue the population value.</summary>
            public double Value;
            public double Vini;
            public double PopValue;

            public Symbol(string unit, double popValue, double factor = 1)
            {
                Unit = unit; Factor = factor; PopValue = Value = Vini = popValue;
            }

            public double UnitValue { get { return Value / Factor; } set { Value = value * Factor; } }
            public double UnitPopValue { get { return PopValue / Factor; } }

            public void SetUnit(string unit, double factor) { Unit = unit; Factor = factor; }
        }

        /// <summary>Codes of Sex for a woman (MwPharm.ESex.Female; else a man) and of Race for black (MwPharm.ERace.Black).</summary>
        public const int Female = 1;
        public const int Black = 1;

        // covariates (standard units: years, kg, cm, weeks, umol/L, mg/L, %, h)
        public Symbol Age    = new Symbol("y", 40);
        public Symbol Sex    = new Symbol("", 0);
        public Symbol Race   = new Symbol("", 0);
        public Symbol RFunc  = new Symbol("", 0);
        public Symbol RFuncW = new Symbol("", 0);
        public Symbol Fd     = new Symbol("", 1);
        public Symbol Bw     = new Symbol("kg", 70);
        public Symbol Bh     = new Symbol("cm", 175);
        public Symbol Term   = new Symbol("wk", 40);
        public Symbol KChild = new Symbol("", 0.55);
        public Symbol dt     = new Symbol("h", 24);
        public Symbol Ccy    = new Symbol("mg/L", 0.8);
        public Symbol Ccr    = new Symbol("umol/L", 80);
        public Symbol Ccr0   = new Symbol("umol/L", 80);
        public Symbol LF     = new Symbol("%", 100);

        // derived (standard units: m2, kg/m2, kg, weeks, L/h, L/h per m2)
        public Symbol Bsa    = new Symbol("m2", 1.85);
        public Symbol Bmi    = new Symbol("kg/m2", 22.9);
        public Symbol Lbm    = new Symbol("kg", 56);
        public Symbol Lbmc   = new Symbol("kg", 56);
        public Symbol Ffm    = new Symbol("kg", 56);
        public Symbol Pma    = new Symbol("wk", 40 + 40 * WeeksPerYear);
        public Symbol CLcr   = new Symbol("mL/min", 100 * 0.06, 0.06);   // 1 mL/min = 0.06 L/h
        public Symbol CLcrN  = new Symbol("mL/min/1.73m2", 100 * 0.06 / 1.73, 0.06 / 1.73);

        const double WeeksPerYear = 365.25 / 7;
        const double CrMgdl = 88.42;   // umol/L per mg/dL creatinine

        /// <summary>Takes the user's units of height, weight, creatinine and liver function.</summary>
        public void SetUnits(Settings set)
        {
            if (set == null) return;
            double f;
            switch ((set.BhUnit ?? "").Trim().ToLower()) { case "m": f = 100; break; case "mm": f = 0.1; break; case "in": case "inch": f = 2.54; break; default: f = 1; break; }
            Bh.SetUnit(set.BhUnit, f);
            switch ((set.BwUnit ?? "").Trim().ToLower()) { case "g": f = 0.001; break; case "lb": case "lbs": f = 0.45359237; break; default: f = 1; break; }
            foreach (Symbol s in new[] { Bw, Lbm, Lbmc, Ffm }) s.SetUnit(set.BwUnit, f);
            string cr = (set.CrUnit ?? "").Trim().ToLower().Replace("µ", "u");
            f = cr.StartsWith("mg/dl") || cr.StartsWith("mg/100") ? CrMgdl : cr.StartsWith("mmol") ? 1000 : 1;
            Ccr.SetUnit(set.CrUnit, f);
            Ccr0.SetUnit(set.CrUnit, f);
            string lf = (set.LfUnit ?? "").Trim().ToLower();
            LF.SetUnit(set.LfUnit, lf == "-" || lf == "fraction" ? 100 : 1);
        }

        /// <summary>Derives BSA, BMI, LBM, FFM, PMA and the renal function (CLcr, CLcrN).</summary>
        public void Calculate()
        {
            double w = Bw.Value, h = Bh.Value, age = Age.Value;
            bool female = (int)Math.Round(Sex.Value) == Female;

            Pma.Value = Term.Value + Math.Max(0, age) * WeeksPerYear;
            if (w <= 0 || h <= 0)
            {
                Bsa.Value = Bmi.Value = Lbm.Value = Lbmc.Value = Ffm.Value = 0;
            }
            else
            {
                Bsa.Value = 0.007184 * Math.Pow(w, 0.425) * Math.Pow(h, 0.725);                      // DuBois
                Bmi.Value = w / Math.Pow(h / 100, 2);
                Lbm.Value = female ? 1.07 * w - 148 * Math.Pow(w / h, 2) : 1.1 * w - 128 * Math.Pow(w / h, 2); // James
                Lbmc.Value = female ? 0.252 * w + 0.473 * h - 48.3 : 0.407 * w + 0.267 * h - 19.2;   // Boer
                Ffm.Value = female ? 9270 * w / (8780 + 244 * Bmi.Value) : 9270 * w / (6680 + 216 * Bmi.Value); // Janmahasatian
            }
            CalculateRenal(female);
            CLcrN.Value = Bsa.Value > 0 ? CLcr.Value / Bsa.Value : 0;
        }

        /// <summary>
        /// CLcr by the chosen estimate (RFunc) from creatinine (Ccr; Jelliffe also Ccr0); measured
        /// CLcr, or no creatinine, keeps the given CLcr. Cockcroft-Gault takes the weight RFuncW.
        /// MDRD, CKD-EPI, Schwartz and Jelliffe give mL/min per 1.73 m2, scaled to the BSA.
        /// </summary>
        void CalculateRenal(bool female)
        {
            var method = (Patient.ERFunc)(int)Math.Round(RFunc.Value);
            double scr = Ccr.Value / CrMgdl, age = Age.Value, h = Bh.Value; // mg/dL, years, cm
            if (method == Patient.ERFunc.CLcr || scr <= 0 || Bw.Value <= 0 || h <= 0) return;

            double perBsa;   // mL/min per 1.73 m2
            bool black = (int)Math.Round(Race.Value) == Black;
            switch (method)
            {
                case Patient.ERFunc.CockcroftGault:
                    CLcr.Value = Math.Max(0, (140 - age) * Weight() / (72 * scr) * (female ? 0.85 : 1)) * 0.06;
                    return;
                case Patient.ERFunc.MDRD:
                    perBsa = 175 * Math.Pow(scr, -1.154) * Math.Pow(age, -0.203) * (female ? 0.742 : 1) * (black ? 1.212 : 1);
                    break;
                case Patient.ERFunc.CKDEPI:
                    double k = female ? 0.7 : 0.9, a = female ? -0.329 : -0.411;
                    perBsa = 141 * Math.Pow(Math.Min(scr / k, 1), a) * Math.Pow(Math.Max(scr / k, 1), -1.209)
                           * Math.Pow(0.993, age) * (female ? 1.018 : 1) * (black ? 1.159 : 1);
                    break;
                case Patient.ERFunc.Schwartz:
                    perBsa = KChild.Value * h / scr;
                    break;
                default: // Jelliffe, on the mean of the previous and the current creatinine
                    double mean = Ccr0.Value > 0 ? (Ccr0.Value / CrMgdl + scr) / 2 : scr;
                    perBsa = (98 - 0.8 * (age - 20)) / mean * (female ? 0.9 : 1);
                    break;
            }
            CLcr.Value = Math.Max(0, perBsa) * Bsa.Value / 1.73 * 0.06;
        }

        /// <summary>Body weight (kg) of the renal function: total, lean (James), ideal (Devine) or adjusted.</summary>
        double Weight()
        {
            double w = Bw.Value;
            double ibw = ((int)Math.Round(Sex.Value) == Female ? 45.5 : 50) + 2.3 * (Bh.Value / 2.54 - 60);
            switch ((Patient.ERFuncW)(int)Math.Round(RFuncW.Value))
            {
                case Patient.ERFuncW.Lean: return Lbm.Value;
                case Patient.ERFuncW.Ideal: return ibw;
                case Patient.ERFuncW.Adjusted: return ibw + 0.4 * (w - ibw);
                default: return w;
            }
        }
    }
}
