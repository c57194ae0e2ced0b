// Stand-in for the host engine's model library (Sysatro.Dorvoza.ModLib): objects holding symbols and dose
// events; values in the standard unit of their quantity, UnitValue in the symbol's unit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Sysatro.Dorvoza.ModLib
{
    // A unit: Factor is its size in the quantity's standard unit; IsMolar: mol based.
    public class TUnit
    {
        public string Name { get; }
        public double Factor { get; }
        public bool IsMolar { get; }

        public TUnit(string name, double factor, bool isMolar = false) { Name = name; Factor = factor; IsMolar = isMolar; }

        public TUnit(TUnit unit) : this(unit.Name, unit.Factor, unit.IsMolar) { }

        public override string ToString() { return Name; }
    }

    // A quantity with its units by name; the first is the standard one.
    public class TQuantity
    {
        public string Name { get; }
        public Dictionary<string, TUnit> Units { get; } = new Dictionary<string, TUnit>();
        public TUnit Standard { get; }

        static readonly Dictionary<string, TQuantity> all = new Dictionary<string, TQuantity>();

        public static readonly TQuantity None = new TQuantity("None", "- 1"),
            Fraction = new TQuantity("Fraction", "- 1, % 0.01"),
            Time = new TQuantity("Time", "h 1, min 1/60, day 24, week 168, month 730, year 8760"),
            Amount = new TQuantity("Amount", "mg 1, g 1E3, ug 1E-3, ng 1E-6, mmol 1 molar, umol 1E-3 molar, nmol 1E-6 molar, mol 1E3 molar"),
            Concentration = new TQuantity("Concentration",
                "mg/L 1, ug/mL 1, ug/L 1E-3, ng/mL 1E-3, g/L 1E3, mmol/L 1 molar, umol/L 1E-3 molar, nmol/L 1E-6 molar"),
            Volume = new TQuantity("Volume", "L 1, mL 1E-3"),
            Clearance = new TQuantity("Clearance", "L/h 1, mL/min 0.06, L/day 1/24"),
            Rate = new TQuantity("Rate", "1/h 1, 1/min 60"),
            AUC = new TQuantity("AUC", "mg.h/L 1, mg.min/L 1/60"),
            Weight = new TQuantity("Weight", "kg 1, g 1E-3, lb 0.45359237"),
            Length = new TQuantity("Length", "cm 1, m 100, mm 0.1, in 2.54"),
            Area = new TQuantity("Area", "m2 1"),
            BodyMassIndex = new TQuantity("BodyMassIndex", "kg/m2 1"),
            Age = new TQuantity("Age", "y 1, month 1/12, wk 7/365.25, day 1/365.25"),
            Creatinine = new TQuantity("Creatinine", "umol/L 1, mg/dL 88.42, mmol/L 1E3");

        // units: "name factor[/divisor] [molar]", the standard one first.
        TQuantity(string name, string units)
        {
            Name = name;
            foreach (string[] unit in units.Split(',').Select(u => u.Trim().Split(' ')))
            {
                double[] factor = unit[1].Split('/').Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
                Units[unit[0]] = new TUnit(unit[0], factor.Length > 1 ? factor[0] / factor[1] : factor[0], unit.Length > 2);
                Standard = Standard ?? Units[unit[0]];
            }
            all[name] = this;
        }

        public static TQuantity Find(string name) { return name != null && all.TryGetValue(name, out TQuantity q) ? q : None; }

        public override string ToString() { return Name; }
    }

    // A drug: its name and molar weight (g/mol).
    public class TSubstance
    {
        public static readonly TSubstance None = new TSubstance("", 0);

        public string Name { get; }
        public double MolWeight { get; }

        public TSubstance(string name, double molWeight) { Name = name; MolWeight = molWeight; }
    }

    // A named value of an object: Value in the standard unit of Quantity, UnitValue in Unit.
    public class TSymbol
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Alias { get; set; } = "";
        public string Label { get; set; } = "";
        public bool Hidden { get; set; }
        public TObject Object { get; internal set; }
        public string FullName { get { return Object == null ? Name : Object.Name + "." + Name; } }

        public TQuantity Quantity { get; set; } = TQuantity.None;
        TUnit unit;
        // The unit shown to the user; the quantity's standard unit unless set.
        public TUnit Unit { get { return unit ?? Quantity.Standard; } set { unit = value; } }

        public double Value { get; set; }
        public double Vini { get; set; }
        public double PopValue { get; set; }

        public double UnitValue { get { return Value / Unit.Factor; } set { Value = value * Unit.Factor; } }
        public double UnitPopValue { get { return PopValue / Unit.Factor; } }

        public TSymbol() { }

        public TSymbol(string name, TQuantity quantity, double value = 0)
        {
            Name = name;
            Quantity = quantity ?? TQuantity.None;
            Value = Vini = PopValue = value;
        }

        // A value in the standard unit in this symbol's unit, and back.
        public double UsrUnitValue(double value) { return value / Unit.Factor; }
        public static double UsrUnitValue(TSymbol symbol, double value) { return symbol.UsrUnitValue(value); }

        public static double StdUnitValue(TSymbol symbol, double value) { return value * symbol.Unit.Factor; }

        public override string ToString() { return FullName; }
    }

    // A constant that a fit may estimate (Fitted), with a population prior (Bayes).
    public class TParameter : TSymbol
    {
        public bool Fitted { get; set; }
        public bool Bayes { get; set; }

        public TParameter(string name, TQuantity quantity, double value = 0) : base(name, quantity, value) { }
    }

    // A value that changes in time: shown (Observed), plotted (not NoPlot) in Color (ARGB) on Axis
    // (0 left, 1 right), and measured (Observations).
    public class TVariable : TSymbol
    {
        public List<TObservation> Observations { get; } = new List<TObservation>();
        public bool Observed { get; set; }
        public bool NoPlot { get; set; }
        public int Color { get; set; }
        public int Axis { get; set; }
        // Assay error: SD = ErrA (standard unit) + ErrB * value.
        public double ErrA { get; set; }
        public double ErrB { get; set; }

        public TVariable(string name, TQuantity quantity, double value = 0) : base(name, quantity, value) { }

        // Adds a measurement at tobs (h); inUnits: value in Unit.
        public TObservation AddObservation(double tobs, double value, bool inUnits)
        {
            var obs = new TObservation { Variable = this, Tobs = tobs, Value = inUnits ? value * Unit.Factor : value };
            Observations.Add(obs);
            return obs;
        }

        // SD of the assay error at a value in this variable's unit, in that unit.
        public double ErrorSD(double value) { return ErrA / Unit.Factor + ErrB * Math.Abs(value); }
    }

    // A variable set from its observations in time (a covariate such as weight).
    public class TIntVariable : TVariable
    {
        public TIntVariable(string name, TQuantity quantity, double value = 0) : base(name, quantity, value) { }

        // The observations not excluded, in time order.
        public List<TObservation> IntObservations { get { return Observations.Where(o => !o.Exclude).OrderBy(o => o.Tobs).ToList(); } }

        // Back to the value before the first observation.
        public void ResetObservations() { Value = Vini; }
    }

    public class TObservation
    {
        public TVariable Variable { get; set; }
        public double Tobs { get; set; }
        public double Value { get; set; }
        public bool Exclude { get; set; }
        public double UnitValue { get { return Value / Variable.Unit.Factor; } }
    }

    public enum EventType { Adm, Termination }

    // A dose Eval at Tnul (h), Nevt times every Tint h, each over Tdur h (0: bolus) after a lag
    // Tlag. Expanded events (TModel.Events) have Nevt 1 and their time Texe.
    public class TEvent
    {
        public TObject Object { get; set; }
        public EventType Type { get; set; }
        public double Eval { get; set; }
        public double Tnul { get; set; }
        public double Tdur { get; set; }
        public double Tint { get; set; }
        public int Nevt { get; set; } = 1;
        public double Tlag { get; set; }
        public double Texe { get; set; }
        public bool Exclude { get; set; }
    }

    // Chart settings kept with the model: CI curves' interval (%) and colour brightness change.
    public class TPlotSet
    {
        public double CIRange { get; set; } = 95;
        public double CIBrightness { get; set; } = 0.5;
        public bool Xgrid { get; set; }
        public bool Ygrid { get; set; }
    }

    // The system object Sys: horizon of a run (Tend, 0 = automatic) and its clock (Tsim).
    public class TSystem : TObject
    {
        public readonly TParameter Tend;
        public readonly TVariable Tsim;

        public TSystem(string name) : base(name)
        {
            Tend = Add(new TParameter("Tend", TQuantity.Time));
            Tsim = Add(new TVariable("Tsim", TQuantity.Time));
        }
    }

    // An element of the model: its symbols by short name, those a dose event sets (EvtConstants),
    // links to variables of other objects by role (e.g. "M" = "C01.C"), dose events and notes.
    public class TObject
    {
        public string Name { get; }
        public TModel Model { get; internal set; }
        public string Notes { get; set; }
        // No confidence interval for this object's variables.
        public bool NoCI { get; set; }
        public TSubstance Substance { get; set; }
        public Dictionary<string, TSymbol> Symbols { get; } = new Dictionary<string, TSymbol>();
        public Dictionary<string, TSymbol> EvtConstants { get; } = new Dictionary<string, TSymbol>();
        public Dictionary<string, string> Links { get; } = new Dictionary<string, string>();
        public List<TEvent> Events { get; } = new List<TEvent>();

        public TObject(string name) { Name = name; }

        public T Add<T>(T symbol) where T : TSymbol
        {
            symbol.Object = this;
            Symbols[symbol.Name] = symbol;
            if (Model != null) Model.Invalidate();
            return symbol;
        }

        public TEvent AddEvent(double eval, double tnul, double tdur, double tint, int nevt, double tlag)
        {
            var ev = new TEvent { Object = this, Eval = eval, Tnul = tnul, Tdur = tdur, Tint = tint, Nevt = nevt, Tlag = tlag };
            Events.Add(ev);
            return ev;
        }

        protected TVariable Linked(string role)
        {
            if (Model == null || !Links.TryGetValue(role, out string name) || name == null) return null;
            return Model.Variables.TryGetValue(name, out TVariable v) ? v : null;
        }

        // Derives the final values after a run.
        public virtual void Final() { }

        // A new object of the named type ("TCompartment"), null for an unknown type.
        public static TObject Create(string type, string name)
        {
            Type t = typeof(TObject).Assembly.GetType("Sysatro.Dorvoza.ModObj." + type)
                  ?? typeof(TObject).Assembly.GetType("Sysatro.Dorvoza.ModLib." + type);
            if (t == null || !typeof(TObject).IsAssignableFrom(t) || t.IsAbstract) return null;
            return (TObject)Activator.CreateInstance(t, name);
        }

        public override string ToString() { return Name; }
    }

    // The model: its objects by name (always Sys), their symbols by full name, the expanded
    // dose events of a run (Events: one per dose in time order; TermEvent: with infusions' ends).
    public class TModel
    {
        public Dictionary<string, TObject> Objects { get; } = new Dictionary<string, TObject>();
        public TSystem Sys { get; private set; }
        public TPlotSet PlotSet { get; } = new TPlotSet();
        public bool TermEvent { get; set; }
        public List<TEvent> Events { get; } = new List<TEvent>();

        Dictionary<string, TSymbol> symbols;
        Dictionary<string, TVariable> variables;
        Dictionary<string, TParameter> parameters;
        Dictionary<string, double> swapped;
        string profVar;
        double[] profT;

        public TModel() { Sys = (TSystem)AddObject(new TSystem("Sys")); }

        public Dictionary<string, TSymbol> Symbols { get { Index(); return symbols; } }
        public Dictionary<string, TVariable> Variables { get { Index(); return variables; } }
        public Dictionary<string, TParameter> Parameters { get { Index(); return parameters; } }

        public List<TObservation> Observations
        {
            get { return Variables.Values.SelectMany(v => v.Observations).OrderBy(o => o.Tobs).ToList(); }
        }

        internal void Invalidate() { symbols = null; }

        void Index()
        {
            if (symbols != null) return;
            symbols = new Dictionary<string, TSymbol>();
            variables = new Dictionary<string, TVariable>();
            parameters = new Dictionary<string, TParameter>();
            foreach (TObject obj in Objects.Values)
            {
                foreach (TSymbol s in obj.Symbols.Values)
                {
                    symbols[s.FullName] = s;
                    if (s is TVariable v) variables[s.FullName] = v;
                    if (s is TParameter p) parameters[s.FullName] = p;
                }
            }
        }

        public TObject AddObject(TObject obj)
        {
            if (Objects.TryGetValue(obj.Name, out TObject old)) old.Model = null;
            obj.Model = this;
            Objects[obj.Name] = obj;
            if (obj is TSystem sys) Sys = sys;
            Invalidate();
            return obj;
        }

        public bool RemoveObject(string name)
        {
            if (!Objects.TryGetValue(name, out TObject obj) || obj == Sys) return false;
            obj.Model = null;
            Objects.Remove(name);
            Invalidate();
            return true;
        }

        // The object of type T named name; without a name, or with anyName when there is none of
        // that name, the first of type T.
        public T FindObject<T>(string name = null, bool anyName = false) where T : TObject
        {
            return Find<T, TObject>(Objects, name, anyName);
        }

        public T FindSymbol<T>(string fullName = null, bool anyName = false) where T : TSymbol
        {
            return Find<T, TSymbol>(Symbols, fullName, anyName);
        }

        static T Find<T, TItem>(Dictionary<string, TItem> items, string name, bool anyName) where T : class, TItem
        {
            if (name != null && items.TryGetValue(name, out TItem item) && item is T found) return found;
            return name == null || anyName ? items.Values.OfType<T>().FirstOrDefault() : null;
        }

        public void ExpandEvents()
        {
            var list = new List<TEvent>();
            foreach (TObject obj in Objects.Values)
            {
                foreach (TEvent ev in obj.Events.Where(e => !e.Exclude))
                {
                    for (int i = 0; i < Math.Max(1, ev.Nevt); i++)
                    {
                        double t = ev.Tnul + ev.Tlag + i * ev.Tint;
                        list.Add(Expanded(obj, ev, EventType.Adm, t, i));
                        if (TermEvent && ev.Tdur > 0) list.Add(Expanded(obj, ev, EventType.Termination, t + ev.Tdur, i));
                    }
                }
            }
            Events.Clear();
            Events.AddRange(list.OrderBy(e => e.Texe));
        }

        static TEvent Expanded(TObject obj, TEvent ev, EventType type, double texe, int nth)
        {
            // Tnul: the start of this dose of the series
            return new TEvent { Object = obj, Type = type, Eval = ev.Eval, Tnul = ev.Tnul + nth * ev.Tint, Tdur = ev.Tdur, Tint = ev.Tint, Tlag = ev.Tlag, Texe = texe };
        }

        public void Build()
        {
            Invalidate();
            ExpandEvents();
        }

        public void FinalObjects() { foreach (TObject obj in Objects.Values) obj.Final(); }

        public void SetPopParm() { foreach (TParameter p in Parameters.Values) p.Value = p.PopValue; }

        public void SetPopVar() { foreach (TVariable v in Variables.Values) v.Value = v.Vini = v.PopValue; }

        // restore false: parameters take their population values, their own ones kept aside;
        // restore true: those come back.
        public void SwapPopParm(bool restore)
        {
            if (!restore)
            {
                swapped = Parameters.ToDictionary(p => p.Key, p => p.Value.Value);
                SetPopParm();
            }
            else if (swapped != null)
            {
                foreach (var kv in swapped)
                {
                    if (Parameters.TryGetValue(kv.Key, out TParameter p)) p.Value = kv.Value;
                }
                swapped = null;
            }
        }

        // Requests the profile of a variable: its values tdal h before and ttop h after each dose.
        public void AddProfile(double tdal, double ttop, string name) { profVar = name; profT = new[] { tdal, ttop }; }

        // The profile's times (h) and values after a run; false when none was requested.
        public bool GetProfile(ref double[] t, ref double[] y, bool inUnits)
        {
            if (profVar == null || !(FindSymbol<TVariable>(profVar) is TVariable v)) return false;
            var times = Events.Where(e => e.Type == EventType.Adm).SelectMany(e => new[] { e.Texe - profT[0], e.Texe + e.Tdur + profT[1] })
                .Where(x => x >= 0).Distinct().OrderBy(x => x).ToArray();
            t = times;
            y = times.Select(x => ModSim.TSimulator.Conc(this, x)).Select(c => inUnits ? v.UsrUnitValue(c) : c).ToArray();
            return true;
        }
    }
}
