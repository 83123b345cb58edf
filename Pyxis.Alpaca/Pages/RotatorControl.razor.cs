/*
 * Renders a browser control panel for one rotator and turns its buttons into calls on that device.
 * The rotator is chosen by the route index and is fetched from PyxisManager on every access. A 100
 * ms timer started in OnInitialized asks for a fresh render on each tick, so positions, labels and
 * the SVG dial needles are re-read from the device until Dispose detaches it. Each command handler
 * checks the connection, calls the device and turns any exception into an error toast. The two
 * move amounts live in a locked per-instance dictionary, because Connect resets them from a
 * thread-pool task while renders read them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Blazored.Toast.Services;
using Jalrobex.Interfaces;
using System.Timers;
using System.Threading;
using Pyxis.DeviceManager;
using Pyxis.Alpaca.Data;

namespace Pyxis.Alpaca.Pages
{
    /// <summary>
    /// With the bare "/pyxis" route no Index is supplied, so Index stays 0 and the page controls
    /// rotator 0. The int constraint means a non-numeric segment does not match this page.
    /// </summary>
    [Route("/pyxis/{Index:int}")]
    [Route("/pyxis")]
    public class RotatorControl : ComponentBase, IDisposable
    {
        /// <summary>
        /// Builds the whole page by hand, top to bottom: a settings link; a grid with the
        /// connection dot, device name, connect button, halt, position, home and the raw position
        /// readout; an SVG dial; and a second grid with relative moves, absolute move, sync, park
        /// and reset sync. It runs on every render, which the timer triggers every 100 ms, so each
        /// property used here is read from the device that often. The numeric sequence arguments
        /// identify each frame for diffing and must stay stable across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "fieldset");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "grid-container-three-split");
            builder.AddMarkupContent(3, "<div class=\"grid-item-left\"></div>\n        <div class=\"grid-item-center\"></div>\n\n        ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "grid-item-left");
            builder.OpenComponent<NavLink>(6);
            builder.AddAttribute(7, "class", "nav-link");
            // SetupLink has no leading slash, e.g. "settings/2" for Index 2, so the link resolves
            // against the app's base address.
            builder.AddAttribute(8, "href", SetupLink);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(linkBuilder =>
            {
                linkBuilder.AddMarkupContent(10, "<span class=\"oi oi-cog\" aria-hidden=\"true\"></span>&nbsp;Settings\n            ");
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n    ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "grid-container-three");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "grid-item-center");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "id", "circle");
            // The dot's colour comes from ConnectionColor: red while connected, gray otherwise.
            builder.AddAttribute(18, "style", "background-color:" + ConnectionColor + ";  vertical-align:middle;");
            // Clicking the dot toggles the connection just like the Connect button below.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectOrDisconnect));
            builder.AddAttribute(20, "class", "dot");
            // For a boolean value the renderer writes the disabled attribute only when it is true,
            // so these controls are disabled only while Connect is running.
            builder.AddAttribute(21, "disabled", DuringConnect);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n        ");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "grid-item-center");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "disabled", Connected);
            builder.AddAttribute(27, "style", "min-width:12ch;");
            // Nickname shows dashes when disconnected.
            builder.AddContent(28, Nickname);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n        ");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "grid-item-left");
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectOrDisconnect));
            builder.AddAttribute(34, "style", "min-width:9ch; vertical-align:middle;");
            builder.AddAttribute(35, "class", "button-100");
            builder.AddAttribute(36, "disabled", DuringConnect);
            // The button label follows the connection state, "Connect" or "Disconnect".
            builder.AddContent(37, ConnectText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n\n        <div class=\"grid-item-center\"></div>\n        ");
            builder.AddMarkupContent(39, "<div class=\"grid-item-center\"><br></div>\n        <div class=\"grid-item-center\"></div>\n\n        ");

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "grid-item-right");
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "id", "halt");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Halt));
            builder.AddAttribute(46, "class", "button-100");
            // The device commands below are disabled whenever there is no connection. Their
            // handlers also check Connected themselves, except Home.
            builder.AddAttribute(47, "disabled", Disconnected);
            builder.AddContent(48, "Halt");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n        ");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "grid-item-center");
            builder.AddAttribute(52, "style", "background-color:black");
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "style", "background-color:black;color:red;");
            // Shows either the formatted angle or a status word such as "Not Homed"; see the
            // Position getter.
            builder.AddContent(55, Position);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\n        ");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "grid-item-left");
            builder.OpenElement(59, "button");
            builder.AddAttribute(60, "id", "homeorsync");
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Home));
            builder.AddAttribute(62, "class", "button-100");
            builder.AddAttribute(63, "disabled", Disconnected);
            builder.AddContent(64, "Home");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\n\n        <div class=\"grid-item-center\"></div>\n        ");
            builder.AddMarkupContent(66, "<div class=\"grid-item-center\"><p>Position</p></div>\n        <div class=\"grid-item-center\"></div>\n\n        <div class=\"grid-item-right\"></div>\n        ");

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "grid-item-center");
            builder.AddAttribute(69, "style", "background-color:black");
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "style", "background-color:black;color:red;");
            // Same rules as above, but for the mechanical reading.
            builder.AddContent(72, MechanicalPosition);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(73, "\n        <div class=\"grid-item-left\"></div>\n\n        <div class=\"grid-item-center\"></div>\n        ");
            builder.AddMarkupContent(74, "<div class=\"grid-item-center\"><p>Raw Position</p></div>\n        <div class=\"grid-item-center\"></div>");
            builder.CloseElement();
            builder.AddMarkupContent(75, "\n\n    ");

            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "style", "text-align:center");
            builder.OpenElement(78, "svg");
            builder.AddAttribute(79, "height", "150px");
            builder.AddAttribute(80, "width", "150px");
            builder.AddMarkupContent(81, "<circle cx=\"50%\" cy=\"50%\" r=\"50%\" style=\"fill:darkblue\"></circle>\n            <circle cx=\"50%\" cy=\"50%\" r=\"35%\" style=\"fill:#eee\"></circle>");
            // Draws tick marks every 5 degrees: 72 iterations give angles 0 to 355. Angles
            // divisible by 45 get a long tick from 1% to 14% of the height; there are 8 of them,
            // e.g. tick 9 gives 45. Since every angle here is a multiple of 5, the else branch
            // catches the other 64, e.g. tick 10 gives 50 and a short tick from 5% to 13%. Each
            // iteration reuses the same sequence numbers, which the diff matches by position.
            for (int tick = 0; tick < 72; tick++)
            {
                int angle = tick * 5;
                if (angle % 45 == 0)
                {
                    builder.OpenElement(82, "rect");
                    builder.AddAttribute(83, "x", "49.5%");
                    builder.AddAttribute(84, "y", "1%");
                    builder.AddAttribute(85, "width", "1%");
                    builder.AddAttribute(86, "height", "13%");
                    builder.AddAttribute(87, "style", "fill:white");
                    builder.AddAttribute(88, "transform", "rotate(" + angle.ToString() + ")");
                    builder.AddAttribute(89, "transform-origin", "50% 50%");
                    builder.CloseElement();
                }
                else if (angle % 5 == 0)
                {
                    builder.OpenElement(90, "rect");
                    builder.AddAttribute(91, "x", "49.5%");
                    builder.AddAttribute(92, "y", "5%");
                    builder.AddAttribute(93, "width", "1%");
                    builder.AddAttribute(94, "height", "8%");
                    builder.AddAttribute(95, "style", "fill:white");
                    builder.AddAttribute(96, "transform", "rotate(" + angle.ToString() + ")");
                    builder.AddAttribute(97, "transform-origin", "50% 50%");
                    builder.CloseElement();
                }
            }
            // Black needle for the mechanical angle: a bar from the top edge to the centre,
            // rotated about the centre, so 0 degrees points straight up.
            builder.OpenElement(98, "rect");
            builder.AddAttribute(99, "x", "49%");
            builder.AddAttribute(100, "y", "0%");
            builder.AddAttribute(101, "width", "2%");
            builder.AddAttribute(102, "height", "50%");
            builder.AddAttribute(103, "transform", "rotate(" + MechPosition.ToString() + ")");
            builder.AddAttribute(104, "transform-origin", "50% 50%");
            builder.AddAttribute(105, "style", "fill:black");
            builder.CloseElement();
            builder.AddMarkupContent(106, "\n            ");
            // Red needle for the sky angle, drawn after the black one so it lies on top when both
            // coincide.
            builder.OpenElement(107, "rect");
            builder.AddAttribute(108, "x", "49%");
            builder.AddAttribute(109, "y", "0%");
            builder.AddAttribute(110, "width", "2%");
            builder.AddAttribute(111, "height", "50%");
            builder.AddAttribute(112, "transform", "rotate(" + SkyPosition.ToString() + ")");
            builder.AddAttribute(113, "transform-origin", "50% 50%");
            builder.AddAttribute(114, "style", "fill:red");
            builder.CloseElement();
            // Fallback text, shown only by browsers that cannot render inline SVG.
            builder.AddMarkupContent(115, "\n\n            Sorry, your browser does not support inline SVG.\n        ");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(116, "\n\n    ");

            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "grid-container-three");
            builder.AddMarkupContent(119, "<div class=\"grid-item-center\"></div>\n        ");
            builder.AddMarkupContent(120, "<div class=\"grid-item-center\"><span>Relative Move</span></div>\n        <div class=\"grid-item-center\"></div>\n\n        ");

            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "grid-item-right");
            builder.OpenElement(123, "button");
            builder.AddAttribute(124, "id", "move_out");
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Move_Out));
            builder.AddAttribute(126, "class", "button-100");
            builder.AddAttribute(127, "disabled", Disconnected);
            builder.AddAttribute(128, "style", "font-weight: bold");
            // The glyph depends on the connection and on Reverse; see the MoveOutArrow getter.
            builder.AddContent(129, MoveOutArrow);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(130, "\n        ");

            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "grid-item-center");
            builder.OpenElement(133, "input");
            builder.AddAttribute(134, "type", "number");
            builder.AddAttribute(135, "min", "0");
            builder.AddAttribute(136, "max", "360");
            builder.AddAttribute(137, "style", "text-align:center");
            builder.AddAttribute(138, "disabled", Disconnected);
            // Invariant culture keeps the decimal point a dot regardless of server culture, e.g.
            // 12.5 is written as "12.5" and parsed back the same way by the binder.
            builder.AddAttribute(139, "value", BindConverter.FormatValue(RelMoveAmount, CultureInfo.InvariantCulture));
            // On change, the parsed float goes through RelMoveAmount's setter into the settings
            // dictionary. The min and max attributes only guide the browser's input and are not
            // checked here.
            builder.AddAttribute(140, "onchange", EventCallback.Factory.CreateBinder(this, (float value) => RelMoveAmount = value, RelMoveAmount, CultureInfo.InvariantCulture));
            // Tells the renderer that this onchange handler updates the value attribute, so the
            // input's value stays in step with the bound property.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(141, "\n        ");

            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "grid-item-left");
            builder.OpenElement(144, "button");
            builder.AddAttribute(145, "id", "move_in");
            builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Move_In));
            builder.AddAttribute(147, "class", "button-100");
            builder.AddAttribute(148, "disabled", Disconnected);
            builder.AddAttribute(149, "style", "font-weight: bold");
            // MoveInArrow is always the opposite glyph of MoveOutArrow.
            builder.AddContent(150, MoveInArrow);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(151, "\n\n        <div class=\"grid-item-center\"></div>\n        ");
            builder.AddMarkupContent(152, "<div class=\"grid-item-center\"><br></div>\n        <div class=\"grid-item-center\"></div>\n\n        <div class=\"grid-item-center\"></div>\n        ");
            builder.AddMarkupContent(153, "<div class=\"grid-item-center\"><span>Absolute Positions</span></div>\n        <div class=\"grid-item-center\"></div>\n\n        ");

            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "class", "grid-item-right");
            builder.OpenElement(156, "button");
            builder.AddAttribute(157, "id", "move");
            builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Move));
            builder.AddAttribute(159, "class", "button-100");
            builder.AddAttribute(160, "disabled", Disconnected);
            builder.AddContent(161, "Move To");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(162, "\n        ");

            builder.OpenElement(163, "div");
            builder.AddAttribute(164, "class", "grid-item-center");
            builder.OpenElement(165, "input");
            builder.AddAttribute(166, "type", "number");
            builder.AddAttribute(167, "id", "absmove");
            builder.AddAttribute(168, "name", "absmove");
            builder.AddAttribute(169, "min", "0");
            builder.AddAttribute(170, "max", "360");
            builder.AddAttribute(171, "style", "text-align:center");
            builder.AddAttribute(172, "disabled", Disconnected);
            builder.AddAttribute(173, "value", BindConverter.FormatValue(MoveAmount, CultureInfo.InvariantCulture));
            // Same binding for the absolute target, stored under "MoveAmount"; Move To and Sync To
            // both read it.
            builder.AddAttribute(174, "onchange", EventCallback.Factory.CreateBinder(this, (float value) => MoveAmount = value, MoveAmount, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(175, "\n        ");

            builder.OpenElement(176, "div");
            builder.AddAttribute(177, "class", "grid-item-left");
            builder.OpenElement(178, "button");
            builder.AddAttribute(179, "id", "sync");
            builder.AddAttribute(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Sync));
            builder.AddAttribute(181, "class", "button-100");
            builder.AddAttribute(182, "disabled", Disconnected);
            builder.AddContent(183, "Sync To");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(184, "\n\n        ");

            builder.OpenElement(185, "div");
            builder.AddAttribute(186, "class", "grid-item-right");
            builder.OpenElement(187, "button");
            builder.AddAttribute(188, "id", "park");
            builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Park));
            builder.AddAttribute(190, "class", "button-100");
            builder.AddAttribute(191, "disabled", Disconnected);
            builder.AddContent(192, "Park");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(193, "\n        <div class=\"grid-item-center\"></div>\n        ");

            builder.OpenElement(194, "div");
            builder.AddAttribute(195, "class", "grid-item-left");
            builder.OpenElement(196, "button");
            builder.AddAttribute(197, "id", "reset");
            builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetSync));
            builder.AddAttribute(199, "class", "button-100");
            builder.AddAttribute(200, "disabled", Disconnected);
            builder.AddContent(201, "Reset Sync");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Filled from the route segment. It is also part of every settings key and of the link to
        /// the settings page.
        /// </summary>
        [Parameter]
        public int Index { get; set; }

        [Inject]
        NavigationManager NavigationManager { get; set; }
        [Inject]
        IToastService toastService { get; set; }
        [Inject]
        private MenuRefreshService menuRefresh { get; set; }


        private string SetupLink { get { return string.Format("settings/{0}", Index); } }


        /// <summary>
        /// Looks up the value stored under the key plus the index, e.g. "RelMoveAmount3" for Index
        /// 3. Falls back to 15 when nothing has been stored yet.
        /// </summary>
        public float GetMoveValue(string key)
        {
            // Connect writes from a pool thread while renders read.
            lock (settings)
            {
                if (!settings.ContainsKey(key + Index.ToString()))
                {
                    return 15;
                }
                return settings[key + Index.ToString()];
            }
        }
        /// <summary>
        /// Adds the value on first use and overwrites it afterwards, under the same lock and
        /// composite key as GetMoveValue.
        /// </summary>
        public void SetMoveValue(string key, float value)
        {
            lock (settings)
            {
                if (!settings.ContainsKey(key + Index.ToString()))
                {
                    settings.Add(key + Index.ToString(), value);
                    return;
                }
                settings[key + Index.ToString()] = value;
            }
        }

        /// <summary>
        /// One dictionary per component instance, so stored amounts start empty for every new page
        /// instance. The index suffix keeps the keys of different rotators apart.
        /// </summary>
        Dictionary<string, float> settings = new Dictionary<string, float>();


        /// <summary>
        /// Uses a 100 ms interval; the timer is only started in OnInitialized.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer(100);
        /// <summary>
        /// Detaches the refresh handler and stops the timer, so no further ticks ask this component
        /// to render.
        /// </summary>
        public void Dispose()
        {
            timer.Elapsed -= this.OnPageRefresh;
            timer.Stop();
        }

        public string ConnectionColor { get { return Connected ? "red" : "gray"; }  }
        /// <summary>
        /// True only while Connect's background work runs. It disables the dot and the connect
        /// button so a second connect cannot start meanwhile.
        /// </summary>
        bool DuringConnect { get; set; }
        /// <summary>
        /// Read from the device on each access. The other connection-dependent getters go through
        /// here or through Rotator.Connected.
        /// </summary>
        public bool Connected { get { return Rotator.Connected; } }
        public string ConnectText { get { return Connected ? "Disconnect" : "Connect"; } }
        /// <summary>
        /// Connect is started without being awaited. Its own try/catch reports errors from the
        /// background work, so the catch here sees only exceptions thrown synchronously, such as
        /// from reading Connected. Later renders from the timer pick up DuringConnect clearing when
        /// the task ends.
        /// </summary>
        void ConnectOrDisconnect()
        {

            try
            {
                if (Connected)
                { Disconnect(); }
                else { Connect(); }
            }
            catch (Exception e)
            {
                DisplayError(e.Message);
            }

        }

        public bool Disconnected { get { return !Connected; } }
        bool LastConnectionState { get; set; }
        /// <summary>
        /// If Position grows, the non-reversed needle angle 360 - Position shrinks, so the needle
        /// turns anticlockwise, matching ⟲. With Reverse the needle follows Position directly and
        /// turns clockwise, matching ⟳. While disconnected the non-reversed glyph is used.
        /// </summary>
        public string MoveOutArrow { get {
                if (Rotator.Connected && Rotator.Reverse)
                    return "⟳";
                else
                    return "⟲"; } }
        /// <summary>
        /// Mirror of MoveOutArrow, for Move_In, which moves by the negative amount.
        /// </summary>
        public string MoveInArrow { get {
                if (Rotator.Connected && Rotator.Reverse)
                    return "⟲";
                else
                    return "⟳";
            }
        }
        /// <summary>
        /// Shows a fixed row of dashes while disconnected.
        /// </summary>
        public string Nickname { get { return Connected ? Rotator.Name : "--------"; } }

        /// <summary>
        /// SVG rotate turns clockwise on screen, so without Reverse the angle is mirrored: Position
        /// 90 gives rotate(270), pointing left. With Reverse, 90 gives rotate(90), pointing right.
        /// Disconnected gives 0, which points straight up.
        /// </summary>
        public double SkyPosition { get { return Connected ? (Rotator.Reverse ? Rotator.Position : 360 - Rotator.Position) : 0; } }
        /// <summary>
        /// Same mapping, for the mechanical needle.
        /// </summary>
        public double MechPosition { get { return Connected ? (Rotator.Reverse ? Rotator.MechanicalPosition : 360 - Rotator.MechanicalPosition) : 0; } }
        /// <summary>
        /// Reads IsHomed first. When homed it returns the angle with three integer and three
        /// decimal digits, e.g. 7.5 becomes "007.500"; otherwise it returns "Homing" or "Not
        /// Homed". If any device read throws, it pauses 50 ms and returns dashes instead of failing
        /// the render.
        /// </summary>
        public string Position
        {
            get
            {
                if (Connected)
                {
                    try
                    {
                        if (Rotator.IsHomed)
                        {
                            return Rotator.Position.ToString("000.000");
                        }
                        else
                        {
                            if (Rotator.IsHoming)
                            {
                                return "Homing";
                            }
                            else return "Not Homed";
                            
                        }
                    }
                    catch
                    {
                        Thread.Sleep(50);
                        return "------";
                    }
                }
                return "------";
            }
        }
        /// <summary>
        /// Same logic as Position, applied to the mechanical reading.
        /// </summary>
        public string MechanicalPosition
        {
            get
            {
                if (Connected)
                {
                    try
                    {
                        if (Rotator.IsHomed)
                        {
                            return Rotator.MechanicalPosition.ToString("000.000");
                        }
                        else
                        {
                            if (Rotator.IsHoming)
                            {
                                return "Homing";
                            }
                            else return "Not Homed";

                        }
                    }
                    catch
                    {
                        Thread.Sleep(50);
                        return "------";
                    }
                }
                return "------";
            }
        }
        /// <summary>
        /// Backed by the settings dictionary; while unset it reads as 15.
        /// </summary>
        public float RelMoveAmount
        {
            get { return GetMoveValue("RelMoveAmount"); }
            set { SetMoveValue("RelMoveAmount",value); }
        }

        /// <summary>
        /// Same storage, under "MoveAmount". It is set to 0 after the first render and on connect.
        /// </summary>
        public float MoveAmount
        {
            get { return GetMoveValue("MoveAmount"); }
            set { SetMoveValue("MoveAmount", value); }
        }
        /// <summary>
        /// The handler is attached before the timer is enabled, and AutoReset makes it fire every
        /// 100 ms until Dispose stops it.
        /// </summary>
        protected override void OnInitialized()
        {
            timer.Elapsed += this.OnPageRefresh;


            timer.AutoReset = true;
            timer.Enabled = true;

            base.OnInitialized();
        }
        /// <summary>
        /// Setting MoveAmount here shows 0 in the absolute input only on a later render, which the
        /// timer provides within about 100 ms.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                MoveAmount = 0;


            }
            base.OnAfterRender(firstRender);
        }
        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the render request is marshalled onto the
        /// component's dispatcher with InvokeAsync. Failures are ignored and the next tick tries
        /// again. The returned task is not awaited, so the outer catch sees only errors raised
        /// while queuing.
        /// </summary>
        private void OnPageRefresh(Object source, ElapsedEventArgs e)
        {
            try
            {
                this.InvokeAsync(() =>
                {
                    try
                    {
                        this.StateHasChanged();
                    }
                    catch
                    {

                    }
                });
            }
            catch
            {

            }
        }

        // ----------------------
        IPyxis Rotator { get { return PyxisManager.GetRotator(Index); } }
        /// <summary>
        /// Sets DuringConnect, then connects inside Task.Run so the render thread is not blocked.
        /// Inside, it acts only if still disconnected: it sets Connected, resets the relative step
        /// to 15 and the absolute target to 0, and notifies menuRefresh. An exception from the task
        /// surfaces at the await and becomes a toast, and finally clears DuringConnect either way.
        /// </summary>
        async Task Connect()
        {
            
            
            try
            {
                DuringConnect = true;
                await Task.Run(() =>
                {
                    if (!Rotator.Connected)
                    {
                        Rotator.Connected = true;
                        RelMoveAmount = 15;
                        MoveAmount = 0;
                        menuRefresh.Changed();
                    }


                });

                return;
            }
            catch (Exception ex)
            {
                toastService.ShowError("Error connecting. Message is: " + ex.Message);

            }
            finally
            {
                DuringConnect = false;
            }

        }
        /// <summary>
        /// Clears Connected on the device; any exception becomes a toast.
        /// </summary>
        void Disconnect()
        {
            try
            {
                Rotator.Connected = false; 
            }
            catch (Exception ex)
            {
                toastService.ShowError("Error connecting. Message is: " + ex.Message);
            }

        }
        public bool CanHome { get { return true; } }

        /// <summary>
        /// Moves to the absolute target in MoveAmount, e.g. 120 after typing 120 in the input.
        /// </summary>
        void Move()
        {
            try
            {
                if (Connected)
                {
                    Rotator.MoveAbsolute(MoveAmount);
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error moving. Message is: " + e.Message);
            }
        }

        /// <summary>
        /// Passes the absolute input value to the device's Sync instead of moving.
        /// </summary>
        void Sync()
        {
            try
            {
                if (Connected)
                {
                    Rotator.Sync(MoveAmount);
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error Syncing. Message is: " + e.Message);
            }
        }
        /// <summary>
        /// Passes the current mechanical reading to Sync in place of a typed value.
        /// </summary>
        void ResetSync()
        {
            try
            {
                if (Connected)
                {
                    Rotator.Sync(Rotator.MechanicalPosition);
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error Syncing. Message is: " + e.Message);
            }
        }

        /// <summary>
        /// Makes a relative move by the negative step, e.g. a step of 15 sends -15.
        /// </summary>
        void Move_In()
        {
            try
            {
                if (Connected)
                {
                    Rotator.Move(-1 * RelMoveAmount);
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error moving. Message is: " + e.Message);
            }
        }
        /// <summary>
        /// Makes a relative move by the positive step, e.g. a step of 15 sends 15.
        /// </summary>
        void Move_Out()
        {
            try
            {
                if (Connected)
                {
                    Rotator.Move(RelMoveAmount);
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error moving. Message is: " + e.Message);
            }
        }
        /// <summary>
        /// Stops the device when connected; any exception becomes a toast.
        /// </summary>
        void Halt()
        {
            try
            {
                if (Connected)
                {
                    Rotator.Halt();
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error halting. Message is: " + e.Message);
            }
        }

        /// <summary>
        /// Moves to absolute 0 when connected.
        /// </summary>
        void Center()
        {
            try
            {
                if (Connected)
                {
                    Rotator.MoveAbsolute(0);
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error moving. Message is: " + e.Message);
            }
        }

        /// <summary>
        /// Parks the device when connected; any exception becomes a toast.
        /// </summary>
        void Park()
        {
            try
            {
                if (Connected)
                {
                    Rotator.Park();
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error Syncing. Message is: " + e.Message);
            }
        }
        /// <summary>
        /// Unlike the other commands, it does not check Connected; the Home button is disabled
        /// while disconnected. Errors go through DisplayError.
        /// </summary>
        void Home()
        {
            try
            {
                Rotator.Home();
            }
            catch (Exception e)
            {
                DisplayError(e.Message);
            }
        }

        /// <summary>
        /// Shows the message as an error toast.
        /// </summary>
        public void DisplayError(string error)
        {
            toastService.ShowError(error);
        }
    }
}
