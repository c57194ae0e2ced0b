// Stand-in for the host engine's dosing library (Sysatro.Dorvoza.DosLib.Regimen): a dose regimen of a
// model, its targets and settings, its practical regimens and the user's regimen.
using System;
using System.Linq;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModSim;

namespace Sysatro.Dorvoza.DosLib
{
    public enum ELTarget { None, VTmin, VTmax, VTave }

    // Target of the maintenance dose; DynE/DynC restrict the dose dynamically.
    public enum EMTarget { VTmin, VTmax, VTave, DynE, DynC }

    // Unit of the practical doses: absolute, per kg body weight, per m2 body surface.
    public enum EProfDoseUnit { Abs, KgBw, M2Bsa }

    // The model a regimen is computed on and its dose input, shared with its copies; Bayes: with the fitted parameters.
    public class RegimenModel
    {
        public TModel Source;
        public TInput Input;
        public bool Bayes;
    }

    // Closed-form one-compartment steady state from C01's V and CL (k = CL / V); profiles by TSimulator.Conc.
    // Rate: dose per hour, kept when dose and interval are locked together; pSS: the fraction of steady
    // state a profile is taken at; ProfErr: relative error of a profile; Algo: the last computation's
    // algorithm ("ANA" closed form, "DIF" by simulation), Status: why it failed. Min..Tmax: the profile's
    // levels at dose Ndos (Auc per 24 h), ProfT/ProfC its curve.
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
        public double Min, Max, Ave, Auc, Tmin, Tmax;
        public double[] ProfT, ProfC;
        public Regimen[] Practical;
        public Regimen User;

        public event Action Alive;

        public Regimen(TModel model, TInput input, TVariable var) { Model = new RegimenModel { Source = model, Input = input }; }

        // A copy of a regimen's values, targets and settings (not its practical or user regimens).
        public Regimen(Regimen r)
        {
            Model = r.Model;
            foreach (var f in typeof(Regimen).GetFields())
            {
                if (!f.IsInitOnly && f.FieldType != typeof(Regimen) && f.FieldType != typeof(Regimen[])) f.SetValue(this, f.GetValue(r));
            }
        }

        // Body weight (KgBw) or surface (M2Bsa) of the model's patient P; 1 for Abs or without a size.
        double Size(EProfDoseUnit unit)
        {
            BPatient p = Model.Source?.FindObject<BPatient>("P", true);
            double size = p == null ? 0 : unit == EProfDoseUnit.KgBw ? p.Bw.Value : unit == EProfDoseUnit.M2Bsa ? p.Bsa.Value : 1;
            return size > 0 ? size : 1;
        }

        // Turns the doses into doses per kg (KgBw) or per m2 (M2Bsa) of the model's patient P.
        public void Norm(EProfDoseUnit unit)
        {
            ProfDoseUnit = unit;
            Load /= Size(unit);
            Dose /= Size(unit);
        }

        TCompartment C01 => Model.Source?.FindObject<TCompartment>("C01");
        double K => C01.CL.Value / C01.V.Value;
        bool Fail(string status) { Status = status; return false; }

        // The target level of VTmin, VTmax (also DynE, DynC) or VTave (by default the mean of VTmin and VTmax).
        double Level(string target)
        {
            if (target == "VTmin") return VTmin;
            if (target == "VTave") return VTave > 0 ? VTave : (VTmin + VTmax) / 2;
            return VTmax;
        }

        // The steady-state level of that target for one unit dose given every Tint h over Tdur h (0: bolus).
        double PerDose(string target)
        {
            double k = K, v = C01.V.Value, f = Model.Input is TAbsorption a ? a.F.Value : 1;
            double max = f / (1 - Math.Exp(-k * Tint)) * (Tdur > 0 ? (1 - Math.Exp(-k * Tdur)) / (Tdur * k * v) : 1 / v);
            if (target == "VTmin") return max * Math.Exp(-k * (Tint - Tdur));
            if (target == "VTave") return f / (k * v * Tint);
            return max;
        }

        // The dose for the maintenance target; the interval FTint, or when free (0) the one that gives
        // both VTmin and VTmax; an infusion without a time (Tdur 0) is continuous over the time to pSS;
        // the loading dose whose first level is the loading target (None: the dose); Rate and Ndos.
        public bool CalcReg()
        {
            Alive?.Invoke();
            Algo = ForceDifferential ? "DIF" : "ANA";
            if (C01 == null || C01.V.Value <= 0 || C01.CL.Value <= 0) return Fail("The model has no volume or clearance of C01.");
            if (Tdur <= 0 && Model.Input is TInfusion) Tint = Tdur = Math.Log(1 / (1 - pSS)) / K;
            else if (FTint > 0) Tint = FTint;
            else if (VTmin > 0 && VTmax > VTmin) Tint = Tdur + Math.Log(VTmax / VTmin) / K;
            else return Fail("A free dosing interval needs a minimum target above zero and below the maximum.");
            double level = Level(MTarget.ToString());
            if (level <= 0) return Fail("The target " + MTarget + " must be above zero.");
            Dose = level / PerDose(MTarget.ToString());
            Load = LTarget == ELTarget.None ? Dose : Level(LTarget.ToString()) / (PerDose(LTarget.ToString()) * (1 - Math.Exp(-K * Tint)));
            Rate = Dose / Tint;
            CalcNdos();
            return true;
        }

        // The profile at maintenance dose Ndos (after the loading dose): the regimen's doses simulated on a copy of C01 and the input
        // (absolute doses), the peak ttop h after the dose (0: the highest level), the trough tdal h before the next.
        public bool CalcProf(double ttop, double tdal)
        {
            Alive?.Invoke();
            if (C01 == null || Model.Input == null) return Fail("The model has no C01 or no dose input.");
            var m = new TModel();
            foreach (TObject o in new TObject[] { C01, Model.Input })
            {
                TObject c = TObject.Create(o.GetType().Name, o.Name);
                foreach (TSymbol s in o.Symbols.Values) if (c.Symbols.ContainsKey(s.Name)) c.Symbols[s.Name].Value = s.Value;
                m.AddObject(c);
            }
            double size = Size(ProfDoseUnit), t = Tint > 0 ? Tint : Math.Max(Tdur, 24);
            int n = Math.Max(1, Ndos) + (Load > 0 && Tint > 0 ? 1 : 0), per = 48;
            TObject input = m.Objects[Model.Input.Name];
            if (Load > 0) input.AddEvent(Load * size, 0, Tdur, 0, 1, 0);
            input.AddEvent(Dose * size, Load > 0 ? Tint : 0, Tdur, Tint, Tint > 0 ? n - (Load > 0 ? 1 : 0) : 1, 0);
            m.ExpandEvents();
            ProfT = new double[(n + 1) * per + 1];
            ProfC = new double[ProfT.Length];
            for (int i = 0; i < ProfT.Length; i++) ProfC[i] = TSimulator.Conc(m, ProfT[i] = i * t / per);
            int first = (n - 1) * per;
            double sum = 0;
            Tmax = 0; Max = ProfC[first];
            for (int i = first; i < first + per; i++)
            {
                sum += (ProfC[i] + ProfC[i + 1]) / 2;
                if (ProfC[i] > Max) { Max = ProfC[i]; Tmax = ProfT[i] - ProfT[first]; }
            }
            if (ttop > 0) Max = TSimulator.Conc(m, ProfT[first] + (Tmax = ttop));
            Min = TSimulator.Conc(m, ProfT[first] + (Tmin = t - tdal));
            Ave = sum / per;
            Auc = Ave * 24;
            return true;
        }

        // Practical regimens: for up to 4 of the time units nearest the interval (none: the interval),
        // the regimen with that interval, its doses rounded to the first dose unit.
        public bool CalcPrac(double[] doseUnits, double[] timeUnits, double ttop, double tdal)
        {
            Practical = new Regimen[4];
            double[] ts = timeUnits != null && timeUnits.Length > 0 ? timeUnits : new[] { Tint };
            int i = 0;
            foreach (double t in ts.Where(t => t > 0).OrderBy(t => Math.Abs(t - Tint)).Take(4))
            {
                var p = new Regimen(this) { FTint = t };
                if (!p.CalcReg()) return Fail(p.Status);
                double u = doseUnits[0];
                p.Dose = Math.Max(u, Math.Round(p.Dose / u) * u);
                p.Load = Math.Max(u, Math.Round(p.Load / u) * u);
                p.Rate = p.Dose / p.Tint;
                p.CalcProf(ttop, tdal);
                Practical[i++] = p;
            }
            return true;
        }

        // Computes the number of doses that reaches the fraction pSS of steady state (at most Nmax when set).
        public void CalcNdos()
        {
            double n = Math.Ceiling(Math.Log(1 / (1 - pSS)) / (K * Tint));
            Ndos = (int)Math.Max(1, Math.Min(Nmax > 0 ? Nmax : 1000, n));
        }
    }
}
