// Stand-in for the host engine's dosing library (Sysatro.Dorvoza.DosLib.Regimen): a dose regimen
// (loading dose, dose, interval Tint, number of doses Ndos, infusion time Tdur) for an input of a
// model, with the targets it is computed for (VTmin, VTmax, VTave of the monitored variable, fixed
// interval FTint), the steady-state profile it gives (Vmin, Vmax, Vave, Vauc), the practical regimens
// (Practical, rounded to dose and time units) and the user's regimen (User). The computations are the
// closed forms of one-compartment linear kinetics from C01's V and CL.
using System;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;

namespace Sysatro.Dorvoza.DosLib
{
    /// <summary>Target of the loading dose.</summary>
    public enum ELTarget { None, VTmin, VTmax, VTave }

    /// <summary>Target of the maintenance dose; DynE/DynC restrict the dose dynamically.</summary>
    public enum EMTarget { VTmin, VTmax, VTave, DynE, DynC }

    /// <summary>Unit of the practical doses: absolute, per kg body weight, per m2 body surface.</summary>
    public enum EProfDoseUnit { Abs, KgBw, M2Bsa }

    /// <summary>The model a regimen is computed on, shared by a regimen and its copies.</summary>
    public class RegimenModel
    {
        public TModel Source { get; set; }
        /// <summary>With the individual (fitted) parameters rather than the population ones.</summary>
        public bool Bayes { get; set; }
    }

    public class Regimen
    {
        public RegimenModel Model { get; private set; }
        public TInput Input { get; private set; }
        public TVariable Var { get; private set; }

        // the regimen
        public double Load { get; set; }
        public double Dose { get; set; }
        public double Tint { get; set; }
        public double Tdur { get; set; }
        public int Ndos { get; set; }
        /// <summary>Dose per hour (Dose / Tint), kept when dose and interval are locked together.</summary>
        public double Rate { get; set; }
        public EProfDoseUnit ProfDoseUnit { get; set; }

        // targets and settings
        public double VTmin { get; set; }
        public double VTmax { get; set; }
        public double VTave { get; set; }
        public double FTint { get; set; }
        public ELTarget LTarget { get; set; }
        public EMTarget MTarget { get; set; }
        /// <summary>Fraction of steady state the profile is taken at.</summary>
        public double pSS { get; set; }
        public bool ForceDifferential { get; set; }
        public bool AllowDifCI { get; set; }
        /// <summary>Relative error of a dose profile (fraction).</summary>
        public double ProfErr { get; set; }
        public double TimeOut { get; set; }
        public double TintMax { get; set; }
        public double Eps { get; set; }
        public int Nmax { get; set; }
        public int Omax { get; set; }
        public int ITmax { get; set; }

        // results
        /// <summary>Algorithm the last computation used ("ANA" closed form, "DIF" by simulation).</summary>
        public string Algo { get; set; } = "ANA";
        /// <summary>Why the last computation failed.</summary>
        public string Status { get; set; }
        /// <summary>Profile: trough, peak, average and AUC per interval, times of trough and peak (h).</summary>
        public double Vmin { get; set; }
        public double Vmax { get; set; }
        public double Vave { get; set; }
        public double Vauc { get; set; }
        public double Tmin { get; set; }
        public double Tmax { get; set; }

        public Regimen[] Practical { get; set; }
        public Regimen User { get; set; }

        /// <summary>Raised now and then during a long computation.</summary>
        public event Action Alive;

        public Regimen(TModel model, TInput input, TVariable var)
        {
            Model = new RegimenModel { Source = model };
            Input = input;
            Var = var;
        }

        /// <summary>A copy of a regimen: its values, targets and settings (not its practical or user regimens).</summary>
        public Regimen(Regimen r)
        {
            Model = r.Model; Input = r.Input; Var = r.Var;
            Load = r.Load; Dose = r.Dose; Tint = r.Tint; Tdur = r.Tdur; Ndos = r.Ndos; Rate = r.Rate; ProfDoseUnit = r.ProfDoseUnit;
            VTmin = r.VTmin; VTmax = r.VTmax; VTave = r.VTave; FTint = r.FTint; LTarget = r.LTarget; MTarget = r.MTarget;
            pSS = r.pSS; ForceDifferential = r.ForceDifferential; AllowDifCI = r.AllowDifCI; ProfErr = r.ProfErr;
            TimeOut = r.TimeOut; TintMax = r.TintMax; Eps = r.Eps; Nmax = r.Nmax; Omax = r.Omax; ITmax = r.ITmax;
            Algo = r.Algo; Status = r.Status;
            Vmin = r.Vmin; Vmax = r.Vmax; Vave = r.Vave; Vauc = r.Vauc; Tmin = r.Tmin; Tmax = r.Tmax;
        }

        /// <summary>Turns the doses into doses per kg (KgBw) or per m2 (M2Bsa) of the model's patient P.</summary>
        public void Norm(EProfDoseUnit unit)
        {
            ProfDoseUnit = unit;
            BPatient p = Model.Source?.FindObject<BPatient>("P", true);
            double size = p == null ? 0 : unit == EProfDoseUnit.KgBw ? p.Bw.Value : unit == EProfDoseUnit.M2Bsa ? p.Bsa.Value : 1;
            if (unit == EProfDoseUnit.Abs || size <= 0) return;
            Load /= size;
            Dose /= size;
        }

        /// <summary>Computes the theoretical regimen for the targets; false (see Status) when it cannot.</summary>
        public bool CalcReg() { throw new NotImplementedException("gap"); }

        /// <summary>Computes the regimen's profile (Vmin, Vmax, Vave, Vauc) at peak ttop and trough tdal (h).</summary>
        public bool CalcProf(double ttop, double tdal) { throw new NotImplementedException("gap"); }

        /// <summary>Computes the practical regimens rounded to the dose and time units.</summary>
        public bool CalcPrac(double[] doseUnits, double[] timeUnits, double ttop, double tdal) { throw new NotImplementedException("gap"); }

        /// <summary>Computes the number of doses that reaches the fraction pSS of steady state.</summary>
        public void CalcNdos() { throw new NotImplementedException("gap"); }
    }
}
