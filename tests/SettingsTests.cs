// P10, P12: settings, database tools, print and report.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.PlugIns;
using Sysatro.Dorvoza.PluLib;
using Xunit;

namespace MwPharm.Tests;

/// <summary>
/// Each test gets the base class's fresh database and settings folder, then drives the Settings
/// sheet or a separately started host.
/// </summary>
public class SettingsTests : PlugInTest
{
    static void Sleep(int ms) => System.Threading.Thread.Sleep(ms);
    /// <summary>
    /// The output is trimmed. ReadToEnd returns only when the tool closes its output, so no
    /// explicit wait is needed.
    /// </summary>
    static string Run(string tool, string args) =>
        Process.Start(new ProcessStartInfo(tool, args) { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd().Trim();
    /// <summary>
    /// Reads a public property by reflection, for the view's tab entries whose type is not named
    /// here.
    /// </summary>
    static object Get(object o, string p) => o.GetType().GetProperty(p).GetValue(o);
    string Text(params string[] path) => File.ReadAllText(Path.Combine(path));
    IRange Cell(string name) => Field<IRange>(name);
    /// <summary>
    /// The settings the base constructor saved are loaded and ScreensDir is pointed at the test
    /// folder, so print files land where the tests look for them; the host then starts, logs admin
    /// in and opens the Settings tab.
    /// </summary>
    void Open() { var s = new Settings(); s.Load(); s.ScreensDir = dir; s.Save(); Start(); LogIn("admin", "admin"); Click(Tab("Settings")); }
    /// <summary>
    /// Sends a space key press to the cell through the view's handler; in these tests a space steps
    /// a choice cell on, e.g. txtTheme pressed twice ends on Dark.
    /// </summary>
    void Space(string name) => Ui.Run(() => { Cell(name).Select(); Ui.Call(View, "OnKeyPress", new KeyPressEventArgs(' ')); });

    // A click on a sheet's tab lets the host update it, as a user's does.
    PointF Tab(string sheet) => ((System.Collections.IEnumerable)Ui.Call(View, "Tabs")).Cast<object>().Where(x => ((ISheet)Get(x, "Key")).Name == sheet)
        .Select(x => (RectangleF)Get(x, "Value")).Select(r => new PointF(r.X + r.Width / 2, r.Y + r.Height / 2)).First();
    /// <summary>
    /// A left press and release at the same point, sent through the view's protected handlers as a
    /// real click would be.
    /// </summary>
    void Click(PointF at) => Ui.Run(() => { var e = new MouseEventArgs(MouseButtons.Left, 1, (int)at.X, (int)at.Y, 0); Ui.Call(View, "OnMouseDown", e); Ui.Call(View, "OnMouseUp", e); });

    // Acts on the next form but the host's (a common dialog, a message box).
    IDisposable When(Action<Form> answer)
    {
        // The timer ticks on the UI thread every 50 ms. It is returned as IDisposable, so a using
        // block stops it if no form shows.
        var t = new Timer { Interval = 50, Enabled = true };
        // The timer is disposed before answer runs, so the answer acts on one form only once. Any
        // visible form other than the host matches, message boxes included.
        t.Tick += (s, e) => { var f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x != host); if (f != null) { t.Dispose(); answer(f); } };
        return t;
    }
    /// <summary>
    /// Every descendant control, each listed before its own children.
    /// </summary>
    static System.Collections.Generic.IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => All(x).Prepend(x));
    IDisposable Answer(string file, string button) => When(f =>
    {
        // The first editable (DropDown) combo box is taken to be the dialog's file name box.
        All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
        All(f).OfType<Button>().First(b => b.Text == button).PerformClick();
    });

    // The host run from its layout (HOME in dir), clicked (xdotool) where ours has the Settings tab and buttons.
    Process Host(params string[] buttons)
    {
        // The plug-in is first run in-process only to measure where the Settings tab and the named
        // buttons lie.
        Open();
        var at = new[] { Tab("Settings") }.ToList();
        Ui.Run(() =>
        {
            // The pixel position of cell A1 in the view; shape positions, which are in points, are
            // added to it.
            View.RangeToLocation(0, 0, out double x, out double y);
            // Points × 4/3 gives pixels at 96 DPI; a shape with Left 30 and Width 60 centres at 60
            // pt, which is x + 80 px.
            at.AddRange(buttons.Select(b => View.ActiveWorksheet.Shapes[b]).Select(s => new PointF((float)(x + (s.Left + s.Width / 2) * 4 / 3), (float)(y + (s.Top + s.Height / 2) * 4 / 3))));
            // Hiding the in-process host leaves only the external host's window to receive the
            // clicks.
            host.Hide();
        });
        // host.txt in the plug-in folder holds the path of the host executable.
        string exe = Text(plugin, "host.txt").Trim();
        // HOME is set to the test folder, so the external host reads its layout and writes its
        // files there; the admin user name and password go in on the command line.
        var p = Process.Start(new ProcessStartInfo("env", $"HOME={dir} MONO_IOMAP=all mono \"{exe}\" /user=admin /pass=admin") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) });
        // --sync waits until a visible window whose name matches appears, and prints its id.
        string win = Run("xdotool", "search --sync --onlyvisible --name ^Dorvoza$");
        Sleep(5000);
        // Each click is relative to the host window, with a pause after it for the host to react.
        foreach (var a in at) { Run("xdotool", $"mousemove --window {win} {a.X:0} {a.Y:0} click 1"); Sleep(2000); }
        return p;
    }

    [Fact]
    public void P10_settings_changed_on_the_sheet_are_there_after_a_restart()
    {
        Open();
        Ui.Run(() => { Cell("txtParamErr").Select(); Ui.Type(View, "12"); });
        Space("txtTheme"); Space("txtTheme");
        // host is cleared so that Dispose does not close the already closed form again if Start
        // fails.
        Ui.Run(() => host.Close()); host = null;
        // The restart reads the values back from the settings file the sheet saved.
        Start();
        Assert.Equal("12|Dark", Cell("txtParamErr").Text + "|" + Cell("txtTheme").Text);
    }

    [Fact]
    public void P10_drug_names_round_trip_through_a_text_file()
    {
        Sql("INSERT INTO Drug (DrugName, ATCode) VALUES ('amikacin', 'J01');");
        Open();
        string file = Path.Combine(dir, "names.txt");
        // The save dialog is answered with the file before the click, because the click does not
        // return while the dialog is open.
        Ui.Run(() => { using (Answer(file, "Save")) Ui.Click(View, "butSetExport"); });
        // The export is a header line followed by one tab-separated line per drug. The local name
        // comes out equal to the drug name, and the empty description leaves a trailing tab.
        Assert.Equal("DrugNameLOC\tDrugName\tATCode\tDrugDesc|amikacin\tamikacin\tJ01\t", string.Join("|", File.ReadAllLines(file)));
        // Header-less import lines: the first gives amikacin a local name, and the second adds a
        // drug that is not yet in the table, with a description.
        File.WriteAllLines(file, new[] { "Amikacine\tamikacin\tJ01", "Netilmicine\tnetilmicin\tJ02\tnew" });
        Ui.Run(() => { using (Answer(file, "Open")) Ui.Click(View, "butSetImport"); });
        // sqlite3's default output separates columns with | and rows with newlines, and a NULL
        // shows as nothing.
        Assert.Equal("Amikacine|J01|\nNetilmicine|J02|new", Sql("SELECT DrugNameLOC, ATCode, DrugDesc FROM Drug ORDER BY 1;"));
    }

    [Fact]
    public void P10_a_dump_writes_table_and_DDL_files_and_the_database_manager_starts()
    {
        // The Export folder lies under HOME, which Host sets to the test folder.
        string export = Path.Combine(dir, "Dorvoza", "MwPharm", "Export"), child = "", cmd = "";
        using (var p = Host("butSetDump", "butSetDatMan"))
        {
            // Polls for up to 40 × 0.5 s = 20 s for a child process of the host, which the
            // database manager button should start.
            for (int i = 0; i < 40 && child == ""; i++) { Sleep(500); child = Run("pgrep", "-P " + p.Id); }
            // /proc/<pid>/cmdline holds the child's command line with NUL-separated arguments; the
            // child is then killed so it does not outlive the test.
            if (child != "") { cmd = Text("/proc", child, "cmdline"); Run("kill", child); }
            p.Kill();
        }
        Assert.Contains("INSERT INTO MwpUser(UserID,FullName,UserName,PassWord,UserLevel,HideMwpUser) VALUES(1,'Admin", Text(export, "5E-MwpUser.sql"));
        // The dump's DDL file is a byte-for-byte copy of the shipped one.
        Assert.Equal(Text(plugin, "Export", "DDL-SQLite", "2-Create.sql"), Text(export, "2-Create.sql"));
        Assert.Contains("DatMan.exe", cmd);
        // The database manager receives the test database's connection string through its ini
        // file.
        Assert.Equal("Driver=SQLite3;Database=" + db, Text(dir, "Sysatro", "MwPharm++", "DatMan.ini"));
        // Only the weight is given; the other columns of the row take their defaults.
        Sql("INSERT INTO Patient (PatNum, PatName, Bw) VALUES ('1', 'Doe', 80.5);");
        Directory.CreateDirectory(Path.Combine(Field<string>("DocPath"), "Export")); // as butSetDump does
        Ui.Run(() => // numbers are written in SQL's form whatever the culture
        {
            var thread = System.Threading.Thread.CurrentThread;
            var culture = thread.CurrentCulture;
            // nl-NL writes decimals with a comma, so a culture-dependent dump would write 80,5.
            thread.CurrentCulture = new CultureInfo("nl-NL");
            // The second argument becomes the file name's prefix, giving 5B-Patient.sql. The
            // thread's culture is restored in finally, so later code on the UI thread is
            // unaffected.
            try { Assert.True((bool)Ui.Call(host.Plugin, "DumpDB3", "Patient", "5B-")); } finally { thread.CurrentCulture = culture; }
        });
        // 80.5 is written with a point despite the Dutch culture.
        Assert.Contains(",80.5,175,80,100,40,0.8,0);", Text(Field<string>("DocPath"), "Export", "5B-Patient.sql"));
    }

    [Fact]
    public void P12_PrintScreen_gives_a_PNG_with_Shift_a_PDF_and_the_report_button_a_PDF()
    {
        Open();
        Ui.Run(() => { View.Focus(); host.Plugin.OnKey(new PlugEventArgs(Keys.Control | Keys.P)); });
        // Ctrl+P alone gives the first numbered PNG in ScreensDir.
        Assert.True(File.Exists(Path.Combine(dir, "PRINT-000001.png")));
        string box = null; // nothing here opens a PDF: a box says so
        Sleep(600);
        // Ctrl+Shift+P writes a PDF named after the active sheet instead.
        Ui.Run(() => { using (When(f => { box = f.Text; f.Close(); })) host.Plugin.OnKey(new PlugEventArgs(Keys.Control | Keys.Shift | Keys.P)); });
        Assert.Contains("Pages:           1", Run("pdfinfo", Path.Combine(dir, "Settings.pdf")));
        Click(Tab("Patient"));
        Ui.Run(() => { using (When(f => { box += f.Text; f.Close(); })) Ui.Click(View, "butPatReport"); });
        // box joins both titles: MessageDialog from the screen PDF, then Report Error from the
        // report.
        Assert.Equal("MessageDialogReport Error", box);
        // The report's footer carries the file name and the page count.
        Assert.Contains("Report.pdf   Page 1 of 1", Run("pdftotext", "-layout " + Path.Combine(dir, "Report.pdf") + " -"));
    }

    [Fact]
    public void P10_presets_give_their_header_and_dialysis_modes_change_the_case_model()
    {
        Open();
        // Each space steps to the next preset, and the header text must then begin with that
        // preset's text.
        foreach (string text in new[] { "SET NAMES", "SET IDENTITY_INSERT {0} ON;", "BEGIN" }) { Space("txtPreset"); Assert.StartsWith(text, Cell("txtHeader").Text); }

        Assert.True(Cell("txtHDmode").EntireRow.Hidden); // no case
        // A minimal model for the dialysis modes: one compartment holding amikacin and a reference
        // R01 whose maximum is 50.
        var model = host.Plugin.model;
        model.AddObject(new TCompartment("C01") { Substance = new TSubstance("amikacin", 585) });
        var R01 = new TReference("R01"); R01.Max.Value = 50;
        model.AddObject(R01);
        // caseID is static, so it is reset in finally to keep later tests from seeing a case.
        ActiveState.caseID = 1;
        try
        {
            // Leaving the tab and coming back makes the host update the Settings sheet, which now
            // shows the dialysis rows.
            Click(Tab("Patient")); Click(Tab("Settings"));
            Assert.False(Cell("txtHDmode").EntireRow.Hidden);
            Space("txtHDmode"); Space("txtCDmode"); Space("txtCDmode"); // empty, None, On
            Assert.Equal("C01.C", model.FindObject<THemoDialysis>("HD").Links["M"]);
            // 2 % of R01's maximum of 50 is 1.0.
            Assert.Equal(1.0, model.FindObject<THemoDialysis>("HD").Symbols["OnOff2"].Value); // on/off level at 2 % of R01's maximum
            Assert.NotNull(model.FindObject<TCRRT>("CD"));
            Space("txtPDmode");
            // Peritoneal dialysis takes its substance from the compartment.
            Assert.Equal("amikacin", model.FindObject<TPeriDialysis>("PD").Substance.Name);
            Space("txtPDmode");
            Ui.Run(() => { Cell("txtPDVol").Select(); Ui.Type(View, "2"); });
            // The volume typed on the sheet reaches the model's peritoneal dialysis object.
            Assert.Equal(2.0, model.FindObject<TIPeriDialysis>("PD").Volume.UnitValue);
            Space("txtPDmode"); Space("txtHDmode");
            // Stepping each mode once more turns it off and removes its object from the model.
            Assert.Null(model.FindObject<TObject>("PD") ?? model.FindObject<TObject>("HD"));
            Assert.Equal("NoneNone", Cell("txtPDmode").Text + Cell("txtHDmode").Text);
        }
        finally { ActiveState.caseID = 0; }
    }
}
