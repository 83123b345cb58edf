using System;
using System.Text;
using System.Net.Sockets;
using EvvoMex.Utilities;

namespace Jalrobex.Pyxis.G3
{
    public class TcpCommunicationChannel : ICommunicationChannel
    {
        internal Socket Socket;
        internal TcpDeviceEndpoint endpoint;
        private bool disposed = false;
        // The text after the last line ending received so far, completed by the next read.
        private readonly StringBuilder partialLine = new StringBuilder();

        public TcpCommunicationChannel(DeviceEndpoint deviceEndpoint)
        {
            // A null endpoint also fails this check, so only a TcpDeviceEndpoint is ever stored.
            if (!(deviceEndpoint is TcpDeviceEndpoint))
                throw new ArgumentException("Expected a TcpDeviceEndpoint");
            endpoint = deviceEndpoint as TcpDeviceEndpoint;
        }

        public void Open()
        {
            try
            {
                Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Socket.Connect(endpoint.HostName, endpoint.Port);
            }
            catch
            {
                throw;
            }
            // IsOpen is set only after Connect succeeds, so a failed connect leaves the channel
            // closed and no receive is started.
            IsOpen = true;
            BeginReceive();
        }

        public void Close()
        {
            // IsOpen is cleared before the socket closes, so the pending receive callback returns
            // early instead of starting another receive.
            IsOpen = false;
            // Waits up to 5 seconds for queued data to be sent before closing.
            Socket?.Close(5);
            Socket = null;
        }

        public bool IsOpen { get; private set; }

        public virtual void Send(string txData)
        {
            // Characters outside ASCII are encoded as '?'.
            var txBuffer = Encoding.ASCII.GetBytes(txData);
            Socket.Send(txBuffer);
        }

        public event EventHandler<DataReceivedEventArgs> DataReceived;
        private static readonly string[] LineEndings = new[] { "\r\n", "\r", "\n" };

        internal class ReceiveStateObject
        {
            public const int RxBufferSize = 1024;
            public Socket rxSocket;

            public byte[] buffer = new byte[RxBufferSize];
            public StringBuilder sb = new StringBuilder();
        }

        /// <summary>
        /// Starts an asynchronous receive on the socket
        /// </summary>
        private void BeginReceive()
        {
            var rxState = new ReceiveStateObject();
            rxState.rxSocket = Socket;
            // Begin receiving on the channel
            Socket.BeginReceive(rxState.buffer, 0,
                                ReceiveStateObject.RxBufferSize, 0,
                                OnDataReceived, rxState);
        }

        private void OnDataReceived(IAsyncResult asyncResult)
        {
            // A receive that completes after Close returns here without calling EndReceive or
            // starting another receive.
            if (!IsOpen)
                return;
            var rxState = asyncResult.AsyncState as ReceiveStateObject;
            try
            {
                // Get the actual bytes read
                var rxBytes = rxState.rxSocket.EndReceive(asyncResult);
                if (rxBytes > 0)
                {
                    // Each read of up to 1024 bytes is decoded and added to what is left of the last
                    // one; only the text up to the last line ending is split into lines.
                    var text = partialLine.Append(Encoding.ASCII.GetString(rxState.buffer, 0, rxBytes)).ToString();
                    int complete = text.LastIndexOfAny(new[] { '\r', '\n' }) + 1;
                    partialLine.Remove(0, complete);
                    var rxData = text.Substring(0, complete).ToCollectionOfLines(LineEndings);
                    var args = new DataReceivedEventArgs(rxData);
                    DataReceived?.Invoke(this, args);
                    // start a new receiving state object
                    rxState = new ReceiveStateObject();
                    rxState.rxSocket = Socket;
                }
                else
                {
                    // The device closed the connection; receiving again would return at once, forever.
                    IsOpen = false;
                }
            }
            catch (SocketException sEx)
            {
                LogProvider.Log.LogMessage(sEx);
            }
            catch (ObjectDisposedException odEx)
            {
                LogProvider.Log.LogMessage("Receive stopping because the socket was disposed\n{0}" + odEx?.ToString(), LogEventLevel.Information);
                // Clearing both values keeps the finally block from starting a receive on the
                // disposed socket.
                Socket = null;
                IsOpen = false;
            }
            finally
            {
                // The next receive is started only while the channel is open, including after a
                // logged SocketException.
                if (IsOpen && Socket != null)
                {
                    try { BeginReceive(); }
                    catch (SocketException sEx) { LogProvider.Log.LogMessage("Socket exception when calling BeginReceive(), the socket may be dead.\n" + sEx.ToString(), LogEventLevel.Information); }
                }
            }
        }

        public override string ToString()
        {
            return string.Format("IsOpen: {0}, Endpoint: {1}", IsOpen, endpoint);
        }

        #region IDisposable

        public void Dispose()
        {
            // Put cleanup code in Dispose(bool disposing) below.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource.	
            if (!disposed)
            {
                // The finalizer passes false, so Close runs only on an explicit Dispose; repeat
                // calls do nothing.
                if (disposing)
                {
                    // Dispose all managed resources.
                    Close();
                }
                // Indicate that the instance has been disposed.
                disposed = true;
            }
        }

        // This finalizer will run only if the Dispose method does not get called.
        ~TcpCommunicationChannel()
        {
            Dispose(false);
        }

        #endregion IDisposable
    }
}
