// Stand-in for the host engine's dosing library (Sysatro.Dorvoza.DosLib.Regimen): a dose regimen of a
// model, its targets and settings, its practical regimens and the user's regimen.
using System;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;

namespace Sysatro.Dorvoza.DosLib
{
    public enum ELTarget { None, VTmin, VTmax, VTave }

    // Target of the maintenance dose; DynE/DynC restrict the dose dynamically.
    public enum EMTarget { VTmin, VTmax, VTave, DynE, DynC }

    // Unit of the practical doses: absolute, per kg body weight, per m2 body surface.
    public enum EProfDoseUnit { Abs, KgBw, M2Bsa }

    // The model a regimen is computed on, shared with its copies; Bayes: with the fitted parameters.
    public class RegimenModel
    {
        public TModel Source;
        public bool Bayes;
    }

    // Rate: dose per hour, kept when dose and interval are locked together; pSS: the fraction of steady
    // state a profile is taken at; ProfErr: relative error of a profile; Algo: the last computation's
    // algorithm ("ANA" closed form, "DIF" by simulation), Status: why it failed.
    public class Regimen
    {
        public readonly RegimenModel Model;
        public double Load, Dose, Tint, Tdur, Rate;
        public int Ndos;
        public EProfDoseUnit ProfDoseUnit;
        public double VTmin, VTmax, VTave, FTint;
        public ELTarget LTarget;
        public EMTarget MTarget;
        public double pSS, ProfErr, TimeOut, TintMax, Eps;
        public bool ForceDifferential, AllowDifCI;
        public int Nmax, Omax, ITmax;
        public string Algo = "ANA", Status;
        public Regimen[] Practical;
        public Regimen User;

        public event Action Alive;

        public Regimen(TModel model, TInput input, TVariable var) { Model = new RegimenModel { Source = model }; }

        // A copy of a regimen's values, targets and settings (not its practical or user regimens).
        public Regimen(Regimen r)
        {
            Model = r.Model;
            foreach (var f in typeof(Regimen).GetFields())
            {
                if (!f.IsInitOnly && f.FieldType != typeof(Regimen) && f.FieldType != typeof(Regimen[])) f.SetValue(this, f.GetValue(r));
            }
        }

        // Turns the doses into doses per kg (KgBw) or per m2 (M2Bsa) of the model's patient P.
        public void Norm(EProfDoseUnit unit)
        {
            ProfDoseUnit = unit;
            BPatient p = Model.Source?.FindObject<BPatient>("P", true);
            double size = p == null ? 0 : unit == EProfDoseUnit.KgBw ? p.Bw.Value : unit == EProfDoseUnit.M2Bsa ? p.Bsa.Value : 1;
            if (unit == EProfDoseUnit.Abs || size <= 0) return;
            Load /= size;
            Dose /= size;
        }

        // Computes the regimen for the targets; false (see Status) when it cannot.
        public bool CalcReg() { throw new NotImplementedException("gap"); }

        public bool CalcProf(double ttop, double tdal) { throw new NotImplementedException("gap"); }

        public bool CalcPrac(double[] doseUnits, double[] timeUnits, double ttop, double tdal) { throw new NotImplementedException("gap"); }

        // Computes the number of doses that reaches the fraction pSS of steady state.
        public void CalcNdos() { throw new NotImplementedException("gap"); }
    }
}
