namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    partial class LaengeOverlay
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblLaenge = new System.Windows.Forms.Label();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuTopMost = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAutoTopMost = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAutoHide = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAutoCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAutoBeep = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.menuBeenden = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblLaenge
            // 
            this.lblLaenge.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblLaenge.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.lblLaenge.Location = new System.Drawing.Point(0, 0);
            this.lblLaenge.Name = "lblLaenge";
            this.lblLaenge.Size = new System.Drawing.Size(184, 31);
            this.lblLaenge.TabIndex = 0;
            this.lblLaenge.Text = "0.00 m";
            this.lblLaenge.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuTopMost,
            this.menuAutoTopMost,
            this.menuAutoHide,
            this.menuAutoCopy,
            this.menuAutoBeep,
            this.menuSeparator,
            this.menuBeenden});
            this.contextMenu.Name = "contextMenu";
            // 
            // menuTopMost
            // 
            this.menuTopMost.CheckOnClick = true;
            this.menuTopMost.Name = "menuTopMost";
            this.menuTopMost.Text = "Immer im Vordergrund";
            this.menuTopMost.Click += new System.EventHandler(this.menuSetting_Click);
            // 
            // menuAutoTopMost
            // 
            this.menuAutoTopMost.CheckOnClick = true;
            this.menuAutoTopMost.Name = "menuAutoTopMost";
            this.menuAutoTopMost.Text = "Im Vordergrund, solange der Editor aktiv ist";
            this.menuAutoTopMost.Click += new System.EventHandler(this.menuSetting_Click);
            // 
            // menuAutoHide
            // 
            this.menuAutoHide.CheckOnClick = true;
            this.menuAutoHide.Name = "menuAutoHide";
            this.menuAutoHide.Text = "Ausblenden, solange der Editor nicht aktiv ist";
            this.menuAutoHide.Click += new System.EventHandler(this.menuSetting_Click);
            // 
            // menuAutoCopy
            // 
            this.menuAutoCopy.CheckOnClick = true;
            this.menuAutoCopy.Name = "menuAutoCopy";
            this.menuAutoCopy.Text = "Länge in die Zwischenablage kopieren";
            this.menuAutoCopy.Click += new System.EventHandler(this.menuSetting_Click);
            // 
            // menuAutoBeep
            // 
            this.menuAutoBeep.CheckOnClick = true;
            this.menuAutoBeep.Name = "menuAutoBeep";
            this.menuAutoBeep.Text = "Piepen bei jeder Aktualisierung";
            this.menuAutoBeep.Click += new System.EventHandler(this.menuSetting_Click);
            // 
            // menuBeenden
            // 
            this.menuBeenden.Name = "menuBeenden";
            this.menuBeenden.Text = "Beenden";
            this.menuBeenden.Click += new System.EventHandler(this.menuBeenden_Click);
            // 
            // LaengeOverlay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(184, 31);
            this.ContextMenuStrip = this.contextMenu;
            this.Controls.Add(this.lblLaenge);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LaengeOverlay";
            this.ShowInTaskbar = false;
            this.Text = "LaengeOverlay";
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblLaenge;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem menuTopMost;
        private System.Windows.Forms.ToolStripMenuItem menuAutoTopMost;
        private System.Windows.Forms.ToolStripMenuItem menuAutoHide;
        private System.Windows.Forms.ToolStripMenuItem menuAutoCopy;
        private System.Windows.Forms.ToolStripMenuItem menuAutoBeep;
        private System.Windows.Forms.ToolStripSeparator menuSeparator;
        private System.Windows.Forms.ToolStripMenuItem menuBeenden;
    }
}
