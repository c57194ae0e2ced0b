// Stand-in for the host engine's working model (Sysatro.Dorvoza.ModWrk.TWorkModel): a TModel with its
// simulator, fitter, the plug-ins' data (Applications) and XML round trip (invariant numbers, standard
// units): <TWorkModel version termevent><Objects><Object name type substance molweight noci><Symbol name
// kind quantity unit value vini popvalue .../><Link role target/></Object></Objects><Events><Event object
// type eval tnul tdur tint nevt tlag exclude/></Events><Observations><Observation variable tobs value
// exclude/></Observations><Notes><Note name>text</Note></Notes><Settings><Simulator xend/><Fitter bayes/>
// <PlotSet .../></Settings><Applications><MwPharm><MwpData/></MwPharm></Applications></TWorkModel>.
// Attributes are optional; a symbol the object kind creates keeps its class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Sysatro.Dorvoza.ModFit;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModSim;

namespace Sysatro.Dorvoza.ModWrk
{
    public class TWorkModel : TModel
    {
        const string EngineVersion = "1.0";

        string version = EngineVersion;
        public TSimulator Simulator { get; }
        public TFitter Fitter { get; }
        // Data of the plug-ins by plug-in name: the outer XML of each one's data element.
        public Dictionary<string, string> Applications { get; } = new Dictionary<string, string>();

        public TWorkModel() { Simulator = new TSimulator(this); Fitter = new TFitter(this); }

        // True when this engine reads the model's version (same major number).
        public bool IsVersionCompatible(out string version)
        {
            version = this.version;
            return version.Split('.')[0].Trim() == EngineVersion.Split('.')[0];
        }

        public string GetXML(bool indent)
        {
            var root = new XElement("TWorkModel", A("version", version), A("termevent", TermEvent));
            var objects = new XElement("Objects");
            var events = new XElement("Events");
            var notes = new XElement("Notes");
            foreach (TObject obj in Objects.Values)
            {
                var xo = new XElement("Object", A("name", obj.Name), A("type", obj.GetType().Name));
                if (obj.Substance != null) xo.Add(A("substance", obj.Substance.Name ?? ""), A("molweight", obj.Substance.MolWeight));
                if (obj.NoCI) xo.Add(A("noci", true));
                foreach (TSymbol s in obj.Symbols.Values) xo.Add(WriteSymbol(s));
                foreach (var link in obj.Links) xo.Add(new XElement("Link", A("role", link.Key), A("target", link.Value ?? "")));
                objects.Add(xo);
                foreach (TEvent ev in obj.Events)
                {
                    events.Add(new XElement("Event", A("object", obj.Name), A("type", ev.Type), A("eval", ev.Eval), A("tnul", ev.Tnul),
                        A("tdur", ev.Tdur), A("tint", ev.Tint), A("nevt", ev.Nevt), A("tlag", ev.Tlag), A("exclude", ev.Exclude)));
                }
                if (obj.Notes != null) notes.Add(new XElement("Note", A("name", obj.Name), obj.Notes));
            }
            var observations = new XElement("Observations", Variables.Values.SelectMany(v => v.Observations.Select(ob =>
                new XElement("Observation", A("variable", v.FullName), A("tobs", ob.Tobs), A("value", ob.Value), A("exclude", ob.Exclude)))));
            var settings = new XElement("Settings",
                new XElement("Simulator", A("xend", Simulator.Settings.Xend)),
                new XElement("Fitter", A("bayes", Fitter.Settings.Bayes)),
                new XElement("PlotSet", A("cirange", PlotSet.CIRange), A("cibrightness", PlotSet.CIBrightness), A("xgrid", PlotSet.Xgrid),
                             A("ygrid", PlotSet.Ygrid)));
            var apps = new XElement("Applications", Applications.Select(app =>
                new XElement(app.Key, string.IsNullOrEmpty(app.Value) ? null : XElement.Parse(app.Value))));
            root.Add(objects, events, observations, notes, settings, apps);
            return root.ToString(indent ? SaveOptions.None : SaveOptions.DisableFormatting);
        }

        // A model read from its XML; FormatException when it is not one.
        public static TWorkModel CreateFromXMLString(string xml)
        {
            XElement root = XElement.Parse(xml);
            if (root.Name.LocalName != "TWorkModel") throw new FormatException("Not a TWorkModel: <" + root.Name.LocalName + ">");
            var model = new TWorkModel();
            model.version = (string)root.Attribute("version") ?? EngineVersion;
            model.TermEvent = Bool(root, "termevent", false);

            foreach (XElement xo in Children(root, "Objects", "Object"))
            {
                string name = Req(xo, "name"), type = Req(xo, "type");
                TObject obj = model.Objects.TryGetValue(name, out TObject have) && have.GetType().Name == type ? have : TObject.Create(type, name);
                if (obj == null) throw new FormatException("Unknown object type " + type + " of " + name);
                if (obj != have) model.AddObject(obj);
                if (xo.Attribute("substance") != null) obj.Substance = new TSubstance((string)xo.Attribute("substance"), Num(xo, "molweight", 0));
                obj.NoCI = Bool(xo, "noci", false);
                foreach (XElement xs in xo.Elements("Symbol")) ReadSymbol(obj, xs);
                foreach (XElement xl in xo.Elements("Link")) obj.Links[Req(xl, "role")] = (string)xl.Attribute("target");
            }
            foreach (XElement xe in Children(root, "Events", "Event"))
            {
                string name = Req(xe, "object");
                if (!model.Objects.TryGetValue(name, out TObject obj)) throw new FormatException("Event of unknown object " + name);
                TEvent ev = obj.AddEvent(Num(xe, "eval", 0), Num(xe, "tnul", 0), Num(xe, "tdur", 0), Num(xe, "tint", 0),
                                         (int)Num(xe, "nevt", 1), Num(xe, "tlag", 0));
                ev.Type = (EventType)Enum.Parse(typeof(EventType), (string)xe.Attribute("type") ?? "Adm");
                ev.Exclude = Bool(xe, "exclude", false);
            }
            foreach (XElement xb in Children(root, "Observations", "Observation"))
            {
                string name = Req(xb, "variable");
                if (!model.Variables.TryGetValue(name, out TVariable v)) throw new FormatException("Observation of unknown variable " + name);
                v.AddObservation(Num(xb, "tobs", 0), Num(xb, "value", 0), false).Exclude = Bool(xb, "exclude", false);
            }
            foreach (XElement xn in Children(root, "Notes", "Note"))
            {
                if (model.Objects.TryGetValue(Req(xn, "name"), out TObject obj)) obj.Notes = xn.Value;
            }
            XElement e;
            if ((e = root.Element("Settings")?.Element("Simulator")) != null) model.Simulator.Settings.Xend = Num(e, "xend", 0);
            if ((e = root.Element("Settings")?.Element("Fitter")) != null) model.Fitter.Settings.Bayes = Bool(e, "bayes", false);
            if ((e = root.Element("Settings")?.Element("PlotSet")) != null)
            {
                model.PlotSet.CIRange = Num(e, "cirange", model.PlotSet.CIRange);
                model.PlotSet.CIBrightness = Num(e, "cibrightness", model.PlotSet.CIBrightness);
                model.PlotSet.Xgrid = Bool(e, "xgrid", false);
                model.PlotSet.Ygrid = Bool(e, "ygrid", false);
            }
            foreach (XElement xa in root.Element("Applications")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                model.Applications[xa.Name.LocalName] = xa.Elements().FirstOrDefault()?.ToString(SaveOptions.DisableFormatting);
            }
            model.Build();
            return model;
        }

        static XElement WriteSymbol(TSymbol s)
        {
            var x = new XElement("Symbol", A("name", s.Name), A("kind", s.GetType().Name), A("quantity", s.Quantity.Name), A("unit", s.Unit.Name));
            if (!s.Quantity.Units.TryGetValue(s.Unit.Name, out TUnit known) || known.Factor != s.Unit.Factor)
            {
                x.Add(A("factor", s.Unit.Factor));
                if (s.Unit.IsMolar) x.Add(A("molar", true));
            }
            x.Add(A("value", s.Value), A("vini", s.Vini), A("popvalue", s.PopValue));
            if (s.Alias != "") x.Add(A("alias", s.Alias));
            if (s.Label != "") x.Add(A("label", s.Label));
            if (s.Description != null) x.Add(A("description", s.Description));
            if (s.Hidden) x.Add(A("hidden", true));
            if (s is TParameter p) x.Add(A("fitted", p.Fitted), A("bayes", p.Bayes));
            if (s is TVariable v)
            {
                x.Add(A("observed", v.Observed), A("noplot", v.NoPlot), A("color", v.Color), A("axis", v.Axis), A("erra", v.ErrA), A("errb", v.ErrB));
            }
            return x;
        }

        static void ReadSymbol(TObject obj, XElement x)
        {
            string name = Req(x, "name");
            if (!obj.Symbols.TryGetValue(name, out TSymbol s))
            {
                switch ((string)x.Attribute("kind"))
                {
                    case "TParameter": s = new TParameter(name, TQuantity.None); break;
                    case "TVariable": s = new TVariable(name, TQuantity.None); break;
                    case "TIntVariable": s = new TIntVariable(name, TQuantity.None); break;
                    default: s = new TSymbol(name, TQuantity.None); break;
                }
                obj.Add(s);
            }
            if (x.Attribute("quantity") != null) s.Quantity = TQuantity.Find((string)x.Attribute("quantity"));
            string unit = (string)x.Attribute("unit");
            if (unit != null)
            {
                s.Unit = x.Attribute("factor") != null ? new TUnit(unit, Num(x, "factor", 1), Bool(x, "molar", false))
                       : s.Quantity.Units.TryGetValue(unit, out TUnit u) ? u : new TUnit(unit, 1);
            }
            s.Value = Num(x, "value", s.Value);
            s.Vini = Num(x, "vini", s.Vini);
            s.PopValue = Num(x, "popvalue", s.PopValue);
            s.Alias = (string)x.Attribute("alias") ?? s.Alias;
            s.Label = (string)x.Attribute("label") ?? s.Label;
            s.Description = (string)x.Attribute("description") ?? s.Description;
            s.Hidden = Bool(x, "hidden", s.Hidden);
            if (s is TParameter p)
            {
                p.Fitted = Bool(x, "fitted", p.Fitted);
                p.Bayes = Bool(x, "bayes", p.Bayes);
            }
            if (s is TVariable v)
            {
                v.Observed = Bool(x, "observed", v.Observed);
                v.NoPlot = Bool(x, "noplot", v.NoPlot);
                v.Color = (int)Num(x, "color", v.Color);
                v.Axis = (int)Num(x, "axis", v.Axis);
                v.ErrA = Num(x, "erra", v.ErrA);
                v.ErrB = Num(x, "errb", v.ErrB);
            }
        }

        static IEnumerable<XElement> Children(XElement root, string list, string item)
        {
            return root.Element(list)?.Elements(item) ?? Enumerable.Empty<XElement>();
        }

        static string Req(XElement x, string name)
        {
            return (string)x.Attribute(name) ?? throw new FormatException("<" + x.Name.LocalName + "> without " + name);
        }

        // Numbers and booleans are written and read with XmlConvert.
        static XAttribute A(string name, object value) { return new XAttribute(name, value); }

        static double Num(XElement x, string name, double dflt) { return (double?)x.Attribute(name) ?? dflt; }

        static bool Bool(XElement x, string name, bool dflt) { return (bool?)x.Attribute(name) ?? dflt; }
    }
}
