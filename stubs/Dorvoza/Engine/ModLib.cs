// Stand-in for the host engine's model library (Sysatro.Dorvoza.ModLib): the model as a tree of
// named objects (TObject) that hold symbols (TSymbol: constants, parameters, variables) and dosing
// events (TEvent); variables hold observations (TObservation). Every value is kept in the standard
// unit of its quantity (TQuantity: h, mg, mg/L, L, L/h ...); UnitValue shows it in the symbol's unit.
// TModel indexes the objects' symbols by full name ("C01.C") and expands the objects' events into
// the time-ordered list a run executes. The XML round trip is TWorkModel's (ModWrk).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sysatro.Dorvoza.ModLib
{
    /// <summary>A unit of a quantity: Factor is the size of one unit in the quantity's standard unit.</summary>
    public class TUnit
    {
        public string Name { get; set; }
        public double Factor { get; set; } = 1;
        /// <summary>Amount of substance (mol based): converting to or from mass needs the molar weight.</summary>
        public bool IsMolar { get; set; }

        public TUnit(string name, double factor, bool isMolar = false)
        {
            Name = name; Factor = factor; IsMolar = isMolar;
        }

        public TUnit(TUnit unit) : this(unit.Name, unit.Factor, unit.IsMolar) { }

        public override string ToString() { return Name; }
    }

    /// <summary>A physical quantity with its units; the first unit is the standard one (factor 1).</summary>
    public class TQuantity
    {
        public string Name { get; }
        /// <summary>Units by name; the time units are named as the plug-in's scale keys (min, h, day...).</summary>
        public Dictionary<string, TUnit> Units { get; } = new Dictionary<string, TUnit>();
        public TUnit Standard { get; }

        static readonly Dictionary<string, TQuantity> all = new Dictionary<string, TQuantity>();

        public static readonly TQuantity None = new TQuantity("None", new TUnit("-", 1));
        public static readonly TQuantity Fraction = new TQuantity("Fraction", new TUnit("-", 1), new TUnit("%", 0.01));
        public static readonly TQuantity Time = new TQuantity("Time", new TUnit("h", 1), new TUnit("min", 1 / 60.0),
            new TUnit("day", 24), new TUnit("week", 168), new TUnit("month", 730), new TUnit("year", 8760));
        public static readonly TQuantity Amount = new TQuantity("Amount", new TUnit("mg", 1), new TUnit("g", 1E+3),
            new TUnit("ug", 1E-3), new TUnit("ng", 1E-6), new TUnit("mmol", 1, true), new TUnit("umol", 1E-3, true),
            new TUnit("nmol", 1E-6, true), new TUnit("mol", 1E+3, true));
        public static readonly TQuantity Concentration = new TQuantity("Concentration", new TUnit("mg/L", 1),
            new TUnit("ug/mL", 1), new TUnit("ug/L", 1E-3), new TUnit("ng/mL", 1E-3), new TUnit("g/L", 1E+3),
            new TUnit("mmol/L", 1, true), new TUnit("umol/L", 1E-3, true), new TUnit("nmol/L", 1E-6, true));
        public static readonly TQuantity Volume = new TQuantity("Volume", new TUnit("L", 1), new TUnit("mL", 1E-3));
        public static readonly TQuantity Clearance = new TQuantity("Clearance", new TUnit("L/h", 1),
            new TUnit("mL/min", 0.06), new TUnit("L/day", 1 / 24.0));
        public static readonly TQuantity Rate = new TQuantity("Rate", new TUnit("1/h", 1), new TUnit("1/min", 60));
        public static readonly TQuantity AUC = new TQuantity("AUC", new TUnit("mg.h/L", 1), new TUnit("mg.min/L", 1 / 60.0));
        public static readonly TQuantity Weight = new TQuantity("Weight", new TUnit("kg", 1), new TUnit("g", 1E-3),
            new TUnit("lb", 0.45359237));
        public static readonly TQuantity Length = new TQuantity("Length", new TUnit("cm", 1), new TUnit("m", 100),
            new TUnit("mm", 0.1), new TUnit("in", 2.54));
        public static readonly TQuantity Area = new TQuantity("Area", new TUnit("m2", 1));
        public static readonly TQuantity BodyMassIndex = new TQuantity("BodyMassIndex", new TUnit("kg/m2", 1));
        public static readonly TQuantity Age = new TQuantity("Age", new TUnit("y", 1), new TUnit("month", 1 / 12.0),
            new TUnit("wk", 7 / 365.25), new TUnit("day", 1 / 365.25));
        public static readonly TQuantity Creatinine = new TQuantity("Creatinine", new TUnit("umol/L", 1),
            new TUnit("mg/dL", 88.42), new TUnit("mmol/L", 1E+3));

        public TQuantity(string name, params TUnit[] units)
        {
            Name = name;
            foreach (TUnit unit in units) Units[unit.Name] = unit;
            Standard = units.Length > 0 ? units[0] : new TUnit("-", 1);
            all[name] = this;
        }

        /// <summary>The quantity of that name; None when there is none.</summary>
        public static TQuantity Find(string name)
        {
            return name != null && all.TryGetValue(name, out TQuantity q) ? q : None;
        }

        public override string ToString() { return Name; }
    }

    /// <summary>A drug or compound: its name and molar weight (g/mol).</summary>
    public class TSubstance
    {
        public static readonly TSubstance None = new TSubstance("", 0);

        public string Name { get; set; }
        public double MolWeight { get; set; }

        public TSubstance(string name, double molWeight)
        {
            Name = name; MolWeight = molWeight;
        }
    }

    /// <summary>A named value of an object: Value in the standard unit of Quantity, UnitValue in Unit.</summary>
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
        /// <summary>The unit shown to the user; the quantity's standard unit unless set.</summary>
        public TUnit Unit { get { return unit ?? Quantity.Standard; } set { unit = value; } }

        /// <summary>Current, initial, population value and population SD, in the standard unit.</summary>
        public double Value { get; set; }
        public double Vini { get; set; }
        public double PopValue { get; set; }
        public double PopSdev { get; set; }

        public double UnitValue { get { return Value / Unit.Factor; } set { Value = value * Unit.Factor; } }
        public double UnitPopValue { get { return PopValue / Unit.Factor; } set { PopValue = value * Unit.Factor; } }
        public double UnitPopSdev { get { return PopSdev / Unit.Factor; } set { PopSdev = value * Unit.Factor; } }

        public TSymbol() { }

        public TSymbol(string name, TQuantity quantity, double value = 0)
        {
            Name = name;
            Quantity = quantity ?? TQuantity.None;
            Value = Vini = PopValue = value;
        }

        /// <summary>A value in the standard unit shown in this symbol's unit.</summary>
        public double UsrUnitValue(double value) { return value / Unit.Factor; }

        public static double UsrUnitValue(TSymbol symbol, double value) { return symbol.UsrUnitValue(value); }

        /// <summary>A value in this symbol's unit turned into the standard unit.</summary>
        public static double StdUnitValue(TSymbol symbol, double value) { return value * symbol.Unit.Factor; }

        public override string ToString() { return FullName; }
    }

    /// <summary>A constant of the model that a fit may estimate (Fitted), with a population prior (Bayes).</summary>
    public class TParameter : TSymbol
    {
        public bool Fitted { get; set; }
        public bool Bayes { get; set; }

        public TParameter() { }
        public TParameter(string name, TQuantity quantity, double value = 0) : base(name, quantity, value) { }
    }

    /// <summary>A value that changes in time: it can be observed, plotted and measured (Observations).</summary>
    public class TVariable : TSymbol
    {
        public List<TObservation> Observations { get; } = new List<TObservation>();
        /// <summary>Shown in the simulation output; NoPlot keeps it out of the chart.</summary>
        public bool Observed { get; set; }
        public bool NoPlot { get; set; }
        /// <summary>Colour (ARGB) and axis (0 left, 1 right) of its chart series.</summary>
        public int Color { get; set; }
        public int Axis { get; set; }
        /// <summary>Assay error: SD = ErrA + ErrB * value (ErrA in the standard unit, ErrB a fraction).</summary>
        public double ErrA { get; set; }
        public double ErrB { get; set; }

        public TVariable() { }
        public TVariable(string name, TQuantity quantity, double value = 0) : base(name, quantity, value) { }

        /// <summary>Adds a measurement at tobs (h); inUnits says value is in Unit rather than standard.</summary>
        public TObservation AddObservation(double tobs, double value, bool inUnits)
        {
            var obs = new TObservation { Variable = this, Tobs = tobs, Value = inUnits ? value * Unit.Factor : value };
            Observations.Add(obs);
            return obs;
        }

        /// <summary>SD of the assay error at a value given in this variable's unit, in that unit.</summary>
        public double ErrorSD(double value)
        {
            return ErrA / Unit.Factor + ErrB * Math.Abs(value);
        }
    }

    /// <summary>A variable set from its observations in time (a covariate such as weight or creatinine).</summary>
    public class TIntVariable : TVariable
    {
        public TIntVariable() { }
        public TIntVariable(string name, TQuantity quantity, double value = 0) : base(name, quantity, value) { }

        /// <summary>The observations that set the value, in time order (excluded ones left out).</summary>
        public List<TObservation> IntObservations
        {
            get { return Observations.Where(o => !o.Exclude).OrderBy(o => o.Tobs).ToList(); }
        }

        /// <summary>Back to the start of the schedule: the value before the first observation.</summary>
        public void ResetObservations()
        {
            Value = Vini;
        }
    }

    /// <summary>A measured value of a variable at time Tobs (h from the history start).</summary>
    public class TObservation
    {
        public TVariable Variable { get; set; }
        public double Tobs { get; set; }
        public double Value { get; set; }
        public bool Exclude { get; set; }

        public double UnitValue
        {
            get { return Variable == null ? Value : Value / Variable.Unit.Factor; }
            set { Value = Variable == null ? value : value * Variable.Unit.Factor; }
        }
    }

    public enum EventType { Adm, Termination }

    /// <summary>
    /// A dose of an object: Eval (amount) at Tnul (h), repeated Nevt times every Tint h, each given over
    /// Tdur h (0 = bolus) after a lag Tlag. Expanded events (TModel.Events) have Nevt 1 and their time Texe.
    /// </summary>
    public class TEvent
    {
        public TObject Object { get; set; }
        public EventType Type { get; set; } = EventType.Adm;
        public double Eval { get; set; }
        public double Tnul { get; set; }
        public double Tdur { get; set; }
        public double Tint { get; set; }
        public int Nevt { get; set; } = 1;
        public double Tlag { get; set; }
        public double Texe { get; set; }
        public bool Exclude { get; set; }
    }

    /// <summary>Chart settings kept with the model.</summary>
    public class TPlotSet
    {
        /// <summary>Confidence interval of the CI curves (%), and the brightness change of their colour.</summary>
        public double CIRange { get; set; } = 95;
        public double CIBrightness { get; set; } = 0.5;
        public bool Xgrid { get; set; }
        public bool Ygrid { get; set; }
    }

    /// <summary>The model's system object Sys: the horizon of a run (Tend, 0 = automatic) and its clock (Tsim).</summary>
    public class TSystem : TObject
    {
        public TParameter Tend { get; }
        public TVariable Tsim { get; }

        public TSystem(string name) : base(name)
        {
            Tend = Add(new TParameter("Tend", TQuantity.Time));
            Tsim = Add(new TVariable("Tsim", TQuantity.Time));
        }
    }

    /// <summary>
    /// An element of the model (compartment, dose input, patient...): its symbols by short name, the
    /// symbols a dose event sets (EvtConstants), links to symbols of other objects by role (e.g. the
    /// monitored variable "M" = "C01.C"), its dose events and free notes.
    /// </summary>
    public class TObject
    {
        public string Name { get; set; }
        public TModel Model { get; internal set; }
        public string Notes { get; set; }
        /// <summary>No confidence interval is computed for this object's variables.</summary>
        public bool NoCI { get; set; }
        public TSubstance Substance { get; set; }
        public Dictionary<string, TSymbol> Symbols { get; } = new Dictionary<string, TSymbol>();
        public Dictionary<string, TSymbol> EvtConstants { get; } = new Dictionary<string, TSymbol>();
        public Dictionary<string, string> Links { get; } = new Dictionary<string, string>();
        public List<TEvent> Events { get; } = new List<TEvent>();

        public TObject(string name)
        {
            Name = name;
        }

        /// <summary>Adds (or replaces) a symbol of this object.</summary>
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

        /// <summary>The variable linked in that role (full name in Links), null when unlinked or absent.</summary>
        protected TVariable Linked(string role)
        {
            if (Model == null || !Links.TryGetValue(role, out string name) || name == null) return null;
            return Model.Variables.TryGetValue(name, out TVariable v) ? v : null;
        }

        /// <summary>Derives the object's final values from the model's state (after a run).</summary>
        public virtual void Final() { }

        /// <summary>A new object of the named type (e.g. "TCompartment"), null for an unknown type.</summary>
        public static TObject Create(string type, string name)
        {
            Type t = typeof(TObject).Assembly.GetType("Sysatro.Dorvoza.ModObj." + type)
                  ?? typeof(TObject).Assembly.GetType("Sysatro.Dorvoza.ModLib." + type);
            if (t == null || !typeof(TObject).IsAssignableFrom(t) || t.IsAbstract) return null;
            return (TObject)Activator.CreateInstance(t, name);
        }

        public override string ToString() { return Name; }
    }

    /// <summary>
    /// The model: its objects by name (always the system object Sys), the symbols of all objects by full
    /// name, the expanded dose events of a run (Events, after Build/ExpandEvents) and the observations.
    /// </summary>
    public class TModel
    {
        public Dictionary<string, TObject> Objects { get; } = new Dictionary<string, TObject>();
        public TSystem Sys { get; private set; }
        public TPlotSet PlotSet { get; set; } = new TPlotSet();
        /// <summary>ExpandEvents adds a Termination event at the end of each infusion.</summary>
        public bool TermEvent { get; set; }
        /// <summary>The executed events (one per dose, with Texe), in time order.</summary>
        public List<TEvent> Events { get; } = new List<TEvent>();

        Dictionary<string, TSymbol> symbols;
        Dictionary<string, TVariable> variables;
        Dictionary<string, TParameter> parameters;
        Dictionary<string, double> swapped;
        /// <summary>Requested dose profile: trough and peak times (h) of a variable (AddProfile).</summary>
        protected double profTdal, profTtop;
        protected string profVar;

        public TModel()
        {
            Sys = (TSystem)AddObject(new TSystem("Sys"));
        }

        public Dictionary<string, TSymbol> Symbols { get { Index(); return symbols; } }
        public Dictionary<string, TVariable> Variables { get { Index(); return variables; } }
        public Dictionary<string, TParameter> Parameters { get { Index(); return parameters; } }

        /// <summary>All observations of all variables, in time order.</summary>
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

        /// <summary>Adds an object (replacing one of the same name) and returns it.</summary>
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

        /// <summary>
        /// The object of type T named name; without a name the first of type T. With anyName, the first of
        /// type T when none of that name is found. Null when there is none.
        /// </summary>
        public T FindObject<T>(string name = null, bool anyName = false) where T : TObject
        {
            if (name != null && Objects.TryGetValue(name, out TObject obj) && obj is T found) return found;
            if (name == null || anyName) return Objects.Values.OfType<T>().FirstOrDefault();
            return null;
        }

        /// <summary>The symbol of type T by full name; as FindObject for a missing name and anyName.</summary>
        public T FindSymbol<T>(string fullName = null, bool anyName = false) where T : TSymbol
        {
            if (fullName != null && Symbols.TryGetValue(fullName, out TSymbol s) && s is T found) return found;
            if (fullName == null || anyName) return Symbols.Values.OfType<T>().FirstOrDefault();
            return null;
        }

        /// <summary>Expands the objects' dose events into Events: one per dose, in time order.</summary>
        public void ExpandEvents()
        {
            var list = new List<TEvent>();
            foreach (TObject obj in Objects.Values)
            {
                foreach (TEvent ev in obj.Events.Where(e => !e.Exclude))
                {
                    int n = Math.Max(1, ev.Nevt);
                    for (int i = 0; i < n; i++)
                    {
                        double t = ev.Tnul + ev.Tlag + i * ev.Tint;
                        list.Add(new TEvent { Object = obj, Type = EventType.Adm, Eval = ev.Eval, Tnul = ev.Tnul, Tdur = ev.Tdur,
                                              Tint = ev.Tint, Nevt = 1, Tlag = ev.Tlag, Texe = t });
                        if (TermEvent && ev.Tdur > 0)
                        {
                            list.Add(new TEvent { Object = obj, Type = EventType.Termination, Eval = ev.Eval, Tnul = ev.Tnul,
                                                  Tdur = ev.Tdur, Tint = ev.Tint, Nevt = 1, Tlag = ev.Tlag, Texe = t + ev.Tdur });
                        }
                    }
                }
            }
            Events.Clear();
            Events.AddRange(list.OrderBy(e => e.Texe));
        }

        /// <summary>Prepares a run: indexes the symbols and expands the events.</summary>
        public void Build()
        {
            Invalidate();
            ExpandEvents();
        }

        /// <summary>Lets every object derive its final values from the current state.</summary>
        public void FinalObjects()
        {
            foreach (TObject obj in Objects.Values) obj.Final();
        }

        /// <summary>Sets every parameter to its population value.</summary>
        public void SetPopParm()
        {
            foreach (TParameter p in Parameters.Values) p.Value = p.PopValue;
        }

        /// <summary>Sets every variable's initial and current value to its population value.</summary>
        public void SetPopVar()
        {
            foreach (TVariable v in Variables.Values) v.Value = v.Vini = v.PopValue;
        }

        /// <summary>restore false: parameters take their population values (the own ones are kept aside);
        /// restore true: the kept values come back.</summary>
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

        /// <summary>Requests the dose profile of a variable: its values tdal h before and ttop h after each dose.</summary>
        public void AddProfile(double tdal, double ttop, string name)
        {
            profTdal = tdal; profTtop = ttop; profVar = name;
        }

        /// <summary>The requested profile's times (h) and values after a run; false when none was requested.</summary>
        public bool GetProfile(ref double[] t, ref double[] y, bool inUnits)
        {
            if (profVar == null) return false;
            throw new NotImplementedException("gap");
        }
    }
}
