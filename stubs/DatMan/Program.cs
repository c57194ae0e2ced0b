// Stand-in for the external database manager: reads the ODBC connection that the plug-in wrote to
// DatMan.ini (application data folder Sysatro/MwPharm++) and shows it with the row count of each
// table of the MwPharm database.
using System;
using System.Data.Odbc;
using System.IO;
using System.Windows.Forms;

namespace Sysatro.DatMan
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            string ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sysatro", "MwPharm++", "DatMan.ini");
            string connect = File.Exists(ini) ? File.ReadAllText(ini).Trim() : "";
            var list = new ListBox { Dock = DockStyle.Fill };
            try
            {
                using (var conn = new OdbcConnection(connect))
                {
                    conn.Open();
                    foreach (string table in new[] { "Patient", "Drug", "Diagram", "MwpUser", "Model", "Casus" })
                    {
                        using (var comm = new OdbcCommand("SELECT COUNT(*) FROM " + table, conn))
                            list.Items.Add(table + ": " + comm.ExecuteScalar() + " rows");
                    }
                }
            }
            catch (Exception err) { list.Items.Add(err.Message); }
            var form = new Form { Text = "DatMan", Width = 600, Height = 400 };
            form.Controls.Add(list);
            form.Controls.Add(new Label { Text = connect, Dock = DockStyle.Top });
            Application.Run(form);
        }
    }
}
