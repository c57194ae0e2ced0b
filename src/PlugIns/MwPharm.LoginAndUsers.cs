/*
 * Part of the MwPharm plug-in: the Login, Users, Help, Info and Error screens and WriteAbout.
 * User levels: 1 read, 2 edit, 3 administer (the Users screen).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region LOGIN
        /// <summary>
        /// Binds the named cells and shapes of the Login and Users sheets to fields, then handles
        /// logging in and out and the upkeep of user rows in the MwpUser table through dbMwPharm.
        /// LoginInit has to run before the other login members, because it loads the settings,
        /// opens the database and binds the controls they use. Login looks up the row that matches
        /// the user name and password, fills ActiveState with that row's ID, record and level, and
        /// then ShowScreens turns the level into sheet visibility. On the Users sheet, ListUsers,
        /// SelectUser, StoreUser and the delete action share userLIST, userID and userREC, and
        /// every completed action reloads the list. WriteAbout and the Help, Info and Error
        /// handlers only bind cells or refresh their sheets.
        /// </summary>
        private void LoginInit()
        {
            txtUserName = wsLogin.Range["txtUserName"];
            txtPassWord = wsLogin.Range["txtPassWord"];
            txtExpDate = wsLogin.Range["txtExpDate"];
            butLogin = wsLogin.Shapes["butLogin"];
            txtLic = wsLogin.Range["txtLic"];
            // The settings must be loaded first, because the database is opened with their Connect
            // value.
            set = new Settings(); set.Load();
            dbMwPharm = new TDatabase(set.Connect);
            // start arguments "/user=<name>" "/pass=<password>" log in on entering
            USER = CheckCommandLine("/user=")?.Substring(6);
            PASS = CheckCommandLine("/pass=")?.Substring(6);
            // Starts in the logged-out state: the button reads msgLogin, the fields are unlocked
            // and only the screens for level 0 remain.
            Logout();
        }
        private bool LoginUpdate()
        {
            UpdateWindow(wsLogin);
            // Puts the cursor in the user-name cell only while nobody is logged in.
            if (ActiveState.userID == 0) txtUserName.Select();
            return true;
        }
        private void LoginAction(IShape shape)
        {
            if (shape.Name != "butLogin") return;
            // The single button toggles. Logging out with it also clears USER and PASS, which
            // Logout by itself leaves set.
            if (ActiveState.userID != 0) { Logout(); USER = PASS = null; } else Login();
        }
        private void LoginChange(IRange range) { }

        /// <summary>Logs in the user of txtUserName with the password typed (kept in the input message).</summary>
        private void Login()
        {
            // The password is read from the cell's input message, not from its value; a null
            // message counts as an empty password.
            string pass = txtPassWord.Validation.InputMessage ?? "";
            TRecord rec = dbMwPharm.Select("MwpUser", new TRecord { { "UserName", txtUserName.Text }, { "PassWord", pass } });
            // Wipes the typed password from both the cell and the message before the result is
            // checked, so it is gone after a failed login too.
            txtPassWord.Value = null; txtPassWord.Validation.InputMessage = "";
            // A hidden user is rejected the same way as an unknown one. The database error text is
            // shown if there is one, otherwise msgLoginError.
            if (rec == null || rec["HideMwpUser"].Convert(0) != 0) {
                MwpMsgBox(dbMwPharm.Error ?? Msg("msgLoginError"), Msg("msgLogin"), MessageBoxButtons.OK);
                return;
            }
            ActiveState.userID = rec["UserID"].Convert(0);
            ActiveState.userREC = rec;
            // ShowScreens uses this level: level 2, for example, shows the patient, status, case
            // and settings sheets but not Users, which needs 3 or more.
            ActiveState.accessLevel = rec["UserLevel"].Convert(0);
            USER = txtUserName.Text; PASS = pass;
            // Runs once ActiveState holds the user and before any screen is shown.
            PatchDatabase();
            ShowScreens();
            butLogin.TextFrame.Characters.Text = Msg("msgLogout");
            txtUserName.Locked = txtPassWord.Locked = true;
            justLoggedIn = true;
            wsPatient.Select(); OnUpdate(null);
        }
        private void Logout()
        {
            ActiveState.Clear(true); ActiveState.accessLevel = 0;
            ShowScreens();
            butLogin.TextFrame.Characters.Text = Msg("msgLogin");
            txtUserName.Locked = txtPassWord.Locked = false;
            txtPassWord.Value = null; txtPassWord.Validation.InputMessage = "";
        }
        /// <summary>Shows the screens the access level allows; the case screens follow the active case (UpdateCaseGUI).</summary>
        private void ShowScreens()
        {
            int level = ActiveState.accessLevel;
            wsPatient.Visible = wsStatus.Visible = wsCase.Visible = wsSettings.Visible =
                level > 0 ? SheetVisibility.Visible : SheetVisibility.Hidden;
            wsUsers.Visible = level >= 3 ? SheetVisibility.Visible : SheetVisibility.Hidden;
            // Only a level of 0 hides the case sheets; at a logged-in level their visibility is
            // left unchanged here.
            if (level == 0) wsHistory.Visible = wsSimulation.Visible = wsFitting.Visible = wsDosing.Visible = SheetVisibility.Hidden;
        }
        #endregion
        #region USERS
        private void UsersInit()
        {
            txtUsrFullName = wsUsers.Range["txtUsrFullName"];
            txtUsrUserName = wsUsers.Range["txtUsrUserName"];
            txtUsrPassWord = wsUsers.Range["txtUsrPassWord"];
            txtUsrUserLevel = wsUsers.Range["txtUsrUserLevel"];
            rngUsrFields = wsUsers.Range["rngUsrFields"];
            butUsrDelete = wsUsers.Shapes["butUsrDelete"];
            butUsrUpdate = wsUsers.Shapes["butUsrUpdate"];
            butUsrInsert = wsUsers.Shapes["butUsrInsert"];
            shpUser = wsUsers.Shapes["lstUser"];
            lstUser = shpUser.ControlFormat;
            // The level cell offers exactly the levels 1, 2 and 3.
            txtUsrUserLevel.AddListbox(new[] { "1", "2", "3" });
            PatchListBox(shpUser);
        }
        private bool UsersUpdate()
        {
            UpdateWindow(wsUsers);
            ListUsers();
            txtUsrFullName.Select();
            return true;
        }
        private void UsersAction(IShape shape)
        {
            switch (shape.Name) {
                case "lstUser": SelectUser(); return;
                case "butUsrInsert": StoreUser(EStoreMode.Insert); break;
                case "butUsrUpdate": StoreUser(EStoreMode.Update); break;
                case "butUsrDelete":
                    // Answering No returns without reloading, so the current selection and fields
                    // stay as they are.
                    if (MwpMsgBox(Msg("msgUsrDelete") + " " + userREC["UserName"] + "?", Msg("msgDatabase"), MessageBoxButtons.YesNo) != DialogResult.Yes) return;
                    // Removes the row by userID instead of setting HideMwpUser. On failure it
                    // returns before reloading the list.
                    if (!dbMwPharm.Delete("MwpUser", new TRecord { { "UserID", userID } })) { MwpMsgBox(dbMwPharm.Error, Msg("msgDbError"), MessageBoxButtons.OK); return; }
                    break;
            }
            // Reloading also clears the fields and the selection after an insert, update or
            // delete.
            ListUsers();
        }
        /// <summary>Lists the users that are not hidden; clears the fields and the selection.</summary>
        private void ListUsers()
        {
            lstUser.RemoveAllItems(); ClearRange(rngUsrFields);
            userID = 0; userREC = null;
            // Only rows with HideMwpUser equal to 0 are fetched, ordered by the lower-cased user
            // name.
            userLIST = dbMwPharm.List("MwpUser", null, "Lower(UserName)", true, 0, null, new TRecord { { "HideMwpUser", 0 } });
            if (userLIST == null) pman.DoStatus(dbMwPharm.Error);
            else foreach (TRecord rec in userLIST) lstUser.AddItem(string.Format("{0}  ({1}, {2})", rec["UserName"], rec["FullName"], rec["UserLevel"]));
            // Delete and Update stay hidden until SelectUser picks a row.
            butUsrDelete.Visible = butUsrUpdate.Visible = false;
        }
        private void SelectUser()
        {
            // A negative ListIndex means nothing is selected.
            if (lstUser.ListIndex < 0) return;
            userREC = userLIST[lstUser.ListIndex];
            userID = userREC["UserID"].Convert(0);
            txtUsrFullName.Value = userREC["FullName"];
            txtUsrUserName.Value = userREC["UserName"];
            txtUsrPassWord.Value = userREC["PassWord"];
            txtUsrUserLevel.Value = userREC["UserLevel"].Convert(0).ToString();
            butUsrDelete.Visible = butUsrUpdate.Visible = true;
        }
        /// <summary>Inserts the user of the fields, or updates the selected one.</summary>
        private void StoreUser(EStoreMode mode)
        {
            int level = txtUsrUserLevel.Value.Convert(0);
            var rec = new TRecord { { "FullName", txtUsrFullName.Text }, { "UserName", txtUsrUserName.Text },
                                    { "PassWord", txtUsrPassWord.Text }, { "UserLevel", level }, { "HideMwpUser", 0 } };
            // An update is keyed on the UserID of the selected row. An insert sends no UserID.
            if (mode == EStoreMode.Update) rec.Add("UserID", userID);
            // A null result from Store means failure, and the database error is shown; ListUsers
            // then runs in UsersAction either way.
            if (dbMwPharm.Store("MwpUser", rec, "UserID", mode) == null) MwpMsgBox(dbMwPharm.Error, Msg("msgDbError"), MessageBoxButtons.OK);
        }
        #endregion
        #region ABOUT, HELP, INFO, ERROR
        /// <summary>The plug-in's name, version, author, date and copyright into the About sheet (runs before wsAbout is bound).</summary>
        private void WriteAbout()
        {
            // The sheet is looked up by its name in the active workbook.
            IWorksheet about = view.ActiveWorkbook.Worksheets["About"];
            about.Range["txtAboutName"].Value = Name;
            about.Range["txtAboutVersion"].Value = Version;
            about.Range["txtAboutAuthor"].Value = Author;
            about.Range["txtAboutDate"].Value = Date;
            about.Range["txtAboutCopyright"].Value = Copyright;
        }
        private void HelpInit() { }
        private bool HelpUpdate() { UpdateWindow(wsHelp); return true; }
        private void InfoInit() { }
        private bool InfoUpdate() { UpdateWindow(wsInfo); return true; }
        /// <summary>
        /// Of the Help, Info and Error screens, only the Error screen binds a cell.
        /// </summary>
        private void ErrorInit() { txtError = wsError.Range["txtError"]; }
        private bool ErrorUpdate() { UpdateWindow(wsError); return true; }
        #endregion
    }
}
