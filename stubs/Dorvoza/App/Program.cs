// Stand-in for the host program's entry: shows the main window, which starts the plug-in; an error
// that a handler leaves goes to the status line.
using System;
using System.Windows.Forms;

namespace Sysatro.Dorvoza.App
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            var form = new MainForm();
            Application.ThreadException += (s, e) => form.Manager.DoStatus(e.Exception.Message);
            Application.Run(form);
        }
    }
}
