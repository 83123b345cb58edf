using System;
using System.Collections.Generic;
using System.IO;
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
        private readonly bool waitForPort;
        private Thread reader;
        private volatile bool closing;

        /// <param name="waitForPort">Whether Open waits while another channel of this program has the port,
        /// or fails at once.</param>
        public SerialCommunicationChannel(string portName, bool waitForPort = true)
        {
            port = new SerialPort(portName, 115200) { NewLine = "\n", ReadTimeout = 500 };
            this.waitForPort = waitForPort;
        }

        /// <summary>
        /// True while a channel of this program has the port, from before it opens until its reading has ended.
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
            lock (portsInUse)
            {
                while (portsInUse.Contains(port.PortName))
                    if (!waitForPort || !Monitor.Wait(portsInUse, 5 * Protocol.ReplyTimeout))
                        throw new IOException(port.PortName + " is in use.");
                portsInUse.Add(port.PortName);
            }
            try
            {
                port.Open();
            }
            catch
            {
                Release();
                throw;
            }
            closing = false;
            reader = new Thread(ReadLines) { IsBackground = true };
            reader.Start();
        }

        private void ReadLines()
        {
            while (!closing)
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
                    // A port that fails, such as a cable pulled out, ends the reading.
                    LogProvider.Log.LogMessage(ex);
                    return;
                }
            }
        }

        public void Close()
        {
            if (!port.IsOpen)
                return;
            // The reading ends before the port is let go: a channel opened next may get the same handle.
            closing = true;
            reader.Join();
            port.Close();
            Release();
        }

        private void Release()
        {
            lock (portsInUse)
            {
                portsInUse.Remove(port.PortName);
                Monitor.PulseAll(portsInUse);
            }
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
