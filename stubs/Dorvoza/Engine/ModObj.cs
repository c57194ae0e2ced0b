// Stand-in for the host engine's object library (Sysatro.Dorvoza.ModObj): the kinds of model objects
// the plug-in works with and their symbols; the chart slot record and the drug's target kinds.
using System;
using System.Linq;
using Sysatro.Dorvoza.ModLib;

namespace Sysatro.Dorvoza.ModObj
{
    // A compartment: volume V, clearance CL, amount A, concentration C and its unbound part Cu.
    public class TCompartment : TObject
    {
        public readonly TParameter V, CL, PKMode;
        public readonly TVariable Cu;

        public TCompartment(string name) : base(name)
        {
            V = Add(new TParameter("V", TQuantity.Volume));
            CL = Add(new TParameter("CL", TQuantity.Clearance));
            Add(new TParameter("fu", TQuantity.Fraction, 1));
            PKMode = Add(new TParameter("PKMode", TQuantity.None));
            Add(new TVariable("A", TQuantity.Amount));
            Add(new TVariable("C", TQuantity.Concentration));
            Cu = Add(new TVariable("Cu", TQuantity.Concentration));
        }

        // The half-life (h): ln 2 V / CL.
        public double HalfLife => Math.Log(2) * V.Value / CL.Value;
    }

    // Blood: whole-blood (Cwb) and red-cell (Crb) concentrations.
    public class TBlood : TObject
    {
        public TBlood(string name) : base(name)
        {
            Add(new TVariable("Cwb", TQuantity.Concentration));
            Add(new TVariable("Crb", TQuantity.Concentration));
        }
    }

    // The body: amount of drug in it (A) and that amount per kg (Anorm).
    public class TBody : TObject
    {
        public readonly TVariable A, Anorm;

        public TBody(string name) : base(name)
        {
            A = Add(new TVariable("A", TQuantity.Amount));
            Anorm = Add(new TVariable("Anorm", TQuantity.None) { Unit = new TUnit("mg/kg", 1) });
        }
    }

    // The patient's covariates (object P); Bw, Ccr and LF follow their observations in time.
    public class BPatient : TObject
    {
        public readonly TVariable Age;
        public readonly TIntVariable Bw;
        public readonly TVariable Bsa, Bmi, Lbmc, Ffm, Ccy;
        public readonly TIntVariable Ccr;
        public readonly TVariable CLcr, CLcrN;

        public BPatient(string name) : base(name)
        {
            Age = Add(new TVariable("Age", TQuantity.Age, 40));
            foreach (string code in new[] { "Sex", "Race", "RFunc", "RFuncW" }) Add(new TParameter(code, TQuantity.None));
            Add(new TParameter("Fd", TQuantity.None, 1));
            Bw = Add(new TIntVariable("Bw", TQuantity.Weight, 70));
            Add(new TParameter("Bh", TQuantity.Length, 175));
            Add(new TParameter("Term", TQuantity.None, 40) { Unit = new TUnit("wk", 1) });
            Add(new TParameter("KChild", TQuantity.None, 0.55));
            Add(new TParameter("dt", TQuantity.Time, 24));
            Ccy = Add(new TVariable("Ccy", TQuantity.Concentration, 0.8));
            Ccr = Add(new TIntVariable("Ccr", TQuantity.Creatinine, 80));
            Add(new TParameter("Ccr0", TQuantity.Creatinine, 80));
            Add(new TIntVariable("LF", TQuantity.None, 100) { Unit = new TUnit("%", 1) });
            Bsa = Add(new TVariable("Bsa", TQuantity.Area, 1.85));
            Bmi = Add(new TVariable("Bmi", TQuantity.BodyMassIndex, 22.9));
            Add(new TVariable("Lbm", TQuantity.Weight, 56));
            Lbmc = Add(new TVariable("Lbmc", TQuantity.Weight, 56));
            Ffm = Add(new TVariable("Ffm", TQuantity.Weight, 56));
            Add(new TVariable("Pma", TQuantity.None) { Unit = new TUnit("wk", 1) });
            CLcr = Add(new TVariable("CLcr", TQuantity.Clearance, 6) { Unit = TQuantity.Clearance.Units["mL/min"] });
            CLcrN = Add(new TVariable("CLcrN", TQuantity.Clearance, 6 / 1.73) { Unit = new TUnit("mL/min/1.73m2", 0.06 / 1.73) });
        }
    }

    public class TPatient : BPatient
    {
        public TPatient(string name) : base(name) { }
    }

    // A dose input (bolus): each event gives Dose; Tdef is its default duration.
    public class TInput : TObject
    {
        public readonly TParameter Dose, Tdef;

        public TInput(string name) : base(name)
        {
            Dose = Add(new TParameter("Dose", TQuantity.Amount));
            Tdef = Add(new TParameter("Tdef", TQuantity.Time));
            EvtConstants["Dose"] = Dose;
        }
    }

    // An infusion over the event's Tdur (Tdef by default).
    public class TInfusion : TInput
    {
        public TInfusion(string name) : base(name) { Tdef.Value = Tdef.Vini = Tdef.PopValue = 0.5; }
    }

    // An extravascular input: absorption rate constant k and bioavailability F.
    public class TAbsorption : TInput
    {
        public readonly TParameter k, F;

        public TAbsorption(string name) : base(name)
        {
            k = Add(new TParameter("k", TQuantity.Rate, 1));
            F = Add(new TParameter("F", TQuantity.Fraction, 1));
        }
    }

    // Target levels of the monitored variable M, target interval and infusion time, dosing targets
    // and the practical regimens 1-4 (intermittent: I..., continuous: C...).
    public class TReference : TObject
    {
        public TVariable M { get { return Linked("M"); } }
        public readonly TVariable Min, Max, Ave, Mic;
        public readonly TParameter Tint, Tdur, Pmode, Cnorm, Inorm, LTarget, MTarget;
        public readonly TParameter[] ILoad, IDose, ITint, INdos, ITdur, CLoad, CDose, CTdur;

        public TReference(string name) : base(name)
        {
            Min = Add(new TVariable("Min", TQuantity.Concentration));
            Max = Add(new TVariable("Max", TQuantity.Concentration));
            Ave = Add(new TVariable("Ave", TQuantity.Concentration));
            Add(new TVariable("Tox", TQuantity.Concentration));
            Mic = Add(new TVariable("Mic", TQuantity.Concentration));
            Tint = Add(new TParameter("Tint", TQuantity.Time, 24));
            Tdur = Add(new TParameter("Tdur", TQuantity.Time));
            Pmode = Add(new TParameter("Pmode", TQuantity.None));
            Cnorm = Add(new TParameter("Cnorm", TQuantity.None));
            Inorm = Add(new TParameter("Inorm", TQuantity.None));
            LTarget = Add(new TParameter("LTarget", TQuantity.None));
            MTarget = Add(new TParameter("MTarget", TQuantity.None));
            ILoad = Practical("ILoad", TQuantity.Amount);
            IDose = Practical("IDose", TQuantity.Amount);
            ITint = Practical("ITint", TQuantity.Time);
            INdos = Practical("INdos", TQuantity.None);
            ITdur = Practical("ITdur", TQuantity.Time);
            CLoad = Practical("CLoad", TQuantity.Amount);
            CDose = Practical("CDose", TQuantity.Amount);
            CTdur = Practical("CTdur", TQuantity.Time);
        }

        TParameter[] Practical(string name, TQuantity quantity)
        {
            return Enumerable.Range(1, 4).Select(i => Add(new TParameter(name + i, quantity))).ToArray();
        }
    }

    // AUC of the monitored variable M: running, per 24 h, per Tauc (AUCC), averages.
    public class TIntegrator : TObject
    {
        public TVariable M { get { return Linked("M"); } }
        public readonly TParameter Tauc, Mic;
        public readonly TVariable AUC, AUC24;

        public TIntegrator(string name) : base(name)
        {
            Tauc = Add(new TParameter("Tauc", TQuantity.Time, 24));
            Mic = Add(new TParameter("Mic", TQuantity.Concentration));
            AUC = Add(new TVariable("AUC", TQuantity.AUC));
            AUC24 = Add(new TVariable("AUC24", TQuantity.AUC));
            Add(new TVariable("AUCC", TQuantity.AUC));
            Add(new TVariable("AVE", TQuantity.Concentration));
            Add(new TVariable("AVEC", TQuantity.Concentration));
        }
    }

    // Sum (SUM) of two linked variables M and M2.
    public class TAddition : TObject
    {
        public TVariable M { get { return Linked("M"); } }
        public TVariable M2 { get { return Linked("M2"); } }

        public TAddition(string name) : base(name) { Add(new TVariable("SUM", TQuantity.Concentration)); }
    }

    // Poly-exponential view of the kinetics (PK): compartments and half-lives (h).
    public class TPolyMon : TObject
    {
        public readonly TParameter Ncomp;
        public readonly TVariable[] Thalf;

        public TPolyMon(string name) : base(name)
        {
            Ncomp = Add(new TParameter("Ncomp", TQuantity.None, 1));
            Thalf = Enumerable.Range(1, 3).Select(i => Add(new TVariable("Thalf" + i, TQuantity.Time))).ToArray();
        }

        // The half-life of C01.
        public override void Final()
        {
            TCompartment c01 = Model?.FindObject<TCompartment>("C01");
            if (c01 != null && c01.CL.Value > 0) Thalf[0].Value = c01.HalfLife;
        }
    }

    // Haemodialysis on the linked compartment: sessions as events, clearance CL.
    public class THemoDialysis : TObject
    {
        public THemoDialysis(string name) : base(name)
        {
            EvtConstants["CL"] = Add(new TParameter("CL", TQuantity.Clearance));
            Add(new TVariable("OnOff", TQuantity.None));
            Add(new TParameter("OnOff2", TQuantity.Concentration));
        }
    }

    // Peritoneal dialysis: clearance CL and dialysate Dose.
    public class TPeriDialysis : TObject
    {
        public readonly TParameter CL, Dose;

        public TPeriDialysis(string name) : base(name)
        {
            CL = Add(new TParameter("CL", TQuantity.Clearance));
            Dose = Add(new TParameter("Dose", TQuantity.Volume));
            EvtConstants["Dose"] = Dose;
        }
    }

    // Intermittent peritoneal dialysis: clearance CL and dwell Volume.
    public class TIPeriDialysis : TInput
    {
        public readonly TParameter CL, Volume;

        public TIPeriDialysis(string name) : base(name)
        {
            CL = Add(new TParameter("CL", TQuantity.Clearance));
            Volume = Add(new TParameter("Volume", TQuantity.Volume));
            EvtConstants["Volume"] = Volume;
        }
    }

    // Continuous renal replacement therapy: clearance CL.
    public class TCRRT : TObject
    {
        public TCRRT(string name) : base(name) { EvtConstants["CL"] = Add(new TParameter("CL", TQuantity.Clearance)); }
    }

    // A chart slot of the simulation screen: slot, variable, visible (0/1), colour (ARGB).
    public class PlotSlot
    {
        public string Slot;
        public string Vname;
        public int Visible;
        public int Color;
    }

    // MwPharm's drug record; the plug-in names only its kinds of dosing target.
    public class MwpDrug
    {
        public class TargetAUC { }
        public class TargetAUC24 { }
        public class TargetCMT { }
        public class TargetORD { }
        public class TargetREF { }
    }
}
