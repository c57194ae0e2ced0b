// Stand-in for the host program's plug-in manager: the status line and progress bar, the commands a
// plug-in sends (DoComm), the model built from and loaded with its diagram, and the plug-in's data kept
// in the model's Applications.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.App
{
    public class PlugManager : IPlugManager
    {
        readonly ToolStripStatusLabel status;
        readonly ToolStripProgressBar progress;
        // The host's diagram: <Object name type x y/> and <Link from to/> besides what DoLoad brought.
        XElement diagram = new XElement("Diagram");

        public PlugManager(ToolStripStatusLabel status, ToolStripProgressBar progress)
        {
            this.status = status;
            this.progress = progress;
        }

        // The plug-in whose model the commands work on.
        public PlugInGear Plugin { get; set; }
        public string LastStatus { get; private set; }
        // The last path given to "Start" (there may be no program here to open it).
        public string LastStarted { get; private set; }
        public IKeyboard Keyboard => null;

        TWorkModel Model => Plugin?.model;

        public void DoStatus(object message = null)
        {
            LastStatus = message?.ToString();
            status.Text = LastStatus ?? "";
            status.Owner?.Refresh();
        }

        // Below 0: busy without a known end.
        public void DoProgress(int percent)
        {
            progress.Visible = percent != 0;
            progress.Style = percent < 0 ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            if (percent > 0) progress.Value = Math.Min(100, percent);
            progress.Owner?.Refresh();
        }

        public bool DoComm(string command)
        {
            string[] a = command.Split(',');
            try
            {
                switch (a[0])
                {
                    case "Start":
                        string path = command.Substring(6).Replace('\\', Path.DirectorySeparatorChar);
                        if (command[6] == '\\') path = Application.StartupPath + path;
                        LastStarted = path;
                        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                        return true;
                    case "Add":
                        TObject obj = TObject.Create(a[2], a[1]) ?? (a[2].EndsWith("P") ? TObject.Create(a[2].Remove(a[2].Length - 1), a[1]) : null);
                        if (obj == null) throw new ArgumentException("Unknown object type " + a[2]);
                        Model.AddObject(obj);
                        diagram.Add(new XElement("Object", new XAttribute("name", a[1]), new XAttribute("type", a[2]),
                                                 new XAttribute("x", a[3]), new XAttribute("y", a[4])));
                        return true;
                    case "Link":
                        // the target takes the source's concentration as its variable M
                        Model.Objects[a[2]].Links["M"] = a[1] + ".C";
                        diagram.Add(new XElement("Link", new XAttribute("from", a[1]), new XAttribute("to", a[2])));
                        return true;
                    case "Del":
                        diagram.Elements().Where(x => (string)x.Attribute("name") == a[1] || (string)x.Attribute("from") == a[1]
                                                      || (string)x.Attribute("to") == a[1]).Remove();
                        return Model.RemoveObject(a[1]);
                }
                throw new ArgumentException("Unknown command " + command);
            }
            catch (Exception e)
            {
                DoStatus(e.Message);
                return false;
            }
        }

        // This engine keeps everything in the model, so keep changes nothing.
        public string DoBuild(ref TWorkModel model, bool keep = false)
        {
            model.Build();
            return Document(model);
        }

        public string DoLoad(string xml, ref TWorkModel model)
        {
            XElement doc = XElement.Parse(xml);
            model = TWorkModel.CreateFromXMLString(doc.Element("TWorkModel").ToString());
            diagram = doc.Element("Diagram") ?? new XElement("Diagram");
            return Document(model);
        }

        string Document(TWorkModel model)
        {
            return "<Dorvoza>" + model.GetXML(false) + diagram.ToString(SaveOptions.DisableFormatting) + "</Dorvoza>";
        }

        public T GetData<T>(string name) where T : class, new()
        {
            if (!Model.Applications.TryGetValue(name, out string xml) || string.IsNullOrEmpty(xml)) return new T();
            using (var reader = new StringReader(xml)) return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public void SetData<T>(string name, T data) where T : class
        {
            var text = new StringBuilder();
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new XmlSerializer(typeof(T)).Serialize(writer, data, ns);
            Model.Applications[name] = text.ToString();
        }
    }
}
