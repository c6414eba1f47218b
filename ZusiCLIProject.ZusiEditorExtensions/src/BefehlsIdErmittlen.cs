/*
 * Builds a numeric command ID from radio-button choices, shows it as hex in txtResult, and decodes
 * a typed or assigned ID back into the buttons. Each button group's CheckedChanged handler
 * recomputes one of byte1 to byte5 and calls RefreshResult, which writes CurrentRadioButtonId as
 * hex when it differs from the text. Typing in txtResult runs the other way through the
 * CurrentRadioButtonId setter, which checks buttons by name; those checks fire the handlers again,
 * so the bytes are rebuilt from the buttons. The shared isRefreshing flag keeps the two directions
 * from feeding into each other.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    public partial class BefehlsIdErmittlen : Form
    {
        /// <summary>
        /// byte1 to byte4 are the low-to-high bytes of the ID on the first tab; byte5 is the second
        /// byte of the ID on the Zugleitbetrieb tab.
        /// </summary>
        private byte byte1 = 0;
        private byte byte2 = 0;
        private byte byte3 = 0;
        private byte byte4 = 0;
        private byte byte5 = 0;

        public BefehlsIdErmittlen()
        {
            InitializeComponent();
        }        

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            byte a = 0;
            if (radioButton1a1.Checked) a = 1;
            if (radioButton1a2.Checked) a = 2;
            if (radioButton1a3.Checked) a = 3;
            byte c = 1;
            if (radioButton1b1.Checked) c = 1;
            if (radioButton1b2.Checked) c = 2;
            byte d = 1;
            if (radioButton1c1.Checked) d = 1;
            if (radioButton1c2.Checked) d = 2;
            if (radioButton1c3.Checked) d = 3;
            // Mixed-radix code from 1 to 18: Art varies fastest, then Standort, then the Gleis
            // group. Example: Sperrfahrt (a=2), am Signal (c=1), Gleis Bahnhof (d=3) gives 1 + 0 +
            // 12 + 1 = 14.
            byte1 = (byte)((a - 1) + (3 * (c - 1)) + (3 * 2 * (d - 1)) + 1);
            RefreshResult();
        }

        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            bool b1 = radioButton2b1.Checked;
            bool b2 = radioButton2b2.Checked;
            bool b3 = radioButton2b3.Checked;
            bool a1 = radioButton2a1.Checked;
            bool a2 = radioButton2a2.Checked;
            bool a3 = radioButton2a3.Checked;
            bool c2 = radioButton2c2.Checked;
            // With Einfahrt in Bf, the Vorsignalisierung choice is ignored, so the codes 9 to 14
            // are never reached.
            if (b1) c2 = false;

            // The byte2 == 0 guards let the first match win, but the Ausfahrt rules (7, 8, 13, 14)
            // have no guard and override earlier matches. Example: Ausfahrt with LZB/ETCS-Halt and
            // normal Vorsignalisierung first sets 6, then 8.
            byte2 = 0;
            if (b1 && a1 && !c2 && byte2 == 0) byte2 = 1;
            if (b2 && a1 && !c2 && byte2 == 0) byte2 = 2;
            if (b1 && a2 && !c2 && byte2 == 0) byte2 = 3;
            if (b2 && a2 && !c2 && byte2 == 0) byte2 = 4;
            if (a3 && !c2 && byte2 == 0) byte2 = 5;
            if (a2 && !c2 && byte2 == 0) byte2 = 6;
            if (b3 && a1 && !c2) byte2 = 7;
            if (b3 && a2 && !c2) byte2 = 8;
            if (b2 && a1 && c2 && byte2 == 0) byte2 = 9;
            if (b2 && a2 && c2 && byte2 == 0) byte2 = 10;
            if (a3 && c2 && byte2 == 0) byte2 = 11;
            if (a2 && c2 && byte2 == 0) byte2 = 12;
            if (b3 && a1 && c2) byte2 = 13;
            if (b3 && a2 && c2) byte2 = 14;
            RefreshResult();
        }

        private void radioButton3_CheckedChanged(object sender, EventArgs e)
        {
            byte a = 1;
            if (radioButton3a1.Checked) a = 1;
            if (radioButton3a2.Checked) a = 2;
            byte3 = (byte)(a - 1);
            RefreshResult();
        }

        private void radioButton4_CheckedChanged(object sender, EventArgs e)
        {
            byte a = 1;
            if (radioButton4a1.Checked) a = 1;
            if (radioButton4a2.Checked) a = 2;
            if (radioButton4a3.Checked) a = 3;
            byte c = 1;
            if (radioButton4b1.Checked) c = 1;
            if (radioButton4b2.Checked) c = 2;
            // With (ohne) checked, the Trapeztafel choice is ignored, so byte4 is 0, 1, 2, 4 or 5
            // and never 3. Example: Bksig (a=3) with Trapeztafel (c=2) gives 2 + 3 = 5.
            if (radioButton4a1.Checked) c = 1;
            byte4 = (byte)((a - 1) + (3 * (c - 1)));
            RefreshResult();
        }        

        private void radioButton5_CheckedChanged(object sender, EventArgs e)
        {
            // 15 becomes 0xF00 as a whole ID, which is the text box's initial text.
            if (radioButton5a1.Checked) byte5 = 15;
            if (radioButton5a2.Checked) byte5 = 16;
            RefreshResult();
        }

        private bool isRefreshing = false;

        public int CurrentTextInputId
        {
            get
            {
                int res = 0;
                // Text that is not valid hex gives 0.
                int.TryParse(txtResult.Text, System.Globalization.NumberStyles.HexNumber, null, out res);
                return res;
            }
            set
            {
                // Set so that writing the text does not run txtResult_TextChanged's decoding; the
                // CurrentRadioButtonId setter clears the flag when it finishes.
                isRefreshing = true;

                txtResult.Text = value.ToString("X");
                CurrentRadioButtonId = value;

                isRefreshing = false;
            }
        }

        public int CurrentRadioButtonId
        {
            get
            {
                if (tabControl1.SelectedTab == tabDMeldebetr)
                {
                    // Example: byte1 14, byte2 10, byte3 1, byte4 5 gives 0x05010A0E.
                    return byte1 + 256 * byte2 + 65536 * byte3 + byte4 * 16777216;
                }
                else if (tabControl1.SelectedTab == tabDLeitbetrieb)
                {
                    return 256 * byte5;
                }
                else
                {
                    // With neither tab selected, the ID is whatever the text box holds.
                    return CurrentTextInputId;
                }
            }
            set
            {
                // Splits the value in the same byte order the getter packs it; the groups on both
                // tabs are set, whichever tab is selected.
                byte z1 = (byte)((value % 256));
                byte z2 = (byte)((value / 256) % 256);
                byte z3 = (byte)((value / 65536) % 256);
                byte z4 = (byte)((value / 16777216) % 256);
                // Leitbetrieb stores byte5 in the same second byte as byte2, so z5 is read from
                // the same bits as z2.
                byte z5 = (byte)((value / 256) % 256);
                
                isRefreshing = true;
                // Inverts the byte1 formula. Example: z1 = 14 gives 13 % 3 + 1 = 2, 13 / 3 % 2 + 1
                // = 1 and 13 / 6 % 3 + 1 = 3. With z1 = 0 the Art value is 0, so all Art buttons
                // are unchecked.
                SetRadioButtonByNbr("radioButton1a", (byte)((((z1 - 1) % 3) + 1)));
                SetRadioButtonByNbr("radioButton1b", (byte)((((z1 - 1) / 3) % 2) + 1));
                SetRadioButtonByNbr("radioButton1c", (byte)((((z1 - 1) / 3 / 2) % 3) + 1));
                int tmpZ2 = 0;
                // tmpZ2 holds one button combination per byte2 code as hex digits: Standort-Art,
                // Befehlsart, Vorsignalisierung. Example: 14 maps to 802 = 0x322. Codes that
                // ignore Standort-Art, such as 6 = 0x021, carry 0 there; an unlisted code stays 0,
                // leaving all three groups unchecked.
                if (z2 == 14) tmpZ2 = 802;
                else if (z2 == 13) tmpZ2 = 786;
                if (z2 == 12) tmpZ2 = 34;
                if (z2 == 11) tmpZ2 = 562;
                if (z2 == 10) tmpZ2 = 546;
                if (z2 == 9) tmpZ2 = 530;
                if (z2 == 8) tmpZ2 = 801;
                else if (z2 == 7) tmpZ2 = 785;
                if (z2 == 6) tmpZ2 = 33;
                if (z2 == 5) tmpZ2 = 561;
                if (z2 == 4) tmpZ2 = 545;
                if (z2 == 3) tmpZ2 = 289;
                if (z2 == 2) tmpZ2 = 529;
                if (z2 == 1) tmpZ2 = 273;
                SetRadioButtonByNbr("radioButton2a", (byte)(((tmpZ2 / 16) % 16)));
                SetRadioButtonByNbr("radioButton2b", (byte)(((tmpZ2 / 256) % 16)));
                SetRadioButtonByNbr("radioButton2c", (byte)((tmpZ2 % 16)));
                SetRadioButtonByNbr("radioButton3a", (byte)(((z3 % 2) + 1)));
                SetRadioButtonByNbr("radioButton4a", (byte)((((z4 % 3)) + 1)));
                SetRadioButtonByNbr("radioButton4b", (byte)((((z4 / 3) % 2) + 1)));
                // Gives button 1 for 15 and button 2 for 16.
                SetRadioButtonByNbr("radioButton5a", (byte)(((z5 - 15 + 16) % 2) + 1));
                SetRadioButtonByNbr("radioButton5b", 1);

                isRefreshing = false;
            }
        }

        private void SetRadioButtonByNbr(string prefix, byte val)
        {
            // Checks only the field named prefix plus val and unchecks its siblings. Example:
            // prefix radioButton1a with val 2 checks radioButton1a2. A val matching no suffix
            // clears the group.
            foreach (var item in this.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                int pid;
                if (item.Name.StartsWith(prefix) && int.TryParse(item.Name.Remove(0, prefix.Length), out pid))
                {
                    ((RadioButton)item.GetValue(this)).Checked = (pid == val);
                }
            }
        }

        private void RefreshResult()
        {
            // isRefreshing stops the text box and the radio buttons from re-triggering each other
            // while one side writes to the other.
            if (isRefreshing) return;

            int currentTextId;
            // Unparsable text counts as 0, so the buttons' ID replaces it unless that ID is also
            // 0.
            int.TryParse(txtResult.Text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out currentTextId);

            isRefreshing = true;

            if (currentTextId != CurrentRadioButtonId)
            {
                txtResult.Text = CurrentRadioButtonId.ToString("X");
            }

            isRefreshing = false;
        }

        private void txtResult_TextChanged(object sender, EventArgs e)
        {
            if (isRefreshing) return;

            int parsedId;
            // Incomplete or non-hex input is ignored and the buttons keep their state.
            if (!int.TryParse(txtResult.Text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out parsedId)) return;

            isRefreshing = true;

            CurrentRadioButtonId = parsedId;

            isRefreshing = false;
        }

        public event EventHandler RaiseClose;

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Only notifies subscribers; the form is not closed here.
            if (RaiseClose != null) RaiseClose(this, e);
        }

        public event EventHandler RaiseCloseTest;

        private void btnCloseTest_Click(object sender, EventArgs e)
        {
            if (RaiseCloseTest != null) RaiseCloseTest(this, e);
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The text is recomputed because the packed layout depends on the selected tab.
            RefreshResult();
        }
    }
}
