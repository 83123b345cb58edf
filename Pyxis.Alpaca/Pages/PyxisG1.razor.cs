/*
 * A Blazor settings page for one rotator, looked up through PyxisManager by the id in the route,
 * that shows read-only device details and edits four settings. OnInitialized connects the device
 * if needed and copies Reverse, ParkPosition, HomeOnStart and StepTime into page properties. The
 * hand-built render tree binds inputs two-way to those properties, and the device is not touched
 * again until Save, which writes back only the values that differ. OnAfterRender checks that the
 * id still resolves to a G1 rotator and otherwise sends the user to the home page.
 */
using Pyxis.DeviceManager;
using System;
using System.Globalization;
using System.Threading;
using Jalrobex.Pyxis.G1;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Pyxis.Alpaca.Pages
{
    /// <summary>
    /// The int constraint only matches numeric ids; the bare route leaves RotatorID at its default
    /// of 0.
    /// </summary>
    [Route("/pyxisg1/{RotatorID:int}")]
    [Route("/pyxisg1")]
    public class PyxisG1 : ComponentBase, IDisposable
    {
        // Inject the manager
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private IToastService toastService { get; set; }

        #region properties

        [Parameter] public int RotatorID { get; set; }

        public void Dispose()
        {

        }

        /// <summary>
        /// Each access calls GetRotator again and casts with as, so a device of another type yields
        /// null and any member read through it throws.
        /// </summary>
        private Jalrobex.Pyxis.G1.Rotator Rotator { get { return PyxisManager.GetRotator(RotatorID) as Jalrobex.Pyxis.G1.Rotator; } }
        public string Name
        {
            get
            {
                // Only the 2-inch device type gives 2"; every other device type is shown as 3".
                if (Rotator.DeviceType == DeviceTypes.PYXISG1_2INCH) return "2\"";
                else return "3\"";
            }
        }
        public bool RotatorConnected
        {
            get
            {
                return Rotator.Connected;
            }
        }
         /// <summary>
         /// Reverse, ParkPosition, HomeOnStart and StepTime are page-side copies that the inputs
         /// edit; the device only sees them when Save runs.
         /// </summary>
         public bool Reverse
         {
            get; set;
         }
         public float ParkPosition
         {
            get; set;
         }
         public bool HomeOnStart
         {
            get; set;
         }
         public int StepTime
         {
            get; set;
         }
        #endregion

        #region Methods
        /// <summary>
        /// Runs synchronously from the Save button's click handler and reports the outcome through
        /// a toast.
        /// </summary>
        public void Save()
        {
            try
            {
                // Connects first because each assignment below is sent to the device.
                if (!RotatorConnected) Rotator.Connected= true;

                // Each setting is assigned only when it differs, so if only StepTime went from 4
                // to 6, Rotator.StepTime is the one value written.
                if(Reverse != Rotator.Reverse)
                {
                    Rotator.Reverse = Reverse;
                }
                // ParkPosition is a float compared exactly, so any change in the bound value
                // counts as a difference.
                if(ParkPosition != Rotator.ParkPosition)
                {
                    Rotator.ParkPosition = ParkPosition;
                }
                if(HomeOnStart != Rotator.HomeOnStart)
                {
                    Rotator.HomeOnStart = HomeOnStart;
                }
                if(StepTime != Rotator.StepTime)
                {
                    Rotator.StepTime= StepTime;
                }

                // Blocks the handling thread for one second before the success toast is shown.
                Thread.Sleep(1000); // give it some time to save off
                DisplaySuccess("Settings saved!");
            }
            catch(Exception ex)
            {
                // Any exception from connecting or writing ends up here; settings assigned before
                // the failing one have already been sent.
                DisplayError(ex.Message);
            }
        }

        private void Return()
        {
            // Goes to the settings page for the same id without writing anything.
            NavigationManager.NavigateTo($"/settings/{RotatorID}");
        }

        private void DisplayError(string message)
        {
            toastService.ShowError(message);
        }
        private void DisplayWarning(string message)
        {
            toastService.ShowWarning(message);
        }

        private void DisplaySuccess(string message)
        {
            toastService.ShowSuccess(message);
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Whitespace markup placed between grid rows.
        /// </summary>
        private const string RowSeparator = "\n\n            ";

        private static string Label(string text)
        {
            // Returns raw markup for a right-aligned label cell, which callers pass to
            // AddMarkupContent so it is inserted as HTML.
            return "<div class=\"grid-item-right\"><span>" + text + "</span></div>\n            ";
        }

        /// <summary>
        /// Uses four sequence numbers, sequence through sequence+3, which is why callers step on by
        /// four, as in 9 followed by 13.
        /// </summary>
        private static void AddValueCell(RenderTreeBuilder builder, int sequence, object value)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "grid-item-left");
            builder.OpenElement(sequence + 2, "span");
            builder.AddContent(sequence + 3, value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses six sequence numbers, sequence through sequence+5, so the Cancel button at 76
        /// occupies 76 to 81 and the next frame is 82.
        /// </summary>
        private void AddButton(RenderTreeBuilder builder, int sequence, string cellClass, Action onClick, string text)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", cellClass);
            builder.OpenElement(sequence + 2, "button");
            builder.AddAttribute(sequence + 3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(sequence + 4, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(sequence + 5, text);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Every sequence number is a constant tied to its call site, so the renderer can match
        /// frames between renders even when the conditional block is skipped.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "body");
            builder.OpenElement(1, "fieldset");

            builder.OpenElement(2, "legend");
            builder.AddContent(3, "Pyxis ");
            builder.AddContent(4, Name);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n        ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "grid-container-two");

            builder.AddMarkupContent(8, Label("Firmware Version:"));
            AddValueCell(builder, 9, Rotator.FirmwareVersion);
            builder.AddMarkupContent(13, RowSeparator);

            builder.AddMarkupContent(14, Label("Device Type:"));
            AddValueCell(builder, 15, Rotator.DeviceType);

            // The Home on Start row and its numbers 19 to 27 exist only when the device reports it
            // can set this option.
            if (Rotator.CanSetHomeOnStart)
            {
                builder.AddMarkupContent(19, Label("Home on Start:"));
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "grid-item-left");
                builder.OpenElement(22, "input");
                builder.AddAttribute(23, "type", "checkbox");
                builder.AddAttribute(24, "id", "HomeOnStart");
                builder.AddAttribute(25, "name", "HomeOnStart");
                // The checkbox state comes from the page property, not from the device.
                builder.AddAttribute(26, "checked", BindConverter.FormatValue(HomeOnStart));
                // The binder assigns the new checked value to HomeOnStart; together with
                // SetUpdatesAttributeName this gives the same two-way binding as @bind on checked.
                builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => HomeOnStart = value, HomeOnStart));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(28, Label("Park Position:"));
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "grid-item-left");
            builder.OpenElement(31, "input");
            builder.AddAttribute(32, "type", "number");
            builder.AddAttribute(33, "id", "parkposition");
            builder.AddAttribute(34, "name", "parkposition");
            builder.AddAttribute(35, "class", "number-narrow");
            // The 0 to 360 range is passed to the browser input; the binder below parses whatever
            // arrives without checking it.
            builder.AddAttribute(36, "min", "0");
            builder.AddAttribute(37, "max", "360");
            // Invariant culture keeps the decimal point as '.' on both formatting and parsing,
            // matching what a number input sends.
            builder.AddAttribute(38, "value", BindConverter.FormatValue(ParkPosition, CultureInfo.InvariantCulture));
            builder.AddAttribute(39, "onchange", EventCallback.Factory.CreateBinder(this, (float value) => ParkPosition = value, ParkPosition, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(40, RowSeparator);

            builder.AddMarkupContent(41, Label("Resolution (Steps):"));
            AddValueCell(builder, 42, Rotator.Resolution);
            builder.AddMarkupContent(46, RowSeparator);

            builder.AddMarkupContent(47, Label("Reverse:"));
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "grid-item-left");
            builder.OpenElement(50, "input");
            builder.AddAttribute(51, "type", "checkbox");
            builder.AddAttribute(52, "id", "reverse");
            builder.AddAttribute(53, "name", "reverse");
            builder.AddAttribute(54, "checked", BindConverter.FormatValue(Reverse));
            builder.AddAttribute(55, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => Reverse = value, Reverse));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, RowSeparator);

            builder.AddMarkupContent(57, Label("Slew Rate:"));
            AddValueCell(builder, 58, Rotator.SlewRate);
            builder.AddMarkupContent(62, RowSeparator);

            builder.AddMarkupContent(63, Label("Step Time:"));
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "grid-item-left");
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "type", "number");
            builder.AddAttribute(68, "id", "steptime");
            builder.AddAttribute(69, "name", "steptime");
            builder.AddAttribute(70, "class", "number-narrow");
            // Same pattern as Park Position, with a browser range of 2 to 12 and parsing as int.
            builder.AddAttribute(71, "min", "2");
            builder.AddAttribute(72, "max", "12");
            builder.AddAttribute(73, "value", BindConverter.FormatValue(StepTime, CultureInfo.InvariantCulture));
            builder.AddAttribute(74, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => StepTime = value, StepTime, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(75, RowSeparator);

            // Cancel calls Return and Save calls Save, each wrapped in a mouse-event callback
            // bound to this component.
            AddButton(builder, 76, "grid-item-left", Return, "Cancel");
            builder.AddMarkupContent(82, "\n            ");
            AddButton(builder, 83, "grid-item-right", Save, "Save");

            // Closes the grid div, the fieldset and the body, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion

        #region Lifecycle Methods

        protected override void OnInitialized()
        {
            try
            {
                // Connects first so the settings can be read from the device.
                if (!RotatorConnected) Rotator.Connected = true;

                // If the device is still not connected, the properties keep their defaults of
                // false and 0 and the form shows those.
                if (RotatorConnected)
                {
                    Reverse = Rotator.Reverse;
                    ParkPosition = Rotator.ParkPosition;
                    HomeOnStart = Rotator.HomeOnStart;
                    StepTime = Rotator.StepTime;
                }

                StateHasChanged();
                base.OnInitialized();
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
                Return();
            }
        }

        /// <summary>
        /// Runs after every render, not only the first, so the type check repeats each time the
        /// page redraws.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            try
            {
                var rotator = PyxisManager.GetRotator(RotatorID);
                // A null result also fails the is test, so a missing device and a device of
                // another type both redirect home.
                if (rotator is Jalrobex.Pyxis.G1.Rotator == false)
                {
                    DisplayError("Unknown PyxisG1 requested, redirecting to home");
                    NavigationManager.NavigateTo($"/");
                }
            }
            catch
            {
                DisplayError("Unknown PyxisG1 requested, redirecting to home");
                NavigationManager.NavigateTo($"/");
            }
            base.OnAfterRender(firstRender);
        }
        #endregion
    }

}
