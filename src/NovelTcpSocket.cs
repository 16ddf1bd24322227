/*
 * Wraps a TCP client socket that is polled instead of read through callbacks. The constructor
 * starts a background thread that checks socket.Available every 100 ms and passes the pending byte
 * count to retrieveHandler. The handler can then pull the bytes with Retrieve. Connect puts a new
 * socket in the field and starts a connect that does not block. Send and Retrieve record
 * socket.Connected in connectStatus and report it through ConnectStatusAction.
 */
using NovelLogManagement;
using ZaldaLor.Utilities;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZaldaLor
{
    class NovelTcpSocket
    {
        public delegate void RetrieveData(int size);

        public NovelTcpSocket.RetrieveData retrieveHandler;

        private Socket socket;
        /// <summary>
        /// A background thread that never leaves its loop. It reads the socket field on every pass,
        /// so it follows whatever socket Connect swaps in.
        /// </summary>
        private Thread threadRetrieve;

        public Action<bool> ConnectStatusAction;

        /// <summary>
        /// Public, and also overwritten by Send and Retrieve with the last observed connection
        /// state.
        /// </summary>
        public bool connectStatus = false;
        public NovelTcpSocket()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            threadRetrieve = new Thread(retrieveData);
            threadRetrieve.IsBackground = true;
            threadRetrieve.Start();
        }

        /// <summary>
        /// The handler fires every 100 ms for as long as bytes stay unread, so a handler that does
        /// not consume them sees the same count again.
        /// </summary>
        private void retrieveData()
        {
            while (true)
            {
                if (socket.Available > 0)
                {
                    if (retrieveHandler != null)
                    {
                        this.retrieveHandler(socket.Available);
                    }
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Returns the number of bytes sent, or -1 when the socket is not connected or Send throws.
        /// Every call reports the status through ConnectStatusAction.
        /// </summary>
        public int Send(ref byte[] buffer)
        {
            int length = -1;
            if (socket.Connected)
            {
                try {
                    this.connectStatus = socket.Connected;
                    length = socket.Send(buffer, SocketFlags.None);
                }
                catch (Exception ex)
                {
                    this.connectStatus = socket.Connected;
                    length = -1;
                    System.Diagnostics.Debug.WriteLine("Socket Send Exception:{0},{1}", socket.Connected, ex.Message);
                }
            }
            else
            {
                this.connectStatus = socket.Connected;
            }

            this.UpdateConnectStatus(this.connectStatus);

            System.Diagnostics.Debug.WriteLine("connectStatus:{0}", socket.Connected);
            return length;
        }

        /// <summary>
        /// Blocking read of up to size bytes into the start of buffer. Returns the count read, 0
        /// when the peer has closed, or -1 on an exception, which also marks the link as down.
        /// </summary>
        public int Retrieve(ref byte[] buffer, int size)
        {

            int length = -1;
            try {
                length = socket.Receive(buffer, size, SocketFlags.None);
                this.connectStatus = socket.Connected;

                Console.WriteLine("Retrieve socket.Connected:{0},{1}",socket.Connected,DateTime.Now.ToString());
                Console.WriteLine("Retrieve Length:{0}", length);
            }
            catch (Exception)  {
                Console.WriteLine("Retrieve failed:{0}", length);
                this.connectStatus = false;
                Console.WriteLine("Retrieve failed-->Socket ConnectStatusAction:{0}", length);
            }
            this.UpdateConnectStatus(this.connectStatus);

            return length;
        }


        private void UpdateConnectStatus(bool connectStatus)
        {
            this.ConnectStatusAction?.Invoke(connectStatus);
        }
        /// <summary>
        /// The same read at an offset, without status tracking or logging; any exception gives -1.
        /// </summary>
        public int Retrieve(ref byte[] buffer, int offset, int size)
        {

            try {
                return socket.Receive(buffer, offset, size, SocketFlags.None);
            }
            catch (Exception) {
                return -1;
            }
        }

        /// <summary>
        /// Puts a new socket in the field and starts ConnectAsync, or returns -1 if that throws.
        /// The previous socket is not closed here.
        /// </summary>
        public int Connect(string IP, UInt16 Port)
        {

            int retVal = -1;
            try
            {
                NovelLog.WriteLog(Log4NetLevel.INFO, "LansaDexStation", "ZaldaLor", "TCPConnect to server, IP: {0}, Port: {1}.", IP, Port);
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                SocketAsyncEventArgs args = new SocketAsyncEventArgs();

                args.RemoteEndPoint = new IPEndPoint(IPAddress.Parse(IP), Port);

                bool connect = this.socket.ConnectAsync(args);
                // ConnectAsync returns true while the connect is still pending, so retVal is 0 for
                // a pending connect and 1 for one that completed at once. RCModule.Connect treats
                // 0 as success.
                retVal = Convert.ToInt32(!connect);
                System.Diagnostics.Debug.WriteLine("ConnectAsync Result:{0}", socket.Connected);
            }
            catch (Exception ex)
            {
                NovelLog.WriteLog(Log4NetLevel.ERROR, "LansaDexStation", "ZaldaLor", "TCPConnect to server failed, IP: {0}, Port: {1}, error: {2}", IP, Port, ex.Message);
                retVal = -1;
            }
            return retVal;
        }

        /// <summary>
        /// Checks the socket passed in, not the field.
        /// </summary>
        public bool IsConnected(Socket socket)
        {
            return SCRCUtilities.IsConnected(socket);
        }

        /// <summary>
        /// Shuts down both directions and disconnects without reuse. Returns 0, or -1 when either
        /// call throws.
        /// </summary>
        public Int32 Disconnect()
        {
            int retVal = 0;
            try
            {
                Console.WriteLine(socket.Connected);
                socket.Shutdown(SocketShutdown.Both);
                socket.Disconnect(false);
                NovelLog.WriteLog(Log4NetLevel.INFO, "LansaDexStation", "ZaldaLor", "TCPDisconnect server.");
                Console.WriteLine(socket.Connected);
            }
            catch (Exception ex)
            {
                NovelLog.WriteLog(Log4NetLevel.ERROR, "LansaDexStation", "ZaldaLor", "TCPDisconnect server failed, error: {0}", ex.Message);
                Console.WriteLine(ex.Message);
                retVal = -1;
            }
            return retVal;
        }

    }
}
