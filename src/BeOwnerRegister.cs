/*
 * Checks a typed product key locally and then with a licensing web service, and on success writes
 * activation values to the registry. The click handler builds a machine identity from the first
 * disk serial that WMI reports, the computer name and the Windows MachineGuid. It sends that
 * identity with the key and a random ten-letter nonce, then maps the reply to a status code in
 * keyinfor. Only the success status reaches installKey, which stores the key and a
 * nonce-plus-serial value under HKLM and closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;

namespace BeOwner
{
    public class BeOwnerRegister : Form
    {
        private IContainer components;
        private TextBox ktext;
        private Button button1;
        private Label label1;
        private PictureBox pictureBox1;
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The key box converts typed letters to upper case, so the later key checks see upper-case
        /// text.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(BeOwnerRegister));
            this.ktext = new TextBox();
            this.button1 = new Button();
            this.label1 = new Label();
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            base.SuspendLayout();
            this.ktext.CharacterCasing = CharacterCasing.Upper;
            this.ktext.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.ktext.Location = new Point(12, 80);
            this.ktext.Name = "ktext";
            this.ktext.Size = new Size(446, 22);
            this.ktext.TabIndex = 0;
            this.ktext.TextAlign = HorizontalAlignment.Center;
            this.button1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.button1.Location = new Point(366, 126);
            this.button1.Name = "button1";
            this.button1.Size = new Size(92, 37);
            this.button1.TabIndex = 1;
            this.button1.Text = "Register";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 46);
            this.label1.Name = "label1";
            this.label1.Size = new Size(391, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Please enter your registration Key below. To buy a key please visit licensing.example";
            this.pictureBox1.Image = (Image)componentResourceManager.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(368, -1);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(138, 25);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(470, 175);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.ktext);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
            base.Name = "BeOwnerRegister";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BeOwner Registration";
            ((ISupportInitialize)this.pictureBox1).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
        /// <summary>
        /// Status code chosen from the server reply; only the reply handling sets it, and it keeps
        /// its value between clicks.
        /// </summary>
        private string keyinfor = "";
        /// <summary>
        /// Last server reply. Its reset value "qqq" starts with a letter that matches none of the
        /// reply checks, so when a failed download leaves it unchanged, no status is set.
        /// </summary>
        private string valkonlin = "qqq";
        /// <summary>
        /// The nonce after letter substitution; a reply whose first ten characters equal it counts
        /// as success.
        /// </summary>
        private string rankeyresp = "";
        public BeOwnerRegister()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Returns the first non-null SerialNumber from WMI's physical media as text, or an empty
        /// string when no entry has one.
        /// </summary>
        public string GetHDDSerial()
        {
            ManagementObjectSearcher managementObjectSearcher =
                new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
            foreach (ManagementObject managementObject in managementObjectSearcher.Get())
            {
                if (managementObject["SerialNumber"] != null)
                {
                    return managementObject["SerialNumber"].ToString();
                }
            }
            return string.Empty;
        }
        private string RandomString(int size)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < size; i++)
            {
                // NextDouble lies in [0,1), so 26*x+65 floored lies in 65..90, a letter from A to
                // Z; for example, 0.5 gives 78, which is 'N'.
                char value = Convert.ToChar(Convert.ToInt32(Math.Floor(26.0*random.NextDouble() + 65.0)));
                stringBuilder.Append(value);
            }
            return stringBuilder.ToString();
        }
        private void button1_Click(object sender, EventArgs e)
        {
            string hDDSerial = this.GetHDDSerial();
            // Dashes and spaces are removed here, and installKey cleans the serial the same way.
            hDDSerial = hDDSerial.Replace("-", "");
            hDDSerial = hDDSerial.Replace(" ", "");
            string regVal = "";
            regVal =
                (string)
                    Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Cryptography", "MachineGuid",
                                      null);
            // Spaces are dropped first, so a key typed in groups still passes the length check of
            // exactly 23 characters.
            string text = this.ktext.Text.Replace(" ", "");
            string machineName = Environment.MachineName;
            // Shape check: index 2 must equal index 16, and index 7 must equal index 19; other
            // input skips the server and shows the wrong-key message.
            if (text.Length == 23 && (text.Substring(2, 1) == text.Substring(16, 1)) &&
                (text.Substring(7, 1) == text.Substring(19, 1)))
            {
                string text2 = this.RandomString(10);
                // Letters are swapped for other letters or digits; for example, "ACFQ" becomes
                // "IU2Q". The request carries text2 unswapped, and a reply matches only in this
                // swapped form.
                this.rankeyresp =
                    text2.Replace("A", "I").Replace("C", "U").Replace("F", "2").Replace("G", "4").Replace("J", "5").
                        Replace("L", "B").Replace("P", "7").Replace("R", "8").Replace("S", "9").Replace("T", "0").
                        Replace("W", "1").Replace("X", "2").Replace("Z", "1");
                WebClient webClient = new WebClient();
                string text3 = machineName + "-" + hDDSerial + "-" + regVal;
                // A failed download is swallowed, leaving valkonlin at its earlier value.
                try
                {
                    BeOwnerRegister owner = this;
                    WebClient client = webClient;
                    string[] urlParts = new string[7];
                    urlParts[0] = "http://licensing.example/lic/chkey.php?ukey=";
                    urlParts[1] = text;
                    urlParts[2] = "&uid=";
                    urlParts[3] = text3;
                    urlParts[4] = "&urandom=";
                    urlParts[5] = text2;
                    urlParts[6] = "&product=beowner";
                    owner.valkonlin = client.DownloadString(string.Concat(urlParts));
                }
                catch
                {
                }
                // A reply of ten or more characters is cut to ten and compared with the swapped
                // nonce. A first character of 't', 'u' or 'k' then selects the used-too-often,
                // other-PC or wrong-key status.
                if (this.valkonlin.Length >= 1)
                {
                    if (this.valkonlin.Length >= 10)
                    {
                        this.valkonlin = this.valkonlin.Substring(0, 10);
                        if (this.valkonlin.Substring(0, 10) == this.rankeyresp)
                        {
                            this.keyinfor = "sa2";
                        }
                    }
                    if (this.valkonlin.Substring(0, 1) == "t")
                    {
                        this.keyinfor = "tyb";
                    }
                    if (this.valkonlin.Substring(0, 1) == "u")
                    {
                        this.keyinfor = "ddf";
                    }
                    if (this.valkonlin.Substring(0, 1) == "k")
                    {
                        this.keyinfor = "q12";
                    }
                }
                // Every outcome except success resets valkonlin to "qqq", so a later click whose
                // download fails finds no old reply to reuse.
                if (this.keyinfor == "tyb")
                {
                    MessageBox.Show("This Key has been used more than 10 times. Please enter another Key.",
                                    "Registration");
                    this.valkonlin = "qqq";
                    return;
                }
                if (this.keyinfor == "ddf")
                {
                    MessageBox.Show(
                        "This Key has been used on another PC. Each key is valid only for one PC. Please enter another Key.",
                        "Registration");
                    this.valkonlin = "qqq";
                    return;
                }
                if (this.keyinfor == "sa2")
                {
                    this.valkonlin = "ppp";
                    installKey();
                    return;
                }
                if (this.keyinfor == "q12")
                {
                    MessageBox.Show("The Installation key is wrong. Please check again.", "Registration");
                    this.valkonlin = "qqq";
                    return;
                }
                // Reached when keyinfor holds no known code, for example when a first click gets
                // no reply.
                MessageBox.Show(
                    "Cannot connect to server to check installation Key. Please check your connectivity or try again later.",
                    "Registration");
                this.valkonlin = "qqq";
                return;
            }
            MessageBox.Show("The key is wrong. Please check again..", "Registration");
            valkonlin = "qqq";
        }
        private void installKey()
        {
            string text = this.RandomString(10);
            string text2 = this.ktext.Text.Replace(" ", "");
            string text3 = this.GetHDDSerial();
            text3 = text3.Replace("-", "");
            text3 = text3.Replace(" ", "");
            // CreateSubKey opens the subkey or creates it; writing under HKEY_LOCAL_MACHINE
            // normally needs administrator rights.
            RegistryKey registryKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\fsoft");
            registryKey.SetValue("bokey", text2);
            registryKey.Close();
            RegistryKey registryKey2 =
                Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\fsoft");
            // Stored value is a fresh ten-letter nonce, unrelated to the one sent, followed by the
            // cleaned disk serial.
            registryKey2.SetValue("bogd", text + text3);
            registryKey2.Close();
            MessageBox.Show("Product Activated!. Please restart the program.");
            base.Close();
        }
        /// <summary>
        /// Shared generator seeded from the clock's tick count, which the cast truncates to int.
        /// </summary>
        private static Random random = new Random((int) DateTime.Now.Ticks);
    }
}
