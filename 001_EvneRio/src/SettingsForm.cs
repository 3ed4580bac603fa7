using System;
using System.Windows.Forms;
using System.Resources;  // Use to add support for translations

namespace EvneRio
{
    /// <summary>
    /// Connect dialog: the settings that the client service and the device use while connected.
    /// </summary>
    public class SettingsForm : System.Windows.Forms.Form
    {
        Engine myEngine;
        ResourceManager stringResource;
        string wifiDevice;

        private MainMenu mainMenu;
        private MenuItem menuItem_OK;
        private MenuItem menuItem_Cancel;
        private Label label_Connection;
        private ComboBox comboBox_Connection;
        private Label label_IpAddressWLAN;
        private TextBox textBox_IpAddressWLAN;
        private Label label_IpAddressUSB;
        private TextBox textBox_IpAddressUSB;
        private CheckBox checkBox_AutoConnect;
        private CheckBox checkBox_AutoReboot;
        private CheckBox checkBox_Backlight;
        private Label label_Pin;
        private TextBox textBox_Pin;

        /// <summary>
        /// Setup form with the stored settings.
        /// </summary>
        /// <param name="engine">Settings and system services.</param>
        /// <param name="resource">Translated strings.</param>
        public SettingsForm(Engine engine, ResourceManager resource)
        {
            InitializeComponent();

            myEngine = engine;
            stringResource = resource;
            this.SetupUI();
        }

        /// <summary>
        /// UI initializations: translations and stored values.
        /// </summary>
        private void SetupUI()
        {
            this.Text = stringResource.GetString("String_Settings");
            this.menuItem_OK.Text = stringResource.GetString("String_OK");
            this.menuItem_Cancel.Text = stringResource.GetString("String_Cancel");
            this.label_Connection.Text = stringResource.GetString("String_Connection");
            this.label_IpAddressWLAN.Text = stringResource.GetString("String_IpAddressWLAN");
            this.label_IpAddressUSB.Text = stringResource.GetString("String_IpAddressUSB");
            this.checkBox_AutoConnect.Text = stringResource.GetString("String_AutoConnect");
            this.checkBox_AutoReboot.Text = stringResource.GetString("String_AutoReboot");
            this.checkBox_Backlight.Text = stringResource.GetString("String_Backlight");
            this.label_Pin.Text = stringResource.GetString("String_Pin");

            // WLAN only when the device has a WiFi radio
            this.comboBox_Connection.Items.Add(stringResource.GetString("String_USB"));
            wifiDevice = myEngine.DiscoverWifiDevice();
            if (wifiDevice.Length != 0)
            {
                this.comboBox_Connection.Items.Add(stringResource.GetString("String_WLAN") + " (" + wifiDevice + ")");
            }
            bool wlan = myEngine.ReadSettings("Connection") == "1" && wifiDevice.Length != 0;
            this.comboBox_Connection.SelectedIndex = wlan ? 1 : 0;

            this.textBox_IpAddressWLAN.Text = this.StoredText("IpAddressWLAN", "");
            this.textBox_IpAddressUSB.Text = this.StoredText("IpAddressUSB", myEngine.ReadDTPTSettings());
            this.checkBox_AutoConnect.Checked = myEngine.ReadSettings("AutoConnect") == "True";
            this.checkBox_AutoReboot.Checked = myEngine.ReadSettings("AutoReboot") == "True";
            this.checkBox_Backlight.Checked = myEngine.ReadSettings("Backlight") == "1";
        }

        /// <summary>
        /// Stored setting, or the default when there is none.
        /// </summary>
        private string StoredText(string registryName, string defaultValue)
        {
            string value = myEngine.ReadSettings(registryName);
            return value == "-1" ? defaultValue : value;
        }

        /// <summary>
        /// Save the settings and close.
        /// </summary>
        private void menuItem_OK_Click(object sender, EventArgs e)
        {
            bool wlan = this.comboBox_Connection.SelectedIndex == 1;
            myEngine.SaveSettings("Connection", wlan ? "1" : "0");
            if (wlan)
            {
                myEngine.EnableWiFi(true);
            }
            myEngine.SaveSettings("IpAddressWLAN", this.textBox_IpAddressWLAN.Text);
            myEngine.SaveSettings("IpAddressUSB", this.textBox_IpAddressUSB.Text);

            myEngine.SaveSettings("AutoConnect", this.checkBox_AutoConnect.Checked.ToString());
            if (this.checkBox_AutoConnect.Checked)
            {
                myEngine.CreateAutoStartShortcut();
            }
            else
            {
                myEngine.RemoveAutoStartShortcut();
            }
            myEngine.SaveSettings("AutoReboot", this.checkBox_AutoReboot.Checked.ToString());

            // Only a change: turning the backlight off restores the timeouts stored when it went on
            if (this.checkBox_Backlight.Checked != (myEngine.ReadSettings("Backlight") == "1"))
            {
                myEngine.SetBacklight(this.checkBox_Backlight.Checked ? 1 : 0);
            }

            myEngine.StorePin(this.textBox_Pin.Text.Length == 0 ? "Disabled" : this.textBox_Pin.Text);
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Close without saving.
        /// </summary>
        private void menuItem_Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer needed function. Not self modified code.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItem_OK = new System.Windows.Forms.MenuItem();
            this.menuItem_Cancel = new System.Windows.Forms.MenuItem();
            this.label_Connection = new System.Windows.Forms.Label();
            this.comboBox_Connection = new System.Windows.Forms.ComboBox();
            this.label_IpAddressWLAN = new System.Windows.Forms.Label();
            this.textBox_IpAddressWLAN = new System.Windows.Forms.TextBox();
            this.label_IpAddressUSB = new System.Windows.Forms.Label();
            this.textBox_IpAddressUSB = new System.Windows.Forms.TextBox();
            this.checkBox_AutoConnect = new System.Windows.Forms.CheckBox();
            this.checkBox_AutoReboot = new System.Windows.Forms.CheckBox();
            this.checkBox_Backlight = new System.Windows.Forms.CheckBox();
            this.label_Pin = new System.Windows.Forms.Label();
            this.textBox_Pin = new System.Windows.Forms.TextBox();
            this.SuspendLayout();

            this.mainMenu.MenuItems.Add(this.menuItem_OK);
            this.mainMenu.MenuItems.Add(this.menuItem_Cancel);
            this.menuItem_OK.Click += new System.EventHandler(this.menuItem_OK_Click);
            this.menuItem_Cancel.Click += new System.EventHandler(this.menuItem_Cancel_Click);

            this.label_Connection.Bounds = new System.Drawing.Rectangle(5, 5, 230, 18);
            this.label_Connection.Name = "label_Connection";
            this.comboBox_Connection.Bounds = new System.Drawing.Rectangle(5, 23, 230, 22);
            this.comboBox_Connection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Connection.Name = "comboBox_Connection";

            this.label_IpAddressWLAN.Bounds = new System.Drawing.Rectangle(5, 50, 230, 18);
            this.label_IpAddressWLAN.Name = "label_IpAddressWLAN";
            this.textBox_IpAddressWLAN.Bounds = new System.Drawing.Rectangle(5, 68, 230, 21);
            this.textBox_IpAddressWLAN.Name = "textBox_IpAddressWLAN";

            this.label_IpAddressUSB.Bounds = new System.Drawing.Rectangle(5, 94, 230, 18);
            this.label_IpAddressUSB.Name = "label_IpAddressUSB";
            this.textBox_IpAddressUSB.Bounds = new System.Drawing.Rectangle(5, 112, 230, 21);
            this.textBox_IpAddressUSB.Name = "textBox_IpAddressUSB";

            this.checkBox_AutoConnect.Bounds = new System.Drawing.Rectangle(5, 138, 230, 20);
            this.checkBox_AutoConnect.Name = "checkBox_AutoConnect";
            this.checkBox_AutoReboot.Bounds = new System.Drawing.Rectangle(5, 160, 230, 20);
            this.checkBox_AutoReboot.Name = "checkBox_AutoReboot";
            this.checkBox_Backlight.Bounds = new System.Drawing.Rectangle(5, 182, 230, 20);
            this.checkBox_Backlight.Name = "checkBox_Backlight";

            this.label_Pin.Bounds = new System.Drawing.Rectangle(5, 207, 230, 18);
            this.label_Pin.Name = "label_Pin";
            this.textBox_Pin.Bounds = new System.Drawing.Rectangle(5, 225, 230, 21);
            this.textBox_Pin.Name = "textBox_Pin";
            this.textBox_Pin.PasswordChar = '*';

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);

            this.Controls.Add(this.textBox_Pin);
            this.Controls.Add(this.label_Pin);
            this.Controls.Add(this.checkBox_Backlight);
            this.Controls.Add(this.checkBox_AutoReboot);
            this.Controls.Add(this.checkBox_AutoConnect);
            this.Controls.Add(this.textBox_IpAddressUSB);
            this.Controls.Add(this.label_IpAddressUSB);
            this.Controls.Add(this.textBox_IpAddressWLAN);
            this.Controls.Add(this.label_IpAddressWLAN);
            this.Controls.Add(this.comboBox_Connection);
            this.Controls.Add(this.label_Connection);
            this.Menu = this.mainMenu;

            this.Name = "SettingsForm";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
