/*
 * Keeps, for one named group of maps, separate queues for normal and cache requests, and hands
 * queued requests to map sessions one at a time. AddRequest routes each request by its type.
 * TryProcess gives a normal request to a session it locks through MapSessionManager.
 * TryProcessCache gives a cache request to the running cache session for that request's map.
 * ClearRequests drains both queues and closes the client sockets.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace City.Server
{
    /// <summary>
    /// Selects which of a group's two queues a request goes to.
    /// </summary>
    public enum MapRequestType
    {
        Normal,
        Cache
    }

    public class MapSessionGroup : MarshalByRefObject, IMapSessionGroup
    {
        private int _id;
        private string _name;
        private string[] _mapNames;
        private ConcurrentQueue<MapRequestState> _normalRequestQueue = new ConcurrentQueue<MapRequestState>();
        private ConcurrentQueue<MapRequestState> _cacheRequestQueue = new ConcurrentQueue<MapRequestState>();

        public int ID { get { return _id; } }
        /// <summary>
        /// Returns a copy made under the lock, so callers cannot change the group's own array.
        /// </summary>
        public string[] MapNames { get { lock (_mapNames) { var names = new string[_mapNames.Length]; Array.Copy(_mapNames, names, _mapNames.Length); return names; } } }
        public string Name { get { return _name; } }
        /// <summary>
        /// Rebuilt on every read by filtering all sessions by this group's id.
        /// </summary>
        public IMapSession[] Sessions { get { return MapSessionManager.AllSessions.Where(s => s._groupId == ID).ToArray(); } }
        /// <summary>
        /// Sum of two separate counts, so it is only a snapshot while other threads enqueue or
        /// dequeue.
        /// </summary>
        public int QueueLength { get { return _normalRequestQueue.Count + _cacheRequestQueue.Count; } }

        public MapSessionGroup(int id, string name, string[] mapNames)
        {
            this._id = id;
            this._name = name;
            this._mapNames = mapNames;
        }

        public bool ContainsMapName(string mapName)
        {
            lock (_mapNames)
            {
                // The comparison ignores case, so "Roads" matches "roads".
                foreach (var n in _mapNames) if (string.Compare(n, mapName, true) == 0) return true;
                return false;
            }
        }

        public bool AddRequest(MapRequestState requestState)
        {
            switch (requestState.RequestType)
            {
                case MapRequestType.Normal:
                    _normalRequestQueue.Enqueue(requestState);
                    break;
                case MapRequestType.Cache:
                    _cacheRequestQueue.Enqueue(requestState);
                    break;
                default:
                    // Any other request type is rejected and not queued.
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Drains the cache queue first, then the normal queue. Close errors are swallowed so one
        /// bad socket does not stop the draining.
        /// </summary>
        public void ClearRequests()
        {
            MapRequestState requestState = null;

            while (_cacheRequestQueue.TryDequeue(out requestState))
            {
                try
                {
                    if (requestState.ClientSocket != null) requestState.ClientSocket.Close();
                }
                catch { }
            }

            while (_normalRequestQueue.TryDequeue(out requestState))
            {
                try
                {
                    if (requestState.ClientSocket != null) requestState.ClientSocket.Close();
                }
                catch { }
            }
        }

        public void TryProcessCache()
        {
            MapRequestState requestState = null;

            // Handles at most one request per call. Unlike TryProcess, it locks no session.
            if (_cacheRequestQueue.TryDequeue(out requestState))
            {
                var cacheSession = MapSessionManager.FindCacheSessionByMapName(requestState.MapName);
                if (cacheSession == null || cacheSession.State != MapSessionState.Running)
                {
                    // The request has already been dequeued, so it is reported as failed through
                    // OnException rather than retried.
                    MapSession.OnException(requestState, new Exception("缓存服务未就绪"));
                    return;
                }
                requestState.MapSession = cacheSession;
                requestState.MapSession.StartProcessByCache(requestState);
            }
        }

        public void TryProcess()
        {
            MapRequestState requestState = null;

            // Peeking first means a session is locked only when work is waiting. If Lock returns
            // null, the request stays queued for a later call.
            if (_normalRequestQueue.TryPeek(out requestState))
            {
                var session = MapSessionManager.Lock(0, _id, MapSessionType.Normal);
                if (session == null) return;

                // Another caller may have taken the request between the peek and this dequeue; in
                // that case the locked session is released.
                if (_normalRequestQueue.TryDequeue(out requestState))
                {
                    requestState.MapSession = session;
                    requestState.MapSession.StartProcess(requestState);
                }
                else
                    MapSessionManager.Free(session);
            }
        }

        /// <summary>
        /// A null lease gives this remoted object an unlimited lifetime, so it is not collected
        /// while proxies still use it.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }
    }
}
