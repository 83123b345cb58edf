/*
 * Builds settings panels for three rotator kinds on one base class. SettingsControl holds a
 * two-column table and calls the subclass's Build from its constructor and from Rebuild, which
 * clears the table first. Build adds label and value rows through the Add helpers, which return
 * the editable controls so the subclass can keep them in fields. Rotator is looked up on every
 * access and cast to the panel's type, giving null if the instance's rotator is another kind. Each
 * Save compares its controls with the device's current values and writes only those that differ.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pyxis.DeviceManager;

namespace ASCOM.CalsaTec
{
    /// <summary>
    /// Base of the panels that show and save a connected rotator's settings: a column of labelled values read
    /// from the device, built again after a reset.
    /// </summary>
    public abstract class SettingsControl<TRotator> : UserControl where TRotator : class
    {
        private readonly int instanceID;
        private readonly TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill };

        /// <summary>
        /// Build runs from this constructor, before the subclass constructor's body. Subclasses
        /// therefore fill their fields inside Build, and nothing their own constructor sets is
        /// available to it.
        /// </summary>
        protected SettingsControl(int instanceID)
        {
            this.instanceID = instanceID;
            Size = new Size(430, 300);
            Controls.Add(table);
            Rebuild();
        }

        /// <summary>
        /// Evaluated on each use, so every Rotator access in Build and Save is a fresh lookup
        /// through PyxisManager. When it is null, a subclass's first property read throws.
        /// </summary>
        protected TRotator Rotator => PyxisManager.GetRotator(instanceID) as TRotator;

        /// <summary>
        /// Adds the rows, with the device's current values.
        /// </summary>
        protected abstract void Build();

        protected void Rebuild()
        {
            // Clearing first keeps a rebuild from adding a second set of rows below the old ones.
            table.Controls.Clear();
            Build();
        }

        /// <summary>
        /// With two columns, a label and its value fill one row. AddButton adds a single control,
        /// so Save and Reset end up sharing a row.
        /// </summary>
        private void AddRow(string label, Control value)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Right });
            table.Controls.Add(value);
        }

        protected void AddText(string label, object value) => AddRow(label, new Label { Text = Convert.ToString(value), AutoSize = true });

        protected CheckBox AddCheck(string label, bool value)
        {
            var box = new CheckBox { Checked = value };
            AddRow(label, box);
            return box;
        }

        protected NumericUpDown AddNumber(string label, double value, int minimum, int maximum, int decimals = 0)
        {
            var number = new NumericUpDown { Minimum = minimum, Maximum = maximum, DecimalPlaces = decimals };
            // NumericUpDown rejects a Value outside Minimum to Maximum, so the device value is
            // clamped first. For example, a park position of 361.5 shows as 360 and a step time of
            // 1 shows as 2.
            number.Value = Math.Max(minimum, Math.Min(maximum, (decimal)value));
            AddRow(label, number);
            return number;
        }

        protected void AddButton(string text, Action action)
        {
            var button = new Button { Text = text, Name = "button" + text };
            // An exception from the action is shown in a message box titled with the button's text
            // rather than escaping the click handler.
            button.Click += (sender, e) =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, text + " failed");
                }
            };
            table.Controls.Add(button);
        }
    }

    public class PyxisG1Control : SettingsControl<Jalrobex.Pyxis.G1.Rotator>
    {
        private CheckBox homeOnStart, reverse;
        private NumericUpDown parkPosition, stepTime;

        public PyxisG1Control(int instanceID) : base(instanceID) { }

        protected override void Build()
        {
            AddText("Firmware Version:", Rotator.FirmwareVersion);
            AddText("Device Type:", Rotator.DeviceType);
            // The home-on-start row exists only when the device reports that the setting can be
            // changed. Otherwise homeOnStart stays null, which Save checks.
            if (Rotator.CanSetHomeOnStart)
                homeOnStart = AddCheck("Home on Start:", Rotator.HomeOnStart);
            parkPosition = AddNumber("Park Position:", Rotator.ParkPosition, 0, 360, 2);
            AddText("Resolution (Steps):", Rotator.Resolution);
            reverse = AddCheck("Reverse:", Rotator.Reverse);
            AddText("Slew Rate:", Rotator.SlewRate);
            stepTime = AddNumber("Step Time:", Rotator.StepTime, 2, 12);
            AddButton("Save", Save);
        }

        /// <summary>
        /// Reads the edits from the controls kept by Build. It reads each device value again and
        /// writes only where they differ, so Save with nothing changed writes nothing.
        /// </summary>
        private void Save()
        {
            if (reverse.Checked != Rotator.Reverse)
                Rotator.Reverse = reverse.Checked;
            if ((float)parkPosition.Value != Rotator.ParkPosition)
                Rotator.ParkPosition = (float)parkPosition.Value;
            if (homeOnStart != null && homeOnStart.Checked != Rotator.HomeOnStart)
                Rotator.HomeOnStart = homeOnStart.Checked;
            if ((int)stepTime.Value != Rotator.StepTime)
                Rotator.StepTime = (int)stepTime.Value;
        }
    }

    public class G3Control : SettingsControl<Jalrobex.Pyxis.G3.Rotator>
    {
        private CheckBox backlashEnabled, homeOnStart, reverse;
        private NumericUpDown backlashSteps, ledBrightness, parkPosition;

        public G3Control(int instanceID) : base(instanceID) { }

        protected override void Build()
        {
            AddText("Firmware Version:", Rotator.FirmwareVersion);
            AddText("Resolution (Steps):", Rotator.Resolution);
            backlashEnabled = AddCheck("Backlash Comp.:", Rotator.BacklashEnabled);
            backlashSteps = AddNumber("Backlash Steps:", Rotator.BacklashSteps, 0, 255);
            homeOnStart = AddCheck("Home on Start:", Rotator.HomeOnStart);
            ledBrightness = AddNumber("LED Brightness:", Rotator.LEDBrightness, 0, 360);
            parkPosition = AddNumber("Park Position:", Rotator.ParkPosition, 0, 360, 2);
            reverse = AddCheck("Reverse:", Rotator.Reverse);
            AddButton("Save", Save);
            // Rebuilding after the reset shows the device's new values. The fields then refer to
            // the freshly built controls, so a later Save reads those.
            AddButton("Reset", () => { Rotator.Reset(); Rebuild(); });
        }

        private void Save()
        {
            if (backlashEnabled.Checked != Rotator.BacklashEnabled)
                Rotator.BacklashEnabled = backlashEnabled.Checked;
            // The control's range, 0 to 255, fits in a short, so the cast keeps the value.
            if ((short)backlashSteps.Value != Rotator.BacklashSteps)
                Rotator.BacklashSteps = (short)backlashSteps.Value;
            if (reverse.Checked != Rotator.Reverse)
                Rotator.Reverse = reverse.Checked;
            if ((float)parkPosition.Value != Rotator.ParkPosition)
                Rotator.ParkPosition = (float)parkPosition.Value;
            if (homeOnStart.Checked != Rotator.HomeOnStart)
                Rotator.HomeOnStart = homeOnStart.Checked;
            if ((int)ledBrightness.Value != Rotator.LEDBrightness)
                Rotator.LEDBrightness = (int)ledBrightness.Value;
        }
    }

    public class PyxisLEControl : SettingsControl<Jalrobex.Pyxis.LE.Rotator>
    {
        private CheckBox backlashEnabled, reverse;
        private NumericUpDown backlashSteps, parkPosition, zeroOffset;

        public PyxisLEControl(int instanceID) : base(instanceID) { }

        protected override void Build()
        {
            AddText("Firmware Version:", Rotator.FirmwareVersion);
            AddText("Resolution (Steps):", Rotator.StepsPerRev);
            AddText("Serial Number:", Rotator.SerialNumber);
            backlashEnabled = AddCheck("Backlash Comp.:", Rotator.BacklashEnabled);
            backlashSteps = AddNumber("Backlash Steps:", Rotator.BacklashSteps, 0, 255);
            parkPosition = AddNumber("Park Position:", Rotator.ParkPosition, 0, 360, 2);
            reverse = AddCheck("Reverse:", Rotator.Reverse);
            // The device keeps the zero offset in steps; it is shown in degrees.
            zeroOffset = AddNumber("Zero Offset:", Rotator.ZeroOffset * 360.0 / Rotator.StepsPerRev, -90, 90, 2);
            AddButton("Save", Save);
            AddButton("Reset", () => { Rotator.Reset(); Rebuild(); });
        }

        private void Save()
        {
            if (backlashEnabled.Checked != Rotator.BacklashEnabled)
                Rotator.BacklashEnabled = backlashEnabled.Checked;
            if ((short)backlashSteps.Value != Rotator.BacklashSteps)
                Rotator.BacklashSteps = (short)backlashSteps.Value;
            if (reverse.Checked != Rotator.Reverse)
                Rotator.Reverse = reverse.Checked;
            if ((float)parkPosition.Value != Rotator.ParkPosition)
                Rotator.ParkPosition = (float)parkPosition.Value;
            // Converts degrees back to steps, truncating toward zero. Say there are 4096 steps per
            // revolution: 10.00° gives 113.78 and is written as 113 steps, which the panel later
            // shows as 9.93°.
            var zeroOffsetSteps = (short)((double)zeroOffset.Value * Rotator.StepsPerRev / 360.0);
            if (zeroOffsetSteps != Rotator.ZeroOffset)
                Rotator.ZeroOffset = zeroOffsetSteps;
        }
    }
}
