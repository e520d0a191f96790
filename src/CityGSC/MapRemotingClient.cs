/*
 * Sets up a .NET Remoting client channel in this process and returns a live proxy to the server
 * host. Start checks whether the target host is this machine: if so it registers an IPC channel,
 * otherwise a TCP channel on a system-chosen port, and the static protocol field records which one
 * was used. GetServerHost builds the URL for that protocol, forces a round trip, and returns null
 * when the server cannot be reached. Stop unregisters every channel and clears the state. The
 * required call order is therefore Start, then GetServerHost, then Stop.
 */
using System;
using System.Net;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Net.Sockets;

namespace City.Server
{
    /// <summary>
    /// 链接 Server 的 Remoting 客户端 
    /// </summary>
    public class MapRemotingClient
    {
        /// <summary>
        /// 连接方式
        /// </summary>
        private static string protocol = null;
        /// <summary>
        /// At most one of these two channels is set after Start; Stop uses them to stop listening
        /// before unregistering.
        /// </summary>
        private static TcpChannel clientTcpChannel;
        private static System.Runtime.Remoting.Channels.Ipc.IpcChannel clientIpcChannel;


        /// <summary>
        /// 启动 Server 连接
        /// </summary>
        /// <param name="host"></param>
        public static void Start(string host)
        {
            try
            {
                // 检尝试以最快的 IPC 方式连接
                // 先判断主机名或者 IP 是否与当前主机相同
                System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry("");

                // Each later check is skipped once a match is found, so the first match decides
                // the result.
                bool itsMe = false;

                // Host 是主机名
                if (!itsMe && hostEntry.HostName.ToUpper() == host.ToUpper())
                    itsMe = true;

                // Host 是本机
                if (!itsMe)
                {
                    // These literal local aliases are accepted without any lookup.
                    if (host == ".")
                        itsMe = true;
                    if (host == "127.0.0.1")
                        itsMe = true;
                    if (host == "localhost")
                        itsMe = true;
                }

                // Host 是 IP
                if (!itsMe)
                {
                    System.Net.IPAddress hostIP = null;
                    // A literal address counts as local only if it equals one of this machine's
                    // resolved addresses; anything else falls through to TCP.
                    if (System.Net.IPAddress.TryParse(host, out hostIP))
                    {
                        foreach (System.Net.IPAddress ip in hostEntry.AddressList)
                        {
                            if (hostIP.Equals(ip))
                            {
                                itsMe = true;
                                break;
                            }
                        }
                    }
                }

                if (itsMe)
                {
                    BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                    BinaryClientFormatterSinkProvider channelProvider = new BinaryClientFormatterSinkProvider();

                    // Full filter level lets the server side of the channel deserialize the full
                    // type set, including object references sent back as callbacks.
                    serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;

                    System.Collections.Hashtable channelProperty = new System.Collections.Hashtable();

                    // The pipe name includes this process's ID so each client gets its own; PID
                    // 4120 gives "citygsp4120".
                    channelProperty["portName"] = "citygsp" + System.Diagnostics.Process.GetCurrentProcess().Id;
                    channelProperty["name"] = "CityMapServer";
                    // Only the account running this process is allowed to connect to this
                    // channel's server side.
                    channelProperty["authorizedGroup"] = System.Security.Principal.WindowsIdentity.GetCurrent().Name;


                    // Both sink providers are passed, so the channel can both make calls and
                    // accept incoming calls.
                    System.Runtime.Remoting.Channels.Ipc.IpcChannel ipcChannel = new System.Runtime.Remoting.Channels.Ipc.IpcChannel(
                        channelProperty, channelProvider, serverProvider);


                    ChannelServices.RegisterChannel(ipcChannel, false);

                    protocol = "ipc";
                    clientIpcChannel = ipcChannel;
                }
            }
            catch
            {
                throw;
            }

            // 主机不是本机, 尝试 TCP 连接
            if (protocol == null)

            {
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                BinaryClientFormatterSinkProvider channelProvider = new BinaryClientFormatterSinkProvider();
                serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;

                System.Collections.Hashtable channelProperty = new System.Collections.Hashtable();

                channelProperty["name"] = "client";
                // Port 0 lets the system pick any free port for incoming callbacks.
                channelProperty["port"] = 0;

                TcpChannel tcpChannel = new TcpChannel(channelProperty, channelProvider, serverProvider);

                ChannelServices.RegisterChannel(tcpChannel, false);

                protocol = "tcp";
                clientTcpChannel = tcpChannel;
            }
        }

        /// <summary>
        /// 终止连接
        /// </summary>
        public static void Stop()
        {
            // Each step has its own try so that a failure in one does not skip the remaining
            // cleanup.
            try
            {
                if (clientTcpChannel != null)
                {
                    clientTcpChannel.StopListening(null);
                    ChannelServices.UnregisterChannel(clientTcpChannel);
                }
            }
            catch { }
            try
            {
                if (clientIpcChannel != null)
                {
                    clientIpcChannel.StopListening(null);
                    ChannelServices.UnregisterChannel(clientIpcChannel);
                }
            }
            catch { }
            try
            {
                // This unregisters every channel still registered in the process, not only the two
                // created by Start.
                IChannel[] lst = ChannelServices.RegisteredChannels;
                foreach (IChannel c in lst)
                {
                    ChannelServices.UnregisterChannel(c);
                }
            }
            catch { }
            // After this, IsRunning returns false and GetServerHost throws until Start is called
            // again.
            protocol = null;
            clientTcpChannel = null;
            clientIpcChannel = null;
        }

        /// <summary>
        /// 是否已经链接
        /// </summary>
        /// <returns></returns>
        public static bool IsRunning()
        {
            if (protocol != null)
                return true;
            return false;
        }

        /// <summary>
        /// 获取 ServerHost
        /// </summary>
        /// <returns></returns>
        public static IMapServerHost GetServerHost(string host, string port)
        {
            if (protocol == null)
                throw new InvalidOperationException("先调用 Start() 初始化");

            try
            {
                IMapServerHost serverHost = null;

                switch (protocol)
                {
                    case "ipc":
                        serverHost = (IMapServerHost)Activator.GetObject(typeof(IMapServerHost), "ipc://citygsr" + port + "/Server");
                        break;
                    case "tcp":
                        serverHost = (IMapServerHost)Activator.GetObject(typeof(IMapServerHost), "tcp://" + host + ":" + port + "/Server");
                        break;
                }

                // GetObject only builds a proxy without contacting the server, so this call is
                // what makes an unreachable server fail here.
                serverHost.TestAlive();

                return serverHost;
            }
            catch (Exception ex) when (ex is System.Runtime.Remoting.RemotingException || ex is SocketException)
            {
                // 连接不到服务器
                return null;
            }
        }
    }
}
