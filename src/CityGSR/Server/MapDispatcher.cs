/*
 * Routes text requests to session groups and checks their replies. Parse pulls the operation, map
 * and host tags out of the request text by plain substring search, and it marks the request as
 * cached when its uppercase map.code key has been registered through RegisterCacheRequestCode.
 * AddRequest logs the request and hands it to the group for its map, or to the first group. Start
 * runs one long-lived loop that polls every group, cache work first and then normal work, until
 * Stop clears the flag and empties the groups' requests. CheckResponse reads a reply header to
 * decide success.
 */
namespace City.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    public class MapDispatcher
    {
        /// <summary>
        /// 最后请求文本
        /// </summary>
        public static string LastRequestText;

        private static object _syncRoot = new object();
        /// <summary>
        /// Guarded by _syncRoot and kept in the range 1 to 9999.
        /// </summary>
        private static int _flowId = 0;
        /// <summary>
        /// The dispatch loop reads this flag on every pass; Start sets it and Stop clears it.
        /// </summary>
        private static bool _continueDispatch = false;
        /// <summary>
        /// Keys are uppercase "MAP.CODE" strings; Parse looks up requests by this combined form.
        /// </summary>
        private static ConcurrentDictionary<string, MapRequestType> _codeType = new ConcurrentDictionary<string, MapRequestType>();


        /// <summary>
        /// 队列长度
        /// </summary>
        public static int QueueLength
        {
            // A snapshot sum over all groups, taken at the time of the call.
            get
            {
                int len = 0;
                foreach (MapSessionGroup group in MapSessionManager.Groups)
                {
                    len += group.QueueLength;
                }
                return len;
            }
        }

        /// <summary>
        /// 开始
        /// </summary>
        public static void Start()
        {
            // The flag must be set before the task starts, or the loop would exit on its first
            // check.
            _continueDispatch = true;
            Task.Factory.StartNew(() =>
                {
                    SpinWait spin = new SpinWait();
                    while (true)
                    {
                        if (!_continueDispatch)
                        {
                            break;
                        }
                        // spin is never reset, so as its count grows SpinOnce yields the processor
                        // instead of busy-spinning.
                        spin.SpinOnce();

                        // 轮训缓存分发
                        foreach (MapSessionGroup group in MapSessionManager.Groups)
                        {
                            group.TryProcessCache();
                        }
                        // 轮训分发
                        foreach (MapSessionGroup group in MapSessionManager.Groups)
                        {
                            group.TryProcess();
                        }
                    }
                }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 停止
        /// </summary>
        public static void Stop()
        {
            // The loop stops at its next flag check; a pass already running may still finish.
            _continueDispatch = false;
            foreach (MapSessionGroup group in MapSessionManager.Groups)
            {
                group.ClearRequests();
            }
        }

        /// <summary>
        /// 增加请求
        /// </summary>
        /// <param name="requestState"></param>
        public static bool AddRequest(MapRequestState requestState)
        {
            if (string.IsNullOrWhiteSpace(requestState.HostName))
            {
                // D4 pads the id to four digits, so 7 prints as "0007", which fits GetFlowId's
                // range.
                MapServerHost.Tracer.Info(string.Format("{0:D4}> {1} - {2}", requestState.Id, requestState.MapName, requestState.RequestCode));
    
            }
            else
            {
                MapServerHost.Tracer.Info(string.Format("{0:D4}> {1} - {2} ({3})", requestState.Id, requestState.MapName, requestState.RequestCode, requestState.HostName));
            }

            // Overwritten by every request with no locking, so it holds whichever request was
            // written last.
            MapDispatcher.LastRequestText = requestState.RequestText;

            MapSessionGroup group = MapSessionManager.FindGroupByMapName(requestState.MapName);
            if (group == null)
            {
                // Unknown map names go to the first group, which requires at least one group to
                // exist.
                group = MapSessionManager.Groups[0];
            }
            return group.AddRequest(requestState);
        }

        /// <summary>
        /// 注册缓存请求代码类型
        /// </summary>
        public static void RegisterCacheRequestCode(string[] requestCodes)
        {
           foreach(string code in requestCodes)
           {
               // Codes are uppercased so matching ignores case, and a duplicate code keeps the
               // first entry. To match in Parse, a code must be given as "map.code".
               _codeType.TryAdd(code.ToUpper(), MapRequestType.Cache);
           }
        }

        /// <summary>
        /// 获取流水号
        /// </summary>
        /// <returns></returns>
        public static int GetFlowId()
        {
            lock (_syncRoot)
            {
                // Incrementing and wrapping under one lock keeps ids unique between threads: after
                // 9999 the next id is 1, never 0.
                _flowId++;
                if (_flowId > 9999)
                {
                    _flowId = 1;
                }
                return _flowId;
            }
        }


        /// <summary>
        /// 解析请求文本
        /// </summary>
        /// <param name="requestText"></param>
        /// <param name="mapName"></param>
        /// <param name="requestCode"></param>
        /// <param name="type"></param>
        public static string Parse(
            string requestText,
            out string hostName,
            out string mapName,
            out string requestCode,
            out MapRequestType type)
        {
            // 解析代码
            requestCode = GetXmlValue(requestText, "opName");
            if (string.IsNullOrEmpty(requestCode))
            {
                throw new Exception("请求文本格式有误, 未包含操作名称节点 (opName)");
            }

            // 解析地图名称
            mapName = GetXmlValue(requestText, "mapName");
            if (string.IsNullOrWhiteSpace(mapName))
            {
                mapName = "<NONAME>";
            }

            //解析主机标识
            hostName = GetXmlValue(requestText, "IP");
            if (string.IsNullOrWhiteSpace(hostName))
            {
                hostName = "";
            }

            // 解析命令类型, 默认为普通请求
            type = MapRequestType.Normal;
            // For mapName "city" and opName "query", the lookup key is "CITY.QUERY".
            _codeType.TryGetValue(string.Format("{0}.{1}", mapName, requestCode).ToUpper(), out type);
            
            return requestCode;
        }

        /// <summary>
        /// 检查响应
        /// </summary>
        /// <param name="responseBytes"></param>
        /// <returns></returns>
        public static bool CheckResponse(byte[] responseBytes, out string errorMessage)
        {
            errorMessage = null;

            // A null or blank reply, a missing closing tag or a flag other than "1" each return
            // false, with a message in errorMessage.
            if (responseBytes == null)
            {
                errorMessage = "返回为 NULL";
                return false;
            }

            // Only the first 4096 bytes are decoded with the system default encoding, so a closing
            // tag beyond that is not found.
            string responseText = Encoding.Default.GetString(responseBytes, 0, responseBytes.Length > 4096 ? 4096 : responseBytes.Length);
            if (string.IsNullOrWhiteSpace(responseText))
            {
                errorMessage = "返回了空白数据";
                return false;
            }

            int endIndex = responseText.IndexOf("</PwReturn>", 0, StringComparison.OrdinalIgnoreCase);
            if (endIndex < 0)
            {
                errorMessage = "返回数据格式有误";
                return false;
            }
            // 11 is the length of "</PwReturn>", so the text is cut just after the tag; for
            // endIndex 100, 111 characters are kept.
            if (responseText.Length > endIndex + 11)
            {
                responseText = responseText.Remove(endIndex + 11);
            }

            string flag = GetXmlValue(responseText, "flag");
            // The comparison is exact, so " 1" or "01" counts as a failure.
            if (string.IsNullOrWhiteSpace(flag) || flag != "1")
            {
                string code = GetXmlValue(responseText, "code");
                string errmsg = GetXmlValue(responseText, "errmsg");
                if (string.IsNullOrWhiteSpace(errmsg))
                {
                    errorMessage = string.Format("失败: {0}", code);
                }
                else
                {
                    errorMessage = string.Format("失败: {0}, 描述: {1}", code, errmsg);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the text between the first case-insensitive "&lt;key&gt;" and the next
        /// "&lt;/key&gt;", or null if either tag is missing. For key "flag" in
        /// "&lt;flag&gt;1&lt;/flag&gt;", the start is 0, the end is 7, and Substring(6, 1) returns
        /// "1". A tag with attributes does not match.
        /// </summary>
        private static string GetXmlValue(string xmlText, string key)
        {
            int startKeyIndex = xmlText.IndexOf(string.Format("<{0}>", key), StringComparison.OrdinalIgnoreCase);
            if (startKeyIndex < 0)
            {
                return null;
            }
            int endKeyIndex = xmlText.IndexOf(string.Format("</{0}>", key), startKeyIndex + key.Length + 2, StringComparison.OrdinalIgnoreCase);
            if (endKeyIndex < 0)
            {
                return null;
            }
            return xmlText.Substring(startKeyIndex + key.Length + 2, endKeyIndex - startKeyIndex - key.Length - 2);
        }

    }
}
