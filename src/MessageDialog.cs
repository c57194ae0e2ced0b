/*
 * Shows a modal message box drawn inside a spreadsheet view. Display creates the dialog, writes
 * the caption and message into named cells, and calls Init. It then relabels or hides up to three
 * button shapes and records which DialogResult each shape returns for the requested button set.
 * Clicking a shape copies its stored result to the form and closes it, while Enter picks Yes or OK
 * by reading the button labels.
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

    public partial class MessageDialog : GearDialog {

        private IRange txtCaption, txtMessage;

        /// <summary>
        /// The buttons fill from the right: but3 is always shown, but2 joins it for two-button
        /// sets, and but1 appears only for YesNoCancel.
        /// </summary>
        private IShape butB1, butB2, butB3;

        /// <summary>
        /// Result returned by each shape; a shape that Display does not assign keeps
        /// DialogResult.None.
        /// </summary>
        private DialogResult resB1, resB2, resB3;

        public static DialogResult Display(IWorkbook wb, string text, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK) {

            MessageDialog dialog = new MessageDialog();
            dialog.view.BackgroundCalculation = false;

            dialog.txtCaption = dialog.view.ActiveWorksheet.Range["txtCaption"];
            dialog.txtMessage = dialog.view.ActiveWorksheet.Range["txtMessage"];
            dialog.butB1 = dialog.view.ActiveWorksheet.Shapes["but1"];
            dialog.butB2 = dialog.view.ActiveWorksheet.Shapes["but2"];
            dialog.butB3 = dialog.view.ActiveWorksheet.Shapes["but3"];

            dialog.txtCaption.Value = "    " + caption;
            dialog.txtMessage.Value = text;

            dialog.Init(dialog.view, wb);

            // Only OK, OKCancel, YesNo and YesNoCancel are handled; any other button set matches
            // no branch, so all three shapes keep their sheet labels and each returns None.
            if (buttons == MessageBoxButtons.OK) {
                dialog.butB1.Visible = false;
                dialog.butB2.Visible = false;
                dialog.butB3.TextFrame.Characters.Text = msgOk;
                dialog.resB3 = DialogResult.OK;
            }

            if (buttons == MessageBoxButtons.OKCancel) {
                dialog.butB1.Visible = false;
                dialog.butB2.TextFrame.Characters.Text = msgOk;
                dialog.butB3.TextFrame.Characters.Text = msgCancel;
                dialog.resB2 = DialogResult.OK;
                dialog.resB3 = DialogResult.Cancel;
            }

            if (buttons == MessageBoxButtons.YesNo) {
                dialog.butB1.Visible = false;
                dialog.butB2.TextFrame.Characters.Text = msgYes;
                dialog.butB3.TextFrame.Characters.Text = msgNo;
                dialog.resB2 = DialogResult.Yes;
                dialog.resB3 = DialogResult.No;
            }

            if (buttons == MessageBoxButtons.YesNoCancel) {
                dialog.butB1.TextFrame.Characters.Text = msgYes;
                dialog.butB2.TextFrame.Characters.Text = msgNo;
                dialog.butB3.TextFrame.Characters.Text = msgCancel;
                dialog.resB1 = DialogResult.Yes;
                dialog.resB2 = DialogResult.No;
                dialog.resB3 = DialogResult.Cancel;
            }

            return dialog.DialogShow(dialog.view);
        }

        public MessageDialog() {

            this.InitializeComponent();

        }

        /// <summary>
        /// Shape names here must match the names looked up in Display; clicks on any other shape in
        /// the sheet are ignored.
        /// </summary>
        private void view_ShapeAction(object sender, ShapeActionEventArgs e) {

            switch (e.Shape.Name) {
                case "but1": {
                        DialogResult = resB1;
                        Close();
                        break;
                    }

                case "but2": {
                        DialogResult = resB2;
                        Close();
                        break;
                    }

                case "but3": {
                        DialogResult = resB3;
                        Close();
                        break;
                    }
            }
        }

        /// <summary>
        /// Enter is resolved from the labels, with Yes checked before OK. YesNo and YesNoCancel
        /// therefore return Yes, and OK and OKCancel return OK; in any other case Enter does
        /// nothing.
        /// </summary>
        private void view_KeyDown(object sender, KeyEventArgs e) {

            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return) {
                if (butB1.TextFrame.Characters.Text.Contains(msgYes) || butB2.TextFrame.Characters.Text.Contains(msgYes) || butB3.TextFrame.Characters.Text.Contains(msgYes)) {
                    DialogResult = DialogResult.Yes;
                    Close();
                    return;

                }

                if (butB1.TextFrame.Characters.Text.Contains(msgOk)|| butB2.TextFrame.Characters.Text.Contains(msgOk) || butB3.TextFrame.Characters.Text.Contains(msgOk)) {
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }
            }
        }

    }
}
