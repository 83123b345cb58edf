/*
 * Exercises the hub's rotator driver object and its setup window against a simulated device. The
 * tests cover driver commands and actions, shared connections between two driver objects, errors
 * while disconnected, and the setup window for G3, LE and G1 models. WaitWhile and ConnectG3 are
 * shared with AltAzTests. Answer clicks through message boxes that the window opens modally.
 * Parallel test runs are turned off for the whole assembly, because the tests share instance 0,
 * the simulator's port and process-wide settings.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ASCOM.CalsaTec;
using ASCOM.CalsaTec.Instance;
using EvvoMex.Utilities;
using Jalrobex.Interfaces;
using Pyxis.DeviceManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HubTests
{
    /// <summary>
    /// Polls every 50 ms for at most 15 seconds and returns silently on timeout, so a stuck device
    /// shows up as a failing assert afterwards. Application.DoEvents keeps window messages and the
    /// timer used by Answer running while a test waits.
    /// </summary>
    public static void WaitWhile(Func<bool> condition)
    {
        var until = DateTime.Now.AddSeconds(15);
        while (condition() && DateTime.Now < until)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// A new driver object of instance 0, connected to the simulated G3 at rest with no sync offset.
    /// </summary>
    public static Rotator ConnectG3()
    {
        PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Ethernet, "127.0.0.1");
        var rotator = new Rotator(0) { Connected = true };
        // A newly connected G3 may be moving or homing, and the sync must wait until it rests.
        WaitWhile(() => rotator.IsMoving || rotator.Action("IsHoming", "") == "True");
        // Syncing to the mechanical position makes the offset zero, so Position equals
        // MechanicalPosition from here on.
        rotator.Sync(rotator.MechanicalPosition);
        return rotator;
    }

    [Fact]
    public void DriverObjectMovesSyncsHomesParksAndAnswersActions()
    {
        using (new Simulator("--model G3 --tcp"))
        {
            var rotator = ConnectG3();
            Assert.Equal("True", rotator.Action("IsHomed", ""));
            Assert.Equal("PyxisG3", rotator.Action("GetModel", ""));
            Assert.Equal(360f / 4096, rotator.StepSize, 6);
            // Absolute targets wrap into 0–360: −90 becomes 270.
            rotator.MoveAbsolute(-90);
            Assert.True(rotator.IsMoving);
            Assert.Equal(270, rotator.TargetPosition, 1);
            WaitWhile(() => rotator.IsMoving);
            Assert.Equal(270, rotator.Position, 1);
            // A relative move of −60 from 270 heads toward 210. The halt after 300 ms must leave
            // the rotator strictly between its start and its end, hence the range of 211 to 269.
            rotator.Move(-60);
            Thread.Sleep(300);
            rotator.Halt();
            Assert.False(rotator.IsMoving);
            Assert.InRange(rotator.Position, 211, 269);
            rotator.Sync(10);
            Assert.Equal(10, rotator.Position, 1);
            rotator.Action("Home", "");
            Assert.Equal("True", rotator.Action("IsHoming", ""));
            WaitWhile(() => rotator.Action("IsHoming", "") == "True");
            // Homing resets the mechanical position to 0 whatever sync was set before.
            Assert.Equal(0, rotator.MechanicalPosition, 1);
            ((Jalrobex.Pyxis.G3.Rotator)PyxisManager.GetRotator(0)).ParkPosition = 45;
            rotator.Action("Park", "");
            WaitWhile(() => rotator.IsMoving);
            Assert.Equal(45, rotator.MechanicalPosition, 1);
            rotator.Reverse = true;
            Assert.True(rotator.Reverse);
            // After Reverse is switched on, the mechanical position of the parked rotator reads 0.
            Assert.Equal(0, rotator.MechanicalPosition, 1);
            rotator.Connected = false;
        }
    }

    [Fact]
    public void TheDeviceStaysConnectedWhileEitherDriverObjectIs()
    {
        using (new Simulator("--model G3 --tcp"))
        {
            var first = ConnectG3();
            // A second driver object on the same instance connects as a separate client of the
            // same device.
            var second = new Rotator(0) { Connected = true };
            first.Connected = false;
            // Disconnecting and disposing the first object must not drop the second object's
            // connection. The device disconnects only when the last client leaves.
            first.Dispose();
            Assert.False(first.Connected);
            Assert.True(second.Connected);
            Assert.Equal(0, second.Position, 1);
            second.Connected = false;
            Assert.False(PyxisManager.GetRotator(0).Connected);
        }
    }

    [Fact]
    public void CallsWhileDisconnectedThrowNotConnected()
    {
        // Only the connection is configured, and no simulator is running. The driver object is
        // never connected, so every call must throw NotConnectedException before it reaches the
        // network.
        PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Ethernet, "127.0.0.1");
        var rotator = new Rotator(0);
        Assert.Throws<NotConnectedException>(() => rotator.MoveAbsolute(10));
        Assert.Throws<NotConnectedException>(() => rotator.Move(10));
        Assert.Throws<NotConnectedException>(() => rotator.IsMoving);
        Assert.Throws<NotConnectedException>(() => rotator.StepSize);
    }

    /// <summary>
    /// The search covers all nested controls. Single throws if the name is missing or appears more
    /// than once, so a layout change fails loudly instead of picking the wrong control.
    /// </summary>
    private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

    [Fact]
    public void HubWindowFindsConnectsSavesHomesParksAndDisconnectsAfterAsking()
    {
        using (new Simulator("--model G3 --tcp"))
        using (var window = new InterfaceSetup(0))
        {
            window.Show();
            var setup = (PyxisSetupControl)window.Controls[0];
            Find<RadioButton>(setup, "radioButtonEthernet").Checked = true;
            // Refresh must list the simulator's loopback address among the addresses found.
            Find<Button>(setup, "buttonRefresh").PerformClick();
            var addresses = Find<ComboBox>(setup, "comboBoxEthernet");
            Assert.Contains("127.0.0.1", addresses.Items.Cast<string>());
            addresses.SelectedItem = "127.0.0.1";
            // The click handlers are called directly so the test does not depend on the button
            // layout. A red power light means connected, and gray means disconnected.
            setup.ButtonConnect_Click(null, EventArgs.Empty);
            Assert.Equal(System.Drawing.Color.Red, setup.PowerLight.BackColor);
            var rotator = (Jalrobex.Pyxis.G3.Rotator)PyxisManager.GetRotator(0);
            Assert.True(rotator.Connected);

            var settings = (G3Control)Find<Panel>(setup, "panelSettings").Controls[0];
            // The second number box holds the LED brightness. Its shown default of 50 is checked
            // before it is changed to 70 and saved to the device.
            var numbers = settings.Controls[0].Controls.OfType<NumericUpDown>().ToList();
            Assert.Equal(50, numbers[1].Value);
            numbers[1].Value = 70;
            Find<Button>(settings, "buttonSave").PerformClick();
            Assert.Equal(70, rotator.LEDBrightness);

            rotator.MoveMechanical(90);
            WaitWhile(() => rotator.IsMoving);
            setup.ButtonHome_Click(null, EventArgs.Empty);
            WaitWhile(() => rotator.IsHoming);
            Assert.Equal(0, rotator.MechanicalPosition, 1);
            rotator.ParkPosition = 30;
            setup.ButtonPark_Click(null, EventArgs.Empty);
            WaitWhile(() => rotator.IsMoving);
            Assert.Equal(30, rotator.MechanicalPosition, 1);

            // Each Answer is set up before the click that opens the box, because the box is modal
            // and the click does not return until it closes. "No" must leave the device connected,
            // and "Yes" must disconnect it.
            Answer("Disconnect All?", "No");
            setup.ButtonDisconnect_Click(null, EventArgs.Empty);
            Assert.True(rotator.Connected);
            Answer("Disconnect All?", "Yes");
            setup.ButtonDisconnect_Click(null, EventArgs.Empty);
            Assert.False(rotator.Connected);
            Assert.Equal(System.Drawing.Color.Gray, setup.PowerLight.BackColor);
        }
    }

    [Fact]
    public void HubWindowFindsTheLEBySerialNumberAndSavesItsSettings()
    {
        // The LE model is found through the serial number given to the simulator, which the window
        // pre-selects in its list.
        using (new Simulator("--model LE --serial " + Simulator.Port + " --serial-number 777"))
        using (var window = new InterfaceSetup(0))
        {
            window.Show();
            var setup = (PyxisSetupControl)window.Controls[0];
            Find<RadioButton>(setup, "radioButtonPyxisLE").Checked = true;
            Assert.Equal("777", Find<ComboBox>(setup, "comboBoxPyxisLE").Text);
            setup.ButtonConnect_Click(null, EventArgs.Empty);
            var rotator = (Jalrobex.Pyxis.LE.Rotator)PyxisManager.GetRotator(0);
            var settings = (PyxisLEControl)Find<Panel>(setup, "panelSettings").Controls[0];
            // The first number box is the backlash setting, saved to the device as 20 steps.
            settings.Controls[0].Controls.OfType<NumericUpDown>().First().Value = 20;
            Find<Button>(settings, "buttonSave").PerformClick();
            Assert.Equal(20, rotator.BacklashSteps);
            rotator.Connected = false;
        }
    }

    [Fact]
    public void HubWindowConnectsAG1OverSerialAndSavesItsParkPosition()
    {
        using (new Simulator("--model G1 --serial " + Simulator.Port))
        using (var window = new InterfaceSetup(0))
        {
            window.Show();
            var setup = (PyxisSetupControl)window.Controls[0];
            Find<RadioButton>(setup, "radioButtonSerial").Checked = true;
            Find<ComboBox>(setup, "comboBoxSerial").SelectedItem = Simulator.Port;
            // A failed connect shows its error in a box: closing it lets the test fail rather than wait.
            Answer("", "OK");
            setup.ButtonConnect_Click(null, EventArgs.Empty);
            var rotator = (Jalrobex.Pyxis.G1.Rotator)PyxisManager.GetRotator(0);
            Assert.True(rotator.Connected);
            var settings = (PyxisG1Control)Find<Panel>(setup, "panelSettings").Controls[0];
            // The settings panel must show the G1's firmware version as a label.
            Assert.Contains(settings.Controls[0].Controls.OfType<Label>(), label => label.Text == "G1-2.1.0");
            settings.Controls[0].Controls.OfType<NumericUpDown>().First().Value = 77.25m;
            Find<Button>(settings, "buttonSave").PerformClick();
            Assert.Equal(77.25f, rotator.ParkPosition);
            rotator.Connected = false;
        }
    }

    /// <summary>
    /// Presses the given button of the next message box with the given title, as a user would.
    /// </summary>
    private static void Answer(string title, string button)
    {
        // A Windows Forms timer ticks on the UI thread. It keeps ticking while a modal box runs
        // its own message loop, which lets it find and click that box.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title);
            // Ampersands are removed because button text such as "&Yes" marks a keyboard shortcut,
            // not a visible character.
            var choice = box?.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == button);
            if (choice == null)
                return;
            // The timer is disposed before the click so it answers only one box. If no matching
            // box ever opens, it keeps polling every 100 ms.
            timer.Dispose();
            choice.PerformClick();
        };
        timer.Start();
    }
}
