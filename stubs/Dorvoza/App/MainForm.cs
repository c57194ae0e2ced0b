// Stand-in for the host program's main window: a WorkbookView over a status line and progress bar; it
// loads the plug-in (Start), gives it view, pman, model and form, and routes the view's events and the
// window's keys to the plug-in's On... methods; OnUpdate follows a change of the active sheet.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.App
{
    public class MainForm : Form
    {
        readonly string path;
        ISheet sheet;

        public WorkbookView View { get; }
        public PlugInGear Plugin { get; private set; }
        public PlugManager Manager { get; }

        // plugin: the plug-in's dll, relative to the host's folder or absolute.
        public MainForm(string plugin = @"PlugIns\MwPharm\MwPharm.dll")
        {
            path = Path.Combine(Application.StartupPath, plugin.Replace('\\', Path.DirectorySeparatorChar));
            Text = "Dorvoza";
            Size = new Size(1200, 800);
            KeyPreview = true;
            var label = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            var bar = new ToolStripProgressBar { Visible = false };
            var strip = new StatusStrip();
            strip.Items.AddRange(new ToolStripItem[] { label, bar });
            View = new WorkbookView { Dock = DockStyle.Fill };
            Controls.Add(View);
            Controls.Add(strip);
            Manager = new PlugManager(label, bar);
        }

        // Loads the plug-in, routes the events to it, then OnInit and OnEnter; once (showing calls it too).
        public void Start()
        {
            if (Plugin != null) return;
            Type type = Assembly.LoadFrom(path).GetTypes().First(t => t.IsSubclassOf(typeof(PlugInGear)) && !t.IsAbstract);
            Plugin = (PlugInGear)Activator.CreateInstance(type);
            Plugin.view = View;
            Plugin.pman = Manager;
            Plugin.model = new TWorkModel();
            Plugin.form = this;
            Manager.Plugin = Plugin;
            Route(Plugin);
            Plugin.OnInit(new PlugEventArgs());
            Plugin.OnEnter(null);
            sheet = View.ActiveSheet;
        }

        void Route(PlugInGear p)
        {
            View.ShapeAction += (s, e) => Do(() => p.OnShapeAction(s, e));
            View.RangeChanged += (s, e) => Do(() => p.OnRangeChanged(s, e));
            View.RangeSelectionChanging += (s, e) => Do(() => p.OnRangeSelectionChanging(s, e));
            View.RangeSelectionChanged += (s, e) => Do(() => p.OnRangeSelectionChanged(s, e));
            View.ScrollPositionChanged += (s, e) => Do(() => p.OnScrollPositionChanged(s, e));
            View.CellBeginEdit += (s, e) => Do(() => p.OnCellBeginEdit(s, e));
            View.CellEndEdit += (s, e) => Do(() => p.OnCellEndEdit(s, e));
            View.KeyDown += (s, e) => Do(() => p.OnKeyDown(s, e));
            View.KeyUp += (s, e) => Do(() => p.OnKeyUp(s, e));
            View.KeyPress += (s, e) => Do(() => p.OnKeyPress(s, e));
            View.MouseUp += (s, e) => Do(() => p.OnMouseUp(s, e));
            View.MouseMove += (s, e) => Do(() => p.OnMouseMove(s, e));
            View.MouseClick += (s, e) => Do(() => p.OnClick(s, e));
            View.ShowError += (s, e) => { e.Handled = true; Manager.DoStatus(e.Message); };
            View.ContextMenuStrip = new ContextMenuStrip();
            View.ContextMenuStrip.Items.Add("Copy", null, (s, e) => Do(() => p.OnCopy(View, e)));
            View.ContextMenuStrip.Items.Add("Paste", null, (s, e) => Do(() => p.OnPaste(View, e)));
            View.ContextMenuStrip.Items.Add("Clear", null, (s, e) => Do(() => p.OnClear(View, e)));
        }

        // Runs a handler of the plug-in; when it changed the active sheet, the host has the plug-in update
        // (with event arguments, as the host's own update after the events it processed).
        void Do(Action handler)
        {
            handler();
            if (Plugin == null || View.ActiveSheet == sheet) return;
            sheet = View.ActiveSheet;
            Plugin.OnUpdate(new PlugEventArgs());
            sheet = View.ActiveSheet;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (Plugin != null) Do(() => Plugin.OnKey(new PlugEventArgs(keyData)));
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            Plugin?.OnExit(null);
            base.OnFormClosing(e);
        }
    }
}
