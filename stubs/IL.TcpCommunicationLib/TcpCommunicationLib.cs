// Stand-in for the IL.TcpCommunicationLib TCP channel library, which no package registry here
// serves. It holds only the members that vmMelsecClient calls, written from those callers over
// System.Net.Sockets.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IL.TcpCommunicationLib
{
    /// <summary>
    /// Handler of a channel's events.
    /// </summary>
    public delegate void TcpChannelEventHandler<T>(TcpChannel sender, T e);

    /// <summary>
    /// Values for the packet filter argument of <see cref="TcpClient"/>.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// A packet is the bytes that arrive together, with no gap longer than the inter-byte time.
        /// </summary>
        public const int FILTER_PACKET_BY_SIZE = 1;
    }

    /// <summary>
    /// Bytes received on a channel.
    /// </summary>
    public class TcpChannelReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// True when <see cref="BtsReceived"/> holds at least one byte.
        /// </summary>
        public bool AreBytesAvailable { get; set; }

        /// <summary>
        /// The bytes of one packet.
        /// </summary>
        public byte[] BtsReceived { get; set; }
    }

    /// <summary>
    /// A notification from a channel.
    /// </summary>
    public class TcpChannelNotifyEventArgs : EventArgs
    {
        /// <summary>
        /// What happened, as text.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// The exception behind the notification, if any.
        /// </summary>
        public Exception Ex { get; set; }
    }

    /// <summary>
    /// One TCP connection.
    /// </summary>
    public class TcpChannel
    {
        private static int _nextId;

        /// <summary>
        /// Creates a channel with a new id.
        /// </summary>
        public TcpChannel()
        {
            Id = Interlocked.Increment(ref _nextId);
        }

        /// <summary>
        /// The channel's number.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// The remote end point.
        /// </summary>
        public EndPoint RemoteEP { get; protected set; }

        /// <summary>
        /// Raised when data is sent while no connection is up.
        /// </summary>
        public event TcpChannelEventHandler<TcpChannelNotifyEventArgs> onSocketNullOrNotConnected;

        /// <summary>
        /// Raised when the receive thread fails.
        /// </summary>
        public event TcpChannelEventHandler<TcpChannelNotifyEventArgs> onProcessingThreadException;

        /// <summary>
        /// Raises an event with the text and exception given.
        /// </summary>
        protected void Raise(TcpChannelEventHandler<TcpChannelNotifyEventArgs> handler, object data, Exception ex)
        {
            if (handler != null)
                handler(this, new TcpChannelNotifyEventArgs { Data = data, Ex = ex });
        }

        /// <summary>
        /// Raises <see cref="onSocketNullOrNotConnected"/>.
        /// </summary>
        protected void RaiseNotConnected()
        {
            Raise(onSocketNullOrNotConnected, "not connected", null);
        }

        /// <summary>
        /// Raises <see cref="onProcessingThreadException"/>.
        /// </summary>
        protected void RaiseThreadException(Exception ex)
        {
            Raise(onProcessingThreadException, ex.Message, ex);
        }
    }

    /// <summary>
    /// The client end of a channel: connects, sends, and hands each received packet to a handler
    /// on its own receive thread.
    /// </summary>
    public class TcpClient : TcpChannel
    {
        private readonly TcpChannelEventHandler<TcpChannelReceivedEventArgs> _received;
        private readonly int _noDataTimeout;
        private readonly int _retries;
        private readonly int _interByteGap;
        private readonly int _sendTimeout;
        private readonly int _connectTimeoutSeconds;
        private readonly int _receiveBufferSize;
        private readonly int _sendBufferSize;
        private Socket _socket;
        private Thread _receiveThread;
        private volatile bool _connected;

        /// <summary>
        /// Raised before each connection try.
        /// </summary>
        public event TcpChannelEventHandler<TcpChannelNotifyEventArgs> onConnectionAttempt;

        /// <summary>
        /// Raised when every try has failed.
        /// </summary>
        public event TcpChannelEventHandler<TcpChannelNotifyEventArgs> onSocketConnectionFailed;

        /// <summary>
        /// Raised, and the channel closed, when nothing arrived for the no-data time.
        /// </summary>
        public event TcpChannelEventHandler<TcpChannelNotifyEventArgs> onNoDataRead;

        /// <summary>
        /// Creates an unconnected client.
        /// </summary>
        /// <param name="received">gets each received packet</param>
        /// <param name="packetFilter">how packets are told apart; see <see cref="Constants"/></param>
        /// <param name="noDataTimeout">ms without data before the channel closes; 0 or less never</param>
        /// <param name="retries">connection tries; 0 or less means one</param>
        /// <param name="interByteGap">ms to wait for the rest of a packet</param>
        /// <param name="sendTimeout">ms a send may block; 0 or less no limit</param>
        /// <param name="connectTimeoutSeconds">seconds one connection try may take</param>
        /// <param name="receiveBufferSize">socket receive buffer in bytes</param>
        /// <param name="sendBufferSize">socket send buffer in bytes</param>
        public TcpClient(TcpChannelEventHandler<TcpChannelReceivedEventArgs> received, int packetFilter,
            int noDataTimeout, int retries, int interByteGap, int sendTimeout, int connectTimeoutSeconds,
            int receiveBufferSize, int sendBufferSize)
        {
            _received = received;
            _noDataTimeout = noDataTimeout;
            _retries = retries;
            _interByteGap = interByteGap;
            _sendTimeout = sendTimeout;
            _connectTimeoutSeconds = connectTimeoutSeconds;
            _receiveBufferSize = receiveBufferSize;
            _sendBufferSize = sendBufferSize;
        }

        /// <summary>
        /// Connects to the address and port and starts the receive thread.
        /// </summary>
        /// <returns>true when connected</returns>
        public bool Connect(string ip, int port)
        {
            RemoteEP = new IPEndPoint(IPAddress.Parse(ip), port);
            int tries = _retries > 0 ? _retries : 1;
            Exception last = null;
            for (int i = 1; i <= tries; i++)
            {
                Raise(onConnectionAttempt, "try " + i + " of " + tries + " to " + RemoteEP, null);
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.ReceiveBufferSize = _receiveBufferSize;
                    socket.SendBufferSize = _sendBufferSize;
                    if (_sendTimeout > 0)
                        socket.SendTimeout = _sendTimeout;
                    IAsyncResult result = socket.BeginConnect(RemoteEP, null, null);
                    if (!result.AsyncWaitHandle.WaitOne(_connectTimeoutSeconds * 1000))
                        throw new TimeoutException("connect timed out");
                    socket.EndConnect(result);
                }
                catch (Exception ex)
                {
                    last = ex;
                    socket.Close();
                    continue;
                }
                _socket = socket;
                _connected = true;
                _receiveThread = new Thread(ReceiveLoop);
                _receiveThread.IsBackground = true;
                _receiveThread.Start(socket);
                return true;
            }
            Raise(onSocketConnectionFailed, "connection to " + RemoteEP + " failed", last);
            return false;
        }

        /// <summary>
        /// Sends the bytes; raises onSocketNullOrNotConnected when no connection is up.
        /// </summary>
        public void Send(byte[] data)
        {
            Socket socket = _socket;
            if (!_connected || socket == null)
            {
                RaiseNotConnected();
                return;
            }
            try
            {
                socket.Send(data);
            }
            catch (Exception)
            {
                _connected = false;
                RaiseNotConnected();
            }
        }

        /// <summary>
        /// Closes the connection and ends the receive thread.
        /// </summary>
        public void Close()
        {
            _connected = false;
            Socket socket = _socket;
            _socket = null;
            if (socket != null)
                socket.Close();
            Thread thread = _receiveThread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(1000);
        }

        /// <summary>
        /// True while the connection is up.
        /// </summary>
        public bool IsConnected()
        {
            return _connected && _socket != null;
        }

        private void ReceiveLoop(object state)
        {
            Socket socket = (Socket)state;
            byte[] buffer = new byte[_receiveBufferSize];
            DateTime lastData = DateTime.Now;
            try
            {
                while (_connected && socket == _socket)
                {
                    if (!socket.Poll(100 * 1000, SelectMode.SelectRead))
                    {
                        if (_noDataTimeout > 0 && (DateTime.Now - lastData).TotalMilliseconds >= _noDataTimeout)
                        {
                            Raise(onNoDataRead, "no data for " + _noDataTimeout + " ms", null);
                            Close();
                        }
                        continue;
                    }
                    List<byte> packet = new List<byte>();
                    do
                    {
                        int count = socket.Receive(buffer);
                        if (count == 0)
                        {
                            // The remote end closed the connection.
                            _connected = false;
                            break;
                        }
                        packet.AddRange(new ArraySegment<byte>(buffer, 0, count));
                    }
                    while (socket.Poll(_interByteGap * 1000, SelectMode.SelectRead));
                    if (packet.Count == 0)
                        break;
                    lastData = DateTime.Now;
                    _received(this, new TcpChannelReceivedEventArgs { AreBytesAvailable = true, BtsReceived = packet.ToArray() });
                }
            }
            catch (Exception ex)
            {
                if (_connected && socket == _socket)
                {
                    _connected = false;
                    RaiseThreadException(ex);
                }
            }
        }
    }
}
