/*
 * Manages two separate pairs of channels to the SC side. The NovelTcpSocket pair carries the send
 * and retrieve calls that callers use. The NovelSocket pair is connected through
 * ConnectCallbackChannels and started by Run; only SyncSendMsg sends through it, and what it
 * receives is only logged. When a TCP channel reports a positive byte count, the constructor's
 * handlers forward it to msgArrive or nonImageArrive, and the bytes can then be read with the
 * matching RetrieveMsg or RetrieveData overload. The message TCP channel's connection status is
 * forwarded to SCConnectStatus.
 */
using System;

namespace ZaldaLor
{
    /// <summary>
    /// SC类
    /// </summary>
    internal class SCModule
    {

        /// <summary>
        /// Raised with the byte count reported by the message channel. nonImageArrive is raised for
        /// the data channel, and dataArrive is never raised within this class.
        /// </summary>
        public DataArrive msgArrive;
        public DataArrive nonImageArrive;
        public DataArrive dataArrive;
        public Action<bool> SCConnectStatus;

        /// <summary>
        /// Data通道
        /// </summary>
        private NovelTcpSocket dataSocket = new NovelTcpSocket();
        /// <summary>
        /// Msg通道
        /// </summary>
        private NovelTcpSocket msgSocket = new NovelTcpSocket();

        /// <summary>
        /// Second pair of channels, connected by ConnectCallbackChannels; the handlers below only
        /// log the length of what they receive.
        /// </summary>
        NovelSocket _dataSocket = new NovelSocket();
        NovelSocket _msgSocket = new NovelSocket();
        public SCModule()
        {
            // The TCP channels report only a size. The int overloads below turn it into
            // notifications, and the bytes themselves are read later through the ref-buffer
            // overloads.
            this.dataSocket.retrieveHandler = RetrieveData;
            this.msgSocket.retrieveHandler = RetrieveMsg;

            _dataSocket.OnDataReceive += _dataSocket_OnDataReceive;
            _msgSocket.OnDataReceive += _msgSocket_OnDataReceive;

            // Only the message channel's status is forwarded, so a drop of the data channel alone
            // is not reported to SCConnectStatus.
            this.msgSocket.ConnectStatusAction = (status) =>
            {
                if (SCConnectStatus != null)
                {
                    SCConnectStatus(status);
                }
                Console.WriteLine("RetrieveData-->SCConnectStatus:{0}", status);
            };
        }

        private void _msgSocket_OnDataReceive(byte[] obj)
        {
            Console.WriteLine("_msgSocket Length:{0}", obj.Length);
        }

        private void _dataSocket_OnDataReceive(byte[] obj)
        {
            Console.WriteLine("_dataSocket Length:{0}", obj.Length);
        }

        private void RetrieveData(Int32 size)
        {
            // A zero or negative size is dropped without notifying anyone.
            if (size > 0)
            {
                if (nonImageArrive != null)
                {
                    this.nonImageArrive(size);
                }
            }
        }

        private void RetrieveMsg(Int32 size)
        {
            if (size > 0)
            {

                if (msgArrive != null)
                {
                    this.msgArrive(size);
                }
            }
        }

        public void Run()
        {
            _msgSocket.Run();
            _dataSocket.Run();
        }
        /// <summary>
        /// 与SC建立连接
        /// </summary>
        /// <param name="ip">接收SC的IP</param>
        /// <param name="msgPort">SC信息端口</param>
        /// <param name="dataPort">SC数据端口</param>
        /// <returns></returns>
        public Int32 Connect(string ip, UInt16 msgPort, UInt16 dataPort)
        {
            // The data channel is connected first, and an existing connection counts as success
            // (0). The message channel is tried only after a 0, so a failing data connect, say -1,
            // is returned as is and the message channel is never attempted.
            Int32 nRes = -1;
            if (dataSocket.connectStatus == true)
            {
                nRes = 0;

            }
            else
            {
                nRes = dataSocket.Connect(ip, dataPort);
            }

            if (nRes == 0)
            {
                nRes = msgSocket.Connect(ip, msgPort);
            }
            return nRes;
        }

        public Int32 ConnectCallbackChannels(string ip, UInt16 msgPort, UInt16 dataPort)
        {
            // Here success is a result that converts to 1, unlike Connect, where 0 means success.
            // The data channel is tried only after the message channel yields 1; otherwise the
            // message result is returned.
            Int32 nRes = Convert.ToInt32(_msgSocket.Connect(ip, msgPort));
            if (nRes == 1)
            {
                nRes = Convert.ToInt32(_dataSocket.Connect(ip, dataPort));
            }
            return nRes;
        }
        /// <summary>
        /// 与SC断开连接
        /// </summary>
        /// <returns></returns>
        public Int32 Disconnect()
        {
            // The message result is kept unless the data channel returns non-zero, which turns the
            // result into -1. The NovelSocket pair is disconnected afterwards, and its results do
            // not affect the return value.
            Int32 nRes = msgSocket.Disconnect();
            nRes = dataSocket.Disconnect() != 0 ? -1 : nRes;
            _msgSocket.DisConnect();
            _dataSocket.DisConnect();
            return nRes;
        }

        /// <summary>
        /// 非SC数据回传收取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public Int32 RetrieveData(ref byte[] buffer, Int32 size)
        {
            Console.WriteLine("SCRetrieveData：{0},{1}", size, DateTime.Now.ToString());
            return this.dataSocket.Retrieve(ref buffer, size);
        }

        /// <summary>
        /// SC数据收取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public Int32 RetrieveMsg(ref byte[] buffer, Int32 size)
        {
            return this.msgSocket.Retrieve(ref buffer, size);
        }

        /// <summary>
        /// 数据发送
        /// </summary>
        public Int32 SendData(ref byte[] buffer)
        {
            return dataSocket.Send(ref buffer);
        }

        /// <summary>
        /// 数据到达通知
        /// </summary>
        public delegate void DataArrive(Int32 size);

        /// <summary>
        /// 消息发送
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public Int32 SendMsg(ref byte[] buffer)
        {
            return this.msgSocket.Send(ref buffer);
        }

        /// <summary>
        /// 消息发送
        /// </summary>
        public Int32 SyncSendMsg(ref byte[] buffer)
        {

            return Convert.ToInt32(_msgSocket.SyncSend(ref buffer));
        }
    } // end class SCModule
}
