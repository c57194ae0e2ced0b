// Stand-in for the host's plug-in library (Sysatro.Dorvoza.PluLib): PlugInGear, the base class of a
// plug-in whose screens are the sheets of a workbook in the host's WorkbookView; the host gives it
// view, pman (IPlugManager, the host's plug-in manager), model and form, calls OnInit and OnEnter
// and routes the view's events and the form's keys to the On... handlers. PlugInGear carries the
// generic services the plug-ins call: messages by id (from the plug-in workbook's message sheets),
// folders, window refresh, edit state, clearing fields, list/check-box patching, tooltips, symbol
// descriptions, themes and languages, and plain copy, paste and clear of cells.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModWrk;

namespace Sysatro.Dorvoza.PluLib
{
    /// <summary>Shows a message and returns the button the user chose.</summary>
    public delegate DialogResult MsgBoxProc(string text, string caption, MessageBoxButtons buttons);

    /// <summary>What the host hands a plug-in with OnInit, OnKey, ... (OnKey: the Keys value).</summary>
    public class PlugEventArgs : EventArgs
    {
        public object Data { get; set; }
        public PlugEventArgs(object data = null) { Data = data; }
    }

    /// <summary>The host's on-screen keyboard (pman.Keyboard is null when there is none).</summary>
    public interface IKeyboard
    {
        /// <summary>Shows the keyboard for the active cell of view (always: also when it was closed by the user).</summary>
        void ShowKeyboard(WorkbookView view, bool always);
        void HideKeyboard();
        /// <summary>Moves the keyboard next to the active cell of view.</summary>
        void PositionKeyboard(WorkbookView view);
    }

    /// <summary>The host's plug-in manager, implemented by the host program.</summary>
    public interface IPlugManager
    {
        /// <summary>Shows message (its ToString) on the status line and keeps it as LastStatus; null clears the line.</summary>
        void DoStatus(object message = null);

        /// <summary>Shows percent (0-100) on the progress bar; 0 hides it.</summary>
        void DoProgress(int percent);

        /// <summary>The text last given to DoStatus ("" after a clear).</summary>
        string LastStatus { get; }

        /// <summary>A command to the host: "Start,&lt;path&gt;" opens a file (path relative to the host's
        /// folder when it starts with \) with its program; "Add,&lt;name&gt;,&lt;type&gt;,x,y" adds a model object of
        /// that type at x,y to the diagram; "Link,&lt;from&gt;,&lt;to&gt;" links two objects; "Del,&lt;name&gt;" deletes
        /// one. False when the command failed (the reason goes to the status line).</summary>
        bool DoComm(string command);

        /// <summary>Builds the model from the host's diagram (after DoComm changes) into model (a new
        /// TWorkModel when the objects changed); keep: the model's values, events, observations and
        /// plug-in data are kept. Returns the document "&lt;Dorvoza&gt;&lt;TWorkModel .../&gt;&lt;Diagram .../&gt;&lt;/Dorvoza&gt;".</summary>
        string DoBuild(ref TWorkModel model, bool keep = false);

        /// <summary>Loads a document "&lt;Dorvoza&gt;&lt;TWorkModel/&gt;&lt;Diagram/&gt;&lt;/Dorvoza&gt;" into the host (its diagram)
        /// and model; returns the document as the host holds it.</summary>
        string DoLoad(string xml, ref TWorkModel model);

        /// <summary>The plug-in's data kept in the model (TWorkModel.Applications[name], XmlSerializer);
        /// a new T when the model holds none.</summary>
        T GetData<T>(string name) where T : class, new();

        /// <summary>Keeps the plug-in's data in the model (TWorkModel.Applications[name]).</summary>
        void SetData<T>(string name, T data) where T : class;

        /// <summary>The on-screen keyboard, null when the host has none.</summary>
        IKeyboard Keyboard { get; }
    }

    /// <summary>A colour theme of the host's window.</summary>
    public class Theme
    {
        public string Name { get; }
        public System.Drawing.Color Back { get; }
        public System.Drawing.Color Fore { get; }

        public Theme(string name, System.Drawing.Color back, System.Drawing.Color fore)
        {
            Name = name; Back = back; Fore = fore;
        }

        public static readonly List<Theme> Themes = new List<Theme> {
            new Theme("Default", SystemColors.Control, SystemColors.ControlText),
            new Theme("Light", System.Drawing.Color.White, System.Drawing.Color.Black),
            new Theme("Dark", System.Drawing.Color.FromArgb(45, 45, 48), System.Drawing.Color.WhiteSmoke),
        };

        /// <summary>The theme of that name (any case), else Default.</summary>
        public static Theme Find(string name)
        {
            return Themes.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) ?? Themes[0];
        }
    }

    /// <summary>A check-box shape read and set as a bool (its control value: 1 checked, 0 not).</summary>
    public class ShapeCheckBox
    {
        public IShape Shape { get; }

        public ShapeCheckBox(IShape shape) { Shape = shape; }

        public bool Checked
        {
            get { return Shape.ControlFormat.Value == 1; }
            set { Shape.ControlFormat.Value = value ? 1 : 0; }
        }
    }

    public abstract class PlugInGear
    {
        /// <summary>The host's view of the plug-in's workbook.</summary>
        public WorkbookView view;
        /// <summary>The host's plug-in manager.</summary>
        public IPlugManager pman;
        /// <summary>The model the host works on (a field: DoBuild and DoLoad replace it by ref).</summary>
        public TWorkModel model;
        /// <summary>The host's main window.</summary>
        public Form form;
        /// <summary>Culture of the texts the user types and reads.</summary>
        public CultureInfo cult = CultureInfo.CurrentCulture;
        /// <summary>The theme applied last.</summary>
        public Theme CurrentTheme { get; private set; } = Theme.Themes[0];
        /// <summary>True between BeginEdit and EndEdit (a cell edit of the plug-in is going on).</summary>
        public bool Editing { get; private set; }

        private readonly Dictionary<string, string> messages = new Dictionary<string, string>();
        private IWorksheet messageSheet;

        private static readonly List<WeakReference<PlugInGear>> plugins = new List<WeakReference<PlugInGear>>();

        protected PlugInGear()
        {
            lock (plugins)
            {
                plugins.RemoveAll(w => !w.TryGetTarget(out _));
                plugins.Add(new WeakReference<PlugInGear>(this));
            }
        }

        /// <summary>The plug-in shown in view, or (view null) the one showing workbook, or (both null) the
        /// first one with a view; null when none.</summary>
        internal static PlugInGear Find(WorkbookView view, IWorkbook workbook = null)
        {
            lock (plugins)
            {
                foreach (var w in plugins)
                {
                    if (!w.TryGetTarget(out PlugInGear p) || p.view == null) continue;
                    if (view != null ? p.view == view : workbook == null || p.view.ActiveWorkbook == workbook) return p;
                }
            }
            return null;
        }

        /// <summary>Tells the plug-in that range changed as a user's edit does (its OnRangeChanged).</summary>
        internal void RangeChanged(IRange range)
        {
            OnRangeChanged(view, new RangeChangedEventArgs(range));
        }

        #region identity
        public virtual string Name { get { return ""; } }
        public virtual string Version { get { return ""; } }
        public virtual string Author { get { return ""; } }
        public virtual string Date { get { return ""; } }
        public virtual string Copyright { get { return ""; } }
        #endregion
        #region handlers the host calls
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

        /// <summary>Copies the cells (sender when it is a range, else the view's selection) to the
        /// clipboard as text: cells by tabs, rows by new lines.</summary>
        public virtual void OnCopy(object sender, EventArgs e)
        {
            IRange range = sender as IRange ?? view?.RangeSelection;
            if (range == null) return;
            var text = new StringBuilder();
            for (int r = 0; r < range.RowCount; r++)
            {
                for (int c = 0; c < range.ColumnCount; c++)
                {
                    if (c > 0) text.Append('\t');
                    text.Append(range[r, c].Text);
                }
                text.Append("\r\n");
            }
            Clipboard.SetText(text.ToString());
        }

        /// <summary>Pastes the clipboard's text (tabs and new lines) from the cell sender (a range) or the
        /// view's active cell on: numbers (in cult) as numbers, dates into date and time cells as dates,
        /// the rest as text, an empty item as empty. Locked cells are left as they are. Then the plug-in
        /// hears of the change (OnRangeChanged).</summary>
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
            if (text == "") return null;
            double number;
            DateTime date;
            if (double.TryParse(text, NumberStyles.Float, cult, out number)) return number;
            if ((cell.NumberFormatType == NumberFormatType.Date || cell.NumberFormatType == NumberFormatType.Time
                 || cell.NumberFormatType == NumberFormatType.DateTime)
                && DateTime.TryParse(text, cult, DateTimeStyles.None, out date))
            {
                return cell.NumberFormatType == NumberFormatType.Time ? date.TimeOfDay.TotalDays : date.ToOADate();
            }
            return text;
        }

        /// <summary>Empties the unlocked cells of sender (a range) or of the view's selection, then the
        /// plug-in hears of the change (OnRangeChanged).</summary>
        public virtual void OnClear(object sender, EventArgs e)
        {
            IRange range = sender as IRange ?? view?.RangeSelection;
            if (range == null) return;
            for (int r = 0; r < range.RowCount; r++)
            {
                for (int c = 0; c < range.ColumnCount; c++)
                {
                    if (!range[r, c].Locked) range[r, c].Value = null;
                }
            }
            RangeChanged(range);
        }
        #endregion
        #region messages and languages

        /// <summary>The text of message id; id itself when there is none.</summary>
        public string Msg(string id)
        {
            string text;
            return id != null && messages.TryGetValue(id, out text) ? text : id;
        }

        /// <summary>Reads the messages of a message sheet (_EN2, ...): id in column A, text in column B, from
        /// the first row; rows without id are skipped. The first sheet read is the default language.</summary>
        protected void InitMessagesIDs(IWorksheet sheet)
        {
            if (sheet == null) return;
            if (messageSheet == null) messageSheet = sheet;
            IRange used = sheet.UsedRange;
            int last = used.Row + used.RowCount;
            for (int r = 0; r < last; r++)
            {
                string id = sheet.Cells[r, 0].Text.Trim();
                if (id != "") messages[id] = sheet.Cells[r, 1].Text;
            }
        }

        /// <summary>Switches to language lang (two letters, as in the sheet names): the messages of sheet
        /// _&lt;lang&gt;2 over those of the default sheet (a message it lacks stays in the default language),
        /// and the screen texts of sheet _&lt;lang&gt;1 when the workbook has one: sheet name in column A,
        /// cell address or range name in column B, text in column C.</summary>
        protected void ApplyLanguage(string lang)
        {
            IWorkbook book = messageSheet?.Workbook ?? view?.ActiveWorkbook;
            if (book == null || string.IsNullOrEmpty(lang)) return;
            if (messageSheet != null) InitMessagesIDs(messageSheet);
            IWorksheet texts = FindSheet(book, "_" + lang + "2");
            if (texts != null) InitMessagesIDs(texts);
            IWorksheet screens = FindSheet(book, "_" + lang + "1");
            if (screens == null) return;
            IRange used = screens.UsedRange;
            for (int r = 0; r < used.Row + used.RowCount; r++)
            {
                IWorksheet sheet = FindSheet(book, screens.Cells[r, 0].Text);
                string where = screens.Cells[r, 1].Text.Trim();
                if (sheet == null || where == "") continue;
                try { sheet.Range[where].Value = screens.Cells[r, 2].Text; }
                catch (Exception) { }   // an address or name the sheet does not have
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

        /// <summary>Applies the theme of that name (else Default) to the host's window.</summary>
        protected void ApplyTheme(string name)
        {
            CurrentTheme = Theme.Find(name);
            if (form != null)
            {
                form.BackColor = CurrentTheme.Back;
                form.ForeColor = CurrentTheme.Fore;
            }
        }
        #endregion
        #region folders

        /// <summary>The plug-in's folder (its assembly's; in the host's layout &lt;host&gt;/PlugIns/&lt;Name&gt;).</summary>
        protected string GetPluginPath()
        {
            return Path.GetDirectoryName(GetType().Assembly.Location);
        }

        /// <summary>The user's data folder of the plug-in (application data/Sysatro/Dorvoza/&lt;Name&gt;), made when missing.</summary>
        protected string GetUserDataPath()
        {
            return Folder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sysatro", "Dorvoza", Name);
        }

        /// <summary>The user's documents folder of the plug-in (documents/Dorvoza/&lt;Name&gt;), made when missing.</summary>
        protected string GetUserDocsPath()
        {
            return Folder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dorvoza", Name);
        }

        /// <summary>The data folder of the plug-in shared by all users: &lt;host&gt;/Data/&lt;Name&gt;, made when missing.</summary>
        protected string GetCommonDataPath()
        {
            return Folder(Application.StartupPath, "Data", Name);
        }

        private static string Folder(params string[] parts)
        {
            string path = Path.Combine(parts);
            try { Directory.CreateDirectory(path); } catch (Exception) { }
            return path;
        }
        #endregion
        #region screens

        /// <summary>Shows sheet in the view (when another is shown) and redraws it.</summary>
        protected void UpdateWindow(IWorksheet sheet)
        {
            if (view == null || sheet == null) return;
            if (view.ActiveSheet != sheet) sheet.Select();
            view.Invalidate();
        }

        /// <summary>Empties every cell of range.</summary>
        protected void ClearRange(IRange range)
        {
            if (range == null) return;
            for (int r = 0; r < range.RowCount; r++)
            {
                for (int c = 0; c < range.ColumnCount; c++) range[r, c].Value = null;
            }
        }

        /// <summary>Readies a list-box shape for filling by code: no items, nothing selected.</summary>
        protected void PatchListBox(IShape shape)
        {
            shape?.ControlFormat.RemoveAllItems();
        }

        /// <summary>Readies the check boxes of sheet for ShapeCheckBox: each one's value is 1 (checked) or 0.</summary>
        protected void PatchCheckbox(IWorksheet sheet)
        {
            if (sheet == null) return;
            foreach (IShape shape in sheet.Shapes)
            {
                if (shape.FormControlType == FormControlType.CheckBox && shape.ControlFormat.Value != 1)
                    shape.ControlFormat.Value = 0;
            }
        }

        /// <summary>Shows symbol's description when the cell is selected (the cell's input message).</summary>
        protected void AddTooltip(IRange range, TSymbol symbol)
        {
            if (range == null || symbol == null) return;
            range.Validation.InputMessage = string.IsNullOrEmpty(symbol.Description) ? GetDescription(symbol) : symbol.Description;
        }

        /// <summary>The status-line text of a symbol: "name: description [unit]" (alias as the name when
        /// it has one, no unit when it has none or "-"); "" for null.</summary>
        protected string GetDescription(TSymbol symbol)
        {
            if (symbol == null) return "";
            string text = string.IsNullOrEmpty(symbol.Alias) ? symbol.FullName : symbol.Alias;
            if (!string.IsNullOrEmpty(symbol.Description)) text += ": " + symbol.Description;
            string unit = symbol.Unit?.Name;
            if (!string.IsNullOrEmpty(unit) && unit != "-") text += " [" + unit + "]";
            return text;
        }

        /// <summary>A cell edit of the plug-in begins (Editing).</summary>
        protected void BeginEdit() { Editing = true; }

        /// <summary>The cell edit ends (Editing off).</summary>
        protected void EndEdit() { Editing = false; }
        #endregion
    }
}
