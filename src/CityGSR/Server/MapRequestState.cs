namespace City.Server
{
    using System;
    using System.Diagnostics;
    using System.Net.Sockets;

    /// <summary>
    /// 请求状态
    /// </summary>
    public class MapRequestState
    {
        /// <summary>
        /// 标识
        /// </summary>
        public int Id;
        /// <summary>
        /// 时间
        /// </summary>
        public DateTime RequestTime = DateTime.Now;
        /// <summary>
        /// 客户端Socket
        /// </summary>
        public Socket ClientSocket;
        /// <summary>
        /// 主机名称
        /// </summary>
        public string HostName;
        /// <summary>
        /// 地图名称
        /// </summary>
        public string MapName;
        /// <summary>
        /// 请求代码
        /// </summary>
        public string RequestCode;
        /// <summary>
        /// 请求类型
        /// </summary>
        public MapRequestType RequestType;
        /// <summary>
        /// 请求文本
        /// </summary>
        public string RequestText;
        /// <summary>
        /// 地图会话
        /// </summary>
        public MapSession MapSession;
        /// <summary>
        /// 处理时间
        /// </summary>
        public Stopwatch RecieveWatch = new Stopwatch();
        /// <summary>
        /// Each request gets its own set of stopwatches, and every one starts stopped at zero. A
        /// phase that is never started reports zero elapsed time, not an error.
        /// </summary>
        public Stopwatch WaitWatch = new Stopwatch();
        public Stopwatch ProcessWatch = new Stopwatch();
        public Stopwatch ResponseWatch = new Stopwatch();
        /// <summary>
        /// This watch runs on its own and is not computed from the phase watches above. Its reading
        /// matches their sum only if it is started and stopped around those same phases.
        /// </summary>
        public Stopwatch TotalWatch = new Stopwatch();

        /// <summary>
        /// 处理成功
        /// </summary>
        public bool Succeed;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage;
        /// <summary>
        /// 响应字节
        /// </summary>
        public byte[] ResponseBytes;

        /// <summary>
        /// 是否包含异常
        /// </summary>
        public bool HasException;
        /// <summary>
        /// 异常信息
        /// </summary>
        public string ExceptionMessage;
        /// <summary>
        /// 异常堆栈跟踪
        /// </summary>
        public string ExceptionStackTrace;

        /// <summary>
        /// 回调响应
        /// </summary>
        public Action<MapRequestState> CallbackResponse;
        /// <summary>
        /// 回调异常
        /// </summary>
        public Action<MapRequestState> CallbackException;
    }
}
