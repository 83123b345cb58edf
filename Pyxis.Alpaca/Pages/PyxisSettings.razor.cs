/*
 * Settings page for the rotator picked by the route index, where the user chooses a connection
 * type and target, connects or disconnects, and goes on to a model-specific setup page. Values are
 * kept in a per-page dictionary under keys made of a name plus Index, locked because a timer
 * thread also reads and writes it. A 100 ms timer compares the stored last connection state with
 * the rotator's live state and asks for a re-render only when they differ. When parameters arrive,
 * mode and string are copied from the rotator and then checked against the ports, addresses or
 * serial numbers currently available. Connecting runs in a background task that swaps the rotator
 * under lockObj before setting it connected.
 */
using Blazored.Toast.Services;
using Pyxis.Alpaca.Data;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using Jalrobex.Interfaces;
using Pyxis.DeviceManager;
using Jalrobex.Pyxis.G3;
using System.IO.Ports;
using System.Timers;
using Microsoft.AspNetCore.Components.Web;

namespace Pyxis.Alpaca.Pages
{
    [Route("/settings/{Index:int}")]
    public partial class PyxisSettings : ComponentBase, IDisposable
    {

        [Parameter]
        public int Index { get; set; }
        public string connection_method
        {
            get
            {
                return "connection_method" + Index; // connection_method1
            }
        }
        /// <summary>
        /// A missing key returns an empty string, so callers cannot tell an absent setting from one
        /// stored as empty.
        /// </summary>
        public string GetSetting(string key)
        {
            // The refresh timer's thread and the page's thread both use the dictionary.
            lock (settings)
            {
                if (!settings.ContainsKey(key))
                    return string.Empty;
                return settings[key];
            }
        }
        /// <summary>
        /// Adds the key the first time and overwrites it afterwards, under the same lock as
        /// GetSetting.
        /// </summary>
        public void SetSetting(string key, string value)
        {
            lock (settings)
            {
                if (!settings.ContainsKey(key))
                {
                    settings.Add(key, value);
                }
                else
                    settings[key] = value;
            }
        }
        /// <summary>
        /// Kept per index, so with Index 2 the value lives under "ConnectionString2" and stays
        /// empty until first set.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return GetSetting("ConnectionString" + Index); // ConnectionString1
            }
            set
            {
                SetSetting("ConnectionString" + Index, value); // ConnectionString1
            }
        }
        /// <summary>
        /// True only while the background connect or disconnect task in ConnectOrDisconnect is
        /// running.
        /// </summary>
        private bool DuringConnect { get; set; }
        public string ConnectionColor
        {
            get 
            {
                if (this.Connected) return "red";
                return "gray";
            }
        }
        /// <summary>
        /// Always reads the live rotator; the setter ignores its value, so connection changes go
        /// through Connect and Disconnect.
        /// </summary>
        public bool Connected
        {
            get
            {
                return this.Rotator.Connected; 
            }
            set
            { }
        }
        public string ConnectText
        {
            get
            {
                if (this.Connected) return "Disconnect";
                return "Connect";
            }
        }
        public bool DisableConnection
        {
            get
            {
                return this.Connected;
            }
        }
        /// <summary>
        /// True when connected or when another mode is selected, so only the active mode's input is
        /// editable while disconnected.
        /// </summary>
        public bool DisableSerial
        {
            get
            {
                return DisableConnection || this.ConnectionMode != ConnectionTypes.Serial;
            }
        }
        public bool DisableEthernet
        {
            get
            {
                return DisableConnection || this.ConnectionMode != ConnectionTypes.Ethernet;
            }
        }
        public bool DisablePyxisLE
        {
            get
            {
                return DisableConnection || this.ConnectionMode != ConnectionTypes.PyxisLE;
            }
        }
        public bool DisableDisconnection
        {
            get
            {
                return !this.Connected;
            }
        }
        /// <summary>
        /// A missing key reads as false; values are written with bool.ToString, which gives "True"
        /// or "False" that bool.Parse accepts.
        /// </summary>
        private bool LastConnectionState
        {
            get
            {
                var state = GetSetting("LastConnectionState" + Index); // LastConnectionState1
                if (state == string.Empty)
                    return false;
                return bool.Parse(state);
            }
            set
            {
                SetSetting("LastConnectionState" + Index, value.ToString()); // LastConnectionState1
            }
        }
        public string FirmwareVersion
        {
            get
            {
                if (Connected)
                {
                    return "?";
                }
                else
                {
                    return "?";
                }
            }
        }

        Dictionary<string, string> settings = new Dictionary<string, string>();
        /// <summary>
        /// Unhooks the handler and stops the timer so it no longer schedules re-renders for a page
        /// that is gone.
        /// </summary>
        public void Dispose()
        {
            timer.Elapsed -= OnPageRefresh;
            timer.Stop();
        }

        protected override void OnInitialized()
        {
            // Setup page refresh
            timer.Elapsed += OnPageRefresh;
            // AutoReset makes the timer fire every interval until Dispose stops it, not just once.
            timer.AutoReset = true;
            timer.Enabled = true;

            base.OnInitialized();
        }

        private object lockObj = new object();

        /// <summary>
        /// Reading Rotator.Connected checks that a rotator exists for Index; if the lookup or read
        /// throws, the user is sent back to the index page.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            try
            {
                // lockObj keeps this probe from running while Connect is replacing the rotator.
                lock(lockObj)
                {
                    bool _ = this.Rotator.Connected;
                }
            }
            catch(Exception)
            {
                DisplayError("Unknown Rotator Requested, redirecting to index");
                this.NavigationManager.NavigateTo("/", false);
            }

            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// Runs on a timer thread; StateHasChanged is called through InvokeAsync to reach the
        /// component's dispatcher, and only when the state changed since the last tick.
        /// </summary>
        private void OnPageRefresh(object source, ElapsedEventArgs e)
        {
            try
            {
                if (this.LastConnectionState != this.Connected)
                {
                    this.LastConnectionState = this.Connected;                  
                    InvokeAsync(() => { StateHasChanged(); });
                }
            }
            catch { }
        }


        /// <summary>
        /// Queries the operating system on every access, so two reads can return different lists.
        /// </summary>
        private string[] SerialPorts { get { return SerialPort.GetPortNames(); } }

        /// <summary>
        /// The base call sets Index first, so Rotator below resolves the rotator for the new route
        /// value.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);

            this.ConnectionMode = this.Rotator.ConnectionMode;
            this.ConnectionString = this.Rotator.ConnectionString;
            // May overwrite the copied string: with "COM7" stored and ports COM3 and COM4 present
            // it becomes "COM3"; with no ports it stays "COM7".
            this.LoadConnectionStrings();
        }

        private void LoadConnectionStrings()
        {
            if (this.ConnectionMode == ConnectionTypes.Serial)
            {
                var contained_serial_port = Array.Exists(this.SerialPorts, e => e == this.ConnectionString);   
               
                // We pre-load the connection string with the first item if it's not in the list.
                if (!contained_serial_port && SerialPorts.Length > 0)
                {
                    this.ConnectionString = this.SerialPorts[0];
                }
            }
            else if (this.ConnectionMode == ConnectionTypes.Ethernet)
            {
                var contained_ethernet = Array.Exists(this.EthernetIPs, e => e == this.ConnectionString);
                // We pre-load the connection string with the first item if it's not in the list.
                if (!contained_ethernet && EthernetIPs.Length > 0)
                {
                    this.ConnectionString = this.EthernetIPs[0];
                }
            }
            else if (this.ConnectionMode == ConnectionTypes.PyxisLE)
            {
                // PyxisLE targets are serial numbers rather than ports or addresses; the first
                // known one replaces a string not in the list.
                if (!Jalrobex.Pyxis.LE.Rotators.SerialNumbers.Contains(this.ConnectionString))
                {
                    if (Jalrobex.Pyxis.LE.Rotators.SerialNumbers.Count > 0)
                    {
                        this.ConnectionString = Jalrobex.Pyxis.LE.Rotators.SerialNumbers[0];
                    }
                }
            }
        }

        /// <summary>
        /// Resolved on every access, so after UpdateRotatorTypeAndConnection it returns whatever
        /// the manager now holds for Index.
        /// </summary>
        private IPyxis Rotator
        {
            get { return PyxisManager.GetRotator(Index); }
        }

        // Called from a task to ensure the webpage doesn't hang if its busy.
        private async Task ConnectOrDisconnect()
        {
            try
            {
                this.DuringConnect = true;
                // The connection state is read inside the task, so the choice between Connect and
                // Disconnect is made on the background thread.
                await Task.Run(() => 
                {
                    if (this.Connected)
                        Disconnect();
                    else
                        Connect();
                });
            }
            catch (Exception e)
            {
                // Connect and Disconnect catch their own exceptions, so this reports only failures
                // outside them.
                DisplayError(e.Message);
            }
            finally
            {
                this.DuringConnect = false;
            }
        }

        private void Connect()
        {
            try
            {
                lock(lockObj)
                {
                    // Replaces the rotator with one matching the selected mode and string; Rotator
                    // then resolves that new instance for the next line.
                    PyxisManager.UpdateRotatorTypeAndConnection(Index, this.ConnectionMode, this.ConnectionString);
                }
                this.Rotator.Connected = true;
            }
            catch (Exception e)
            {
                DisplayError("Error connecting. Message is: " + e.Message);
            }
        }

        private void OnChange(ChangeEventArgs args)
        {
            // The selected option's value is expected to be a ConnectionTypes name.
            var enum_as_string = args.Value.ToString();

            // An unparsable value leaves the mode unchanged, but the connection string is still
            // rechecked below.
            if (Enum.TryParse(enum_as_string, out ConnectionTypes value))
            {
                this.ConnectionMode = value;
            }
            this.LoadConnectionStrings();
        }

        private ConnectionTypes ConnectionMode { get; set; }

        private void Disconnect()
        {
            try
            {
                this.Rotator.Connected = false;
            }
            catch (Exception e)
            {
                DisplayError(e.Message);
            }
        }

        private void DisplayError(string error)
        {
            this.toastService.ShowError(error);
        }

        private void DisplayWarning(string message)
        {
            this.toastService.ShowWarning(message);
        }
        
        [Inject]
        private MenuRefreshService menuRefresh { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IToastService toastService { get; set; }

        /// <summary>
        /// Navigates to the page matching the rotator's model; any other model leaves the page
        /// where it is.
        /// </summary>
        private void SetupRotator()
        {
            if (this.Rotator.Model == PyxisModels.PyxisLE)
            {
                this.NavigationManager.NavigateTo(string.Format("pyxisle/{0}", this.Index), false);
            }
            else if (this.Rotator.Model == PyxisModels.PyxisG1)
            {
                this.NavigationManager.NavigateTo(string.Format("pyxisg1/{0}", this.Index), false);
            }
            else if (this.Rotator.Model == PyxisModels.PyxisG3)
            {
                this.NavigationManager.NavigateTo(string.Format("pyxisg3/{0}", this.Index), false);
            }
        }
        private void Refresh()
        {
            try
            {
                // Starts discovery of G3 rotators on the network; results are read later through
                // EthernetIPs.
                G3Discovery.Search();
            }
            catch (Exception e) 
            { 
                this.DisplayError(e.Message);
            }

            // Wait for 2 seconds. This enough to the get the IP address back from discovery.
            System.Threading.Thread.Sleep(2000);
            // StateHasChanged re-renders so EthernetIPs reads the updated discovery results.
            StateHasChanged();
        }

        private List<string> InstancedCOMPort = new List<string>();

        /// <summary>
        /// Builds a new array from the discovery results on each read, so the page sees addresses
        /// found since the last render.
        /// </summary>
        public string[] EthernetIPs
        {
            get
            {
                var ret = new List<string>();

                foreach (IPAddress ip in G3Discovery.FoundPyxisG3s)
                {
                    ret.Add(ip.ToString());
                }
                return ret.ToArray();
            }
        }
        /// <summary>
        /// A timer built with only an interval starts disabled; OnInitialized enables it.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(100);  // 100ms refresh rate
    }
}
