using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace City.Server
{
    /// <summary>
    /// 发布 Server 的 Remoting 服务端 (citygsp.exe 与控制台通过 IPC 连接)
    /// </summary>
    public static class MapRemotingServer
    {
        private static IpcServerChannel serverChannel;

        /// <summary>
        /// 注册 IPC 通道 ipc://citygsr[port]/Server, 发布 MapServerHost
        /// </summary>
        public static void Start(int port)
        {
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;

            Hashtable channelProperty = new Hashtable();
            // A port above 0 gives a separate pipe name, such as "citygsr8080" for port 8080. Port
            // 0 or less gives "citygsr".
            channelProperty["portName"] = port > 0 ? "citygsr" + port : "citygsr";
            channelProperty["name"] = "CityGSR";
            // Only the account running this process is granted access to the pipe.
            channelProperty["authorizedGroup"] = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

            serverChannel = new IpcServerChannel(channelProperty, serverProvider);
            ChannelServices.RegisterChannel(serverChannel, false);

            // As a Singleton, every client call reaches one MapServerHost, created on the first
            // call. Its constructor then sets MapServerHost.Instance.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(MapServerHost), "Server", WellKnownObjectMode.Singleton);
        }

        /// <summary>
        /// 注销 IPC 通道
        /// </summary>
        public static void Stop()
        {
            if (serverChannel == null)
                return;

            // Errors while stopping are swallowed, so the field is always cleared.
            try
            {
                serverChannel.StopListening(null);
                ChannelServices.UnregisterChannel(serverChannel);
            }
            catch { }
            serverChannel = null;
        }
    }
}
