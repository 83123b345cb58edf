/*
 * A Blazor page that shows and edits the settings of the rotator picked by the route id.
 * OnInitialized connects to the device if needed and copies its settings into the page's public
 * properties. BuildRenderTree binds those properties to form inputs, so edits change only the page
 * copies until Save writes the changed values back to the device. Reset, Cancel and errors leave
 * through navigation. OnAfterRender redirects home when the id does not resolve to this rotator
 * type. Every read of Rotator performs a fresh lookup, so the page holds no device reference of
 * its own.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Pyxis.Alpaca.Pages
{
    /// <summary>
    /// With the bare route no id is bound, so RotatorID keeps its default of 0 and the lookup uses
    /// id 0.
    /// </summary>
    [Route("/pyxisg3/{RotatorID:int}")]
    [Route("/pyxisg3")]
    public class PyxisG3 : ComponentBase, IDisposable
    {
        #region Injects

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IToastService toastService { get; set; }

        #endregion

        #region Parameters

        [Parameter]
        public int RotatorID { get; set; }

        #endregion


        #region Private Properties

        /// <summary>
        /// The lookup runs on every access, and the `as` cast yields null when the id maps to
        /// another device type. Any member access on that null throws, which the try blocks in the
        /// lifecycle and action methods catch.
        /// </summary>
        private Jalrobex.Pyxis.G3.Rotator Rotator
        {
            get
            {
                return Pyxis.DeviceManager.PyxisManager.GetRotator(RotatorID) as Jalrobex.Pyxis.G3.Rotator;
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Reads the device's live state rather than a cached copy, so it reflects a connection
        /// made earlier in the same method.
        /// </summary>
        public bool RotatorConnected { get { return Rotator.Connected; } }

        /// <summary>
        /// These are page-side copies of device settings. The inputs edit them and only Save pushes
        /// them to the device.
        /// </summary>
        public bool BacklashCompensationEnabled { get; set; }
        public int BacklashSteps { get; set; }
        public bool Reverse { get; set; }
        public float ParkPosition { get; set; }
        public bool HomeOnStart { get; set; }
        public bool ResetEnabled { get; set; }
        public int LEDBrightnes { get; set; }
        /// <summary>
        /// Feeds the Reset button's disabled attribute, so the button is active only while the
        /// reset checkbox is ticked.
        /// </summary>
        public bool AllowReset { get { return !ResetEnabled; } }

        #endregion

        #region Layout

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer can diff successive
        /// renders. Any element added here needs its own unique, increasing number rather than a
        /// reused one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Whitespace markup placed between rows. It only affects the emitted HTML text, not
            // the grid layout.
            const string rowGap = "\n\n            ";

            builder.OpenElement(0, "body");
            builder.OpenElement(1, "fieldset");
            builder.AddMarkupContent(2, "<legend>Pyxis Gen 3 Settings</legend>\n        ");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "grid-container-two");

            // Firmware version
            builder.AddMarkupContent(5, "<div class=\"grid-item-right\"><span>Firmware Version:</span></div>\n            ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "grid-item-left");
            builder.OpenElement(8, "span");
            // Firmware version and resolution are read from the device on each render and cannot
            // be edited on this page.
            builder.AddContent(9, Rotator.FirmwareVersion);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, rowGap);

            // Resolution
            builder.AddMarkupContent(11, "<div class=\"grid-item-right\"><span>Resolution (Steps):</span></div>\n            ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "grid-item-left");
            builder.OpenElement(14, "span");
            builder.AddContent(15, (object)Rotator.Resolution);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, rowGap);

            // Backlash compensation
            builder.AddMarkupContent(17, "<div class=\"grid-item-right\"><span>Backlash Comp.:</span></div>\n            ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "grid-item-left");
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "type", "checkbox");
            builder.AddAttribute(22, "id", "backlashcompenabled");
            builder.AddAttribute(23, "name", "backlashcompenabled");
            // A null culture is passed because bool formatting does not depend on culture.
            builder.AddAttribute(24, "checked", BindConverter.FormatValue(BacklashCompensationEnabled, (CultureInfo)null));
            // The binder converts the changed value from the browser and assigns it to the
            // property. The component then re-renders with the new value.
            builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder(this,
                (bool value) => BacklashCompensationEnabled = value, BacklashCompensationEnabled, (CultureInfo)null));
            // Tells the renderer that the change event updates the checked attribute, so it can
            // keep its copy of the element in step with the browser.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(26, rowGap);

            // Backlash steps
            builder.AddMarkupContent(27, "<div class=\"grid-item-right\"><span>Backlash Steps:</span></div>\n            ");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "grid-item-left");
            builder.OpenElement(30, "input");
            builder.AddAttribute(31, "type", "number");
            builder.AddAttribute(32, "id", "backlashsteps");
            builder.AddAttribute(33, "name", "backlashsteps");
            builder.AddAttribute(34, "class", "number-narrow");
            // The min and max limits are browser hints only; Save checks the 0 to 255 range again
            // before writing.
            builder.AddAttribute(35, "min", "0");
            builder.AddAttribute(36, "max", "255");
            builder.AddAttribute(37, "value", BindConverter.FormatValue(BacklashSteps, CultureInfo.InvariantCulture));
            builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this,
                (int value) => BacklashSteps = value, BacklashSteps, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(39, rowGap);

            // Home on start
            builder.AddMarkupContent(40, "<div class=\"grid-item-right\"><span>Home on Start:</span></div>\n            ");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "grid-item-left");
            builder.OpenElement(43, "input");
            builder.AddAttribute(44, "type", "checkbox");
            builder.AddAttribute(45, "id", "homeonstart");
            builder.AddAttribute(46, "name", "homeonstart");
            builder.AddAttribute(47, "checked", BindConverter.FormatValue(HomeOnStart, (CultureInfo)null));
            builder.AddAttribute(48, "onchange", EventCallback.Factory.CreateBinder(this,
                (bool value) => HomeOnStart = value, HomeOnStart, (CultureInfo)null));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(49, rowGap);

            // LED brightness
            builder.AddMarkupContent(50, "<div class=\"grid-item-right\"><span>LED Brightness:</span></div>\n            ");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "grid-item-left");
            builder.OpenElement(53, "input");
            builder.AddAttribute(54, "type", "number");
            builder.AddAttribute(55, "id", "ledbrightness");
            builder.AddAttribute(56, "name", "ledbrightness");
            builder.AddAttribute(57, "class", "number-narrow");
            builder.AddAttribute(58, "min", "0");
            // Like the other number inputs, these limits are enforced only by the browser, and
            // Save forwards the brightness value without a range check of its own.
            builder.AddAttribute(59, "max", "360");
            builder.AddAttribute(60, "value", BindConverter.FormatValue(LEDBrightnes, CultureInfo.InvariantCulture));
            builder.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this,
                (int value) => LEDBrightnes = value, LEDBrightnes, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\n\n\n            ");

            // Park position
            builder.AddMarkupContent(63, "<div class=\"grid-item-right\"><span>Park Position:</span></div>\n            ");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "grid-item-left");
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "type", "number");
            builder.AddAttribute(68, "id", "parkposition");
            builder.AddAttribute(69, "name", "parkposition");
            builder.AddAttribute(70, "class", "number-narrow");
            builder.AddAttribute(71, "min", "0");
            builder.AddAttribute(72, "max", "360");
            // Invariant culture keeps the decimal point fixed. For example, 12.5 renders as "12.5"
            // and parses back the same way whatever the server culture is.
            builder.AddAttribute(73, "value", BindConverter.FormatValue(ParkPosition, CultureInfo.InvariantCulture));
            builder.AddAttribute(74, "onchange", EventCallback.Factory.CreateBinder(this,
                (float value) => ParkPosition = value, ParkPosition, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(75, rowGap);

            // Reverse
            builder.AddMarkupContent(76, "<div class=\"grid-item-right\"><span>Reverse:</span></div>\n            ");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "grid-item-left");
            builder.OpenElement(79, "input");
            builder.AddAttribute(80, "type", "checkbox");
            builder.AddAttribute(81, "id", "reverse");
            builder.AddAttribute(82, "name", "reverse");
            builder.AddAttribute(83, "checked", BindConverter.FormatValue(Reverse, (CultureInfo)null));
            builder.AddAttribute(84, "onchange", EventCallback.Factory.CreateBinder(this,
                (bool value) => Reverse = value, Reverse, (CultureInfo)null));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(85, rowGap);

            // Reset
            builder.AddMarkupContent(86, "<div class=\"grid-item-right\"><span>Reset rotator:</span></div>\n            ");
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "grid-item-left");
            builder.OpenElement(89, "button");
            // Bound to Reset, which resets the device and leaves the page on success.
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
            builder.AddAttribute(91, "style", "min-width:9ch; vertical-align:middle;");
            builder.AddAttribute(92, "class", "button-140");
            // AllowReset is the inverse of ResetEnabled. With the checkbox unticked, disabled is
            // true and the button cannot be clicked; when it is false, Blazor leaves the attribute
            // out.
            builder.AddAttribute(93, "disabled", AllowReset);
            builder.AddContent(94, "Reset");
            builder.CloseElement();
            builder.AddMarkupContent(95, "\n                ");
            builder.OpenElement(96, "input");
            builder.AddAttribute(97, "type", "checkbox");
            builder.AddAttribute(98, "id", "reset");
            builder.AddAttribute(99, "name", "reset");
            builder.AddAttribute(100, "checked", BindConverter.FormatValue(ResetEnabled, (CultureInfo)null));
            builder.AddAttribute(101, "onchange", EventCallback.Factory.CreateBinder(this,
                (bool value) => ResetEnabled = value, ResetEnabled, (CultureInfo)null));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(102, rowGap);

            // Cancel / Save
            builder.OpenElement(103, "div");
            // Cancel calls Return, which navigates away without writing anything, so unsaved edits
            // are dropped.
            builder.AddAttribute(104, "class", "grid-item-left");
            builder.OpenElement(105, "button");
            builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Return));
            builder.AddAttribute(107, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(108, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(109, "\n            ");
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "grid-item-right");
            builder.OpenElement(112, "button");
            // Save is the only path that writes the edited values to the device.
            builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.AddAttribute(114, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(115, "Save");
            builder.CloseElement();
            builder.CloseElement();

            // Closes the grid div, the fieldset and the body, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion

        /// <summary>
        /// If connecting does not take effect, the properties keep their defaults (false and 0) and
        /// the form shows those values. Any exception, including a null Rotator, shows an error
        /// toast and navigates back to the settings page.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                if (!RotatorConnected)
                {
                    Rotator.Connected = true;
                }

                // Connected is checked again because setting it does not guarantee that the
                // connection succeeded.
                if (RotatorConnected)
                {
                    BacklashCompensationEnabled = Rotator.BacklashEnabled;
                    // The value is stored as an int here, and Save narrows it back to short when
                    // writing.
                    BacklashSteps = Rotator.BacklashSteps;
                    Reverse = Rotator.Reverse;
                    HomeOnStart = Rotator.HomeOnStart;
                    ParkPosition = Rotator.ParkPosition;
                    LEDBrightnes = Rotator.LEDBrightness;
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
        /// Runs after every render, not only the first. It repeats the lookup on a local variable
        /// so that a wrong or missing device leads to a redirect home instead of an exception.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            try
            {
                var rotator = Pyxis.DeviceManager.PyxisManager.GetRotator(RotatorID) as Jalrobex.Pyxis.G3.Rotator;
                // The `as` cast leaves null for any other type, and `is` on null is false, so both
                // a missing device and a different device take this branch.
                if (rotator is Jalrobex.Pyxis.G3.Rotator == false)
                {
                    DisplayError("Unknown PyxisLE requested, redirecting to home");
                    NavigationManager.NavigateTo("/");
                }
            }
            catch
            {
                DisplayError("Unknown PyxisLE requested, redirecting to home");
                NavigationManager.NavigateTo("/");
            }


            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// Holds no resources or subscriptions, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }



        #region Private methods

        /// <summary>
        /// Connects first, then validates, then writes only the settings that differ from the
        /// device. For example, BacklashSteps of 300 shows a warning and writes nothing. If an
        /// exception occurs partway through, writes already made stay on the device and an error
        /// toast is shown.
        /// </summary>
        public void Save()
        {
            try
            {
                // Ensure we are connected

                if (!RotatorConnected)
                {
                    Rotator.Connected = true;
                }

                if (BacklashSteps < 0 || BacklashSteps > 255)
                {
                    DisplayWarning("Backlash Steps should be between 0 and 255");
                    return;
                }

                // Compare to see if dirty

                if(BacklashCompensationEnabled != Rotator.BacklashEnabled)
                    Rotator.BacklashEnabled = BacklashCompensationEnabled;

                // The range check above keeps the value within 0 to 255, so the cast to short
                // cannot overflow.
                if (BacklashSteps != Rotator.BacklashSteps)
                    Rotator.BacklashSteps = (short)BacklashSteps;

                if (Reverse != Rotator.Reverse)
                    Rotator.Reverse = Reverse;

                // Uses exact float equality, so any difference at all triggers a write.
                if (ParkPosition != Rotator.ParkPosition)
                    Rotator.ParkPosition = ParkPosition;

                // Each comparison reads the device property through a fresh lookup, and only
                // differing values are sent.
                if (Rotator.HomeOnStart != HomeOnStart)
                    Rotator.HomeOnStart = HomeOnStart;

                if (Rotator.LEDBrightness != LEDBrightnes)
                    Rotator.LEDBrightness = LEDBrightnes;

                // Blocks the calling thread for one second before the success toast. The page
                // handles no other events during that time.
                Thread.Sleep(1000);

                DisplaySuccess("Settings saved!");
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }


        /// <summary>
        /// Goes back to the settings page for the same rotator id.
        /// </summary>
        private void Return()
        {
            NavigationManager.NavigateTo($"/settings/{RotatorID}");
        }

        /// <summary>
        /// On success the page navigates away, so the page's property copies are not refreshed from
        /// the device. On failure the page stays open and shows an error toast.
        /// </summary>
        private void Reset()
        {
            try
            {
                Rotator.Reset();
                DisplaySuccess("The PyxisLE has been reset to defaults.");
                Return();
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }

        /// <summary>
        /// Thin wrappers over the toast service, so every message on the page goes through one
        /// place.
        /// </summary>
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
    }
}
