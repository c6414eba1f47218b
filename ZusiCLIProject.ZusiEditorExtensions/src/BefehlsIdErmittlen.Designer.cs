namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    partial class BefehlsIdErmittlen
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButton1a3 = new System.Windows.Forms.RadioButton();
            this.radioButton1a2 = new System.Windows.Forms.RadioButton();
            this.radioButton1a1 = new System.Windows.Forms.RadioButton();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabDMeldebetr = new System.Windows.Forms.TabPage();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.radioButton4b2 = new System.Windows.Forms.RadioButton();
            this.radioButton4b1 = new System.Windows.Forms.RadioButton();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.radioButton3a2 = new System.Windows.Forms.RadioButton();
            this.radioButton3a1 = new System.Windows.Forms.RadioButton();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.radioButton2c2 = new System.Windows.Forms.RadioButton();
            this.radioButton2c1 = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButton1b2 = new System.Windows.Forms.RadioButton();
            this.radioButton1b1 = new System.Windows.Forms.RadioButton();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.radioButton4a3 = new System.Windows.Forms.RadioButton();
            this.radioButton4a2 = new System.Windows.Forms.RadioButton();
            this.radioButton4a1 = new System.Windows.Forms.RadioButton();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.radioButton2b3 = new System.Windows.Forms.RadioButton();
            this.radioButton2b2 = new System.Windows.Forms.RadioButton();
            this.radioButton2b1 = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.radioButton1c3 = new System.Windows.Forms.RadioButton();
            this.radioButton1c2 = new System.Windows.Forms.RadioButton();
            this.radioButton1c1 = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.radioButton2a3 = new System.Windows.Forms.RadioButton();
            this.radioButton2a2 = new System.Windows.Forms.RadioButton();
            this.radioButton2a1 = new System.Windows.Forms.RadioButton();
            this.tabDLeitbetrieb = new System.Windows.Forms.TabPage();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.radioButton5b1 = new System.Windows.Forms.RadioButton();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.radioButton5a2 = new System.Windows.Forms.RadioButton();
            this.radioButton5a1 = new System.Windows.Forms.RadioButton();
            this.txtResult = new System.Windows.Forms.TextBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCloseTest = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabDMeldebetr.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.tabDLeitbetrieb.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButton1a3);
            this.groupBox1.Controls.Add(this.radioButton1a2);
            this.groupBox1.Controls.Add(this.radioButton1a1);
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(200, 90);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Art";
            // 
            // radioButton1a3
            // 
            this.radioButton1a3.AutoSize = true;
            this.radioButton1a3.Location = new System.Drawing.Point(6, 65);
            this.radioButton1a3.Name = "radioButton1a3";
            this.radioButton1a3.Size = new System.Drawing.Size(142, 17);
            this.radioButton1a3.TabIndex = 1;
            this.radioButton1a3.TabStop = true;
            this.radioButton1a3.Text = "Schiebefahrzeug für Zug";
            this.radioButton1a3.UseVisualStyleBackColor = true;
            this.radioButton1a3.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton1a2
            // 
            this.radioButton1a2.AutoSize = true;
            this.radioButton1a2.Location = new System.Drawing.Point(6, 42);
            this.radioButton1a2.Name = "radioButton1a2";
            this.radioButton1a2.Size = new System.Drawing.Size(71, 17);
            this.radioButton1a2.TabIndex = 1;
            this.radioButton1a2.TabStop = true;
            this.radioButton1a2.Text = "Sperrfahrt";
            this.radioButton1a2.UseVisualStyleBackColor = true;
            this.radioButton1a2.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton1a1
            // 
            this.radioButton1a1.AutoSize = true;
            this.radioButton1a1.Location = new System.Drawing.Point(6, 19);
            this.radioButton1a1.Name = "radioButton1a1";
            this.radioButton1a1.Size = new System.Drawing.Size(65, 17);
            this.radioButton1a1.TabIndex = 1;
            this.radioButton1a1.TabStop = true;
            this.radioButton1a1.Text = "Zugfahrt";
            this.radioButton1a1.UseVisualStyleBackColor = true;
            this.radioButton1a1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabDMeldebetr);
            this.tabControl1.Controls.Add(this.tabDLeitbetrieb);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(636, 298);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabDMeldebetr
            // 
            this.tabDMeldebetr.Controls.Add(this.groupBox9);
            this.tabDMeldebetr.Controls.Add(this.groupBox7);
            this.tabDMeldebetr.Controls.Add(this.groupBox6);
            this.tabDMeldebetr.Controls.Add(this.groupBox2);
            this.tabDMeldebetr.Controls.Add(this.groupBox8);
            this.tabDMeldebetr.Controls.Add(this.groupBox5);
            this.tabDMeldebetr.Controls.Add(this.groupBox3);
            this.tabDMeldebetr.Controls.Add(this.groupBox4);
            this.tabDMeldebetr.Controls.Add(this.groupBox1);
            this.tabDMeldebetr.Location = new System.Drawing.Point(4, 22);
            this.tabDMeldebetr.Name = "tabDMeldebetr";
            this.tabDMeldebetr.Padding = new System.Windows.Forms.Padding(3);
            this.tabDMeldebetr.Size = new System.Drawing.Size(628, 272);
            this.tabDMeldebetr.TabIndex = 0;
            this.tabDMeldebetr.Text = "Züge fahren und Rangieren (D)";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.radioButton4b2);
            this.groupBox9.Controls.Add(this.radioButton4b1);
            this.groupBox9.Location = new System.Drawing.Point(418, 175);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(200, 67);
            this.groupBox9.TabIndex = 0;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Halt im Gegengleis Trapeztafel";
            // 
            // radioButton4b2
            // 
            this.radioButton4b2.AutoSize = true;
            this.radioButton4b2.Location = new System.Drawing.Point(6, 42);
            this.radioButton4b2.Name = "radioButton4b2";
            this.radioButton4b2.Size = new System.Drawing.Size(78, 17);
            this.radioButton4b2.TabIndex = 1;
            this.radioButton4b2.TabStop = true;
            this.radioButton4b2.Text = "Trapeztafel";
            this.radioButton4b2.UseVisualStyleBackColor = true;
            this.radioButton4b2.CheckedChanged += new System.EventHandler(this.radioButton4_CheckedChanged);
            // 
            // radioButton4b1
            // 
            this.radioButton4b1.AutoSize = true;
            this.radioButton4b1.Location = new System.Drawing.Point(6, 19);
            this.radioButton4b1.Name = "radioButton4b1";
            this.radioButton4b1.Size = new System.Drawing.Size(83, 17);
            this.radioButton4b1.TabIndex = 1;
            this.radioButton4b1.TabStop = true;
            this.radioButton4b1.Text = "Höhe Signal";
            this.radioButton4b1.UseVisualStyleBackColor = true;
            this.radioButton4b1.CheckedChanged += new System.EventHandler(this.radioButton4_CheckedChanged);
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.radioButton3a2);
            this.groupBox7.Controls.Add(this.radioButton3a1);
            this.groupBox7.Location = new System.Drawing.Point(418, 6);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(200, 67);
            this.groupBox7.TabIndex = 0;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Ziel";
            // 
            // radioButton3a2
            // 
            this.radioButton3a2.AutoSize = true;
            this.radioButton3a2.Location = new System.Drawing.Point(6, 42);
            this.radioButton3a2.Name = "radioButton3a2";
            this.radioButton3a2.Size = new System.Drawing.Size(101, 17);
            this.radioButton3a2.TabIndex = 1;
            this.radioButton3a2.TabStop = true;
            this.radioButton3a2.Text = "Ziel: Gegengleis";
            this.radioButton3a2.UseVisualStyleBackColor = true;
            this.radioButton3a2.CheckedChanged += new System.EventHandler(this.radioButton3_CheckedChanged);
            // 
            // radioButton3a1
            // 
            this.radioButton3a1.AutoSize = true;
            this.radioButton3a1.Location = new System.Drawing.Point(6, 19);
            this.radioButton3a1.Name = "radioButton3a1";
            this.radioButton3a1.Size = new System.Drawing.Size(134, 17);
            this.radioButton3a1.TabIndex = 1;
            this.radioButton3a1.TabStop = true;
            this.radioButton3a1.Text = "Ziel: Regelgleis oder Bf";
            this.radioButton3a1.UseVisualStyleBackColor = true;
            this.radioButton3a1.CheckedChanged += new System.EventHandler(this.radioButton3_CheckedChanged);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.radioButton2c2);
            this.groupBox6.Controls.Add(this.radioButton2c1);
            this.groupBox6.Location = new System.Drawing.Point(212, 198);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(200, 67);
            this.groupBox6.TabIndex = 0;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Vorsignalisierung";
            // 
            // radioButton2c2
            // 
            this.radioButton2c2.AutoSize = true;
            this.radioButton2c2.Location = new System.Drawing.Point(6, 42);
            this.radioButton2c2.Name = "radioButton2c2";
            this.radioButton2c2.Size = new System.Drawing.Size(172, 17);
            this.radioButton2c2.TabIndex = 1;
            this.radioButton2c2.TabStop = true;
            this.radioButton2c2.Text = "Sicht bis Signalstellung erkannt";
            this.radioButton2c2.UseVisualStyleBackColor = true;
            this.radioButton2c2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioButton2c1
            // 
            this.radioButton2c1.AutoSize = true;
            this.radioButton2c1.Location = new System.Drawing.Point(6, 19);
            this.radioButton2c1.Name = "radioButton2c1";
            this.radioButton2c1.Size = new System.Drawing.Size(155, 17);
            this.radioButton2c1.TabIndex = 1;
            this.radioButton2c1.TabStop = true;
            this.radioButton2c1.Text = "läuft normal oder Bf-Einfahrt";
            this.radioButton2c1.UseVisualStyleBackColor = true;
            this.radioButton2c1.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radioButton1b2);
            this.groupBox2.Controls.Add(this.radioButton1b1);
            this.groupBox2.Location = new System.Drawing.Point(6, 102);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(200, 67);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Standort";
            // 
            // radioButton1b2
            // 
            this.radioButton1b2.AutoSize = true;
            this.radioButton1b2.Location = new System.Drawing.Point(6, 42);
            this.radioButton1b2.Name = "radioButton1b2";
            this.radioButton1b2.Size = new System.Drawing.Size(110, 17);
            this.radioButton1b2.TabIndex = 1;
            this.radioButton1b2.TabStop = true;
            this.radioButton1b2.Text = "Zug steht in km ...";
            this.radioButton1b2.UseVisualStyleBackColor = true;
            this.radioButton1b2.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton1b1
            // 
            this.radioButton1b1.AutoSize = true;
            this.radioButton1b1.Location = new System.Drawing.Point(6, 19);
            this.radioButton1b1.Name = "radioButton1b1";
            this.radioButton1b1.Size = new System.Drawing.Size(119, 17);
            this.radioButton1b1.TabIndex = 1;
            this.radioButton1b1.TabStop = true;
            this.radioButton1b1.Text = "Zug steht am Signal";
            this.radioButton1b1.UseVisualStyleBackColor = true;
            this.radioButton1b1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.radioButton4a3);
            this.groupBox8.Controls.Add(this.radioButton4a2);
            this.groupBox8.Controls.Add(this.radioButton4a1);
            this.groupBox8.Location = new System.Drawing.Point(418, 79);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(200, 90);
            this.groupBox8.TabIndex = 0;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Halt im Gegengleis in Höhe...";
            // 
            // radioButton4a3
            // 
            this.radioButton4a3.AutoSize = true;
            this.radioButton4a3.Location = new System.Drawing.Point(6, 65);
            this.radioButton4a3.Name = "radioButton4a3";
            this.radioButton4a3.Size = new System.Drawing.Size(119, 17);
            this.radioButton4a3.TabIndex = 1;
            this.radioButton4a3.TabStop = true;
            this.radioButton4a3.Text = "... Bksig (Abzw/Üst)";
            this.radioButton4a3.UseVisualStyleBackColor = true;
            this.radioButton4a3.CheckedChanged += new System.EventHandler(this.radioButton4_CheckedChanged);
            // 
            // radioButton4a2
            // 
            this.radioButton4a2.AutoSize = true;
            this.radioButton4a2.Location = new System.Drawing.Point(6, 42);
            this.radioButton4a2.Name = "radioButton4a2";
            this.radioButton4a2.Size = new System.Drawing.Size(76, 17);
            this.radioButton4a2.TabIndex = 1;
            this.radioButton4a2.TabStop = true;
            this.radioButton4a2.Text = "... Esig (Bf)";
            this.radioButton4a2.UseVisualStyleBackColor = true;
            this.radioButton4a2.CheckedChanged += new System.EventHandler(this.radioButton4_CheckedChanged);
            // 
            // radioButton4a1
            // 
            this.radioButton4a1.AutoSize = true;
            this.radioButton4a1.Location = new System.Drawing.Point(6, 19);
            this.radioButton4a1.Name = "radioButton4a1";
            this.radioButton4a1.Size = new System.Drawing.Size(55, 17);
            this.radioButton4a1.TabIndex = 1;
            this.radioButton4a1.TabStop = true;
            this.radioButton4a1.Text = "(ohne)";
            this.radioButton4a1.UseVisualStyleBackColor = true;
            this.radioButton4a1.CheckedChanged += new System.EventHandler(this.radioButton4_CheckedChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.radioButton2b3);
            this.groupBox5.Controls.Add(this.radioButton2b2);
            this.groupBox5.Controls.Add(this.radioButton2b1);
            this.groupBox5.Location = new System.Drawing.Point(212, 102);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(200, 90);
            this.groupBox5.TabIndex = 0;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Standort-Art";
            // 
            // radioButton2b3
            // 
            this.radioButton2b3.AutoSize = true;
            this.radioButton2b3.Location = new System.Drawing.Point(6, 65);
            this.radioButton2b3.Name = "radioButton2b3";
            this.radioButton2b3.Size = new System.Drawing.Size(97, 17);
            this.radioButton2b3.TabIndex = 1;
            this.radioButton2b3.TabStop = true;
            this.radioButton2b3.Text = "Ausfahrt aus Bf";
            this.radioButton2b3.UseVisualStyleBackColor = true;
            this.radioButton2b3.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioButton2b2
            // 
            this.radioButton2b2.AutoSize = true;
            this.radioButton2b2.Location = new System.Drawing.Point(6, 42);
            this.radioButton2b2.Name = "radioButton2b2";
            this.radioButton2b2.Size = new System.Drawing.Size(99, 17);
            this.radioButton2b2.TabIndex = 1;
            this.radioButton2b2.TabStop = true;
            this.radioButton2b2.Text = "Abzw/Üst-Fahrt";
            this.radioButton2b2.UseVisualStyleBackColor = true;
            this.radioButton2b2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioButton2b1
            // 
            this.radioButton2b1.AutoSize = true;
            this.radioButton2b1.Location = new System.Drawing.Point(6, 19);
            this.radioButton2b1.Name = "radioButton2b1";
            this.radioButton2b1.Size = new System.Drawing.Size(85, 17);
            this.radioButton2b1.TabIndex = 1;
            this.radioButton2b1.TabStop = true;
            this.radioButton2b1.Text = "Einfahrt in Bf";
            this.radioButton2b1.UseVisualStyleBackColor = true;
            this.radioButton2b1.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radioButton1c3);
            this.groupBox3.Controls.Add(this.radioButton1c2);
            this.groupBox3.Controls.Add(this.radioButton1c1);
            this.groupBox3.Location = new System.Drawing.Point(6, 175);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(200, 90);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Standort";
            // 
            // radioButton1c3
            // 
            this.radioButton1c3.AutoSize = true;
            this.radioButton1c3.Location = new System.Drawing.Point(6, 65);
            this.radioButton1c3.Name = "radioButton1c3";
            this.radioButton1c3.Size = new System.Drawing.Size(97, 17);
            this.radioButton1c3.TabIndex = 1;
            this.radioButton1c3.TabStop = true;
            this.radioButton1c3.Text = "Gleis (Bahnhof)";
            this.radioButton1c3.UseVisualStyleBackColor = true;
            this.radioButton1c3.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton1c2
            // 
            this.radioButton1c2.AutoSize = true;
            this.radioButton1c2.Location = new System.Drawing.Point(6, 42);
            this.radioButton1c2.Name = "radioButton1c2";
            this.radioButton1c2.Size = new System.Drawing.Size(78, 17);
            this.radioButton1c2.TabIndex = 1;
            this.radioButton1c2.TabStop = true;
            this.radioButton1c2.Text = "Gegengleis";
            this.radioButton1c2.UseVisualStyleBackColor = true;
            this.radioButton1c2.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton1c1
            // 
            this.radioButton1c1.AutoSize = true;
            this.radioButton1c1.Location = new System.Drawing.Point(6, 19);
            this.radioButton1c1.Name = "radioButton1c1";
            this.radioButton1c1.Size = new System.Drawing.Size(74, 17);
            this.radioButton1c1.TabIndex = 1;
            this.radioButton1c1.TabStop = true;
            this.radioButton1c1.Text = "Regelgleis";
            this.radioButton1c1.UseVisualStyleBackColor = true;
            this.radioButton1c1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.radioButton2a3);
            this.groupBox4.Controls.Add(this.radioButton2a2);
            this.groupBox4.Controls.Add(this.radioButton2a1);
            this.groupBox4.Location = new System.Drawing.Point(212, 6);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(200, 90);
            this.groupBox4.TabIndex = 0;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Befehlsart";
            // 
            // radioButton2a3
            // 
            this.radioButton2a3.AutoSize = true;
            this.radioButton2a3.Location = new System.Drawing.Point(6, 65);
            this.radioButton2a3.Name = "radioButton2a3";
            this.radioButton2a3.Size = new System.Drawing.Size(127, 17);
            this.radioButton2a3.TabIndex = 1;
            this.radioButton2a3.TabStop = true;
            this.radioButton2a3.Text = "Halt zeigendes Signal";
            this.radioButton2a3.UseVisualStyleBackColor = true;
            this.radioButton2a3.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioButton2a2
            // 
            this.radioButton2a2.AutoSize = true;
            this.radioButton2a2.Location = new System.Drawing.Point(6, 42);
            this.radioButton2a2.Name = "radioButton2a2";
            this.radioButton2a2.Size = new System.Drawing.Size(100, 17);
            this.radioButton2a2.TabIndex = 1;
            this.radioButton2a2.TabStop = true;
            this.radioButton2a2.Text = "LZB/ETCS-Halt";
            this.radioButton2a2.UseVisualStyleBackColor = true;
            this.radioButton2a2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioButton2a1
            // 
            this.radioButton2a1.AutoSize = true;
            this.radioButton2a1.Location = new System.Drawing.Point(6, 19);
            this.radioButton2a1.Name = "radioButton2a1";
            this.radioButton2a1.Size = new System.Drawing.Size(135, 17);
            this.radioButton2a1.TabIndex = 1;
            this.radioButton2a1.TabStop = true;
            this.radioButton2a1.Text = "Fahrt ohne Hauptsignal";
            this.radioButton2a1.UseVisualStyleBackColor = true;
            this.radioButton2a1.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // tabDLeitbetrieb
            // 
            this.tabDLeitbetrieb.Controls.Add(this.groupBox11);
            this.tabDLeitbetrieb.Controls.Add(this.groupBox10);
            this.tabDLeitbetrieb.Location = new System.Drawing.Point(4, 22);
            this.tabDLeitbetrieb.Name = "tabDLeitbetrieb";
            this.tabDLeitbetrieb.Padding = new System.Windows.Forms.Padding(3);
            this.tabDLeitbetrieb.Size = new System.Drawing.Size(628, 272);
            this.tabDLeitbetrieb.TabIndex = 1;
            this.tabDLeitbetrieb.Text = "Zugleitbetrieb (D)";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.radioButton5b1);
            this.groupBox11.Location = new System.Drawing.Point(6, 79);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(200, 67);
            this.groupBox11.TabIndex = 0;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "Kommando";
            // 
            // radioButton5b1
            // 
            this.radioButton5b1.AutoSize = true;
            this.radioButton5b1.Location = new System.Drawing.Point(6, 19);
            this.radioButton5b1.Name = "radioButton5b1";
            this.radioButton5b1.Size = new System.Drawing.Size(75, 17);
            this.radioButton5b1.TabIndex = 1;
            this.radioButton5b1.TabStop = true;
            this.radioButton5b1.Text = "Fahrbefehl";
            this.radioButton5b1.UseVisualStyleBackColor = true;
            this.radioButton5b1.CheckedChanged += new System.EventHandler(this.radioButton5_CheckedChanged);
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.radioButton5a2);
            this.groupBox10.Controls.Add(this.radioButton5a1);
            this.groupBox10.Location = new System.Drawing.Point(6, 6);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(200, 67);
            this.groupBox10.TabIndex = 0;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "Richtlinie";
            // 
            // radioButton5a2
            // 
            this.radioButton5a2.AutoSize = true;
            this.radioButton5a2.Location = new System.Drawing.Point(6, 42);
            this.radioButton5a2.Name = "radioButton5a2";
            this.radioButton5a2.Size = new System.Drawing.Size(56, 17);
            this.radioButton5a2.TabIndex = 1;
            this.radioButton5a2.TabStop = true;
            this.radioButton5a2.Text = "FV-NE";
            this.radioButton5a2.UseVisualStyleBackColor = true;
            this.radioButton5a2.CheckedChanged += new System.EventHandler(this.radioButton5_CheckedChanged);
            // 
            // radioButton5a1
            // 
            this.radioButton5a1.AutoSize = true;
            this.radioButton5a1.Location = new System.Drawing.Point(6, 19);
            this.radioButton5a1.Name = "radioButton5a1";
            this.radioButton5a1.Size = new System.Drawing.Size(79, 17);
            this.radioButton5a1.TabIndex = 1;
            this.radioButton5a1.TabStop = true;
            this.radioButton5a1.Text = "Staatsbahn";
            this.radioButton5a1.UseVisualStyleBackColor = true;
            this.radioButton5a1.CheckedChanged += new System.EventHandler(this.radioButton5_CheckedChanged);
            // 
            // txtResult
            // 
            this.txtResult.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtResult.Location = new System.Drawing.Point(12, 318);
            this.txtResult.Name = "txtResult";
            this.txtResult.Size = new System.Drawing.Size(100, 20);
            this.txtResult.TabIndex = 2;
            this.txtResult.Text = "F00";
            this.txtResult.TextChanged += new System.EventHandler(this.txtResult_TextChanged);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(332, 315);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(154, 23);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Schließen";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnCloseTest
            // 
            this.btnCloseTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCloseTest.Location = new System.Drawing.Point(492, 316);
            this.btnCloseTest.Name = "btnCloseTest";
            this.btnCloseTest.Size = new System.Drawing.Size(154, 23);
            this.btnCloseTest.TabIndex = 3;
            this.btnCloseTest.Text = "Testen + Schließen";
            this.btnCloseTest.UseVisualStyleBackColor = true;
            this.btnCloseTest.Click += new System.EventHandler(this.btnCloseTest_Click);
            // 
            // BefehlsIdErmittlen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(658, 348);
            this.Controls.Add(this.btnCloseTest);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.txtResult);
            this.Controls.Add(this.tabControl1);
            this.Name = "BefehlsIdErmittlen";
            this.Text = "Befehls-ID ermittlen - ZusiEditorExtensions";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabDMeldebetr.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.tabDLeitbetrieb.ResumeLayout(false);
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabDMeldebetr;
        private System.Windows.Forms.TabPage tabDLeitbetrieb;
        private System.Windows.Forms.RadioButton radioButton1a3;
        private System.Windows.Forms.RadioButton radioButton1a2;
        private System.Windows.Forms.RadioButton radioButton1a1;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.RadioButton radioButton4b2;
        private System.Windows.Forms.RadioButton radioButton4b1;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.RadioButton radioButton3a2;
        private System.Windows.Forms.RadioButton radioButton3a1;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.RadioButton radioButton2c2;
        private System.Windows.Forms.RadioButton radioButton2c1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButton1b2;
        private System.Windows.Forms.RadioButton radioButton1b1;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.RadioButton radioButton4a3;
        private System.Windows.Forms.RadioButton radioButton4a2;
        private System.Windows.Forms.RadioButton radioButton4a1;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.RadioButton radioButton2b3;
        private System.Windows.Forms.RadioButton radioButton2b2;
        private System.Windows.Forms.RadioButton radioButton2b1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton radioButton1c3;
        private System.Windows.Forms.RadioButton radioButton1c2;
        private System.Windows.Forms.RadioButton radioButton1c1;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton radioButton2a3;
        private System.Windows.Forms.RadioButton radioButton2a2;
        private System.Windows.Forms.RadioButton radioButton2a1;
        private System.Windows.Forms.TextBox txtResult;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnCloseTest;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.RadioButton radioButton5b1;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.RadioButton radioButton5a2;
        private System.Windows.Forms.RadioButton radioButton5a1;
    }
}
