// The plug-in as the host stand-in's main window starts it, against a fresh SQLite database made from
// the shipped DDL with its one administrator: the base of the plug-in's tests, driven through the view.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza;
using Sysatro.Dorvoza.App;
using Sysatro.Dorvoza.PlugIns;
using Xunit;

namespace MwPharm.Tests
{
    public abstract class PlugInTest : IDisposable
    {
        protected static readonly string plugin = Path.GetDirectoryName(typeof(Settings).Assembly.Location);
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "mwp-" + Guid.NewGuid().ToString("N"));
        protected readonly string db;
        protected MainForm host;

        protected PlugInTest()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            db = Path.Combine(Directory.CreateDirectory(dir).FullName, "MwPharm.db");
            string ddl = Path.Combine(plugin, "Export", "DDL-SQLite");
            Assert.Empty(Sql(File.ReadAllText(Path.Combine(ddl, "2-Create.sql")) + File.ReadAllText(Path.Combine(ddl, "4-Index.sql")) +
                "INSERT INTO MwpUser (FullName, UserName, PassWord, UserLevel) VALUES ('Administrator', 'admin', 'admin', 3);"));
            var set = new Settings { Connect = "Driver=SQLite3;Database=" + db };
            Assert.StartsWith(dir, set.FileName);
            set.Save();
        }

        public void Dispose()
        {
            if (host != null) Ui.Run(() => host.Close());
            Directory.Delete(dir, true);
        }

        protected string Sql(string sql)
        {
            var p = Process.Start(new ProcessStartInfo("sqlite3", db) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            byte[] bytes = new System.Text.UTF8Encoding(false).GetBytes(sql); // no byte order mark
            p.StandardInput.BaseStream.Write(bytes, 0, bytes.Length); p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd().Trim() + p.StandardError.ReadToEnd().Trim();
            p.WaitForExit();
            return output;
        }

        protected WorkbookView View => host.View;
        protected T Field<T>(string name) => Ui.Field<T>(host.Plugin, name);

        /// <summary>The host's start: the main form loads the plug-in, OnInit and OnEnter; a message box fails it.</summary>
        protected void Start()
        {
            string box = null;
            Ui.Run(() =>
            {
                using (Ui.When<MessageDialog>(d => { box = Ui.Field<WorkbookView>(d, "view").ActiveWorksheet.Range["txtMessage"].Text; d.Close(); }))
                {
                    host = new MainForm(Path.Combine(plugin, "MwPharm.dll"));
                    host.Show();
                    host.Start();
                }
            });
            Assert.Null(box);
        }

        /// <summary>Types the user name and the password into the Login sheet and presses Enter; the message box's text, if one shows.</summary>
        protected string LogIn(string user, string password)
        {
            string box = null;
            Ui.Run(() =>
            {
                Field<IRange>("txtUserName").Select();
                Ui.Type(View, user, Keys.Down);
                Assert.Equal(Field<IRange>("txtPassWord").Address, View.ActiveCell.Address);
                using (Ui.When<MessageDialog>(d => { box = Ui.Field<WorkbookView>(d, "view").ActiveWorksheet.Range["txtMessage"].Text; Ui.Key(Ui.Field<WorkbookView>(d, "view"), Keys.Enter); }))
                    Ui.Type(View, password, Keys.Enter);
            });
            return box;
        }

        protected void Show(string sheet)
        {
            // a key that the plug-in ignores, after which the host sees the new sheet and has the plug-in update it
            Ui.Run(() => { View.ActiveWorkbook.Worksheets[sheet].Select(); Ui.Key(View, Keys.ShiftKey); });
        }

        static Control[] All(Control c) => c.Controls.Cast<Control>().SelectMany(x => All(x).Concat(new[] { x })).ToArray();

        /// <summary>Answers the next file dialog (Mono's) with the name and the button.</summary>
        protected void Answer(string name, string button)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x != host && x.Modal && !(x is MessageDialog));
                if (f == null) return;
                timer.Dispose();
                All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = name;
                All(f).OfType<Button>().First(b => b.Text == button).PerformClick();
            };
            timer.Start();
        }

        /// <summary>An adult in the database, admin logged in (the Patch files' models looked up in an empty folder), the adult made active.</summary>
        protected void ActivePatient()
        {
            Sql("INSERT INTO Patient (PatNum, PatName, PatDob) VALUES ('1', 'Doe', date('now', '-50 years'));");
            Start();
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir; LogIn("admin", "admin"); Environment.CurrentDirectory = cwd;
            Ui.Run(() =>
            {
                Field<SpreadsheetGear.Shapes.IControlFormat>("lstPatient").ListIndex = 0;
                host.Plugin.OnShapeAction(View, new ShapeActionEventArgs(View.ActiveWorksheet.Shapes["lstPatient"]));
                Ui.Click(View, "butPatActive");
            });
        }

        protected IRange F(string name) => Field<IRange>(name);
        protected void Type(IRange cell, string text) { cell.Select(); Ui.Type(View, text); }

        /// <summary>Clicks the shape; a message box that shows is answered with Enter.</summary>
        protected void Click(string shape)
        {
            using (Ui.When<MessageDialog>(d => Ui.Key(Ui.Field<WorkbookView>(d, "view"), Keys.Enter))) Ui.Click(View, shape);
        }

        /// <summary>Presses the key on the cell; a message box that shows is answered with Enter.</summary>
        protected void Key(IRange cell, Keys key)
        {
            cell.Select();
            using (Ui.When<MessageDialog>(d => Ui.Key(Ui.Field<WorkbookView>(d, "view"), Keys.Enter))) Ui.Key(View, key);
        }

        /// <summary>An adult made active, gentamicin's model imported, a new case loaded: the History sheet.</summary>
        protected void LoadedCase()
        {
            ActivePatient();
            Show("Case");
            string file = Path.Combine(plugin, "Models", "EDX", "MwPharm", "gentamicin_adult_C1.edx");
            Ui.Run(() =>
            {
                Type(F("txtDrugName"), "gentamicin"); Click("butDrugInsert");
                Answer(file, "Open"); Click("butModelImport");
                Click("butCaseInsert");
            });
            Show("History ");
        }
    }
}
