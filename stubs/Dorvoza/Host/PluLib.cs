// Stand-in for the host's plug-in library (Sysatro.Dorvoza.PluLib): PlugInGear, the base class of a
// plug-in whose screens are the sheets of a workbook in the host's WorkbookView, with the generic
// services the plug-ins call; the host's plug-in manager (IPlugManager) and keyboard (IKeyboard).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModWrk;

namespace Sysatro.Dorvoza.PluLib
{
    public delegate DialogResult MsgBoxProc(string text, string caption, MessageBoxButtons buttons);

    // What the host hands OnInit, OnKey (the Keys value), ...
    public class PlugEventArgs : EventArgs
    {
        public object Data { get; set; }
        public PlugEventArgs(object data = null) { Data = data; }
    }

    // The host's on-screen keyboard; always: show it also when the user closed it.
    public interface IKeyboard
    {
        void ShowKeyboard(WorkbookView view, bool always);
        void HideKeyboard();
        void PositionKeyboard(WorkbookView view);
    }

    public interface IPlugManager
    {
        // Shows message on the status line, kept as LastStatus; null clears it.
        void DoStatus(object message = null);

        // Shows percent on the progress bar; 0 hides it.
        void DoProgress(int percent);

        string LastStatus { get; }

        // "Start,<path>" opens a file (\ first: under the host's folder); "Add,<name>,<type>,x,y"
        // adds a model object to the diagram; "Link,<from>,<to>"; "Del,<name>". False when it failed.
        bool DoComm(string command);

        // Builds model from the diagram (keep: values, events, observations and data kept);
        // returns "<Dorvoza><TWorkModel/><Diagram/></Dorvoza>".
        string DoBuild(ref TWorkModel model, bool keep = false);

        // Loads such a document into the diagram and model; returns it as the host holds it.
        string DoLoad(string xml, ref TWorkModel model);

        // The plug-in's data in TWorkModel.Applications[name] (XmlSerializer); a new T when none.
        T GetData<T>(string name) where T : class, new();

        void SetData<T>(string name, T data) where T : class;

        // Null when the host has no on-screen keyboard.
        IKeyboard Keyboard { get; }
    }

    // A colour theme of the host's window (the plug-in only names the type; see ApplyTheme).
    public class Theme { }

    // A check-box shape as a bool (its control value: 1 checked, 0 not).
    public class ShapeCheckBox
    {
        private readonly IShape shape;

        public ShapeCheckBox(IShape shape) { this.shape = shape; }

        public bool Checked
        {
            get { return shape.ControlFormat.Value == 1; }
            set { shape.ControlFormat.Value = value ? 1 : 0; }
        }
    }

    public abstract class PlugInGear
    {
        public WorkbookView view;
        public IPlugManager pman;
        // A field: DoBuild and DoLoad replace it by ref.
        public TWorkModel model;
        public Form form;
        // Culture of the texts the user types and reads.
        public CultureInfo cult = CultureInfo.CurrentCulture;
        // True between BeginEdit and EndEdit.
        public bool Editing { get; private set; }

        private readonly Dictionary<string, string> messages = new Dictionary<string, string>();
        private IWorksheet messageSheet;

        private static readonly List<WeakReference<PlugInGear>> plugins = new List<WeakReference<PlugInGear>>();

        protected PlugInGear()
        {
            plugins.RemoveAll(w => !w.TryGetTarget(out _));
            plugins.Add(new WeakReference<PlugInGear>(this));
        }

        // The plug-in shown in view, else (view null) the one showing workbook (null: any).
        internal static PlugInGear Find(WorkbookView view, IWorkbook workbook = null)
        {
            foreach (var w in plugins)
            {
                if (w.TryGetTarget(out PlugInGear p) && p.view != null
                    && (view != null ? p.view == view : workbook == null || p.view.ActiveWorkbook == workbook)) return p;
            }
            return null;
        }

        // Tells the plug-in of a change as a user's edit does.
        internal void RangeChanged(IRange range) { OnRangeChanged(view, new RangeChangedEventArgs(range)); }

        public virtual string Name { get { return ""; } }
        public virtual string Version { get { return ""; } }
        public virtual string Author { get { return ""; } }
        public virtual string Date { get { return ""; } }
        public virtual string Copyright { get { return ""; } }
        public virtual void OnInit(PlugEventArgs e) { }
        public virtual void OnEnter(PlugEventArgs e) { }
        public virtual void OnExit(PlugEventArgs e) { }
        public virtual void OnUpdate(PlugEventArgs e) { }
        public virtual void OnKey(PlugEventArgs e) { }
        public virtual void OnShapeAction(object sender, ShapeActionEventArgs e) { }
        public virtual void OnClick(object sender, EventArgs e) { }
        public virtual void OnRangeChanged(object sender, RangeChangedEventArgs e) { }
        public virtual bool OnRangeSelectionChanging(object sender, RangeSelectionChangingEventArgs e) { return false; }
        public virtual void OnRangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e) { }
        public virtual void OnScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e) { }
        public virtual void OnMouseUp(object sender, MouseEventArgs e) { }
        public virtual void OnMouseMove(object sender, MouseEventArgs e) { }
        public virtual void OnKeyUp(object sender, KeyEventArgs e) { }
        public virtual void OnKeyDown(object sender, KeyEventArgs e) { }
        public virtual void OnKeyPress(object sender, KeyPressEventArgs e) { }
        public virtual void OnCellBeginEdit(object sender, CellBeginEditEventArgs e) { }
        public virtual void OnCellEndEdit(object sender, CellEndEditEventArgs e) { }

        // Copies the cells (sender when a range, else the selection) to the clipboard as text
        // (cells by tabs, rows by lines).
        public virtual void OnCopy(object sender, EventArgs e)
        {
            IRange range = sender as IRange ?? view?.RangeSelection;
            if (range == null) return;
            Clipboard.SetText(string.Concat(Enumerable.Range(0, range.RowCount).Select(r =>
                string.Join("\t", Enumerable.Range(0, range.ColumnCount).Select(c => range[r, c].Text)) + "\r\n")));
        }

        // Pastes the clipboard's text into the unlocked cells from sender (a range) or the active
        // cell on: numbers (in cult) as numbers, dates into date/time cells as dates, else text.
        public virtual void OnPaste(object sender, EventArgs e)
        {
            IRange at = (sender as IRange)?[0, 0] ?? view?.ActiveCell;
            if (at == null || !Clipboard.ContainsText()) return;
            string[] rows = Clipboard.GetText().Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            int columns = 1;
            for (int r = 0; r < rows.Length; r++)
            {
                string[] items = rows[r].Split('\t');
                columns = Math.Max(columns, items.Length);
                for (int c = 0; c < items.Length; c++)
                {
                    IRange cell = at.Offset(r, c);
                    if (!cell.Locked) cell.Value = CellValue(cell, items[c]);
                }
            }
            RangeChanged(at.Worksheet.Cells[at.Row, at.Column, at.Row + rows.Length - 1, at.Column + columns - 1]);
        }

        private object CellValue(IRange cell, string text)
        {
            text = text.Trim();
            NumberFormatType type = cell.NumberFormatType;
            if (text == "") return null;
            if (double.TryParse(text, NumberStyles.Float, cult, out double number)) return number;
            if ((type == NumberFormatType.Date || type == NumberFormatType.Time || type == NumberFormatType.DateTime)
                && DateTime.TryParse(text, cult, DateTimeStyles.None, out DateTime date))
            {
                return type == NumberFormatType.Time ? date.TimeOfDay.TotalDays : date.ToOADate();
            }
            return text;
        }

        // Empties the unlocked cells of sender (a range) or of the selection.
        public virtual void OnClear(object sender, EventArgs e)
        {
            IRange range = sender as IRange ?? view?.RangeSelection;
            if (range == null) return;
            foreach (IRange cell in RangeEx.Each(range))
            {
                if (!cell.Locked) cell.Value = null;
            }
            RangeChanged(range);
        }

        // The text of message id; id itself when there is none.
        public string Msg(string id) { return id != null && messages.TryGetValue(id, out string text) ? text : id; }

        // Reads a message sheet (_EN2, ...): id in column A, text in B. The first one read is the default.
        protected void InitMessagesIDs(IWorksheet sheet)
        {
            if (sheet == null) return;
            if (messageSheet == null) messageSheet = sheet;
            for (int r = 0, last = sheet.UsedRange.Row + sheet.UsedRange.RowCount; r < last; r++)
            {
                string id = sheet.Cells[r, 0].Text.Trim();
                if (id != "") messages[id] = sheet.Cells[r, 1].Text;
            }
        }

        // Switches to language lang: the messages of sheet _<lang>2 over the default ones, and the
        // screen texts of sheet _<lang>1 (sheet in column A, address or name in B, text in C).
        protected void ApplyLanguage(string lang)
        {
            IWorkbook book = messageSheet?.Workbook ?? view?.ActiveWorkbook;
            if (book == null || string.IsNullOrEmpty(lang)) return;
            if (messageSheet != null) InitMessagesIDs(messageSheet);
            IWorksheet texts = FindSheet(book, "_" + lang + "2");
            if (texts != null) InitMessagesIDs(texts);
            IWorksheet screens = FindSheet(book, "_" + lang + "1");
            if (screens == null) return;
            for (int r = 0, last = screens.UsedRange.Row + screens.UsedRange.RowCount; r < last; r++)
            {
                IWorksheet sheet = FindSheet(book, screens.Cells[r, 0].Text);
                string where = screens.Cells[r, 1].Text.Trim();
                if (sheet == null || where == "") continue;
                try { sheet.Range[where].Value = screens.Cells[r, 2].Text; } catch (Exception) { }   // not on the sheet
            }
        }

        private static IWorksheet FindSheet(IWorkbook book, string name)
        {
            foreach (IWorksheet sheet in book.Worksheets)
            {
                if (string.Equals(sheet.Name.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase)) return sheet;
            }
            return null;
        }

        // Colours the host's window: theme Light, Dark (any case), else Default.
        protected void ApplyTheme(string name)
        {
            if (form == null) return;
            switch (name?.ToLowerInvariant())
            {
                case "light": form.BackColor = System.Drawing.Color.White; form.ForeColor = System.Drawing.Color.Black; break;
                case "dark": form.BackColor = System.Drawing.Color.FromArgb(45, 45, 48); form.ForeColor = System.Drawing.Color.WhiteSmoke; break;
                default: form.BackColor = SystemColors.Control; form.ForeColor = SystemColors.ControlText; break;
            }
        }

        protected string GetPluginPath() { return Path.GetDirectoryName(GetType().Assembly.Location); }

        // The folders below are made when missing.
        protected string GetUserDataPath()
        {
            return Folder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sysatro", "Dorvoza", Name);
        }

        protected string GetUserDocsPath()
        {
            return Folder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dorvoza", Name);
        }

        protected string GetCommonDataPath() { return Folder(Application.StartupPath, "Data", Name); }

        private static string Folder(params string[] parts)
        {
            string path = Path.Combine(parts);
            try { Directory.CreateDirectory(path); } catch (Exception) { }
            return path;
        }

        // Shows sheet in the view and redraws it.
        protected void UpdateWindow(IWorksheet sheet)
        {
            if (view == null || sheet == null) return;
            if (view.ActiveSheet != sheet) sheet.Select();
            view.Invalidate();
        }

        protected void ClearRange(IRange range)
        {
            if (range == null) return;
            foreach (IRange cell in RangeEx.Each(range)) cell.Value = null;
        }

        // Readies a list-box shape for filling by code.
        protected void PatchListBox(IShape shape) { shape?.ControlFormat.RemoveAllItems(); }

        // Readies the check boxes of sheet for ShapeCheckBox: each one's value 1 or 0.
        protected void PatchCheckbox(IWorksheet sheet)
        {
            if (sheet == null) return;
            foreach (IShape shape in sheet.Shapes)
            {
                if (shape.FormControlType == FormControlType.CheckBox && shape.ControlFormat.Value != 1)
                    shape.ControlFormat.Value = 0;
            }
        }

        // Shows symbol's description as the cell's input message.
        protected void AddTooltip(IRange range, TSymbol symbol)
        {
            if (range == null || symbol == null) return;
            range.Validation.InputMessage = string.IsNullOrEmpty(symbol.Description) ? GetDescription(symbol) : symbol.Description;
        }

        // "alias or name: description [unit]"; "" for null.
        protected string GetDescription(TSymbol symbol)
        {
            if (symbol == null) return "";
            string text = string.IsNullOrEmpty(symbol.Alias) ? symbol.FullName : symbol.Alias;
            if (!string.IsNullOrEmpty(symbol.Description)) text += ": " + symbol.Description;
            string unit = symbol.Unit?.Name;
            if (!string.IsNullOrEmpty(unit) && unit != "-") text += " [" + unit + "]";
            return text;
        }

        protected void BeginEdit() { Editing = true; }
        protected void EndEdit() { Editing = false; }
    }
}
