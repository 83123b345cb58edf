/*
 * WinForms user control that connects one rotator, chosen by InstanceID, and shows that model's
 * settings panel. The user picks a transport with the Serial, Ethernet or Pyxis LE radio button.
 * RefreshConnectStrings then fills the matching combo box, and Connect passes the selected mode
 * and text to PyxisManager before setting Connected. UpdateStateConnected and
 * UpdateStateDisconnected switch the buttons, power light, Alt-Az checkbox and settings panel
 * between the two states. The Load handler picks one of them from the rotator's current Connected
 * value. Many handlers are virtual, and PreformDeviceUpdate, run on load and on every timer tick,
 * does nothing in this class.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ASCOM.CalsaTec
{
    public class PyxisSetupControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Selects which rotator PyxisManager returns and which AltAzMode setting is read and
        /// written; it is assigned once in the constructor.
        /// </summary>
        private readonly int InstanceID;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Enabled from initialization, so it ticks as soon as the control exists; each tick calls
        /// PreformDeviceUpdate.
        /// </summary>
        public System.Windows.Forms.Timer timerUpdateStatus;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        public System.Windows.Forms.GroupBox groupBoxConnectionSetup;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.ComboBox comboBoxSerial;
        private System.Windows.Forms.RadioButton radioButtonEthernet;
        private System.Windows.Forms.ComboBox comboBoxEthernet;
        private System.Windows.Forms.RadioButton radioButtonPyxisLE;
        private System.Windows.Forms.RadioButton radioButtonSerial;
        private System.Windows.Forms.ComboBox comboBoxPyxisLE;
        public System.Windows.Forms.Button buttonDisconnect;
        public System.Windows.Forms.Button buttonConnect;
        public System.Windows.Forms.PictureBox PowerLight;
        public System.Windows.Forms.Button buttonHome;
        public System.Windows.Forms.Button buttonPark;
        public System.Windows.Forms.Button buttonWake;
        public System.Windows.Forms.Button buttonSleep;
        /// <summary>
        /// Holds at most one model-specific settings control, replaced on every connect and emptied
        /// on disconnect.
        /// </summary>
        private System.Windows.Forms.Panel panelSettings;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBoxAltAzMode;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Stopping the timer before teardown means no further tick calls PreformDeviceUpdate
            // on a control that is being disposed.
            this.timerUpdateStatus.Stop();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public PyxisSetupControl(int instanceID = 0)
        {
            InitializeComponent();
            Disposed += PyxisSetupControl_Disposed;

            // This call runs before InstanceID is assigned. The lists are refilled when
            // SetModeForRotator checks a radio button and that button's CheckedChanged handler
            // runs.
            RefreshConnectStrings(false);
            InstanceID = instanceID;
            // Preselects the transport from the rotator's model; with no rotator or an unlisted
            // model, no radio button is checked.
            SetModeForRotator();
        }

        private void PyxisSetupControl_Disposed(object sender, EventArgs e)
        {
            timerUpdateStatus.Stop();
        }

        internal Jalrobex.Interfaces.IPyxis myRotator
        {
            // Looked up on every access rather than cached, so each use sees the rotator
            // PyxisManager currently holds for InstanceID. Any exception from the lookup yields
            // null, which the ?. callers treat as no rotator.
            get { try { return Pyxis.DeviceManager.PyxisManager.GetRotator(InstanceID); } catch { return null; } }
        }

        /// <summary>
        /// Called from the Load handler and on every timer tick; empty here.
        /// </summary>
        public virtual void PreformDeviceUpdate() { }

        public virtual void UpdateStateConnected()
        {
            PowerLight.BackColor = System.Drawing.Color.Red;
            buttonConnect.Enabled = false;
            buttonDisconnect.Enabled = true;
            // ToArray takes a snapshot because disposing a child removes it from
            // panelSettings.Controls, which would change the collection during enumeration.
            foreach (Control control in panelSettings.Controls.Cast<Control>().ToArray()) control.Dispose();
            panelSettings.Controls.Clear();
            buttonSleep.Enabled = false;
            buttonWake.Enabled = false;
            checkBoxAltAzMode.Enabled = true;
            // Setting Checked raises CheckedChanged. That handler writes only when the value
            // differs, so loading the stored value here does not write it back.
            checkBoxAltAzMode.Checked = SharedResources.AltAzMode(InstanceID);
            // A null rotator or an unlisted model leaves the panel empty. For example, PyxisG3
            // adds a G3Control built with the same InstanceID.
            switch (myRotator?.Model)
            {
                case Jalrobex.Interfaces.PyxisModels.PyxisG1:
                    panelSettings.Controls.Add(new PyxisG1Control(InstanceID) { Margin = new System.Windows.Forms.Padding(3) });
                    break;
                case Jalrobex.Interfaces.PyxisModels.PyxisG3:
                    panelSettings.Controls.Add(new ASCOM.CalsaTec.G3Control(InstanceID) { Margin = new System.Windows.Forms.Padding(3) });
                    break;
                case Jalrobex.Interfaces.PyxisModels.PyxisLE:
                    panelSettings.Controls.Add(new PyxisLEControl(InstanceID) { Margin = new System.Windows.Forms.Padding(3) });
                    break;
            }
        }

        public virtual void UpdateStateDisconnected()
        {
            // Exceptions are swallowed, so when this runs inside the Load handler's catch block it
            // cannot replace the exception that block rethrows.
            try
            {
                foreach (Control control in panelSettings.Controls.Cast<Control>().ToArray()) control.Dispose();
                panelSettings.Controls.Clear();
                PowerLight.BackColor = System.Drawing.Color.Gray;
                buttonConnect.Enabled = true;
                buttonDisconnect.Enabled = false;
                buttonSleep.Enabled = false;
                buttonWake.Enabled = false;
                checkBoxAltAzMode.Enabled = false;
            }
            catch { }
        }

        public virtual void TimerUpdateStatus_Tick(object sender, EventArgs e)
        {
            PreformDeviceUpdate();
        }

        /// <summary>
        /// Wired to the Load event. A null rotator counts as disconnected, because a null Connected
        /// value is not equal to true.
        /// </summary>
        public void SetupDialogABS_Shown(object sender, EventArgs e)
        {
            PreformDeviceUpdate();
            try
            {
                if (myRotator?.Connected == true)
                {
                    UpdateStateConnected();
                }
                else
                {
                    UpdateStateDisconnected();
                }
            }
            catch
            {
                // On failure the rotator is forced to disconnected (ignoring errors) and the UI is
                // reset, then the original exception goes on to the caller.
                try { myRotator.Connected = false; } catch { }
                UpdateStateDisconnected();
                throw;
            }
        }

        public virtual void ButtonSetSkyPA_Click(object sender, EventArgs e) { }

        public virtual void ButtonHome_Click(object sender, EventArgs e)
        {
            try
            {
                // If myRotator is null this throws, and the failure is reported in the same
                // message box as any homing error.
                myRotator.Home();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("An error occurred while homing the rotator. The details follow: " + Environment.NewLine + Environment.NewLine + ex.Message);
            }
        }

        public virtual void ButtonPark_Click(object sender, EventArgs e)
        {
            try
            {
                myRotator.Park();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("An error occurred while parking the rotator. The details follow: " + Environment.NewLine + Environment.NewLine + ex.Message);
            }
        }

        public virtual void ButtonSleep_Click(object sender, EventArgs e)
        {

        }

        public virtual void ButtonWake_Click(object sender, EventArgs e)
        {

        }

        public virtual void ButtonConnect_Click(object sender, EventArgs e)
        {
            Connect();
        }

        public virtual void ButtonDisconnect_Click(object sender, EventArgs e)
        {
            Disconnect();
        }

        public virtual void PowerLight_Click(object sender, EventArgs e)
        {
            // Toggles the connection; a connected rotator goes through Disconnect's confirmation
            // prompt.
            if (myRotator.Connected)
            {
                Disconnect();
            }
            else
            {
                Connect();
            }
        }

        public virtual void Connect()
        {
            try
            {
                Cursor = System.Windows.Forms.Cursors.WaitCursor;
                try
                {
                    // Passes the chosen transport and its combo-box text to PyxisManager before
                    // connecting. For example, Serial checked with COM3 in comboBoxSerial passes
                    // (InstanceID, Serial, "COM3"). If ConnectionMode or ConnectionString throws,
                    // the catch below reports it.
                    Pyxis.DeviceManager.PyxisManager.UpdateRotatorTypeAndConnection(InstanceID, ConnectionMode, ConnectionString);
                    // myRotator is read again after the update, so Connected is set on whatever
                    // rotator the manager holds for InstanceID at this point.
                    myRotator.Connected = true;
                    UpdateStateConnected();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Unable to connect to the Rotator, check connection settings and cables.\n\n" + e.Message);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Connection Attempt Failed");
            }
            finally
            {
                // Restores the normal cursor on every path, including failures reported above.
                Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        public virtual void Disconnect()
        {
            try
            {
                // Disconnecting drops every client of the hub, so the user must confirm; answering
                // No leaves the connection and the UI unchanged.
                var result = MessageBox.Show("Disconnecting here will cause all connected clients (applications) to lose their connection to the hub as well.  Do you still want to disconnect?", "Disconnect All?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    myRotator.Connected = false;
                    UpdateStateDisconnected();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Disconnection Error");
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            RefreshConnectStrings(true);
        }

        /// <summary>
        /// Maps the model to a radio button: G1 selects serial, G3 selects Ethernet or serial by
        /// its ConnectionMode, and LE selects Pyxis LE. Checking a radio button raises its
        /// CheckedChanged handler, which refreshes that button's list.
        /// </summary>
        private void SetModeForRotator()
        {
            switch (myRotator?.Model)
            {
                default:
                    break;
                case Jalrobex.Interfaces.PyxisModels.PyxisG1:
                    radioButtonSerial.Checked = true;
                    break;
                case Jalrobex.Interfaces.PyxisModels.PyxisG3:
                    if (myRotator.ConnectionMode == Jalrobex.Interfaces.ConnectionTypes.Ethernet)
                    {
                        radioButtonEthernet.Checked = true;
                    }
                    else
                    {
                        radioButtonSerial.Checked = true;
                    }
                    break;
                case Jalrobex.Interfaces.PyxisModels.PyxisLE:
                    radioButtonPyxisLE.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Fills only the combo box for the checked transport. It selects the rotator's current
        /// connection string if that string is listed, otherwise the first entry. Any exception is
        /// swallowed, which can leave a list empty or partly filled.
        /// </summary>
        private void RefreshConnectStrings(bool SearchEthernet = false)
        {
            try
            {
                if (radioButtonSerial.Checked)
                {
                    comboBoxSerial.Items.Clear();
                    // Lists the serial ports present now, so a port that has gone away drops out
                    // of the list.
                    comboBoxSerial.Items.AddRange(System.IO.Ports.SerialPort.GetPortNames());
                    if (comboBoxSerial.Items.Contains(myRotator?.ConnectionString))
                    {
                        comboBoxSerial.SelectedItem = myRotator?.ConnectionString;
                    }
                    else if (comboBoxSerial.Items.Count > 0)
                    {
                        comboBoxSerial.SelectedIndex = 0;
                    }
                }
                else if (radioButtonEthernet.Checked)
                {
                    // Network discovery runs only when Refresh passes true. Radio-button changes
                    // reuse the last FoundPyxisG3s results, which may be empty.
                    if (SearchEthernet)
                    {
                        Pyxis.DeviceManager.G3Discovery.Search();
                    }
                    comboBoxEthernet.Items.Clear();
                    comboBoxEthernet.Items.AddRange(Pyxis.DeviceManager.G3Discovery.FoundPyxisG3s.Select(o => o.ToString()).ToArray());
                    if (comboBoxEthernet.Items.Contains(myRotator?.ConnectionString))
                    {
                        comboBoxEthernet.SelectedItem = myRotator?.ConnectionString;
                    }
                    else if (myRotator?.ConnectionString != null && myRotator.GetType() == typeof(Jalrobex.Pyxis.G3.Rotator))
                    {
                        if (System.Net.IPAddress.TryParse(myRotator?.ConnectionString, out var newIP))
                        {
                            comboBoxEthernet.Items.Add(myRotator?.ConnectionString);
                            comboBoxEthernet.SelectedItem = myRotator?.ConnectionString;
                        }
                    }
                    else if (comboBoxEthernet.Items.Count > 0)
                    {
                        comboBoxEthernet.SelectedIndex = 0;
                    }
                }
                else if (radioButtonPyxisLE.Checked)
                {
                    comboBoxPyxisLE.Items.Clear();
                    // The LE serial numbers themselves serve as connection strings and are matched
                    // against the rotator's ConnectionString.
                    comboBoxPyxisLE.Items.AddRange(Jalrobex.Pyxis.LE.Rotators.SerialNumbers.ToArray());
                    if (comboBoxPyxisLE.Items.Contains(myRotator?.ConnectionString))
                    {
                        comboBoxPyxisLE.SelectedItem = myRotator?.ConnectionString;
                    }
                    else if (comboBoxPyxisLE.Items.Count > 0)
                    {
                        comboBoxPyxisLE.SelectedIndex = 0;
                    }
                }
            }
            catch { }
        }

        private void radioButtonSerial_CheckedChanged(object sender, EventArgs e)
        {
            RefreshConnectStrings();
        }

        private void radioButtonEthernet_CheckedChanged(object sender, EventArgs e)
        {
            RefreshConnectStrings();
        }

        private void radioButtonPyxisLE_CheckedChanged(object sender, EventArgs e)
        {
            RefreshConnectStrings();
        }

        /// <summary>
        /// Checks Serial, Ethernet and Pyxis LE in that order; with none checked it throws, so
        /// Connect needs a transport selected. It never yields Simulator.
        /// </summary>
        private Jalrobex.Interfaces.ConnectionTypes ConnectionMode => (radioButtonSerial.Checked ? Jalrobex.Interfaces.ConnectionTypes.Serial : radioButtonEthernet.Checked ? Jalrobex.Interfaces.ConnectionTypes.Ethernet : radioButtonPyxisLE.Checked ? Jalrobex.Interfaces.ConnectionTypes.PyxisLE : throw new ArgumentNullException());

        /// <summary>
        /// Returns the combo box Text rather than SelectedItem, so a value typed by hand is used as
        /// entered.
        /// </summary>
        private string ConnectionString
        {
            get
            {
                switch (ConnectionMode)
                {
                    case Jalrobex.Interfaces.ConnectionTypes.Serial:
                        return comboBoxSerial.Text;
                    case Jalrobex.Interfaces.ConnectionTypes.Ethernet:
                        return comboBoxEthernet.Text;
                    case Jalrobex.Interfaces.ConnectionTypes.Simulator:
                        throw new NotSupportedException();
                    case Jalrobex.Interfaces.ConnectionTypes.PyxisLE:
                        return comboBoxPyxisLE.Text;
                    default: throw new NotSupportedException();
                }
            }
        }

        private void checkBoxAltAzMode_CheckedChanged(object sender, EventArgs e)
        {
            // Compares first, so a programmatic Checked change that matches the stored value
            // causes no write.
            if (SharedResources.AltAzMode(InstanceID) != checkBoxAltAzMode.Checked)
            {
                SharedResources.AltAzMode(InstanceID, checkBoxAltAzMode.Checked);
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerUpdateStatus = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxConnectionSetup = new System.Windows.Forms.GroupBox();
            this.checkBoxAltAzMode = new System.Windows.Forms.CheckBox();
            this.buttonWake = new System.Windows.Forms.Button();
            this.buttonPark = new System.Windows.Forms.Button();
            this.buttonSleep = new System.Windows.Forms.Button();
            this.buttonHome = new System.Windows.Forms.Button();
            this.comboBoxPyxisLE = new System.Windows.Forms.ComboBox();
            this.comboBoxEthernet = new System.Windows.Forms.ComboBox();
            this.comboBoxSerial = new System.Windows.Forms.ComboBox();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.radioButtonEthernet = new System.Windows.Forms.RadioButton();
            this.radioButtonPyxisLE = new System.Windows.Forms.RadioButton();
            this.PowerLight = new System.Windows.Forms.PictureBox();
            this.buttonDisconnect = new System.Windows.Forms.Button();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.radioButtonSerial = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panelSettings = new System.Windows.Forms.Panel();
            this.tableLayoutPanelMain.SuspendLayout();
            this.groupBoxConnectionSetup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PowerLight)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerUpdateStatus
            // 
            this.timerUpdateStatus.Enabled = true;
            this.timerUpdateStatus.Tick += new System.EventHandler(this.TimerUpdateStatus_Tick);
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelMain.Controls.Add(this.groupBoxConnectionSetup, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.groupBox1, 0, 2);
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 3;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 28.26087F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 1.581028F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 70.1581F));
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(455, 506);
            this.tableLayoutPanelMain.TabIndex = 29;
            // 
            // groupBoxConnectionSetup
            // 
            this.groupBoxConnectionSetup.Controls.Add(this.checkBoxAltAzMode);
            this.groupBoxConnectionSetup.Controls.Add(this.buttonWake);
            this.groupBoxConnectionSetup.Controls.Add(this.buttonPark);
            this.groupBoxConnectionSetup.Controls.Add(this.buttonSleep);
            this.groupBoxConnectionSetup.Controls.Add(this.buttonHome);
            this.groupBoxConnectionSetup.Controls.Add(this.comboBoxPyxisLE);
            this.groupBoxConnectionSetup.Controls.Add(this.comboBoxEthernet);
            this.groupBoxConnectionSetup.Controls.Add(this.comboBoxSerial);
            this.groupBoxConnectionSetup.Controls.Add(this.buttonRefresh);
            this.groupBoxConnectionSetup.Controls.Add(this.radioButtonEthernet);
            this.groupBoxConnectionSetup.Controls.Add(this.radioButtonPyxisLE);
            this.groupBoxConnectionSetup.Controls.Add(this.PowerLight);
            this.groupBoxConnectionSetup.Controls.Add(this.buttonDisconnect);
            this.groupBoxConnectionSetup.Controls.Add(this.buttonConnect);
            this.groupBoxConnectionSetup.Controls.Add(this.radioButtonSerial);
            this.groupBoxConnectionSetup.Location = new System.Drawing.Point(3, 3);
            this.groupBoxConnectionSetup.Name = "groupBoxConnectionSetup";
            this.groupBoxConnectionSetup.Size = new System.Drawing.Size(449, 137);
            this.groupBoxConnectionSetup.TabIndex = 13;
            this.groupBoxConnectionSetup.TabStop = false;
            this.groupBoxConnectionSetup.Text = "Connection Setup";
            // 
            // checkBoxAltAzMode
            // 
            this.checkBoxAltAzMode.AutoSize = true;
            this.checkBoxAltAzMode.Location = new System.Drawing.Point(330, 112);
            this.checkBoxAltAzMode.Name = "checkBoxAltAzMode";
            this.checkBoxAltAzMode.Size = new System.Drawing.Size(113, 17);
            this.checkBoxAltAzMode.TabIndex = 26;
            this.checkBoxAltAzMode.Text = "Alt-Az Mode (beta)";
            this.checkBoxAltAzMode.UseVisualStyleBackColor = true;
            this.checkBoxAltAzMode.CheckedChanged += new System.EventHandler(this.checkBoxAltAzMode_CheckedChanged);
            // 
            // buttonWake
            // 
            this.buttonWake.Location = new System.Drawing.Point(249, 108);
            this.buttonWake.MinimumSize = new System.Drawing.Size(75, 23);
            this.buttonWake.Name = "buttonWake";
            this.buttonWake.Size = new System.Drawing.Size(75, 23);
            this.buttonWake.TabIndex = 8;
            this.buttonWake.Text = "Wake";
            this.buttonWake.UseVisualStyleBackColor = true;
            this.buttonWake.Click += new System.EventHandler(this.ButtonWake_Click);
            // 
            // buttonPark
            // 
            this.buttonPark.Location = new System.Drawing.Point(87, 108);
            this.buttonPark.MinimumSize = new System.Drawing.Size(75, 23);
            this.buttonPark.Name = "buttonPark";
            this.buttonPark.Size = new System.Drawing.Size(75, 23);
            this.buttonPark.TabIndex = 6;
            this.buttonPark.Text = "Park";
            this.buttonPark.UseVisualStyleBackColor = true;
            this.buttonPark.Click += new System.EventHandler(this.ButtonPark_Click);
            // 
            // buttonSleep
            // 
            this.buttonSleep.Location = new System.Drawing.Point(168, 108);
            this.buttonSleep.MinimumSize = new System.Drawing.Size(75, 23);
            this.buttonSleep.Name = "buttonSleep";
            this.buttonSleep.Size = new System.Drawing.Size(75, 23);
            this.buttonSleep.TabIndex = 7;
            this.buttonSleep.Text = "Sleep";
            this.buttonSleep.UseVisualStyleBackColor = true;
            this.buttonSleep.Click += new System.EventHandler(this.ButtonSleep_Click);
            // 
            // buttonHome
            // 
            this.buttonHome.Location = new System.Drawing.Point(6, 108);
            this.buttonHome.MinimumSize = new System.Drawing.Size(75, 23);
            this.buttonHome.Name = "buttonHome";
            this.buttonHome.Size = new System.Drawing.Size(75, 23);
            this.buttonHome.TabIndex = 5;
            this.buttonHome.Text = "Home";
            this.buttonHome.UseVisualStyleBackColor = true;
            this.buttonHome.Click += new System.EventHandler(this.ButtonHome_Click);
            // 
            // comboBoxPyxisLE
            // 
            this.comboBoxPyxisLE.FormattingEnabled = true;
            this.comboBoxPyxisLE.Location = new System.Drawing.Point(318, 66);
            this.comboBoxPyxisLE.Name = "comboBoxPyxisLE";
            this.comboBoxPyxisLE.Size = new System.Drawing.Size(121, 21);
            this.comboBoxPyxisLE.TabIndex = 3;
            // 
            // comboBoxEthernet
            // 
            this.comboBoxEthernet.FormattingEnabled = true;
            this.comboBoxEthernet.Location = new System.Drawing.Point(318, 43);
            this.comboBoxEthernet.Name = "comboBoxEthernet";
            this.comboBoxEthernet.Size = new System.Drawing.Size(121, 21);
            this.comboBoxEthernet.TabIndex = 4;
            // 
            // comboBoxSerial
            // 
            this.comboBoxSerial.FormattingEnabled = true;
            this.comboBoxSerial.Location = new System.Drawing.Point(318, 20);
            this.comboBoxSerial.Name = "comboBoxSerial";
            this.comboBoxSerial.Size = new System.Drawing.Size(121, 21);
            this.comboBoxSerial.TabIndex = 5;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(150, 18);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(87, 23);
            this.buttonRefresh.TabIndex = 6;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // radioButtonEthernet
            // 
            this.radioButtonEthernet.AutoSize = true;
            this.radioButtonEthernet.Location = new System.Drawing.Point(247, 44);
            this.radioButtonEthernet.Name = "radioButtonEthernet";
            this.radioButtonEthernet.Size = new System.Drawing.Size(65, 17);
            this.radioButtonEthernet.TabIndex = 1;
            this.radioButtonEthernet.TabStop = true;
            this.radioButtonEthernet.Text = "Ethernet";
            this.radioButtonEthernet.UseVisualStyleBackColor = true;
            this.radioButtonEthernet.CheckedChanged += new System.EventHandler(this.radioButtonEthernet_CheckedChanged);
            // 
            // radioButtonPyxisLE
            // 
            this.radioButtonPyxisLE.AutoSize = true;
            this.radioButtonPyxisLE.Location = new System.Drawing.Point(247, 67);
            this.radioButtonPyxisLE.Name = "radioButtonPyxisLE";
            this.radioButtonPyxisLE.Size = new System.Drawing.Size(65, 17);
            this.radioButtonPyxisLE.TabIndex = 2;
            this.radioButtonPyxisLE.TabStop = true;
            this.radioButtonPyxisLE.Text = "Pyxis LE";
            this.radioButtonPyxisLE.UseVisualStyleBackColor = true;
            this.radioButtonPyxisLE.CheckedChanged += new System.EventHandler(this.radioButtonPyxisLE_CheckedChanged);
            // 
            // PowerLight
            // 
            this.PowerLight.BackColor = System.Drawing.Color.Gray;
            this.PowerLight.Cursor = System.Windows.Forms.Cursors.Hand;
            this.PowerLight.Location = new System.Drawing.Point(6, 19);
            this.PowerLight.MaximumSize = new System.Drawing.Size(22, 22);
            this.PowerLight.MinimumSize = new System.Drawing.Size(22, 22);
            this.PowerLight.Name = "PowerLight";
            this.PowerLight.Size = new System.Drawing.Size(22, 22);
            this.PowerLight.TabIndex = 25;
            this.PowerLight.TabStop = false;
            this.PowerLight.Click += new System.EventHandler(this.PowerLight_Click);
            // 
            // buttonDisconnect
            // 
            this.buttonDisconnect.Location = new System.Drawing.Point(34, 47);
            this.buttonDisconnect.MinimumSize = new System.Drawing.Size(75, 23);
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.Size = new System.Drawing.Size(75, 26);
            this.buttonDisconnect.TabIndex = 23;
            this.buttonDisconnect.Text = "Disconnect";
            this.buttonDisconnect.UseVisualStyleBackColor = true;
            this.buttonDisconnect.Click += new System.EventHandler(this.ButtonDisconnect_Click);
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point(34, 18);
            this.buttonConnect.MinimumSize = new System.Drawing.Size(75, 23);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(75, 23);
            this.buttonConnect.TabIndex = 24;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.ButtonConnect_Click);
            // 
            // radioButtonSerial
            // 
            this.radioButtonSerial.AutoSize = true;
            this.radioButtonSerial.Location = new System.Drawing.Point(247, 21);
            this.radioButtonSerial.Name = "radioButtonSerial";
            this.radioButtonSerial.Size = new System.Drawing.Size(51, 17);
            this.radioButtonSerial.TabIndex = 0;
            this.radioButtonSerial.TabStop = true;
            this.radioButtonSerial.Text = "Serial";
            this.radioButtonSerial.UseVisualStyleBackColor = true;
            this.radioButtonSerial.CheckedChanged += new System.EventHandler(this.radioButtonSerial_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.panelSettings);
            this.groupBox1.Location = new System.Drawing.Point(3, 154);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(449, 329);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Settings";
            // 
            // panelSettings
            // 
            this.panelSettings.Location = new System.Drawing.Point(6, 13);
            this.panelSettings.Name = "panelSettings";
            this.panelSettings.Size = new System.Drawing.Size(437, 307);
            this.panelSettings.TabIndex = 14;
            // 
            // PyxisSetupControl
            // 
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Name = "PyxisSetupControl";
            this.Size = new System.Drawing.Size(461, 512);
            this.Load += new System.EventHandler(this.SetupDialogABS_Shown);
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.groupBoxConnectionSetup.ResumeLayout(false);
            this.groupBoxConnectionSetup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PowerLight)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
