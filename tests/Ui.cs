// Runs test code on one long-lived UI thread, as the host runs the plug-in on its WinForms thread, and
// answers modal dialogs: When(...) acts on the next form that opens while the action runs.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MwPharm.Tests
{
    public static class Ui
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static Ui()
        {
            var thread = new Thread(() => { foreach (var a in queue.GetConsumingEnumerable()) a(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Runs the action on the UI thread and rethrows what it threw.</summary>
        public static void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                if (!done.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("UI action did not end");
            }
            if (error != null) throw new Exception("UI action failed: " + error.Message, error);
        }

        /// <summary>Calls answer with the next form that is shown (a modal dialog), from the UI thread.</summary>
        public static IDisposable When<TForm>(Action<TForm> answer) where TForm : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop(); timer.Dispose();
                answer(form);
            };
            timer.Start();
            return timer;
        }

        /// <summary>A left click on the middle of a shape of the view's active sheet, as a user gives it.</summary>
        public static void Click(SpreadsheetGear.Windows.Forms.WorkbookView view, string shape)
        {
            var s = view.ActiveWorksheet.Shapes[shape];
            double x0, y0, scale = 96.0 / 72.0 * view.ActiveWorksheetWindowInfo.Zoom / 100.0;
            view.RangeToLocation(0, 0, out x0, out y0);
            Mouse(view, (int)(x0 + (s.Left + s.Width / 2) * scale), (int)(y0 + (s.Top + s.Height / 2) * scale));
        }

        /// <summary>A left click on the middle of a cell.</summary>
        public static void Click(SpreadsheetGear.Windows.Forms.WorkbookView view, SpreadsheetGear.IRange cell)
        {
            double x1, y1, x2, y2;
            view.RangeToLocation(cell.Row, cell.Column, out x1, out y1);
            view.RangeToLocation(cell.Row + 1, cell.Column + 1, out x2, out y2);
            Mouse(view, (int)((x1 + x2) / 2), (int)((y1 + y2) / 2));
        }

        static void Mouse(Control view, int x, int y)
        {
            var e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            Call(view, "OnMouseDown", e);
            Call(view, "OnMouseUp", e);
        }

        /// <summary>Types the text into the view's selected cell, then presses the key (Enter by default).</summary>
        public static void Type(Control view, string text, Keys key = Keys.Enter)
        {
            foreach (char c in text) Call(view, "OnKeyPress", new KeyPressEventArgs(c));
            Key(view, key);
        }

        public static void Key(Control view, Keys key)
        {
            Call(view, "OnKeyDown", new KeyEventArgs(key));
            Call(view, "OnKeyUp", new KeyEventArgs(key));
        }

        /// <summary>A workbook in the spreadsheet stand-in's text format, written to a temporary file and opened.</summary>
        public static SpreadsheetGear.IWorkbook Workbook(string text)
        {
            var file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, text);
            return SpreadsheetGear.Factory.GetWorkbookSet().Workbooks.Open(file);
        }

        /// <summary>Reads a private or protected field of an object, as a test reaches a form's controls.</summary>
        public static T Field<T>(object obj, string name)
        {
            for (var t = obj.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(obj);
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }

        /// <summary>Calls a protected or private method, as the framework calls a control's On… methods.</summary>
        public static object Call(object obj, string name, params object[] args)
        {
            for (var t = obj.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                if (m != null) return m.Invoke(obj, args);
            }
            throw new MissingMethodException(obj.GetType().Name, name);
        }
    }
}
