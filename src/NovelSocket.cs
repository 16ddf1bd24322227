/*
 * Wraps one TCP client socket to a stored IPv4 endpoint. It offers a blocking connect that waits
 * up to ten seconds, synchronous send and receive, and a read loop driven by callbacks. Connect
 * starts BeginConnect and waits on timeOut, which ConnectCallBack sets after recording
 * isConnected. Run posts a read into the shared buffer. CallReceive hands each chunk to
 * OnDataReceive, and ResumeReceive then posts the next read, retrying ReConnect every ten seconds
 * while the link is down. ReConnect closes the current socket and calls Connect, which puts a new
 * socket in the field.
 */
namespace ZaldaLor
{
    using NovelLogManagement;
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public class NovelSocket
    {
        /// <summary>
        /// Recevie raises this with a fresh copy of only the bytes read in one callback, so attach
        /// a handler before calling Run.
        /// </summary>
        public event Action<byte[]> OnDataReceive;

        public delegate void RetrieveData(int size);

        /// <summary>
        /// Both SyncReceive and the callback reads receive into this array, and the next read
        /// overwrites it. That is why Recevie copies the bytes out before handing them on.
        /// </summary>
        private byte[] buffer = new byte[1024];
        Socket socket = null;
        /// <summary>
        /// Static, so every instance shares it. Run asks for this many bytes, and the constructor
        /// resets it to 1024.
        /// </summary>
        private static int bufferLength = 1024;

        /// <summary>
        /// A single lock shared by all instances. It keeps DisConnect's swap of the socket field
        /// apart from ResumeReceive's null check and read post.
        /// </summary>
        private static readonly object socketLock = new object();

        public NovelSocket.RetrieveData retrieveHandler;

        /// <summary>
        /// Connect(ip, port) stores the endpoint here so that the parameterless Connect, and
        /// through it ReConnect, can dial it again.
        /// </summary>
        private string novelIP = "";
        private int novelPort;

        /// <summary>
        /// ConnectCallBack, IsConnected, ReConnect and DisConnect write this flag. Connect and
        /// ResumeReceive read it to decide whether a connect succeeded or must be retried.
        /// </summary>
        private bool isConnected = false;

        /// <summary>
        /// Reset before each attempt and set in ConnectCallBack's finally block, so Connect stops
        /// waiting as soon as the attempt ends, whether it succeeded or failed.
        /// </summary>
        private ManualResetEvent timeOut = new ManualResetEvent(false);
        /// <summary>
        /// Stores the endpoint but does not connect. The first Connect, SyncSend or SyncReceive
        /// opens the socket.
        /// </summary>
        public NovelSocket(String ip, int port)
        {
            this.novelIP = ip;
            this.novelPort = port;
            bufferLength = 1024;
            buffer = new byte[bufferLength];
        }

        /// <summary>
        /// Leaves the endpoint unset, so this instance has to be connected through Connect(ip,
        /// port).
        /// </summary>
        public NovelSocket()
        {

        }

        public bool IsConnect
        {
            get { return this.isConnected; }
            set { this.isConnected = value; }
        }

        /// <summary>
        /// Dials the stored endpoint again; ReConnect relies on this overload. The int port is
        /// narrowed to ushort.
        /// </summary>
        public bool Connect()
        {
            return Connect(this.novelIP, (ushort)this.novelPort);
        }
        /// <summary>
        /// Returns true only when ConnectCallBack reports success within 10000 ms. A timeout, a
        /// failed connect or an exception from BeginConnect gives false.
        /// </summary>
        public bool Connect(String novelIP, ushort port)
        {
            NovelLog.WriteLog(Log4NetLevel.INFO, "LansaDexStation", "ZaldaLor", "Connect to server, IP: {0}, Port: {1}", novelIP, port);
            // Each call puts a new socket in the field. The previous socket is not closed here,
            // which is why ReConnect closes it first.
            this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // IPAddress.Parse runs before the try, so a malformed address throws to the caller
            // instead of returning false.
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(novelIP), port);
            // The reset has to come before BeginConnect, or a signal left over from an earlier
            // attempt would end this wait at once.
            timeOut.Reset();
            try
            {
                // The endpoint is saved before the attempt completes, so ReConnect retries this
                // endpoint even if this connect fails.
                this.novelIP = novelIP;
                this.novelPort = port;
                this.socket.BeginConnect(ep, ConnectCallBack, socket);
            }
            catch (Exception ex)
            {
                NovelLog.WriteLog(Log4NetLevel.ERROR, "LansaDexStation", "ZaldaLor", "Connect to server failed, IP: {0}, Port: {1}, error: {2}", novelIP, port, ex.Message);
                return false;
            }


            // When the event is signalled, isConnected holds ConnectCallBack's verdict.
            if (timeOut.WaitOne(10000, false))
            {
                if (isConnected)
                {
                    return true;
                }
                else
                { return false; }
            }
            else
            { return false; }
        }

        public void DisConnect()
        {
            // socket is set to null before Shutdown wakes the pending receive, so CallReceive
            // stops instead of reconnecting or reading a socket closed on purpose.
            Socket socket;
            lock (socketLock)
            {
                socket = this.socket;
                this.socket = null;
            }
            socket.Shutdown(SocketShutdown.Both);
            // Disconnect(true) would allow the socket to be reused, but Close follows at once; a
            // later Connect always builds a new socket.
            socket.Disconnect(true);
            this.isConnected = false;
            socket.Close();
        }

        /// <summary>
        /// Blocking read of one message: a 4-byte count in machine byte order followed by that many
        /// bytes of UTF-16 text. For example, a count of 10 decodes bytes 4 to 13 into five
        /// characters. Returns an empty string when nothing was received, and "Error" on any
        /// exception.
        /// </summary>
        public String SyncReceive()
        {
            try
            {
                String strRev = "";
                // A null socket gets a fresh connect. A socket not reported as connected is first
                // probed with IsConnected, so a live but idle link is kept rather than rebuilt.
                if (this.socket == null)
                {
                    Connect();
                }
                else if (!this.socket.Connected)
                {
                    if (!IsConnected())
                    {
                        ReConnect();
                    }
                }
                // A single Receive of at most buffer.Length bytes. The length prefix is then read
                // from this chunk.
                int iLen = this.socket.Receive(buffer, buffer.Length, SocketFlags.None);
                if (iLen > 0)
                {
                    int iHeadLen = BitConverter.ToInt32(buffer, 0);
                    strRev = Encoding.Unicode.GetString(buffer, 4, iHeadLen);
                    NovelLog.WriteLog(Log4NetLevel.INFO, "LansaDexStation", "ZaldaLor", "Sync receive data: {0}", strRev);
                    return strRev;
                }
                else
                {
                    NovelLog.WriteLog(Log4NetLevel.WARN, "LansaDexStation", "ZaldaLor", "Sync received data is null.");
                    return strRev;
                }

            }
            catch (Exception ex)
            {
                NovelLog.WriteLog(Log4NetLevel.ERROR, "LansaDexStation", "ZaldaLor", "Sync receive data failed, error: {0}", ex.Message);
                return "Error";
            }
        }

        /// <summary>
        /// Connects only when no socket exists, then sends only while isConnected is true, so a
        /// connect that timed out yields false without sending. Any exception also gives false.
        /// </summary>
        public bool SyncSend(ref byte[] buffer)
        {
            try
            {
                bool retVal = false;
                if (this.socket == null)
                {
                    Connect();
                }
                if (this.isConnected)
                {
                    int i = this.socket.Send(buffer);
                    if (i < 1)
                    {
                        retVal = false;
                        NovelLog.WriteLog(Log4NetLevel.WARN, "LansaDexStation", "ZaldaLor", "Sync send data failed.");
                    }
                    else
                    {
                        // The whole payload is logged as Base64 at INFO level.
                        NovelLog.WriteLog(Log4NetLevel.INFO, "LansaDexStation", "ZaldaLor", "Sync send data successed, data is {0}", Convert.ToBase64String(buffer, 0, buffer.Length));
                        retVal = true;
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                NovelLog.WriteLog(Log4NetLevel.ERROR, "LansaDexStation", "ZaldaLor", "Sync send data failed, error: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Posts one asynchronous read with the socket itself as state. CallReceive compares that
        /// state with the current field to drop reads that belong to replaced sockets. The field is
        /// null before the first Connect.
        /// </summary>
        public void Run()
        {
            socket.BeginReceive(buffer, 0, bufferLength, SocketFlags.None, CallReceive, socket);
        }

        /// <summary>
        /// Probes the link with a zero-byte non-blocking send. Success or WouldBlock counts as
        /// connected; any other socket error counts as lost. The prior blocking mode is restored in
        /// finally, and the result is also stored in isConnected.
        /// </summary>
        private bool IsConnected()
        {
            bool blockingState = socket.Blocking;
            bool connected = true;
            try
            {

                byte[] tmp = new byte[1];

                // Non-blocking mode keeps the probe from stalling the caller.
                socket.Blocking = false;
                socket.Send(tmp, 0, SocketFlags.None);
                connected = true;
            }
            catch (SocketException e)
            {
                // 10035 == WSAEWOULDBLOCK
                if (e.SocketErrorCode == SocketError.WouldBlock)
                {
                    connected = true;
                }
                else
                {
                    connected = false;
                }
            }
            finally
            {
                socket.Blocking = blockingState;
            }
            isConnected = connected;
            return connected;
        }

        #region Helppers

        /// <summary>
        /// Completes the attempt started by Connect. EndConnect throws when the connect is refused
        /// or fails, and the catch then leaves isConnected false.
        /// </summary>
        private void ConnectCallBack(IAsyncResult asyncResult)
        {
            Socket handler = (Socket)asyncResult.AsyncState;
            try
            {
                handler.EndConnect(asyncResult);
                isConnected = true;
                NovelLog.WriteLog(Log4NetLevel.INFO, "LansaDexStation", "ZaldaLor", "ConnectCallBack Connect:{0}", isConnected);
                Console.WriteLine("ConnectCallBack Connect:{0}", isConnected);
            }
            catch (Exception ex)
            {
                isConnected = false;
                NovelLog.WriteLog(Log4NetLevel.ERROR, "LansaDexStation", "ZaldaLor", "ConnecCallBackt failed, error: {0}", ex.Message);
                Console.WriteLine(ex.Message);
            }
            finally
            {
                timeOut.Set();
            }

        }

        /// <summary>
        /// Completes one read. Bytes go to OnDataReceive through Recevie, and a zero-byte read on a
        /// socket still reported as connected calls ReConnect. An exception leads to DelayRetry
        /// unless the socket was cleared. Otherwise ResumeReceive posts the next read, so each read
        /// arms the one after it.
        /// </summary>
        private void CallReceive(IAsyncResult asyncResult)
        {
            try
            {
                // A read posted on a socket that DisConnect has since closed ends here, even when
                // Connect has made a new socket meanwhile.
                if (socket == null || asyncResult.AsyncState != socket)
                {
                    return;
                }

                int bytesRead = this.socket.EndReceive(asyncResult);

                if (bytesRead > 0)
                {
                    // Copies the bytes out before the next read reuses the buffer.
                    Recevie(buffer, bytesRead);
                    // Decodes the whole buffer for logging only; bytes past bytesRead are left
                    // over from earlier reads.
                    var strTemp = Encoding.UTF8.GetString(buffer);

                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "LansaDexStation", "ZaldaLor", "CallReceive buffer length: {0}, strTemp: {1}", bytesRead, strTemp);
                    Console.WriteLine("CallReceive buffer:{0}", bytesRead);
                    Console.WriteLine("CallReceive strTemp:{0}", strTemp);
                }
                else
                {
                    // A zero-byte read means the peer closed its side. ReConnect swaps in a new
                    // socket, and ResumeReceive below posts a read on it.
                    if (this.socket.Connected)
                    {
                        ReConnect();
                    }
                }
            }
            catch (Exception ex)
            {
                NovelLog.WriteLog(Log4NetLevel.ERROR, "LansaDexStation", "ZaldaLor", "CallReceive failed, error: {0}", ex.Message);
                Console.WriteLine(ex.Message);
                if (socket == null)
                {
                    return;
                }
                // DelayRetry posts the next read itself.
                DelayRetry();
                return;
            }
            ResumeReceive();
        }

        /// <summary>
        /// Reconnects once, then hands over to ResumeReceive, which keeps retrying if that attempt
        /// failed.
        /// </summary>
        private void DelayRetry()
        {
            ReConnect();
            ResumeReceive();
        }

        /// <summary>
        /// Blocks the callback thread, retrying every ten seconds, until a reconnect succeeds, then
        /// posts the next read. It stops as soon as DisConnect has cleared the socket.
        /// </summary>
        private void ResumeReceive()
        {
            // Each pass calls ReConnect, whose Connect can wait up to 10 s, then sleeps another 10
            // s, so one pass can take about 20 s.
            while (isConnected == false && socket != null)
            {
                ReConnect();
                System.Threading.Thread.Sleep(10000);
                continue;
            }
            // The null check and the read post happen under the same lock DisConnect uses to take
            // the socket out of the field.
            lock (socketLock)
            {
                if (socket != null)
                {
                    Run();
                }
            }
        }

        /// <summary>
        /// Tears down the current socket and opens a new one to the stored address; Connect
        /// replaces this.socket. A socket whose last connect failed is not connected, so its
        /// Shutdown throws and only Close is needed.
        /// </summary>
        private bool ReConnect()
        {
            try
            {
                this.socket.Shutdown(SocketShutdown.Both);
                this.socket.Disconnect(true);
            }
            catch (SocketException)
            {
            }
            // Close runs even when Shutdown threw, releasing the old socket before Connect builds
            // its replacement.
            this.isConnected = false;
            this.socket.Close();
            // Returns Connect's result. isConnected stays false until ConnectCallBack sets it.
            return Connect();
        }

        /// <summary>
        /// Copies the first length bytes into a new array for OnDataReceive and returns that
        /// length. Handlers can keep the array, because the shared buffer itself is never passed
        /// out.
        /// </summary>
        private int Recevie(byte[] buffer, int length)
        {
            var buf = new byte[length];
            Array.Copy(buffer, 0, buf, 0, length);
            OnDataReceive(buf);
            return buf.Length;
        }

        #endregion Helppers
    }

}
