/*
 * Prompts for one non-negative number in a spreadsheet-drawn dialog. Display seeds the input cell
 * with the caller's value, labels the buttons, and shows the dialog. Afterwards it copies the cell
 * back into the ref argument. The OK button and Enter close the dialog only for a double of at
 * least zero, while Cancel closes it at once.
 */
namespace Sysatro.Dorvoza {
    using System;
    using System.Windows.Forms;
    using SpreadsheetGear;
    using SpreadsheetGear.Geometry;
    using SpreadsheetGear.Windows.Forms;
    using SpreadsheetGear.Charts;
    using SpreadsheetGear.Shapes;
    using Sysatro.Dorvoza.MwpLib;
    using Sysatro.Dorvoza.DosLib;

    public partial class InputDialog : GearDialog {

        private IRange txtCaption, txtMessage, txtInput;

        private IShape butOk, butCancel;

        public static DialogResult Display(IWorkbook wb, string text, string caption, ref double value, MessageBoxButtons buttons = MessageBoxButtons.OKCancel) {

            using InputDialog dialog = new InputDialog();
            dialog.view.BackgroundCalculation = false;

            dialog.txtCaption = dialog.view.ActiveWorksheet.Range["txtCaption"];
            dialog.txtMessage = dialog.view.ActiveWorksheet.Range["txtMessage"];
            dialog.txtInput = dialog.view.ActiveWorksheet.Range["txtInput"];
            dialog.butOk = dialog.view.ActiveWorksheet.Shapes["butOk"];
            dialog.butCancel = dialog.view.ActiveWorksheet.Shapes["butCancel"];

            dialog.txtCaption.Value = "    " + caption;
            dialog.txtMessage.Value = text;
            dialog.txtInput.Value = value;

            dialog.butOk.TextFrame.Characters.Text = msgOk;
            dialog.butCancel.TextFrame.Characters.Text = msgCancel;

            dialog.Init(dialog.view, wb);

            dialog.txtInput.Style = dialog.styles["mwpLabel"];
            dialog.txtInput.Style = dialog.styles["mwpInput"];

            // With OK alone, Cancel is hidden and OK moves to Cancel's horizontal position.
            if (buttons == MessageBoxButtons.OK) {
                dialog.butCancel.Visible = false;
                dialog.butOk.Left = dialog.butCancel.Left;
            }

            DialogResult result = dialog.DialogShow(dialog.view);
            // The cell is copied back whichever button closed the dialog, so Cancel also
            // overwrites the caller's value. Anything that is not a double, such as typed text or
            // an empty cell, yields 0.
            if (dialog.txtInput.Value is double) value = (double)dialog.txtInput.Value;
            else value = 0;
            return result;
        }

        public InputDialog() {

            this.InitializeComponent();

        }

        private void view_ShapeAction(object sender, ShapeActionEventArgs e) {

            switch (e.Shape.Name) {
                case "butOk": {
                        // Invalid input resets the cell to 0 and leaves the dialog open: typing -5
                        // and clicking OK shows 0 instead of closing.
                        if (txtInput.Value is double && (double)txtInput.Value >= 0) {
                            DialogResult = DialogResult.OK;
                            Close();
                        }
                        else txtInput.Value = 0;
                        break;
                    }

                case "butCancel": {
                        DialogResult = DialogResult.Cancel;
                        Close();
                        break;
                    }
            }
        }

        private void view_KeyDown(object sender, KeyEventArgs e) {

            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return) {
                // Enter accepts the same values as OK but leaves invalid input in the cell
                // unchanged.
                if (txtInput.Value is double && (double)txtInput.Value >= 0) {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }
    }
}
