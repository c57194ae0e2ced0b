// P0, P1, P2, P11: the plug-in started by the host stand-in's main form (PlugInTest), driven through the view
// as a user drives it.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza;
using Sysatro.Dorvoza.App;
using Sysatro.Dorvoza.PlugIns;
using Xunit;

namespace MwPharm.Tests
{
    /// <summary>
    /// Each test drives the plug-in on the single UI thread that Ui.Run serves, and Ui.cs turns off
    /// parallel runs, so the tests never overlap on that thread or the view.
    /// </summary>
    public class StartTests : PlugInTest
    {
        [Fact]
        public void P0_host_starts_the_plugin_on_the_Login_sheet()
        {
            Start();
            Assert.Equal("Login", View.ActiveSheet.Name);
            Assert.Equal(SheetVisibility.Hidden, View.ActiveWorkbook.Worksheets["Patient"].Visible);
            Assert.Equal(SheetVisibility.VeryHidden, View.ActiveWorkbook.Worksheets["_EN2"].Visible);
            Assert.Equal("Log in", Field<SpreadsheetGear.Shapes.IShape>("butLogin").TextFrame.Characters.Text);
            // Access level 0 is the value before any login, and it is the same value a logout
            // restores further down.
            Assert.Equal(0, ActiveState.accessLevel);
        }

        [Fact]
        public void P1_administrator_logs_in_and_the_Patient_sheet_opens_the_button_logs_out()
        {
            Start();
            // LogIn returns null on success and the refusal message otherwise; the administrator
            // gets level 3 and the Users sheet becomes visible.
            Assert.Null(LogIn("admin", "admin"));
            Assert.Equal("Patient", View.ActiveSheet.Name);
            Assert.Equal(3, ActiveState.accessLevel);
            Assert.Equal("Log out", Field<SpreadsheetGear.Shapes.IShape>("butLogin").TextFrame.Characters.Text);
            Assert.Equal(SheetVisibility.Visible, View.ActiveWorkbook.Worksheets["Users"].Visible);
            // Ui.Click looks the shape up on the active sheet, so the Login sheet must be shown
            // before butLogin can be clicked while Patient is active.
            Show("Login");
            Ui.Run(() => Ui.Click(View, "butLogin"));
            Assert.Equal(0, ActiveState.accessLevel);
            Assert.Equal(SheetVisibility.Hidden, View.ActiveWorkbook.Worksheets["Patient"].Visible);
        }

        [Fact]
        public void P1_the_host_started_with_user_and_password_logs_in_and_patches_the_database()
        {
            Sql("INSERT INTO Patient (PatNum, PatName) VALUES ('1', 'Doe');"); // PatchDatabase works on a database with patients
            string exe = File.ReadAllText(Path.Combine(plugin, "host.txt")).Trim();
            // The host path comes from host.txt and the host runs under mono with user and
            // password switches, from its own folder so relative paths resolve there.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" /user=admin /pass=admin") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) };
            // MONO_IOMAP=all lets Mono match file paths regardless of case and backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(start))
            {
                string models = "";
                // This polls every 500 ms, up to 120 times (about a minute), until the sorted,
                // pipe-joined model names split into at least two parts. A single name gives one
                // part, so polling continues.
                for (int i = 0; i < 120 && models.Split('|').Length < 2; i++) { System.Threading.Thread.Sleep(500); models = Sql("SELECT group_concat(ModelName, '|') FROM (SELECT ModelName FROM Model ORDER BY 1);"); }
                // The host is killed once polling ends, whether or not both models appeared, and
                // the assertion reports the last read.
                p.Kill();
                // the Patch files' models are imported with their drugs
                Assert.Equal("gentamicin_adult_C1|vancomycin_adult_C1", models);
            }
            Assert.Equal("2", Sql("SELECT count(*) FROM Drug;"));
        }

        [Fact]
        public void P1_a_wrong_password_is_refused_with_a_message_and_stays_masked()
        {
            Start();
            string typed = null;
            Ui.Run(() =>
            {
                Field<IRange>("txtPassWord").Select();
                // Six characters followed by Backspace leave five, which the cell shows as
                // asterisks while its input message keeps the plain text.
                Ui.Type(View, "adminx", Keys.Back);
                // Both values are read inside the UI action and joined, so one assertion checks
                // them together.
                typed = Field<IRange>("txtPassWord").Text + "|" + Field<IRange>("txtPassWord").Validation.InputMessage;
            });
            Assert.Equal("*****|admin", typed);
            Assert.Equal("Unknown user name or wrong password.", LogIn("admin", "secret"));
            Assert.Equal("Login", View.ActiveSheet.Name);
            Assert.Equal(0, ActiveState.accessLevel);
        }

        [Fact]
        public void P2_users_are_added_and_removed_and_a_formula_password_is_refused()
        {
            Start();
            LogIn("admin", "admin");
            Show("Users");
            Ui.Run(() =>
            {
                Field<IRange>("txtUsrFullName").Select();
                // The fields are filled by Enter alone, so the test relies on Enter moving the
                // selection to the next input cell.
                Ui.Type(View, "Jane Doe"); Ui.Type(View, "jane");
                // The view must not enter editing on '=', so a password can't start a formula;
                // this assertion fails inside Run, which rethrows it.
                Ui.Call(View, "OnKeyPress", new KeyPressEventArgs('='));
                Assert.False(View.IsEditing);
                Ui.Type(View, "secret"); Ui.Type(View, "2");
                Ui.Click(View, "butUsrInsert");
            });
            Assert.Equal("Jane Doe|secret|2", Sql("SELECT FullName || '|' || PassWord || '|' || UserLevel FROM MwpUser WHERE UserName = 'jane';"));
            var lst = Field<SpreadsheetGear.Shapes.IControlFormat>("lstUser");
            Assert.Equal(2, lst.ListCount);

            // select jane in the list and delete her, answering Yes
            Ui.Run(() =>
            {
                // After ListIndex is set, OnShapeAction is raised by hand, as a click on the list
                // would, so the plug-in loads the selected entry.
                lst.ListIndex = 1;
                host.Plugin.OnShapeAction(View, new ShapeActionEventArgs(View.ActiveWorksheet.Shapes["lstUser"]));
                Assert.Equal("jane", Field<IRange>("txtUsrUserName").Text);
                // When must be armed before the click because the confirmation dialog is modal and
                // blocks the click until it closes; the 50 ms timer finds it and presses Enter in
                // its view.
                using (Ui.When<MessageDialog>(d => Ui.Key(Ui.Field<WorkbookView>(d, "view"), Keys.Enter)))
                    Ui.Click(View, "butUsrDelete");
            });
            Assert.Equal("0", Sql("SELECT count(*) FROM MwpUser WHERE UserName = 'jane';"));
            Assert.Equal(1, lst.ListCount);
        }

        [Fact]
        public void P11_About_shows_the_plugin_and_opens_its_documents_Help_and_Info_show()
        {
            Start();
            Show("About");
            Assert.Equal("MwPharm", View.ActiveWorksheet.Range["txtAboutName"].Text);
            Ui.Run(() => Ui.Click(View, "butReleaseNotes"));
            // LastStarted holds the path the manager was asked to open.
            Assert.EndsWith(Path.Combine("PlugIns", "MwPharm", "Doc", "History.txt"), host.Manager.LastStarted);
            Assert.True(File.Exists(Path.Combine(plugin, "Doc", "History.txt")));
            Ui.Run(() => Ui.Click(View, "butUserManual"));
            Assert.EndsWith("MwPharm++Manual.pdf", host.Manager.LastStarted);
            Show("Help");
            Show("Info");
            // Showing Help and Info must leave the Error sheet hidden.
            Assert.Equal(SheetVisibility.Hidden, View.ActiveWorkbook.Worksheets["Error"].Visible);
        }
    }
}
