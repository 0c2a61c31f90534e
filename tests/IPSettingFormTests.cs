/*
 * Runs the settings dialog against a stub instrument process and checks what it shows, finding
 * controls by name and reading their text, read-only state and status label. Device picks a free
 * loopback port, starts the stub with that port and a temporary link path, and waits for its first
 * output line. Tests run one at a time. Several tests store settings over the local link and then
 * reopen the dialog over TCP, on the same Device, to read back what the stub kept.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TortaVan.Tests
{
    /// <summary>
    /// Runs stubs/device.py on a free TCP port and a pty link of its own while the test lasts.
    /// </summary>
    public sealed class Device : IDisposable
    {
        private readonly Process process;
        public readonly string TcpName;
        /// <summary>
        /// GetTempFileName creates an empty file and returns its path, which is handed to the stub
        /// as its link name.
        /// </summary>
        public readonly string PtyName = Path.GetTempFileName();

        public Device(string options = "")
        {
            // Port 0 lets the system pick a free port; the listener is stopped right away so the
            // stub can bind that number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            TcpName = "127.0.0.1:" + port;
            // The script path is relative to the test output directory, four levels up.
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/device.py");
            process = Process.Start(new ProcessStartInfo("python3", $"{script} --port {port} --link {PtyName} {options}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Reads one line of the stub's output before returning, so no form opens before the
            // stub has printed it.
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // Waiting after Kill ensures the process is gone before the next test starts its own.
            process.Kill();
            process.WaitForExit();
        }
    }

    public class IPSettingFormTests
    {
        private const string StaticValues = "192.0.2.10 255.255.255.0 192.0.2.1 00:00:5E:00:53:01";
        private const string LeasedValues = "198.51.100.20 255.255.255.0 198.51.100.1 00:00:5E:00:53:01";

        private static IPSettingForm Open(string portName)
        {
            IPSettingForm form = new IPSettingForm(portName);
            form.Show();
            return form;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; indexing [0] throws if no control has that name.
            return (T)form.Controls.Find(name, true)[0];
        }

        private static string Fields(Form form)
        {
            // The order matches StaticValues and LeasedValues: address, mask, gateway, MAC.
            return string.Join(" ", new[] { "ipTextBox", "maskTextBox", "gatewayTextBox", "macTextBox" }
                .Select(name => Find<TextBox>(form, name).Text));
        }

        private static string Status(Form form)
        {
            return Find<Label>(form, "statusLabel").Text;
        }

        private static bool[] Locked(Form form)
        {
            return new[] { "ipTextBox", "maskTextBox", "gatewayTextBox" }
                .Select(name => Find<TextBox>(form, name).ReadOnly).ToArray();
        }

        private static void StoreStatic(Form form, string ip, string mask, string gateway)
        {
            // DHCP is cleared first because the address fields are read-only while it is checked.
            Find<CheckBox>(form, "dhcpCheckBox").Checked = false;
            Find<TextBox>(form, "ipTextBox").Text = ip;
            Find<TextBox>(form, "maskTextBox").Text = mask;
            Find<TextBox>(form, "gatewayTextBox").Text = gateway;
            Find<Button>(form, "storeButton").PerformClick();
        }

        [Fact]
        public void LocalLinkReadsSettingsAndDhcpLocksFields()
        {
            using (Device device = new Device())
            using (IPSettingForm form = Open(device.PtyName))
            {
                Assert.Equal(LeasedValues, Fields(form));
                Assert.Equal("Network settings read.", Status(form));
                Assert.All(Locked(form), Assert.True);
                // Clearing and rechecking DHCP on the local link unlocks and relocks the three
                // address fields.
                Find<CheckBox>(form, "dhcpCheckBox").Checked = false;
                Assert.All(Locked(form), Assert.False);
                Find<CheckBox>(form, "dhcpCheckBox").Checked = true;
                Assert.All(Locked(form), Assert.True);
            }
        }

        [Fact]
        public void TcpLinkReadsSettingsReadOnly()
        {
            using (Device device = new Device("--dhcp OFF"))
            using (IPSettingForm form = Open(device.TcpName))
            {
                Assert.Equal(StaticValues, Fields(form));
                // Over TCP, clearing DHCP leaves the fields locked.
                Find<CheckBox>(form, "dhcpCheckBox").Checked = false;
                Assert.All(Locked(form), Assert.True);
                Assert.False(Find<CheckBox>(form, "dhcpCheckBox").Enabled);
                Assert.False(Find<Button>(form, "storeButton").Enabled);
                Assert.StartsWith("Read-only over TCP.", Status(form));
            }
        }

        [Fact]
        public void AbsentPortOpensAndSaysWhy()
        {
            // A path under the temp directory that is expected not to exist, so the form opens
            // with only the error and empty fields.
            using (IPSettingForm form = Open(Path.Combine(Path.GetTempPath(), "no-such-port")))
            {
                Assert.StartsWith("Cannot reach the instrument: ", Status(form));
                Assert.Equal("", Find<TextBox>(form, "ipTextBox").Text);
            }
        }

        [Fact]
        public void StoreStaticAddressThenDhcp()
        {
            using (Device device = new Device())
            {
                using (IPSettingForm form = Open(device.PtyName))
                {
                    StoreStatic(form, "192.0.2.50", "255.255.255.0", "192.0.2.1");
                    // The status joins the store message and the message from the read that
                    // follows it.
                    Assert.Equal("Network settings stored. Network settings read.", Status(form));
                }
                // Reading over TCP shows the stored values reached the stub.
                using (IPSettingForm form = Open(device.TcpName))
                    Assert.Equal("192.0.2.50 255.255.255.0 192.0.2.1 00:00:5E:00:53:01", Fields(form));
                using (IPSettingForm form = Open(device.PtyName))
                {
                    // The form opens with DHCP checked, as read, so storing switches back and the
                    // leased values return.
                    Find<Button>(form, "storeButton").PerformClick();
                    Assert.Equal(LeasedValues, Fields(form));
                }
            }
        }

        [Fact]
        public void StoreRefusesBadFieldAndSendsNothing()
        {
            using (Device device = new Device("--dhcp OFF"))
            {
                using (IPSettingForm form = Open(device.PtyName))
                {
                    // 300 is above 255, so the gateway fails validation.
                    StoreStatic(form, "192.0.2.50", "255.255.255.0", "192.0.2.300");
                    Assert.Equal("Not a valid Network Gateway: \"192.0.2.300\"", Status(form));
                }
                // The stub still holds the static values, showing that nothing was sent.
                using (IPSettingForm form = Open(device.TcpName))
                    Assert.Equal(StaticValues, Fields(form));
            }
        }
    }
}
