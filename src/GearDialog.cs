using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza
{
    public class GearDialog : Form
    {
        protected IStyles styles;
        private IRange txtBottom;

        public static string msgOk = "Ok";
        public static string msgCancel = "Cancel";
        public static string msgYes = "Yes";
        public static string msgNo = "No";

        private bool drag; // Set to true when we're dragging the mouse and false when we're not.
        private int x, y; // Holds the X & Y coordinates of the mouse cursor when you first hit the mouse button down to drag.

        /// <summary>
        /// Procedure to setup standard behaviour for dialogs
        /// </summary>
        /// <param name="view">Gear view control</param>
        /// <param name="wb">Workbook shown in the view</param>
        public void Init(WorkbookView view, IWorkbook wb)
        {
            view.BackgroundCalculation = false;
            view.AllowWorkbookDesigner = false;
            view.AllowWorkbookExplorer = false;
            view.AllowRangeExplorer = false;
            view.AllowChartExplorer = false;
            view.AllowShapeExplorer = false;

            styles = wb.Styles;

            view.MouseDown += new MouseEventHandler(this.view_MouseDown);
            view.MouseMove += new MouseEventHandler(this.view_MouseMove);
            view.MouseUp += new MouseEventHandler(this.view_MouseUp);

            view.ShowError += new ShowErrorEventHandler(view_ShowError);
            view.RangeSelectionChanging += new RangeSelectionChangingEventHandler(view_RangeSelectionChanging);

            double Zoom = wb.ActiveWorksheet.WindowInfo.Zoom / 100.0;
            view.ActiveWorksheetWindowInfo.Zoom = (int)(Zoom * 100.0);

            this.Width = (int)(this.Width * Zoom);
            this.Height = (int)(this.Height * Zoom); 

            // Automatically size the window to fit around the range called "txtBottom" 
            txtBottom = view.ActiveWorksheet.Range["txtBottom"];

            double y1, y2;
            System.Drawing.Size wsz;
            double x1;

            view.RangeToLocation(0.0, 0.0, out x1, out y1);
            view.RangeToLocation(txtBottom.Row, 0.0, out x1, out y2);

            wsz = this.ClientSize;
            wsz.Height = (int)(y2 - y1);

            this.ClientSize = wsz;
        }

        public DialogResult DialogShow(WorkbookView view)
        {
            view.ActiveWorksheet.Protect("");
            return this.ShowDialog(); 
        }

        void view_ShowError(object sender, ShowErrorEventArgs e)
        {
            e.Handled = true;
        }

        void view_RangeSelectionChanging(object sender, RangeSelectionChangingEventArgs e)
        {
            Navigation.ValidateRangeChange(sender, e, null);
        }

        private void view_MouseDown(object sender, MouseEventArgs e)
        {
            drag = true;  // Sets the variable drag to true.

            x = Cursor.Position.X - this.Left;
            y = Cursor.Position.Y - this.Top;
        }

        private void view_MouseUp(object sender, MouseEventArgs e)
        {
            drag = false; // Sets the variable drag to false.
        }

        private void view_MouseMove(object sender, MouseEventArgs e)
        {
            if (drag)
            {               
                this.Left = Cursor.Position.X - x;
                this.Top = Cursor.Position.Y - y;
            }
        }

    }
}
