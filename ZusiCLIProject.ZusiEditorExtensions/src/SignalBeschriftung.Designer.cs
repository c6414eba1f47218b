namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    partial class SignalBeschriftung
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignalBeschriftung));
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblAssistent = new System.Windows.Forms.Label();
            this.txtAssistent = new System.Windows.Forms.TextBox();
            this.btnWeiter = new System.Windows.Forms.Button();
            this.btnEnde = new System.Windows.Forms.Button();
            this.chbGenerateOwnFile = new System.Windows.Forms.CheckBox();
            this.txtGenerateOwnFile = new System.Windows.Forms.TextBox();
            this.rbSizeKlein = new System.Windows.Forms.RadioButton();
            this.rbSizeMittel = new System.Windows.Forms.RadioButton();
            this.rbSizeGross = new System.Windows.Forms.RadioButton();
            this.lblDestPath = new System.Windows.Forms.Label();
            this.txtDestPath = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(12, 15);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(89, 13);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Tafelbeschriftung";
            // 
            // txtName
            // 
            this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtName.Location = new System.Drawing.Point(107, 12);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(314, 20);
            this.txtName.TabIndex = 1;
            this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            // 
            // lblAssistent
            // 
            this.lblAssistent.AutoSize = true;
            this.lblAssistent.Location = new System.Drawing.Point(12, 110);
            this.lblAssistent.Name = "lblAssistent";
            this.lblAssistent.Size = new System.Drawing.Size(94, 13);
            this.lblAssistent.TabIndex = 2;
            this.lblAssistent.Text = "Assistentenaufrufe";
            // 
            // txtAssistent
            // 
            this.txtAssistent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAssistent.Location = new System.Drawing.Point(12, 126);
            this.txtAssistent.Multiline = true;
            this.txtAssistent.Name = "txtAssistent";
            this.txtAssistent.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtAssistent.Size = new System.Drawing.Size(409, 90);
            this.txtAssistent.TabIndex = 10;
            // 
            // btnWeiter
            // 
            this.btnWeiter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnWeiter.Location = new System.Drawing.Point(346, 222);
            this.btnWeiter.Name = "btnWeiter";
            this.btnWeiter.Size = new System.Drawing.Size(75, 23);
            this.btnWeiter.TabIndex = 12;
            this.btnWeiter.Text = "Weiter >>";
            this.btnWeiter.UseVisualStyleBackColor = true;
            this.btnWeiter.Click += new System.EventHandler(this.btnWeiter_Click);
            // 
            // btnEnde
            // 
            this.btnEnde.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEnde.Location = new System.Drawing.Point(265, 222);
            this.btnEnde.Name = "btnEnde";
            this.btnEnde.Size = new System.Drawing.Size(75, 23);
            this.btnEnde.TabIndex = 11;
            this.btnEnde.Text = "Ende";
            this.btnEnde.UseVisualStyleBackColor = true;
            this.btnEnde.Click += new System.EventHandler(this.btnEnde_Click);
            // 
            // chbGenerateOwnFile
            // 
            this.chbGenerateOwnFile.AutoSize = true;
            this.chbGenerateOwnFile.Location = new System.Drawing.Point(15, 40);
            this.chbGenerateOwnFile.Name = "chbGenerateOwnFile";
            this.chbGenerateOwnFile.Size = new System.Drawing.Size(140, 17);
            this.chbGenerateOwnFile.TabIndex = 5;
            this.chbGenerateOwnFile.Text = "Eigene Datei generieren";
            this.chbGenerateOwnFile.UseVisualStyleBackColor = true;
            this.chbGenerateOwnFile.CheckedChanged += new System.EventHandler(this.chbGenerateOwnFile_CheckedChanged);
            // 
            // txtGenerateOwnFile
            // 
            this.txtGenerateOwnFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtGenerateOwnFile.Location = new System.Drawing.Point(189, 38);
            this.txtGenerateOwnFile.Multiline = true;
            this.txtGenerateOwnFile.Name = "txtGenerateOwnFile";
            this.txtGenerateOwnFile.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtGenerateOwnFile.Size = new System.Drawing.Size(232, 43);
            this.txtGenerateOwnFile.TabIndex = 6;
            this.txtGenerateOwnFile.TextChanged += new System.EventHandler(this.txtGenerateOwnFile_TextChanged);
            // 
            // rbSizeKlein
            // 
            this.rbSizeKlein.AutoSize = true;
            this.rbSizeKlein.Location = new System.Drawing.Point(125, 64);
            this.rbSizeKlein.Name = "rbSizeKlein";
            this.rbSizeKlein.Size = new System.Drawing.Size(48, 17);
            this.rbSizeKlein.TabIndex = 7;
            this.rbSizeKlein.Text = "Klein";
            this.rbSizeKlein.UseVisualStyleBackColor = true;
            this.rbSizeKlein.CheckedChanged += new System.EventHandler(this.rbSizeKlein_CheckedChanged);
            // 
            // rbSizeMittel
            // 
            this.rbSizeMittel.AutoSize = true;
            this.rbSizeMittel.Location = new System.Drawing.Point(69, 64);
            this.rbSizeMittel.Name = "rbSizeMittel";
            this.rbSizeMittel.Size = new System.Drawing.Size(50, 17);
            this.rbSizeMittel.TabIndex = 7;
            this.rbSizeMittel.Text = "Mittel";
            this.rbSizeMittel.UseVisualStyleBackColor = true;
            this.rbSizeMittel.CheckedChanged += new System.EventHandler(this.rbSizeMittel_CheckedChanged);
            // 
            // rbSizeGross
            // 
            this.rbSizeGross.AutoSize = true;
            this.rbSizeGross.Checked = true;
            this.rbSizeGross.Location = new System.Drawing.Point(15, 64);
            this.rbSizeGross.Name = "rbSizeGross";
            this.rbSizeGross.Size = new System.Drawing.Size(48, 17);
            this.rbSizeGross.TabIndex = 7;
            this.rbSizeGross.TabStop = true;
            this.rbSizeGross.Text = "Groß";
            this.rbSizeGross.UseVisualStyleBackColor = true;
            this.rbSizeGross.CheckedChanged += new System.EventHandler(this.rbSizeGross_CheckedChanged);
            // 
            // lblDestPath
            // 
            this.lblDestPath.AutoSize = true;
            this.lblDestPath.Location = new System.Drawing.Point(12, 90);
            this.lblDestPath.Name = "lblDestPath";
            this.lblDestPath.Size = new System.Drawing.Size(48, 13);
            this.lblDestPath.TabIndex = 8;
            this.lblDestPath.Text = "Zielpfad:";
            // 
            // txtDestPath
            // 
            this.txtDestPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDestPath.Location = new System.Drawing.Point(66, 87);
            this.txtDestPath.Name = "txtDestPath";
            this.txtDestPath.Size = new System.Drawing.Size(355, 20);
            this.txtDestPath.TabIndex = 9;
            this.txtDestPath.Text = "Signals\\Deutschland\\Signalbeschriftung\\Beschriftungen";
            // 
            // SignalBeschriftung
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(433, 257);
            this.Controls.Add(this.txtDestPath);
            this.Controls.Add(this.lblDestPath);
            this.Controls.Add(this.rbSizeGross);
            this.Controls.Add(this.rbSizeMittel);
            this.Controls.Add(this.rbSizeKlein);
            this.Controls.Add(this.txtGenerateOwnFile);
            this.Controls.Add(this.chbGenerateOwnFile);
            this.Controls.Add(this.btnEnde);
            this.Controls.Add(this.btnWeiter);
            this.Controls.Add(this.lblAssistent);
            this.Controls.Add(this.txtAssistent);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SignalBeschriftung";
            this.Text = "Signalassistent - ZusiEditorExtensions";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblAssistent;
        private System.Windows.Forms.TextBox txtAssistent;
        private System.Windows.Forms.Button btnWeiter;
        private System.Windows.Forms.Button btnEnde;
        private System.Windows.Forms.CheckBox chbGenerateOwnFile;
        private System.Windows.Forms.TextBox txtGenerateOwnFile;
        private System.Windows.Forms.RadioButton rbSizeKlein;
        private System.Windows.Forms.RadioButton rbSizeMittel;
        private System.Windows.Forms.RadioButton rbSizeGross;
        private System.Windows.Forms.Label lblDestPath;
        private System.Windows.Forms.TextBox txtDestPath;
    }
}
