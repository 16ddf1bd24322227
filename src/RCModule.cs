/*
 * Opens three channels (image, non-image and message) to one IP on three ports through
 * NovelTcpSocket, and keeps a parallel set of three on NovelSocket. The constructor connects each
 * polled socket's retrieveHandler to a method that forwards positive byte counts to the matching
 * public DataArrive delegate. That delegate's subscriber then pulls the bytes through the Retrieve
 * methods here. The NovelSocket channels only print a line when data arrives. Sends and receives
 * are plain pass-throughs to the chosen channel.
 */
namespace ZaldaLor
{
    using System;

    /// <summary>
    /// 数据控制中间模块
    /// </summary>
    internal class RCModule
    {
        /// <summary>
        /// Each NovelTcpSocket starts its polling thread as soon as this field is initialized,
        /// before any Connect.
        /// </summary>
        private NovelTcpSocket imageSocket = new NovelTcpSocket();
        private NovelTcpSocket nonImageSocket = new NovelTcpSocket();
        private NovelTcpSocket msgSocket = new NovelTcpSocket();

        /// <summary>
        /// A second set of callback-driven channels, used only by ConnectCallbackChannels, Run,
        /// Disconnect and SyncSendMsg.
        /// </summary>
        private NovelSocket _imageSocket = new NovelSocket();
        private NovelSocket _nonImageSocket = new NovelSocket();
        private NovelSocket _msgSocket = new NovelSocket();

        /// <summary>
        /// These receive the pending byte count for each polled channel. While one is null, that
        /// channel's arrivals are not reported.
        /// </summary>
        public DataArrive msgArrive;
        public DataArrive nonImageArrive;
        public DataArrive imageArrive;

        public RCModule()
        {
            imageSocket.retrieveHandler = RetrieveImageData;
            nonImageSocket.retrieveHandler = RetrieveNonImageData;
            msgSocket.retrieveHandler = RetrieveMsg;
            this._imageSocket.OnDataReceive += _imageSocket_OnDataReceive;
            this._nonImageSocket.OnDataReceive += _nonImageSocket_OnDataReceive;
            this._msgSocket.OnDataReceive += _msgSocket_OnDataReceive;
        }

        /// <summary>
        /// Only writes to the console; the received bytes are not passed on.
        /// </summary>
        private void _nonImageSocket_OnDataReceive(byte[] obj)
        {
            if (obj.Length > 0)
            {
                System.Console.WriteLine("_nonImageSocket_OnDataReceive");
            }
        }

        private void _msgSocket_OnDataReceive(byte[] obj)
        {
            if (obj.Length > 0)
            {
                System.Console.WriteLine("_msgSocket_OnDataReceive");
            }
        }

        private void _imageSocket_OnDataReceive(byte[] obj)
        {
            if (obj.Length > 0)
            {
                System.Console.WriteLine("private void _imageSocket_OnDataReceive");
            }
        }

        public delegate void DataArrive(int size);

        /// <summary>
        /// Zero counts are dropped. A positive count is forwarded, and the subscriber reads it with
        /// RetrieveImageData(ref buffer, size).
        /// </summary>
        private void RetrieveImageData(int size)
        {
            if (size > 0)
            {
                if (imageArrive != null)
                {
                    imageArrive(size);
                }
            }
        }

        private void RetrieveNonImageData(int size)
        {
            if (size > 0)
            {
                if (nonImageArrive != null)
                {
                    nonImageArrive(size);
                }
            }
        }

        private void RetrieveMsg(int size)
        {
            if (size > 0)
            {
                if (msgArrive != null)
                {
                    msgArrive(size);
                }
            }
        }

        /// <summary>
        /// Connects non-image, then image, then message, and returns 0 only when all three return
        /// 0, the pending code of NovelTcpSocket.Connect. Otherwise it returns the first nonzero
        /// code and disconnects the channels already started. For example, non-image gives 0 and
        /// image gives 1, so non-image is disconnected and 1 is returned.
        /// </summary>
        public int Connect(string ip, UInt16 msgPort, UInt16 nonImagePort, UInt16 imagePort)
        {
            int retVal = nonImageSocket.Connect(ip, nonImagePort);
            if(retVal == 0) //  successed
            {
                retVal = imageSocket.Connect(ip, imagePort);
                if(retVal == 0)
                {
                    retVal = msgSocket.Connect(ip, msgPort);
                    if(retVal != 0)
                    {
                        nonImageSocket.Disconnect();
                        imageSocket.Disconnect();
                    }
                }
                else
                {
                    nonImageSocket.Disconnect();
                }
            }

            return retVal;
        }

        /// <summary>
        /// NovelSocket's bool results become 1 for success and 0 for failure, the opposite sense to
        /// Connect. It stops at the first failure without closing channels already open, and
        /// returns 1 only when all three connected.
        /// </summary>
        public int ConnectCallbackChannels(string ip, UInt16 msgPort, UInt16 nonImagePort, UInt16 imagePort)
        {
            int retVal = Convert.ToInt32(this._nonImageSocket.Connect(ip, nonImagePort));
            if (retVal == 1)
            {
                retVal = Convert.ToInt32(this._imageSocket.Connect(ip, imagePort));
                if (retVal == 1)
                {
                    retVal = Convert.ToInt32(this._msgSocket.Connect(ip, msgPort));
                }
            }

            return retVal;
        }
        /// <summary>
        /// Call only after a successful ConnectCallbackChannels; each Run dereferences a socket that
        /// exists only after Connect.
        /// </summary>
        public void Run()
        {
            this._imageSocket.Run();
            this._nonImageSocket.Run();
            this._msgSocket.Run();
        }
        /// <summary>
        /// Returns -1 when any of the three polled channels fails to disconnect.
        /// </summary>
        public int Disconnect()
        {
            // All three polled channels are disconnected even after one fails. The callback
            // channels follow, and their result does not change the return value.
            int retVal = msgSocket.Disconnect();
            retVal = imageSocket.Disconnect() != 0 ? -1 : retVal;
            retVal = nonImageSocket.Disconnect() != 0 ? -1 : retVal;
            this._msgSocket.DisConnect();
            this._imageSocket.DisConnect();
            this._nonImageSocket.DisConnect();

            return retVal;
        }

        /// <param name="buffer">接收到的数据流</param>
        /// <param name="size">接收到的数据长度</param>
        public int RetrieveNonimageData(ref byte[] buffer,int size)
        {
            // Returns the polled count, 0 when the peer has closed, or -1 on error.
            return nonImageSocket.Retrieve(ref buffer, size);
        }
        public int RetrieveNonimageData(ref byte[] buffer, int Offset, int size)
        {
            return nonImageSocket.Retrieve(ref buffer, Offset, size);
        }
        public int RetrieveImageData(ref byte[] buffer, int size)
        {
            return  imageSocket.Retrieve(ref buffer, size);
        }
        public int RetrieveImageData(ref byte[] buffer, int Offset, int size)
        {
            return imageSocket.Retrieve(ref buffer, Offset, size);
        }
        public int RetrieveMsg(ref byte[] buffer, int size)
        {
            return msgSocket.Retrieve(ref buffer, size);
        }

        /// <summary>
        /// Returns the bytes sent, or -1 when the channel is not connected or the send fails.
        /// </summary>
        public int SendNonimageData(ref byte[] buffer)
        {
            return nonImageSocket.Send(ref buffer);
        }

        public int SendImageData(ref byte[] buffer)
        {
            return imageSocket.Send(ref buffer);
        }
        public int SendMsg(ref byte[] buffer)
        {
            return msgSocket.Send(ref buffer);
        }

        /// <summary>
        /// Sends on the callback message channel; returns 1 on success and 0 otherwise.
        /// </summary>
        public int SyncSendMsg(ref byte[] buffer)
        {
            return Convert.ToInt32( _msgSocket.SyncSend(ref buffer));
        }
    }
}
