/*
 * Runs field derotation for one instance and gives it a small window. The constructor connects the
 * instance's telescope first. It then builds a CoreInstance from functions rather than device
 * objects, so each call of them looks the rotator or telescope up again, and copies the three
 * stored options into it. InitUI builds the window: the ProgID box and button swap the telescope,
 * each option checkbox writes both the stored setting and the engine property, and a timer
 * refreshes the readouts. Dispose stops compensation and closes the window if it is still open.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using AltAzEngine;
using Jalrobex.Windows;
using Pyxis.DeviceManager;

namespace ASCOM.CalsaTec
{
    /// <summary>
    /// Derotation for one instance: the engine that turns the instance's rotator against its telescope's field
    /// rotation, and a window to choose the telescope, set the options and watch the engine.
    /// </summary>
    internal class AltAzInstance : IDisposable
    {
        private readonly int instanceID;
        private Form window;

        internal CoreInstance AltAzCore { get; }

        internal AltAzInstance(int instanceID)
        {
            this.instanceID = instanceID;
            // Before the engine, whose thread starts at once and asks for the telescope too.
            ConnectTelescope();
            AltAzCore = new CoreInstance(() => PyxisManager.GetRotator(instanceID), () => SharedResources.GetTelescope(instanceID))
            {
                ReverseDerotation = SharedResources.ReverseDerotation(instanceID),
                CorrectForSlews = SharedResources.CorrectForSlews(instanceID),
                UsePWCalculation = SharedResources.UsePW4Data(instanceID),
            };
        }

        /// <summary>
        /// Connect failures are only logged. A telescope that is missing or refuses does not stop
        /// the constructor or the button handler.
        /// </summary>
        private void ConnectTelescope()
        {
            try
            {
                SharedResources.GetTelescope(instanceID).Connected = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogMessage(ex);
            }
        }

        internal void InitUI()
        {
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            var progID = new TextBox { Text = SharedResources.TelescopeProgID(instanceID), Width = 250 };
            var useTelescope = new Button { Text = "Use telescope", AutoSize = true };
            useTelescope.Click += (sender, e) =>
            {
                // Stores the typed ProgID and asks SharedResources to change the instance's
                // telescope. It then connects whatever GetTelescope returns after that change.
                SharedResources.TelescopeProgID(instanceID, progID.Text);
                SharedResources.ChangeTelescope(instanceID);
                ConnectTelescope();
            };
            var readouts = new Label { AutoSize = true };
            layout.Controls.AddRange(new Control[]
            {
                new Label { Text = "Telescope ProgID:", AutoSize = true }, progID, useTelescope,
                Option("Reverse derotation", AltAzCore.ReverseDerotation, on => { SharedResources.ReverseDerotation(instanceID, on); AltAzCore.ReverseDerotation = on; }),
                Option("Correct for slews", AltAzCore.CorrectForSlews, on => { SharedResources.CorrectForSlews(instanceID, on); AltAzCore.CorrectForSlews = on; }),
                Option("Use PWI4 field angle", AltAzCore.UsePWCalculation, on => { SharedResources.UsePW4Data(instanceID, on); AltAzCore.UsePWCalculation = on; }),
                readouts,
            });
            // Polls the engine's properties every 500 ms on the UI thread. The timer is disposed
            // when the window closes, so it stops ticking against a closed form.
            var timer = new Timer { Interval = 500, Enabled = true };
            timer.Tick += (sender, e) => readouts.Text = string.Format(CultureInfo.InvariantCulture,
                "Parallactic angle: {0:F2}°\nError: {1:F3}°\nRotation rate: {2:F5}°/s\nAltitude: {3:F2}°\nAzimuth: {4:F2}°\nLatitude: {5:F2}°",
                AltAzCore.ParallacticAngle, AltAzCore.Error, AltAzCore.RotationRate, AltAzCore.Altitude, AltAzCore.Azimuth, AltAzCore.Latitude);
            window = new Form { Text = "Alt-Az derotation - " + SharedResources.GetProgID(instanceID), Width = 300, Height = 330 };
            window.Controls.Add(layout);
            window.FormClosed += (sender, e) => timer.Dispose();
            window.Show();
        }

        /// <summary>
        /// Makes a checkbox that hands each new state to save. Checked is set in the initializer
        /// before the handler is attached, so building the box saves nothing.
        /// </summary>
        private static CheckBox Option(string text, bool value, Action<bool> save)
        {
            var box = new CheckBox { Text = text, Checked = value, AutoSize = true };
            box.CheckedChanged += (sender, e) => save(box.Checked);
            return box;
        }

        /// <summary>
        /// Stops compensation before closing the window. window is null if InitUI never ran, and a
        /// window the user already closed is disposed, hence the check.
        /// </summary>
        public void Dispose()
        {
            AltAzCore.RunParallacticAngleCompensation = false;
            if (window != null && !window.IsDisposed)
                window.Close();
        }
    }
}
