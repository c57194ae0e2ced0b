namespace Sysatro.Dorvoza {

    partial class MessageDialog {

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageDialog));
            this.border = new System.Windows.Forms.Panel();
            this.view = new SpreadsheetGear.Windows.Forms.WorkbookView();
            this.border.SuspendLayout();
            this.SuspendLayout();
            // 
            // border
            // 
            this.border.BackColor = System.Drawing.Color.Blue;
            this.border.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.border.Controls.Add(this.view);
            this.border.Dock = System.Windows.Forms.DockStyle.Fill;
            this.border.Location = new System.Drawing.Point(0, 0);
            this.border.Name = "border";
            this.border.Padding = new System.Windows.Forms.Padding(2);
            this.border.Size = new System.Drawing.Size(395, 141);
            this.border.TabIndex = 1;
            // 
            // view
            // 
            this.view.Dock = System.Windows.Forms.DockStyle.Fill;
            this.view.FormulaBar = null;
            this.view.Location = new System.Drawing.Point(2, 2);
            this.view.Name = "view";
            this.view.Size = new System.Drawing.Size(389, 135);
            this.view.TabIndex = 1;
            this.view.WorkbookSetState = resources.GetString("view.WorkbookSetState");
            this.view.ShapeAction += new SpreadsheetGear.Windows.Forms.ShapeActionEventHandler(this.view_ShapeAction);
            this.view.KeyDown += new System.Windows.Forms.KeyEventHandler(this.view_KeyDown);
            // 
            // MessageDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 141);
            this.ControlBox = false;
            this.Controls.Add(this.border);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MessageDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MessageDialog";
            this.border.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel border;
        private SpreadsheetGear.Windows.Forms.WorkbookView view;
    }
}
