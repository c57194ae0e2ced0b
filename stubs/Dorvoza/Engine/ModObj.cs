// Stand-in for the host engine's object library (Sysatro.Dorvoza.ModObj): the kinds of model objects
// the plug-in works with, each creating its standard symbols (values in standard units: h, mg, mg/L,
// L, L/h, kg, cm, y). Links between objects go by role in TObject.Links ("M" = monitored variable,
// e.g. "C01.C"). The plain kinetics is one compartment (C01: V, CL); the other objects hold data.
// Also the plug-in's chart slot record (PlotSlot) and the drug record's target kinds (MwpDrug).
using System;
using System.Linq;
using Sysatro.Dorvoza.ModLib;

namespace Sysatro.Dorvoza.ModObj
{
    /// <summary>A compartment: volume V, clearance CL, amount A, concentration C and its unbound part Cu.</summary>
    public class TCompartment : TObject
    {
        public TParameter V { get; }
        public TParameter CL { get; }
        public TParameter PKMode { get; }
        public TVariable A { get; }
        public TVariable C { get; }
        public TVariable Cu { get; }

        public TCompartment(string name) : base(name)
        {
            V = Add(new TParameter("V", TQuantity.Volume));
            CL = Add(new TParameter("CL", TQuantity.Clearance));
            Add(new TParameter("fu", TQuantity.Fraction, 1));
            PKMode = Add(new TParameter("PKMode", TQuantity.None));
            A = Add(new TVariable("A", TQuantity.Amount));
            C = Add(new TVariable("C", TQuantity.Concentration));
            Cu = Add(new TVariable("Cu", TQuantity.Concentration));
        }
    }

    /// <summary>Blood: whole-blood (Cwb) and red-cell (Crb) concentrations.</summary>
    public class TBlood : TObject
    {
        public TBlood(string name) : base(name)
        {
            Add(new TVariable("Cwb", TQuantity.Concentration));
            Add(new TVariable("Crb", TQuantity.Concentration));
        }
    }

    /// <summary>The body: amount of drug in it (A) and that amount per kg (Anorm).</summary>
    public class TBody : TObject
    {
        public TVariable A { get; }
        public TVariable Anorm { get; }

        public TBody(string name) : base(name)
        {
            A = Add(new TVariable("A", TQuantity.Amount));
            Anorm = Add(new TVariable("Anorm", TQuantity.None) { Unit = new TUnit("mg/kg", 1) });
        }
    }

    /// <summary>
    /// The patient's covariates (object P). Bw, Ccr and LF follow their observations in time; the body
    /// size and renal values are derived. Codes (Sex, Race, RFunc, RFuncW) are plain numbers.
    /// </summary>
    public class BPatient : TObject
    {
        public TVariable Age { get; }
        public TIntVariable Bw { get; }
        public TVariable Bsa { get; }
        public TVariable Bmi { get; }
        public TVariable Lbmc { get; }
        public TVariable Ffm { get; }
        public TVariable Ccy { get; }
        public TIntVariable Ccr { get; }
        public TVariable CLcr { get; }
        public TVariable CLcrN { get; }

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

    /// <summary>The model's patient object.</summary>
    public class TPatient : BPatient
    {
        public TPatient(string name) : base(name) { }
    }

    /// <summary>A dose input (bolus): each event gives the amount Dose; Tdef is its default duration.</summary>
    public class TInput : TObject
    {
        public TParameter Dose { get; }
        public TParameter Tdef { get; }

        public TInput(string name) : base(name)
        {
            Dose = Add(new TParameter("Dose", TQuantity.Amount));
            Tdef = Add(new TParameter("Tdef", TQuantity.Time));
            EvtConstants["Dose"] = Dose;
        }
    }

    /// <summary>An infusion: the dose runs in over the event's Tdur (Tdef by default).</summary>
    public class TInfusion : TInput
    {
        public TInfusion(string name) : base(name)
        {
            Tdef.Value = Tdef.Vini = Tdef.PopValue = 0.5;
        }
    }

    /// <summary>An extravascular input: absorption rate constant k and bioavailability F.</summary>
    public class TAbsorption : TInput
    {
        public TParameter k { get; }
        public TParameter F { get; }

        public TAbsorption(string name) : base(name)
        {
            k = Add(new TParameter("k", TQuantity.Rate, 1));
            F = Add(new TParameter("F", TQuantity.Fraction, 1));
        }
    }

    /// <summary>
    /// Reference (target) levels of the monitored variable M: Min, Max, Ave, Tox and Mic, the target
    /// interval and infusion time, the dosing targets (LTarget, MTarget) and the practical regimens 1-4
    /// (intermittent: ILoad, IDose, ITint, INdos, ITdur; continuous: CLoad, CDose, CTdur).
    /// </summary>
    public class TReference : TObject
    {
        public TVariable M { get { return Linked("M"); } }
        public TVariable Min { get; }
        public TVariable Max { get; }
        public TVariable Ave { get; }
        public TVariable Tox { get; }
        public TVariable Mic { get; }
        public TParameter Tint { get; }
        public TParameter Tdur { get; }
        public TParameter Pmode { get; }
        public TParameter Cnorm { get; }
        public TParameter Inorm { get; }
        public TParameter LTarget { get; }
        public TParameter MTarget { get; }
        public TParameter[] ILoad { get; }
        public TParameter[] IDose { get; }
        public TParameter[] ITint { get; }
        public TParameter[] INdos { get; }
        public TParameter[] ITdur { get; }
        public TParameter[] CLoad { get; }
        public TParameter[] CDose { get; }
        public TParameter[] CTdur { get; }

        public TReference(string name) : base(name)
        {
            Min = Add(new TVariable("Min", TQuantity.Concentration));
            Max = Add(new TVariable("Max", TQuantity.Concentration));
            Ave = Add(new TVariable("Ave", TQuantity.Concentration));
            Tox = Add(new TVariable("Tox", TQuantity.Concentration));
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

    /// <summary>AUC of the monitored variable M: running (AUC), per 24 h (AUC24), per Tauc (AUCC), averages.</summary>
    public class TIntegrator : TObject
    {
        public TVariable M { get { return Linked("M"); } }
        public TParameter Tauc { get; }
        public TParameter Mic { get; }
        public TVariable AUC { get; }
        public TVariable AUC24 { get; }
        public TVariable AUCC { get; }

        public TIntegrator(string name) : base(name)
        {
            Tauc = Add(new TParameter("Tauc", TQuantity.Time, 24));
            Mic = Add(new TParameter("Mic", TQuantity.Concentration));
            AUC = Add(new TVariable("AUC", TQuantity.AUC));
            AUC24 = Add(new TVariable("AUC24", TQuantity.AUC));
            AUCC = Add(new TVariable("AUCC", TQuantity.AUC));
            Add(new TVariable("AVE", TQuantity.Concentration));
            Add(new TVariable("AVEC", TQuantity.Concentration));
        }
    }

    /// <summary>Sum (SUM) of two linked variables M and M2.</summary>
    public class TAddition : TObject
    {
        public TVariable M { get { return Linked("M"); } }
        public TVariable M2 { get { return Linked("M2"); } }

        public TAddition(string name) : base(name)
        {
            Add(new TVariable("SUM", TQuantity.Concentration));
        }
    }

    /// <summary>Poly-exponential view of the kinetics (PK): number of compartments and half-lives (h).</summary>
    public class TPolyMon : TObject
    {
        public TParameter Ncomp { get; }
        public TVariable[] Thalf { get; }

        public TPolyMon(string name) : base(name)
        {
            Ncomp = Add(new TParameter("Ncomp", TQuantity.None, 1));
            Thalf = Enumerable.Range(1, 3).Select(i => Add(new TVariable("Thalf" + i, TQuantity.Time))).ToArray();
        }

        /// <summary>The half-life of C01: ln 2 V / CL.</summary>
        public override void Final()
        {
            TCompartment c01 = Model?.FindObject<TCompartment>("C01");
            if (c01 != null && c01.CL.Value > 0) Thalf[0].Value = Math.Log(2) * c01.V.Value / c01.CL.Value;
        }
    }

    /// <summary>Haemodialysis on the linked compartment: sessions as events, clearance CL.</summary>
    public class THemoDialysis : TObject
    {
        public TParameter CL { get; }

        public THemoDialysis(string name) : base(name)
        {
            CL = Add(new TParameter("CL", TQuantity.Clearance));
            Add(new TVariable("OnOff", TQuantity.None));
            Add(new TParameter("OnOff2", TQuantity.Concentration));
            EvtConstants["CL"] = CL;
        }
    }

    /// <summary>Peritoneal dialysis: clearance CL and dialysate Dose.</summary>
    public class TPeriDialysis : TObject
    {
        public TParameter CL { get; }
        public TParameter Dose { get; }

        public TPeriDialysis(string name) : base(name)
        {
            CL = Add(new TParameter("CL", TQuantity.Clearance));
            Dose = Add(new TParameter("Dose", TQuantity.Volume));
            EvtConstants["Dose"] = Dose;
        }
    }

    /// <summary>Intermittent peritoneal dialysis: clearance CL and dwell Volume.</summary>
    public class TIPeriDialysis : TObject
    {
        public TParameter CL { get; }
        public TParameter Volume { get; }

        public TIPeriDialysis(string name) : base(name)
        {
            CL = Add(new TParameter("CL", TQuantity.Clearance));
            Volume = Add(new TParameter("Volume", TQuantity.Volume));
            EvtConstants["Volume"] = Volume;
        }
    }

    /// <summary>Continuous renal replacement therapy: clearance CL.</summary>
    public class TCRRT : TObject
    {
        public TParameter CL { get; }

        public TCRRT(string name) : base(name)
        {
            CL = Add(new TParameter("CL", TQuantity.Clearance));
            EvtConstants["CL"] = CL;
        }
    }

    /// <summary>One chart slot of the simulation screen: slot name, variable, visible (0/1), colour (ARGB).</summary>
    public class PlotSlot
    {
        public string Slot;
        public string Vname;
        public int Visible;
        public int Color;
    }

    /// <summary>MwPharm's drug record in the engine; the plug-in names only its kinds of dosing target.</summary>
    public class MwpDrug
    {
        public class TargetAUC { }
        public class TargetAUC24 { }
        public class TargetCMT { }
        public class TargetORD { }
        public class TargetREF { }
    }
}
