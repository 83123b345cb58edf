using System;
using System.Collections.Generic;

namespace Jalrobex.Pyxis
{
    /// <summary>
    /// A line-oriented link to a device; received text arrives as whole lines through DataReceived.
    /// </summary>
    public interface ICommunicationChannel : IDisposable
    {
        void Open();
        void Close();
        bool IsOpen { get; }
        void Send(string txData);
        event EventHandler<DataReceivedEventArgs> DataReceived;
    }

    /// <summary>
    /// Where a device is reached.
    /// </summary>
    public abstract class DeviceEndpoint
    {
    }

    public class TcpDeviceEndpoint : DeviceEndpoint
    {
        public TcpDeviceEndpoint(string hostName, int port)
        {
            HostName = hostName;
            Port = port;
        }

        public string HostName { get; }
        public int Port { get; }

        public override string ToString() => HostName + ":" + Port;
    }

    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(IList<string> lines)
        {
            Lines = lines;
        }

        public IList<string> Lines { get; }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Splits text at any of the given line endings; empty lines are dropped.
        /// </summary>
        public static IList<string> ToCollectionOfLines(this string text, string[] lineEndings)
        {
            return text.Split(lineEndings, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
