/*
 * Serves map requests over TCP. A single static listener accepts sockets asynchronously, and each
 * connection is read as one length-prefixed request, decoded with Encoding.Default and parsed by
 * MapDispatcher into a MapRequestState. That state is queued with MapDispatcher.AddRequest and
 * carries OnResponse as its callback, which writes a length-prefixed reply and closes the socket.
 * Start, Stop and the accept callback share the _listener field; Start keeps the first listener if
 * called twice, and Stop clears the field before stopping so a late callback sees null and stops
 * accepting.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CityGSR.Properties;

namespace City.Server
{
    public static class MapTcp
    {
        /// <summary>
        ///     网络侦听器
        /// </summary>
        private static TcpListener _listener;

        /// <summary>
        ///     静态构造函数
        /// </summary>
        static MapTcp()
        {
        }

        /// <summary>
        ///     启动地图服务
        /// </summary>
        public static void Start(int port)
        {
            if (_listener != null)
            {
                return;
            }

            // IPAddress.Any listens on every local interface; the listener is passed as async
            // state, although OnRequest reads the field instead.
            _listener = new TcpListener(IPAddress.Any, port);
            _listener.Start();
            _listener.BeginAcceptSocket(OnRequest, _listener);
            MapServerHost.Tracer.Info(string.Format("TCP 正在监听, 端口号为 {0}", port));
        }

        /// <summary>
        ///     停止地图服务
        /// </summary>
        public static void Stop()
        {
            if (_listener != null)
            {
                // The field is cleared before Stop so an accept callback that fires as the
                // listener closes finds null and returns.
                var listener = _listener;
                _listener = null;
                listener.Stop();
            }
        }

        /// <summary>
        ///     响应网络请求
        /// </summary>
        private static void OnRequest(IAsyncResult result)
        {
            // 侦听器已停止
            if (_listener == null || result == null)
            {
                return;
            }

            // 接受网络请求
            Socket socket = null;
            try
            {
                // EndAcceptSocket can throw, for example once the listener has been stopped; the
                // error is swallowed and socket stays null.
                socket = _listener.EndAcceptSocket(result);
            }

            catch
            {
            }

            // 继续接受后续网络请求
            var listener = _listener;
            // The field is read once into a local because Stop can null it on another thread. The
            // next accept starts before this request is read, so later clients are accepted while
            // this one is handled on the current thread.
            if (listener != null)
            {
                try
                {
                    listener.BeginAcceptSocket(OnRequest, listener);
                }
                catch (InvalidOperationException)
                {
                    // 侦听器已在另一线程中停止
                }
            }

            // 已接受请求
            if (socket == null)
            {
                return;
            }

            // 禁用 Nagle 算法
            socket.NoDelay = true;

            // 生成请求流水号
            var requestState = new MapRequestState();
            // The flow id tags every log line for this request and is printed with four digits, so
            // id 7 shows as 0007.
            requestState.Id = MapDispatcher.GetFlowId();

            try
            {
                // 响应已接受请求
                requestState.TotalWatch.Start();
                requestState.RequestTime = DateTime.Now;
                requestState.ClientSocket = socket;
                // Both callbacks point at OnResponse, so success and error replies from the
                // dispatcher take the same send-and-close path.
                requestState.CallbackResponse = OnResponse;
                requestState.CallbackException = OnResponse;

                // 接收请求数据
                requestState.RecieveWatch.Start();
                var requestBytes = ReceiveMapRequest(socket);

                // 解析请求数据
                requestState.RequestText = Encoding.Default.GetString(requestBytes);
                MapDispatcher.Parse(requestState.RequestText, out requestState.HostName, out requestState.MapName, out requestState.RequestCode, out requestState.RequestType);
                requestState.RecieveWatch.Stop();

                // 向服务器提交地图请求
                requestState.WaitWatch.Start();
                // Once queued, the socket is handled by the dispatcher and closed later by
                // OnResponse, not by this method.
                MapDispatcher.AddRequest(requestState);
            }

            // 物理链路断开
            catch (SocketException ex)
            {
                // 断开客户端连接
                socket.Close();

                // This branch also covers a peer that closed mid-read, which ReceiveMapRequest
                // raises as ConnectionAborted; no reply is attempted on a broken link.
                MapServerHost.Tracer.Warn(string.Format("{0:D4}> {1}", requestState.Id, ex.Message));
                MapServerHost.Tracer.Debug(string.Format("{0:D4}> {1}", requestState.Id, ex.StackTrace));
            }

            // 向客户端反馈异常
            catch (Exception ex)
            {
                try
                {
                    // 反馈消息
                    var responseText = string.Format(Resources.ErrorResponseFormat, "ErrException", ex.Message);
                    // Other failures, such as parse errors, get a reply built from
                    // Resources.ErrorResponseFormat. Send and close are guarded separately, so a
                    // failed send still lets the socket close.
                    var responseBytes = Encoding.Default.GetBytes(responseText);
                    socket.SendMapResponse(responseBytes);
                }

                catch
                {
                }

                try
                {
                    // 断开客户端连接
                    socket.Close();
                }

                catch
                {
                }

                // 写异常日志
                MapServerHost.Tracer.Warn(string.Format("{0:D4}> {1}", requestState.Id, ex.Message));
                MapServerHost.Tracer.Debug(string.Format("{0:D4}> {1}", requestState.Id, ex.StackTrace));
            }
        }

        /// <summary>
        /// Each of the three steps swallows its own errors, so a failed send still shuts down and
        /// closes the socket.
        /// </summary>
        private static void OnResponse(MapRequestState requestState)
        {
            try
            {
                // 向客户端发送地图响应
                requestState.ClientSocket.SendMapResponse(requestState.ResponseBytes);
            }

            catch
            {
            }

            try
            {
                // 关闭客户端连接
                requestState.ClientSocket.Shutdown(SocketShutdown.Both);
            }

            catch
            {
            }

            try
            {
                // 断开客户端连接
                requestState.ClientSocket.Close();
            }

            catch
            {
            }
        }

        /// <summary>
        /// Reads one request framed as a four-byte length followed by that many bytes. Receive may
        /// return fewer bytes than asked, so each part is read in a loop, and a return of 0 means
        /// the peer closed, which becomes a SocketException. The length is converted with
        /// BitConverter in the machine's byte order, and a length of 0 yields an empty array.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:丢失范围之前丢调 object", Justification = "")]
        private static byte[] ReceiveMapRequest(this Socket socket)
        {
            // 接收数据长度
            var offset = 0;
            var lengthBytes = new byte[sizeof(Int32)];
            while (offset < lengthBytes.Length)
            {
                // 接收数据
                var receiveCount = socket.Receive(lengthBytes, offset, lengthBytes.Length - offset, SocketFlags.None);
                if (receiveCount == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionAborted);
                }

                offset += receiveCount;
            }

            var length = BitConverter.ToInt32(lengthBytes, 0);

            // 接收请求消息
            var requestBuffer = new byte[length];
            offset = 0;
            while (offset < requestBuffer.Length)
            {
                // 接收数据
                var receiveCount = socket.Receive(requestBuffer, offset, requestBuffer.Length - offset, SocketFlags.None);
                if (receiveCount == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionAborted);
                }

                offset += receiveCount;
            }

            return requestBuffer;
        }

        /// <summary>
        /// Writes the reply as a four-byte big-endian length, then the body: a 300-byte reply goes
        /// out as 00 00 01 2C followed by the data. A null buffer sends only a zero length. Send
        /// can take less than offered, so both loops advance by the count returned, and the body
        /// goes in pieces of at most 65536 bytes.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:丢失范围之前丢调 object", Justification = "")]
        private static void SendMapResponse(this Socket socket, byte[] responseBuffer)
        {
            // 发送响应
            if (responseBuffer == null)
            {
                var length = IPAddress.HostToNetworkOrder(0);
                var lengthBytes = BitConverter.GetBytes(length);
                socket.Send(lengthBytes, 0, lengthBytes.Length, SocketFlags.None);
                return;
            }
            else
            {
                var offset = 0;
                var length = IPAddress.HostToNetworkOrder(responseBuffer.Length);
                var lengthBytes = BitConverter.GetBytes(length);
                while (offset < lengthBytes.Length)
                {
                    offset += socket.Send(lengthBytes, offset, lengthBytes.Length - offset, SocketFlags.None);
                }

                offset = 0;

                while (offset < responseBuffer.Length)
                {
                    offset += socket.Send(responseBuffer, offset, Math.Min(responseBuffer.Length - offset, 65536), SocketFlags.None);
                }
            }
        }
    }
}
