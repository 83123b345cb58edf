using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using EvvoMex.Utilities;

namespace Jalrobex.Pyxis
{
    /// <summary>
    /// A serial line to a device. Lines are read on a thread of their own, because Mono's SerialPort raises
    /// no DataReceived event.
    /// </summary>
    public class SerialCommunicationChannel : ICommunicationChannel
    {
        private static readonly HashSet<string> portsInUse = new HashSet<string>();
        private readonly SerialPort port;

        public SerialCommunicationChannel(string portName)
        {
            port = new SerialPort(portName, 115200) { NewLine = "\n", ReadTimeout = 500 };
        }

        /// <summary>
        /// True while a channel of this program holds the port open.
        /// </summary>
        internal static bool IsInUse(string portName)
        {
            lock (portsInUse)
                return portsInUse.Contains(portName);
        }

        public bool IsOpen => port.IsOpen;

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        public void Open()
        {
            port.Open();
            lock (portsInUse)
                portsInUse.Add(port.PortName);
            new Thread(ReadLines) { IsBackground = true }.Start();
        }

        private void ReadLines()
        {
            while (port.IsOpen)
            {
                try
                {
                    DataReceived?.Invoke(this, new DataReceivedEventArgs(new[] { port.ReadLine().TrimEnd('\r') }));
                }
                catch (TimeoutException)
                {
                }
                catch (Exception ex)
                {
                    // Closing the port ends a pending read with an error; anything else is logged.
                    if (port.IsOpen)
                        LogProvider.Log.LogMessage(ex);
                    return;
                }
            }
        }

        public void Close()
        {
            if (!port.IsOpen)
                return;
            lock (portsInUse)
                portsInUse.Remove(port.PortName);
            port.Close();
        }

        public void Send(string txData)
        {
            port.Write(txData);
        }

        public void Dispose()
        {
            Close();
        }

        public override string ToString() => port.PortName;
    }
}
