// Stand-in for the host engine's working model (Sysatro.Dorvoza.ModWrk.TWorkModel): a TModel with
// its simulator and fitter, the plug-ins' data (Applications) and its own XML round trip
// (CreateFromXMLString / GetXML). The XML, all numbers invariant and in standard units:
//   <TWorkModel version="1.0" termevent="false">
//     <Objects>
//       <Object name="C01" type="TCompartment" substance="gentamicin" molweight="477.6" noci="false">
//         <Symbol name="V" kind="TParameter" quantity="Volume" unit="L" value="20" vini="20"
//                 popvalue="20" popsdev="5" fitted="true" bayes="true" alias="" label="" description=""
//                 hidden="false" observed="false" noplot="false" color="0" axis="0" erra="0" errb="0" />
//         <Link role="M" target="C01.C" />
//       </Object>
//     </Objects>
//     <Events><Event object="IV" type="Adm" eval="80" tnul="0" tdur="0.5" tint="8" nevt="3" tlag="0" exclude="false" /></Events>
//     <Observations><Observation variable="C01.C" tobs="1" value="5.2" exclude="false" /></Observations>
//     <Notes><Note name="PK">@AGE:18-999</Note></Notes>
//     <Settings><Simulator xend="48" /><Fitter bayes="true" /><PlotSet cirange="95" cibrightness="0.5" xgrid="false" ygrid="false" /></Settings>
//     <Applications><MwPharm><MwpData>...</MwpData></MwPharm></Applications>
//   </TWorkModel>
// A symbol's attributes are optional (defaults: the object kind's symbol, value 0, kind TSymbol for a
// new one); a symbol the object kind creates keeps its class. Object notes are kept under Notes.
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
        /// <summary>Version of the XML format this engine writes and reads.</summary>
        public const string EngineVersion = "1.0";

        /// <summary>Version the model was written with.</summary>
        public string Version { get; set; } = EngineVersion;
        public TSimulator Simulator { get; }
        public TFitter Fitter { get; }
        /// <summary>Data of the plug-ins by plug-in name: the outer XML of each one's data element.</summary>
        public Dictionary<string, string> Applications { get; } = new Dictionary<string, string>();

        public TWorkModel()
        {
            Simulator = new TSimulator(this);
            Fitter = new TFitter(this);
        }

        /// <summary>True when this engine reads the model's version (same major number); version names it.</summary>
        public bool IsVersionCompatible(out string version)
        {
            version = Version;
            return Major(Version) == Major(EngineVersion);
        }

        static string Major(string version)
        {
            return (version ?? "").Split('.')[0].Trim();
        }

        #region XML

        /// <summary>The model written as XML (see the top of this file); indent for readable lines.</summary>
        public string GetXML(bool indent)
        {
            var root = new XElement("TWorkModel", new XAttribute("version", Version ?? EngineVersion),
                                    new XAttribute("termevent", TermEvent));
            var objects = new XElement("Objects");
            var events = new XElement("Events");
            var observations = new XElement("Observations");
            var notes = new XElement("Notes");
            foreach (TObject obj in Objects.Values)
            {
                var xo = new XElement("Object", new XAttribute("name", obj.Name), new XAttribute("type", obj.GetType().Name));
                if (obj.Substance != null)
                {
                    xo.Add(new XAttribute("substance", obj.Substance.Name ?? ""), new XAttribute("molweight", Num(obj.Substance.MolWeight)));
                }
                if (obj.NoCI) xo.Add(new XAttribute("noci", true));
                foreach (TSymbol s in obj.Symbols.Values) xo.Add(WriteSymbol(s));
                foreach (var link in obj.Links) xo.Add(new XElement("Link", new XAttribute("role", link.Key), new XAttribute("target", link.Value ?? "")));
                objects.Add(xo);

                foreach (TEvent ev in obj.Events)
                {
                    events.Add(new XElement("Event", new XAttribute("object", obj.Name), new XAttribute("type", ev.Type),
                        new XAttribute("eval", Num(ev.Eval)), new XAttribute("tnul", Num(ev.Tnul)), new XAttribute("tdur", Num(ev.Tdur)),
                        new XAttribute("tint", Num(ev.Tint)), new XAttribute("nevt", ev.Nevt), new XAttribute("tlag", Num(ev.Tlag)),
                        new XAttribute("exclude", ev.Exclude)));
                }
                if (obj.Notes != null) notes.Add(new XElement("Note", new XAttribute("name", obj.Name), obj.Notes));
            }
            foreach (TVariable v in Variables.Values)
            {
                foreach (TObservation ob in v.Observations)
                {
                    observations.Add(new XElement("Observation", new XAttribute("variable", v.FullName), new XAttribute("tobs", Num(ob.Tobs)),
                        new XAttribute("value", Num(ob.Value)), new XAttribute("exclude", ob.Exclude)));
                }
            }
            var settings = new XElement("Settings",
                new XElement("Simulator", new XAttribute("xend", Num(Simulator.Settings.Xend))),
                new XElement("Fitter", new XAttribute("bayes", Fitter.Settings.Bayes)),
                new XElement("PlotSet", new XAttribute("cirange", Num(PlotSet.CIRange)), new XAttribute("cibrightness", Num(PlotSet.CIBrightness)),
                                        new XAttribute("xgrid", PlotSet.Xgrid), new XAttribute("ygrid", PlotSet.Ygrid)));
            var apps = new XElement("Applications");
            foreach (var app in Applications)
            {
                var xa = new XElement(app.Key);
                if (!string.IsNullOrEmpty(app.Value)) xa.Add(XElement.Parse(app.Value));
                apps.Add(xa);
            }
            root.Add(objects, events, observations, notes, settings, apps);
            return root.ToString(indent ? SaveOptions.None : SaveOptions.DisableFormatting);
        }

        /// <summary>A model read from its XML (see the top of this file); FormatException when it is not one.</summary>
        public static TWorkModel CreateFromXMLString(string xml)
        {
            XElement root = XElement.Parse(xml);
            if (root.Name.LocalName != "TWorkModel") throw new FormatException("Not a TWorkModel: <" + root.Name.LocalName + ">");
            var model = new TWorkModel();
            model.Version = (string)root.Attribute("version") ?? EngineVersion;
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
            XElement settings = root.Element("Settings");
            if (settings != null)
            {
                XElement e;
                if ((e = settings.Element("Simulator")) != null) model.Simulator.Settings.Xend = Num(e, "xend", 0);
                if ((e = settings.Element("Fitter")) != null) model.Fitter.Settings.Bayes = Bool(e, "bayes", false);
                if ((e = settings.Element("PlotSet")) != null)
                {
                    model.PlotSet.CIRange = Num(e, "cirange", model.PlotSet.CIRange);
                    model.PlotSet.CIBrightness = Num(e, "cibrightness", model.PlotSet.CIBrightness);
                    model.PlotSet.Xgrid = Bool(e, "xgrid", false);
                    model.PlotSet.Ygrid = Bool(e, "ygrid", false);
                }
            }
            XElement apps = root.Element("Applications");
            if (apps != null)
            {
                foreach (XElement xa in apps.Elements())
                {
                    XElement data = xa.Elements().FirstOrDefault();
                    model.Applications[xa.Name.LocalName] = data?.ToString(SaveOptions.DisableFormatting);
                }
            }
            model.Build();
            return model;
        }

        static XElement WriteSymbol(TSymbol s)
        {
            var x = new XElement("Symbol", new XAttribute("name", s.Name), new XAttribute("kind", s.GetType().Name),
                                 new XAttribute("quantity", s.Quantity.Name), new XAttribute("unit", s.Unit.Name));
            if (!s.Quantity.Units.ContainsKey(s.Unit.Name) || s.Quantity.Units[s.Unit.Name].Factor != s.Unit.Factor)
            {
                x.Add(new XAttribute("factor", Num(s.Unit.Factor)));
                if (s.Unit.IsMolar) x.Add(new XAttribute("molar", true));
            }
            x.Add(new XAttribute("value", Num(s.Value)), new XAttribute("vini", Num(s.Vini)),
                  new XAttribute("popvalue", Num(s.PopValue)), new XAttribute("popsdev", Num(s.PopSdev)));
            if (s.Alias != "") x.Add(new XAttribute("alias", s.Alias));
            if (s.Label != "") x.Add(new XAttribute("label", s.Label));
            if (s.Description != null) x.Add(new XAttribute("description", s.Description));
            if (s.Hidden) x.Add(new XAttribute("hidden", true));
            if (s is TParameter p)
            {
                x.Add(new XAttribute("fitted", p.Fitted), new XAttribute("bayes", p.Bayes));
            }
            if (s is TVariable v)
            {
                x.Add(new XAttribute("observed", v.Observed), new XAttribute("noplot", v.NoPlot), new XAttribute("color", v.Color),
                      new XAttribute("axis", v.Axis), new XAttribute("erra", Num(v.ErrA)), new XAttribute("errb", Num(v.ErrB)));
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
                    case "TParameter": s = new TParameter(); break;
                    case "TVariable": s = new TVariable(); break;
                    case "TIntVariable": s = new TIntVariable(); break;
                    default: s = new TSymbol(); break;
                }
                s.Name = name;
                obj.Add(s);
            }
            if (x.Attribute("quantity") != null) s.Quantity = TQuantity.Find((string)x.Attribute("quantity"));
            string unit = (string)x.Attribute("unit");
            if (unit != null)
            {
                if (x.Attribute("factor") != null) s.Unit = new TUnit(unit, Num(x, "factor", 1), Bool(x, "molar", false));
                else s.Unit = s.Quantity.Units.TryGetValue(unit, out TUnit u) ? u : new TUnit(unit, 1);
            }
            s.Value = Num(x, "value", s.Value);
            s.Vini = Num(x, "vini", s.Vini);
            s.PopValue = Num(x, "popvalue", s.PopValue);
            s.PopSdev = Num(x, "popsdev", s.PopSdev);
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
            XElement e = root.Element(list);
            return e == null ? Enumerable.Empty<XElement>() : e.Elements(item);
        }

        static string Req(XElement x, string name)
        {
            string value = (string)x.Attribute(name);
            if (value == null) throw new FormatException("<" + x.Name.LocalName + "> without " + name);
            return value;
        }

        static string Num(double value) { return XmlConvert.ToString(value); }

        static double Num(XElement x, string name, double dflt)
        {
            string value = (string)x.Attribute(name);
            return value == null ? dflt : XmlConvert.ToDouble(value);
        }

        static bool Bool(XElement x, string name, bool dflt)
        {
            string value = (string)x.Attribute(name);
            return value == null ? dflt : XmlConvert.ToBoolean(value.ToLowerInvariant());
        }

        #endregion
    }
}
