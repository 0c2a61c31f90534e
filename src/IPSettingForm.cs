/*
 * Reads an instrument's LAN address, subnet mask, gateway and MAC over an InstrumentLink opened on
 * the given port name, and can write back either DHCP or a fixed address. A port name containing a
 * colon marks a TCP target, which leaves the address fields read-only and disables the DHCP box
 * and the Store button. UpdateEditableFields uses the DHCP box and the TCP flag together to decide
 * whether the three address fields can be edited. Each Refresh or Store opens and disposes its own
 * link, and Store finishes with a Refresh so the fields show what the instrument reports
 * afterwards.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace TortaVan
{
    public partial class IPSettingForm : Form
    {
        private string targetPortName;
        private bool isTcpTarget;

        private CheckBox dhcpCheckBox;
        private GroupBox configGroupBox;
        private Label ipLabel;
        private TextBox ipTextBox;
        private Label portLabel;
        private TextBox portTextBox;
        private Label maskLabel;
        private TextBox maskTextBox;
        private Label gatewayLabel;
        private TextBox gatewayTextBox;
        private Label macLabel;
        private TextBox macTextBox;
        private Button refreshButton;
        private Button storeButton;
        private Label statusLabel;

        public IPSettingForm(string portName)
        {
            targetPortName = portName;
            // A null name counts as a serial target, not TCP.
            isTcpTarget = portName != null && portName.Contains(":");

            InitializeComponent();

            // Default checked
            dhcpCheckBox.Checked = true;
            UpdateEditableFields();
            // The read runs inside the constructor, before the form is shown, so a slow link
            // delays opening; a failure ends up in the status label rather than throwing.
            Refresh_Click(this, EventArgs.Empty); // Immediately fetch current IP

            // This runs after the read, so for TCP targets it replaces the read's status message.
            if (isTcpTarget)
            {
                dhcpCheckBox.Enabled = false;
                storeButton.Enabled = false;
                statusLabel.Text = "Read-only over TCP. Use USB/UART to change network settings.";
            }
        }

        private void InitializeComponent()
        {
            dhcpCheckBox = new CheckBox();
            configGroupBox = new GroupBox();
            ipLabel = new Label();
            ipTextBox = new TextBox();
            portLabel = new Label();
            portTextBox = new TextBox();
            maskLabel = new Label();
            maskTextBox = new TextBox();
            gatewayLabel = new Label();
            gatewayTextBox = new TextBox();
            macLabel = new Label();
            macTextBox = new TextBox();
            refreshButton = new Button();
            storeButton = new Button();
            statusLabel = new Label();
            configGroupBox.SuspendLayout();
            SuspendLayout();

            // dhcpCheckBox
            dhcpCheckBox.AutoSize = true;
            dhcpCheckBox.Font = new Font("微軟正黑體", 12f, FontStyle.Regular, GraphicsUnit.Point, 136);
            dhcpCheckBox.Location = new Point(40, 40);
            dhcpCheckBox.Name = "dhcpCheckBox";
            dhcpCheckBox.Size = new Size(360, 44);
            dhcpCheckBox.TabIndex = 0;
            dhcpCheckBox.Text = "Use DHCP ( Dynamic IP )";
            dhcpCheckBox.UseVisualStyleBackColor = true;
            dhcpCheckBox.CheckedChanged += new EventHandler(DhcpCheckBox_CheckedChanged);

            // configGroupBox
            configGroupBox.Controls.Add(ipLabel);
            configGroupBox.Controls.Add(ipTextBox);
            configGroupBox.Controls.Add(portLabel);
            configGroupBox.Controls.Add(portTextBox);
            configGroupBox.Controls.Add(maskLabel);
            configGroupBox.Controls.Add(maskTextBox);
            configGroupBox.Controls.Add(gatewayLabel);
            configGroupBox.Controls.Add(gatewayTextBox);
            configGroupBox.Controls.Add(macLabel);
            configGroupBox.Controls.Add(macTextBox);
            configGroupBox.Font = new Font("微軟正黑體", 12f, FontStyle.Regular, GraphicsUnit.Point, 136);
            configGroupBox.Location = new Point(30, 110);
            configGroupBox.Name = "configGroupBox";
            configGroupBox.Size = new Size(640, 540);
            configGroupBox.TabIndex = 1;
            configGroupBox.TabStop = false;
            configGroupBox.Text = "Configuration";

            // ipLabel
            ipLabel.AutoSize = true;
            ipLabel.Location = new Point(20, 40);
            ipLabel.Name = "ipLabel";
            ipLabel.Size = new Size(160, 32);
            ipLabel.TabIndex = 0;
            ipLabel.Text = "IP Address:";

            // ipTextBox
            ipTextBox.BackColor = Color.White;
            ipTextBox.BorderStyle = BorderStyle.FixedSingle;
            ipTextBox.Location = new Point(20, 80);
            ipTextBox.Name = "ipTextBox";
            ipTextBox.Size = new Size(330, 45);
            ipTextBox.TabIndex = 1;
            ipTextBox.TextAlign = HorizontalAlignment.Center;

            // portLabel
            portLabel.AutoSize = true;
            portLabel.Location = new Point(380, 40);
            portLabel.Name = "portLabel";
            portLabel.Size = new Size(90, 32);
            portLabel.TabIndex = 2;
            portLabel.Text = "Port:";

            // portTextBox
            portTextBox.BackColor = Color.WhiteSmoke;
            portTextBox.ForeColor = SystemColors.ControlDark;
            portTextBox.BorderStyle = BorderStyle.FixedSingle;
            portTextBox.Location = new Point(380, 80);
            portTextBox.Name = "portTextBox";
            portTextBox.ReadOnly = true;
            portTextBox.Size = new Size(220, 45);
            portTextBox.TabIndex = 3;
            portTextBox.TextAlign = HorizontalAlignment.Center;
            portTextBox.Text = "5025";

            // maskLabel
            maskLabel.AutoSize = true;
            maskLabel.Location = new Point(20, 160);
            maskLabel.Name = "maskLabel";
            maskLabel.Size = new Size(220, 32);
            maskLabel.TabIndex = 4;
            maskLabel.Text = "Subnet Mask:";

            // maskTextBox
            maskTextBox.BackColor = Color.White;
            maskTextBox.BorderStyle = BorderStyle.FixedSingle;
            maskTextBox.Location = new Point(20, 200);
            maskTextBox.Name = "maskTextBox";
            maskTextBox.Size = new Size(580, 45);
            maskTextBox.TabIndex = 5;
            maskTextBox.TextAlign = HorizontalAlignment.Center;

            // gatewayLabel
            gatewayLabel.AutoSize = true;
            gatewayLabel.Location = new Point(20, 280);
            gatewayLabel.Name = "gatewayLabel";
            gatewayLabel.Size = new Size(280, 32);
            gatewayLabel.TabIndex = 6;
            gatewayLabel.Text = "Network Gateway:";

            // gatewayTextBox
            gatewayTextBox.BackColor = Color.White;
            gatewayTextBox.BorderStyle = BorderStyle.FixedSingle;
            gatewayTextBox.Location = new Point(20, 320);
            gatewayTextBox.Name = "gatewayTextBox";
            gatewayTextBox.Size = new Size(580, 45);
            gatewayTextBox.TabIndex = 7;
            gatewayTextBox.TextAlign = HorizontalAlignment.Center;

            // macLabel
            macLabel.AutoSize = true;
            macLabel.Location = new Point(20, 400);
            macLabel.Name = "macLabel";
            macLabel.Size = new Size(220, 32);
            macLabel.TabIndex = 8;
            macLabel.Text = "MAC Address:";

            // macTextBox
            macTextBox.BackColor = Color.WhiteSmoke;
            macTextBox.ForeColor = SystemColors.ControlDark;
            macTextBox.BorderStyle = BorderStyle.FixedSingle;
            macTextBox.Location = new Point(20, 440);
            macTextBox.Name = "macTextBox";
            macTextBox.ReadOnly = true;
            macTextBox.Size = new Size(580, 45);
            macTextBox.TabIndex = 9;
            macTextBox.TextAlign = HorizontalAlignment.Center;

            // refreshButton
            refreshButton.FlatStyle = FlatStyle.Flat;
            refreshButton.Font = new Font("微軟正黑體", 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            refreshButton.Location = new Point(120, 680);
            refreshButton.Name = "refreshButton";
            refreshButton.Size = new Size(200, 70);
            refreshButton.TabIndex = 2;
            refreshButton.Text = "Refresh";
            refreshButton.UseVisualStyleBackColor = true;
            refreshButton.Click += new EventHandler(Refresh_Click);

            // storeButton
            storeButton.FlatStyle = FlatStyle.Flat;
            storeButton.Font = new Font("微軟正黑體", 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            storeButton.Location = new Point(380, 680);
            storeButton.Name = "storeButton";
            storeButton.Size = new Size(200, 70);
            storeButton.TabIndex = 3;
            storeButton.Text = "Store";
            storeButton.UseVisualStyleBackColor = true;
            storeButton.Click += new EventHandler(Store_Click);

            // statusLabel
            statusLabel.AutoSize = false;
            statusLabel.Font = new Font("微軟正黑體", 12f, FontStyle.Regular, GraphicsUnit.Point, 136);
            statusLabel.Location = new Point(35, 765);
            statusLabel.Name = "statusLabel";
            statusLabel.Size = new Size(630, 80);
            statusLabel.TabIndex = 4;

            // IPSettingForm
            AutoScaleDimensions = new SizeF(192f, 192f);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScroll = true;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(0, 0, 0, 30);
            ClientSize = new Size(700, 900);
            Controls.Add(statusLabel);
            Controls.Add(storeButton);
            Controls.Add(refreshButton);
            Controls.Add(configGroupBox);
            Controls.Add(dhcpCheckBox);
            Font = new Font("微軟正黑體", 9f, FontStyle.Regular, GraphicsUnit.Point, 136);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "IPSettingForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "IP Setting";
            configGroupBox.ResumeLayout(false);
            configGroupBox.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private void UpdateEditableFields()
        {
            // A TCP target keeps the fields read-only whatever the DHCP box says.
            bool isReadOnly = isTcpTarget || dhcpCheckBox.Checked;
            Color fg = isReadOnly ? SystemColors.ControlDark : SystemColors.WindowText;
            Color bg = isReadOnly ? Color.WhiteSmoke : Color.White;
            
            ipTextBox.ReadOnly = isReadOnly;
            ipTextBox.BackColor = bg;
            ipTextBox.ForeColor = fg;
            
            maskTextBox.ReadOnly = isReadOnly;
            maskTextBox.BackColor = bg;
            maskTextBox.ForeColor = fg;
            
            gatewayTextBox.ReadOnly = isReadOnly;
            gatewayTextBox.BackColor = bg;
            gatewayTextBox.ForeColor = fg;
        }

        private void DhcpCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateEditableFields();
        }

        /// <summary>
        /// Reads the address, mask and gateway in use and the MAC address from the instrument.
        /// </summary>
        private void Refresh_Click(object sender, EventArgs e)
        {
            try
            {
                // If any query throws, the fields filled before it keep their new values.
                using (InstrumentLink link = new InstrumentLink(targetPortName, isTcpTarget))
                {
                    ipTextBox.Text = link.Query("LAN:IP?");
                    maskTextBox.Text = link.Query("LAN:MASK?");
                    gatewayTextBox.Text = link.Query("LAN:GATE?");
                    macTextBox.Text = link.Query("LAN:MAC?");
                }
                statusLabel.Text = "Network settings read.";
            }
            catch (Exception ex)
            {
                statusLabel.Text = "Cannot reach the instrument: " + ex.Message;
            }
        }

        /// <summary>
        /// Stores DHCP, or the fixed address, mask and gateway, then reads the settings back.
        /// </summary>
        private void Store_Click(object sender, EventArgs e)
        {
            TextBox[] fields = { ipTextBox, maskTextBox, gatewayTextBox };
            Label[] labels = { ipLabel, maskLabel, gatewayLabel };
            string[] commands = { "LAN:IP ", "LAN:MASK ", "LAN:GATE " };
            IPAddress address;
            // Validation runs only with DHCP off. The first text that IPAddress.TryParse rejects
            // is named by its label, for example Not a valid Subnet Mask: "abc", and nothing is
            // sent.
            for (int i = 0; i < fields.Length && !dhcpCheckBox.Checked; i++)
            {
                if (!IPAddress.TryParse(fields[i].Text, out address))
                {
                    statusLabel.Text = "Not a valid " + labels[i].Text + " \"" + fields[i].Text + "\"";
                    return;
                }
            }

            try
            {
                using (InstrumentLink link = new InstrumentLink(targetPortName, isTcpTarget))
                {
                    if (dhcpCheckBox.Checked)
                    {
                        link.Send("LAN:DHCP ON");
                    }
                    else
                    {
                        // commands[i] pairs with fields[i], so the three arrays must stay in the
                        // same order; the address, mask and gateway go out before DHCP OFF.
                        for (int i = 0; i < fields.Length; i++)
                            link.Send(commands[i] + fields[i].Text);
                        link.Send("LAN:DHCP OFF");
                    }
                }
            }
            catch (Exception ex)
            {
                statusLabel.Text = "Cannot reach the instrument: " + ex.Message;
                return;
            }

            // Read back what the instrument now uses; a failed read-back stays in the status.
            Refresh_Click(sender, e);
            // Refresh's own message is kept after this prefix, giving for example "Network
            // settings stored. Cannot reach the instrument: ...".
            statusLabel.Text = "Network settings stored. " + statusLabel.Text;
        }
    }
}
